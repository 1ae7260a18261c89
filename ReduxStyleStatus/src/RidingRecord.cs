/*
 * Plain data for one ride's summary and the rider's settings at the time; RidingRecordMan has no
 * members. The power fields hold the maximum and averages over fixed windows, and time is in
 * seconds.
 */
using System;


public class RidingRecord
{
    public DateTime date;
    public long startRidingTime; //时间戳
    public float NP;
    public float TSS;
    public float time; //时长（秒）
    public float cal;
    public float elevation; //海拔
    public float totalDistance;
    public string fitUrl;
    public string localfitName;

    public float maxPower; //最大功率
    public float avgPower5sec; //5秒平均功率
    public float avgPower1min; //1分钟平均功率
    public float avgPower5min; //5分钟平均功率
    public float avgPower20min; //20分钟平均功率
    public float avgPower; //平均功率

    public float avgHeart;

    public float FTP;
    public float weight;
    public float height;
    public float FTHR;

    public float MHR;
    public long wid;
}

public class RidingRecordMan
{
}
