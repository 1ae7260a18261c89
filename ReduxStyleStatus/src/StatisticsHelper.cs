/*
 * Builds a JSON event record with user id, app version, module key, event key, timestamp and an
 * attrs object. It encodes the record as UTF-8 and posts it to the event-log endpoint in a
 * coroutine started on GameController.manager. The static strings give callers fixed module and
 * event keys, and access goes through a lazily created single instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;

public  class StatisticsHelper {
    public static string ActivityAccessKey = "ActivityAccess";
    public static string IntroVideoKey = "IntroVideo";
    public static string IntroVideoEventStart = "StartWatch";
    public static string IntroVideoEventSkip = "SkipWatch";
    public static string IntroVideoEventFinish = "FinishWatch";
    private static StatisticsHelper _inst;

    /// <summary>
    /// Created on the first call and reused after that.
    /// </summary>
    public static StatisticsHelper Instance() {
        if (_inst == null) {
            _inst = new StatisticsHelper();
        }

        return _inst;
    }

    //统一的接口地址
    string GetUrl() {
        // Rebuilt on every send from the current HttpReqUrl.
        return NetworkController.manager.HttpReqUrl + "/api/v2/stuffs/event/log";
    }

    void SendStatToServer(byte[] bs) {
        // The success callback ignores the response and failure only logs the code.
        // GameController.manager must exist to host the coroutine.
        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(GetUrl(), GameController.manager.serverToken, bs, (d) => { },
            (code) => {
                Debug.LogError(code);
            }));
    }

    /// <summary>
    /// 发送统计信息
    /// </summary>
    /// <param name="uiKey">统计的模块key</param>
    /// <param name="eventKey">在该模块上，具体事件的key</param>
    /// <param name="attr">事件附带的额外参数</param>
    public void  SendStats(string uiKey,string eventKey,Dictionary<string,string> attr = null) {
        
        // Any exception while building or sending, such as a missing userInfo, is logged and the
        // event is dropped instead of reaching the caller.
        try {
            var time = NetManager.GetTime();

            

            StringBuilder sb = new StringBuilder();

            JsonWriter writer = new JsonWriter(sb);

            writer.WriteObjectStart();

            writer.WritePropertyName("uid");
            writer.Write((long)GameController.manager.userInfo.id);

            writer.WritePropertyName("version");
            writer.Write(Application.version);
            
            writer.WritePropertyName("ui_key");
            writer.Write( uiKey);
            
            writer.WritePropertyName("event_key");
            writer.Write(eventKey);
            
            writer.WritePropertyName("event_at");
            writer.Write(time);

            // attrs is always written. With a null attr it is {}, and with one entry it is
            // {"k":"v"}.
            writer.WritePropertyName("attrs");
            writer.WriteObjectStart();
            if (attr != null) {
                foreach (var kv in attr) {
                    writer.WritePropertyName(kv.Key);
                    writer.Write( kv.Value);
                }
            }
            writer.WriteObjectEnd();
            
            writer.WriteObjectEnd();

            
            // The UTF-8 bytes of the JSON text become the POST body.
            var data=Encoding.UTF8.GetBytes(sb.ToString());
            SendStatToServer(data);
        } catch(Exception ex ) {
            Debug.LogError(ex);
        }
      
    }
}
