/*
 * Each time the page is enabled, it clears its tiles and fetches the avatar list, then creates one
 * IconItem per returned entry from its rid and aid fields.
 */
using System;
using LitJson;
using SmartHTTP;
using UnityEngine;
using Utils;

public class IconPageControl : MonoBehaviour
{
    public Transform content;

    public IconItem itemPrefab;

    private void OnEnable()
    {
        content.DeleteChildren();

        StartCoroutine(

            SmartHTTP.SmartHTTP.GET
            (
                NetworkController.manager.HttpReqUrl + @"/api/v2/user/avatar",
                GameController.manager.serverToken,
                (data) =>
                {
                    SetContent(data);
                },
                (code) =>
                {
                    Debug.LogError(code);
                }
            )
        );
    }

    void SetContent(JsonData data)
    {
        try
        {
            Debug.Log(JsonMapper.ToJson(data));

            // A missing or non-string field throws into the catch below, which logs it and stops
            // adding tiles; tiles made before the bad entry remain.
            for (int i = 0; i < data.Count; i++)
            {
                var item = Instantiate(itemPrefab);
                item.SetContent((string)data[i]["rid"], (string)data[i]["aid"]);
                item.transform.SetParent(content, false);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
}
