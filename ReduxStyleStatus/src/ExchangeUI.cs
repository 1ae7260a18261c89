/*
 * Panel that takes a typed code and sends it to the server, either as an exchange code or, when
 * the text does not have that format, as an offline match id to join. The close button and a
 * successful join both hide the panel through IndexReducer instead of deactivating it directly.
 * After a successful join, the home page's event list is reloaded through IndexPageCtrl.Instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SmartHTTP;
using LitJson;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using ReduxStyleStatus;

public class ExchangeUI : MonoBehaviour {
    public Button confirmBtn;
    public Button closeBtn;
    public InputField exchangeInput;

    void OnEnable () {
        // Cleared on every activation, so a reopened panel never shows the previous code.
        exchangeInput.text = "";
    }

    void Start () {
        closeBtn.onClick.AddListener (() => {
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetExchangeUIStatus(false);
        });

        confirmBtn.onClick.AddListener (() => {
            // Trimmed first because both patterns are anchored with ^ and $, so a trailing space
            // would send a valid code down the join path.
            string text = exchangeInput.text.Trim();
            SendExchangeCode(text);
        });
    }

    void SendExchangeCode (string exchangeCode) {
        // A prefixed code like "@lanvevia+ABCDEFGH12" is cut to its last ten characters, after the
        // ten-character prefix.
        if(Regex.IsMatch(exchangeCode, @"^@lanvevia\+[A-Z0-9]{10}$")) {
            exchangeCode = exchangeCode.Substring(10);
        }else if (!Regex.IsMatch(exchangeCode, @"^[A-Z0-9]{10}$")) {
            SendJoinMatchCode(exchangeCode);
            return;
        }

        StartCoroutine(SmartHTTP.SmartHTTP.GET(
            NetworkController.manager.HttpReqUrl + "/api/v2/match/exchange?code=" + exchangeCode,
            GameController.manager.serverToken,
            (JsonData dt) => {
                Debug.Log(dt.ToJson());
                // The server's message is shown for 3 seconds, and the panel stays open so another
                // code can be entered.
                string content = (string)dt["message"];
                GameController.manager.ShowWarningAlert(content, 3.0f);
            },
            (long code) => {
                // Only a 404 gives the user feedback; any other error code is ignored.
                if(code == 404) {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("ExchangeNullOrOverdue"), 3.0f); // 兑换现不存在或失效
                }
            }
        ));
    }

    void SendJoinMatchCode(string matchCode) { // 线下比赛
        StartCoroutine(SmartHTTP.SmartHTTP.GET(
            NetworkController.manager.HttpReqUrl + "/api/v2/match/shop/join?eid=" + matchCode,
            GameController.manager.serverToken,
            (JsonData dt) => {
                Debug.Log(dt.ToJson());
                IndexPageCtrl.Instance.indexUI.GetEvents();
                GameStatusManager.Inst().GetReducer<IndexReducer>().SetExchangeUIStatus(false);
            },
            (long code) => {
                // Unlike the exchange path, every failure code shows this same alert.
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("ExchangeNullOrOverdue"), 3.0f); // 兑换现不存在或失效
            }
        ));
    }
}
