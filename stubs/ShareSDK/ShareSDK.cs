// Stand-in for ShareSDK for Unity (namespace cn.sharesdk.unity3d: ShareSDK, ShareContent, ContentType,
// PlatformType, ResponseState, MiniJSON) as EquipBuyFinishUI.cs uses it. Plain stand-in: there is no
// share service here, so ShowPlatformList answers through shareHandler with ResponseState.Fail.
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    /// <summary>
    /// ShareContent only stores what is set on it; ShowPlatformList calls shareHandler before
    /// returning, with the id it returns (1 on the first call), whereas ShareSDK answers after the
    /// user picks a platform.
    /// </summary>
    public enum ContentType
    {
        Image = 2
    }

    public enum PlatformType
    {
        WeChat = 22,
        WeChatMoments = 23,
        QQ = 24
    }

    public enum ResponseState
    {
        Success = 1,
        Fail = 2,
        Cancel = 3
    }

    public class ShareContent
    {
        private readonly Hashtable content = new Hashtable();

        public void SetText(string text) { content["text"] = text; }

        public void SetTitle(string title) { content["title"] = title; }

        public void SetTitleUrl(string titleUrl) { content["titleUrl"] = titleUrl; }

        public void SetImagePath(string imagePath) { content["imagePath"] = imagePath; }

        public void SetShareType(int shareType) { content["shareType"] = shareType; }

        public void SetHidePlatforms(string[] platforms) { content["hidePlatforms"] = platforms; }
    }

    public class ShareSDK : MonoBehaviour
    {
        private int reqID;

        public Action<int, ResponseState, PlatformType, Hashtable> shareHandler;

        public int ShowPlatformList(PlatformType[] platforms, ShareContent content, int x, int y)
        {
            int id = ++reqID;
            Hashtable result = new Hashtable();
            result["msg"] = "no share service available";
            if (shareHandler != null)
            {
                shareHandler(id, ResponseState.Fail, platforms != null && platforms.Length > 0 ? platforms[0] : PlatformType.QQ, result);
            }
            return id;
        }
    }

    public static class MiniJSON
    {
        public static string jsonEncode(object json)
        {
            return JsonConvert.SerializeObject(json);
        }
    }
}
