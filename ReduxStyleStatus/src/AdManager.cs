/*
 * Sets the scene's two ad materials when it starts. The logo material gets a competition's logo,
 * or the bundled default logo. The flag material gets a poster image: for matches and team
 * workouts it comes from the selected event's URL, and for other match types from the server's
 * poster endpoint. In both cases the image is downloaded through Util.DownloadImage and read back
 * from Util.cachedImageDic once the download callback runs.
 */
using UnityEngine;
using LitJson;
using SmartHTTP;
using Utils;

public class AdManager : MonoBehaviour
{
    public Material logoMaterial;
    public Material flagMaterial;
    public Texture defaultTexture;
   
    // Use this for initialization
    void Start()
    {
        // Any failure while setting the logo, including a failed bundle load, is swallowed so the
        // flag setup below still runs.
        try
        {
            if(GameController.manager.CurMatchType == MatchType.Competition)
            {
                try
                {
                    // A null logo and an exception from the competition lookup both fall back to
                    // the bundled logo.
                    Texture2D logo =    GameController.manager.compMan.GetResource(GameController.manager.compLegInfo.symbol).logoTexture as Texture2D;
                    if(logo != null)
                    {
                        logoMaterial.SetTexture("_diffuse",logo);
                    }
                    else
                    {
                        logoMaterial.SetTexture("_diffuse", ResourceLoader.bundle.LoadAsset<Texture>("Assets/_AB/Ad/logo.jpg"));
                    }
                }
                catch
                {
                    logoMaterial.SetTexture("_diffuse", ResourceLoader.bundle.LoadAsset<Texture>("Assets/_AB/Ad/logo.jpg"));
                }
            }else
            {
                logoMaterial.SetTexture("_diffuse", ResourceLoader.bundle.LoadAsset<Texture>("Assets/_AB/Ad/logo.jpg"));
            }
        }
        catch
        {
        }

        if (GameController.manager.CurMatchType == MatchType.Match || GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            // An empty or whitespace-only poster URL shows defaultTexture without any download.
            if (GameController.manager.eventManager.selectedInfo.ADUrl.Trim() == "")
            {
                flagMaterial.SetTexture("_MainTex", defaultTexture);
            }
            else
            {
                StartCoroutine(Util.DownloadImage(GameController.manager.eventManager.selectedInfo.ADUrl.Trim(), null, delegate ()
                {
                    // The cache is read with the same trimmed URL that was passed to the download,
                    // so the key matches.
                    Sprite sprite = Util.cachedImageDic[GameController.manager.eventManager.selectedInfo.ADUrl.Trim()];
                    flagMaterial.SetTexture("_MainTex", sprite.texture);
                }));
            }
        }
        else
        {
            // we need to find the server image path , it not easy to get in this time
            string rAdr = "";
            // sid is the id of what is being ridden: the workout id, the competition id or the
            // road challenge's line id. Other match types send it empty.
            switch (GameController.manager.CurMatchType)
            {
                   
                case MatchType.Workout:
                    rAdr = GameController.manager.trainingMan.selectedWorkout.id.ToString();
                    break;
                case MatchType.Competition:
                    rAdr = GameController.manager.compeCid;
                    break;
                case MatchType.RoadChallenge:
                    rAdr = GameController.manager.exerInfo.lid;
                    break;
              default:
                    break;
            }

            string url = NetworkController.manager.HttpReqUrl
               + "/api/v2/match/poster?type="
               + Util.GetPlayType(BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike) + "&rid=" + GameController.manager.roomMan.roomId
           + "&sid=" + rAdr;


            // On success the response's poster URL is downloaded and applied. On an HTTP error the
            // code is logged and defaultTexture is used instead.
            StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken, (JsonData data) =>
            {

                string imgUrl = (string)data["poster"];

                StartCoroutine(Util.DownloadImage(imgUrl, null, delegate ()
               {
                   Sprite sprite = Util.cachedImageDic[imgUrl];
                   flagMaterial.SetTexture("_MainTex", sprite.texture);
               }));
            }, delegate (long code)
            {
                Debug.Log(code);
                flagMaterial.SetTexture("_MainTex", defaultTexture);
            }, null));
        }
      
    }
}
