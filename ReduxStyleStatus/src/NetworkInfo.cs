/*
 * Holds shared server-time sync values as static fields, and gives the local clock as UTC
 * milliseconds since 1970.
 */
using System;

public static class NetworkInfo{ //保存服务器时间
    public static long local_time; //本地时间
    public static long server_time = -1; //当前服务器时间
    public static long server_time_cache = -1; //前一轮服务器时间
    public static long local_time_cache = -1; //前一轮本地时间
    public static float delay = 9999; //延时
    public static long dummy_server_time = -1; //单机模式虚拟时间
    public static long delayMs = 0; //比赛倒计时
}

public static class NetManager{
    private static DateTime JanFirst1970 = new DateTime(1970, 1, 1); //1970年1月1日，用来算时间差
    public static long GetTime() //获取当前UTC毫秒时间
    {
        // Adding 0.5 before the cast rounds to the nearest millisecond instead of truncating.
        return (long)((DateTime.Now.ToUniversalTime() - JanFirst1970).TotalMilliseconds + 0.5);
    }
}
