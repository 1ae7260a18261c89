/*
 * Picks the texture for the advert material when the scene starts. Match and TeamWorkout use the
 * selected event's ADUrl, or the default texture if that URL is blank. Other modes ask the server
 * for a poster URL and download it. In both paths the downloaded image is read back from
 * Util.cachedImageDic under the same URL key and applied to _MainTex.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Utils;
using SmartHTTP;
using LitJson;

public class EventADController : MonoBehaviour
{
    public Material material;
    public Texture defaultTexture;

    void Start()
    {
        if (GameController.manager.CurMatchType == MatchType.Match || GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            // The URL is trimmed here and again in the download call and dictionary lookup, so all
            // three use the same key.
            if (GameController.manager.eventManager.selectedInfo.ADUrl.Trim() == "")
            {
                material.SetTexture("_MainTex", defaultTexture);
            }
            else
            {
                StartCoroutine(Util.DownloadImage(GameController.manager.eventManager.selectedInfo.ADUrl.Trim(), null, () =>
                {
                    var temp = Util.cachedImageDic[GameController.manager.eventManager.selectedInfo.ADUrl.Trim()];
                    material.SetTexture("_MainTex", temp.texture);
                }));
            }
            // The return keeps event modes from also sending the poster request below.
            return;
        }
        // Match types not listed in the switch send an empty sid.
        string requestID = "";
        switch (GameController.manager.CurMatchType)
        {
            case MatchType.Workout:
                requestID = GameController.manager.trainingMan.selectedWorkout.id.ToString();
                break;
            case MatchType.Competition:
                requestID = GameController.manager.compeCid;
                break;
            case MatchType.RoadChallenge:
                requestID = GameController.manager.exerInfo.lid;
                break;
        }
        string url = NetworkController.manager.HttpReqUrl + "/api/v2/match/poster?type=" + Util.GetPlayType(BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike) + "&rid=" + GameController.manager.roomMan.roomId + "&sid=" + requestID;
        Debug.Log(url);
        StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken,
           (JsonData data) =>
           {
               // The response must contain a "poster" string. The image is fetched from that URL,
               // and the texture is set only when the download callback runs.
               var imgUrl = (string)data["poster"];
               Debug.Log("imgUrl : " + imgUrl);
               StartCoroutine(Util.DownloadImage(imgUrl, null, () =>
               {
                   var temp = Util.cachedImageDic[imgUrl];
                   material.SetTexture("_MainTex", temp.texture);
               }));
           },
           (code) =>
           {
               // On a request error the default texture is applied so the material still has an
               // image.
               Debug.Log(code);
                // 请求错误
                material.SetTexture("_MainTex", defaultTexture);
           }
       ));

    }
}
