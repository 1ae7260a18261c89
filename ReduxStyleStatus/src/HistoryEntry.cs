using System;
using System.IO;

//Records the history of your past cycling, namely: datetime,energy,time,tss etc. 
public class HistoryEntry
{
    public DateTime date;
    public long workoutId;
    public String name;
    public int completion;
    public int classId;
    public float NP;
    public float TSS;
    public float IF;
    public float time;
    public float cal;
    public String fitUrl;
    public String localfitName;

    //add those FTP information to know some personal information, when show fitting information
    public float FTP;
    public float maxPower;
    public float avgPower5sec;
    public float avgPower1min;
    public float avgPower5min;
    public float avgPower20min;
    public float weight;
    public float height;
    public float FTHR;
    public float MHR;
    public float elevation;
    public float totalDistance;
    public long startRidingTime;

    // Add local fit refers 
    public static string myDoc = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);//获取“我的文档”路径
    /// <summary>
    /// Fixed once when the type loads: fit files live in MyDocuments/Lanvevia/WorkoutFit, and every
    /// path built from fileDir depends on this folder layout.
    /// </summary>
    public static string fileDir = System.IO.Path.Combine(Path.Combine(myDoc, "Lanvevia"), "WorkoutFit");
}
