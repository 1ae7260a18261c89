using System;
using System.Threading;

namespace DordeFen.Script
{
    /// <summary>
    /// 程序入口：连接游戏端，链接建立后启动蓝牙
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // The receive loop keeps looping after the quit action fires, so the action ends the process.
            SocketUtil.Instance.SetQuitDetectionAction(() => Environment.Exit(0));
            SocketUtil.Instance.Init();
            // BLEStatus is sent only when it changes, and a send before the link is up is dropped,
            // so Bluetooth starts once the link is up.
            while (!SocketUtil.Instance.IsConnected)
            {
                Thread.Sleep(100);
            }
            BLEUtil.Instance.Init();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
