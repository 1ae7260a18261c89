using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace Tests.Game.Ride
{
    /// <summary>The managers a ride screen finds alive when it starts (scene 0 keeps them): GameController with a
    /// logged-in user, NetworkController on its offline clock, BLEBridge. Each test gets fresh ones.</summary>
    internal static class RideSetup
    {
        public static GameController Game()
        {
            UnityStandIn.Player.Reset();
            GameController gc = new GameObject("GameController").AddComponent<GameController>();
            GameController.manager = gc;
            gc.userInfo = new sync_messages.UserInfo { id = 4242, nickname = "rider", weight = 70f, ability = "normal" };
            // GameController runs (its coroutines carry the requests); the link and device managers stay inactive, so
            // frames start no ENet, USB-check thread or bridge listener
            PlayerPrefs.DeleteKey("EnableBluetooth");
            NetworkController.manager = Inactive("NetworkController").AddComponent<NetworkController>();
            BLEBridge.manager = Inactive("BLEBridge").AddComponent<BLEBridge>();
            // no ENet time sync yet: server time is the offline clock (local UTC ms)
            NetworkInfo.server_time = -1;
            NetworkInfo.dummy_server_time = -1;
            return gc;
        }

        static GameObject Inactive(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>Server time in ms, as the game reads it.</summary>
        public static long Now()
        {
            return NetworkController.manager.GetServerTime(Time.fixedTime);
        }
    }
}
