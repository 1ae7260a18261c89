/*
 * On each enable, clears the panel and requests the user profile. The response supplies the
 * remaining rename count, which is stored on the membership info, and a list of dynamic entries,
 * each rendered as one row from the tPrefab template.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class InfoPanelControl : MonoBehaviour
{
    public Transform content;
    public Text tPrefab;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void SetContent(LitJson.JsonData data)
    {
        try
        {

            Debug.Log(JsonMapper.ToJson(data));

            var items = data["dynamic"];
            // This is stored before the rows are built, so it is set even if a later row fails.
            GameController.manager.memberShipInfo.renameTime = (int)data["rename_time"];

            for (int i = 0; i < items.Count; i++)
            {
                var t = Instantiate(tPrefab);
                t.transform.SetParent(content, false);

                var type = (int)items[i]["type"];

                var typeStr = string.Empty;

                // Types 1 and 2 get a localized prefix; any other type shows the content alone.
                if (type == 1)
                {
                    typeStr = I18N.manager.GetText("AQEquipment");
                }
                else if (type == 2)
                {
                    typeStr = I18N.manager.GetText("AQTitle");
                }

                // tPrefab is itself a Text, so tts[0] is the row's own Text and tts[1] is the
                // first Text beneath it, which receives the date.
                var tts = t.GetComponentsInChildren<Text>();

                tts[0].text = typeStr + "<color=#38cfd0>" + (string)items[i]["content"] + "</color>";
                tts[1].text = (string)items[i]["date"];
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    void OnEnable()
    {
        content.DeleteChildren();

        StartCoroutine(

            SmartHTTP.SmartHTTP.GET
            (
                NetworkController.manager.HttpReqUrl + @"/api/v2/user/profile",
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
}
