/*
 * Payment dialog that shows a QR code for a purchase and acts on the result once the user says
 * they are done. setContent stores the CashBuyBean, fills in the name and the localized price, and
 * requests a code_url from an endpoint chosen by type. It draws that url as a QR sprite and
 * restarts a 15-minute timer that reveals the expired-code overlay. The finish button branches on
 * the same CashBuyType: workout and equipment purchases are confirmed with an HTTP GET, while
 * subscription and stamp purchases only refresh their counters. setContent must run before any
 * button is used, since every handler reads cashBuyBean.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartHTTP;
using LitJson;
using Utils;
using ReduxStyleStatus;

public class CashBuyUI : MonoBehaviour {

    public GameObject cashBuyUIObj;
    public Text buyCourseNameText;
    public Text buyCoursePriceText;
    public Image buyCourseCodeImage;
    public Button buyCourseCancelBtn;
    public Button buyCourseFinishBtn;
    public GameObject invalidCodeObj;

    //scripts
    private static CashBuyUI Instance;
    private CashBuyBean cashBuyBean;
    private Coroutine cancelCodeRoutine;

    // Use this for initialization
    void Start () {
        // Tapping the dialog's own background closes it; for a subscription it also starts a
        // refresh of the subscription time.
        cashBuyUIObj.GetComponent<Button>().onClick.AddListener(delegate
        {
            if (cashBuyBean.cashBuyType == CashBuyType.Subscribe)
            {
                StartCoroutine(GameController.manager.subscribeUI.FetchTimeData(() => {
                    GameController.manager.subscribeUI.UpdateSubscribeTime();
                }));
            }
            cashBuyUIObj.SetActiveFast(false);
        });
        buyCourseCancelBtn.onClick.AddListener(delegate
        {
            cashBuyUIObj.SetActiveFast(false);
        });
        buyCourseFinishBtn.onClick.AddListener(delegate
        {

            if (cashBuyBean.cashBuyType == CashBuyType.Workout)
            {
                // Requests the class selected in WorkoutReducer. On success it parses the class's
                // workout list and opens the detail page for the returned classid with the
                // category view hidden. It sets the title from preWorkoutDict and broadcasts
                // RefreshWorkoutDetail. Any error code only logs and closes the dialog.
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/workout/class/" + GameStatusManager.Inst().GetReducer<WorkoutReducer>().GetCurrentStatus().selectClassId
                    , GameController.manager.serverToken, data =>
                {
                    long classId = (long)data["classid"];
                    GameController.manager.trainingMan.ParseRidingWorkoutList(data);
                    GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetDetailPageStatus(true, classId, true);
                    GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetCatStatus(false);
                    GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetTitleText(GameController.manager.trainingMan.preWorkoutDict[classId].classname);
                    Utils.EventManager.Get().DispatchEvent(Utils.EventManager.ConstEvent.RefreshWorkoutDetail);
                    cashBuyUIObj.SetActiveFast(false);

                }, (code) =>
                {
                    Debug.Log("code : " + code);
                    cashBuyUIObj.SetActiveFast(false);
                }));
            }
            else if(cashBuyBean.cashBuyType == CashBuyType.Equipment)
            {

                // Verifies the equipment purchase by buyId. Success sets the selected equipment's
                // state to 1 and shows the finish panel with the returned number. Failure closes
                // the dialog and shows a localized warning.
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/equipment/verify/" + cashBuyBean.buyId
                , GameController.manager.serverToken, data =>
                {
                    int number = (int)data["number"];
                    EquipmentUI.selectedItem.equipInfo.state = 1;
                    IndexPageCtrl.Instance.equipUI.equipBuyFinishUi.SetContent(EquipmentUI.selectedItem.equipInfo,number);
                    
                    IndexPageCtrl.Instance.equipUI.equipBuyFinishUi.gameObject.SetActiveFast(true);
                    cashBuyUIObj.SetActiveFast(false);

                }, (code) =>
                {
                    Debug.Log("code : " + code);
                    cashBuyUIObj.SetActiveFast(false);
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_988"));

                })); 
            }else if ( cashBuyBean.cashBuyType == CashBuyType.Subscribe)
            {
                // A subscription has nothing to verify here: it starts the time refresh and closes
                // at once without waiting for it.
                StartCoroutine(GameController.manager.subscribeUI.FetchTimeData(() => {
                    GameController.manager.subscribeUI.UpdateSubscribeTime();
                }));
                cashBuyUIObj.SetActiveFast(false);
            }
            else if (cashBuyBean.cashBuyType == CashBuyType.Stamp)
            {
                // After the point fetch completes, the stamp counter shows userInfo.point.
                GameController.manager.stampsUI.FetchPoint(()=> {
                    GameController.manager.stampsUI.stampCountText.text = GameController.manager.userInfo.point.ToString();
                });
                cashBuyUIObj.SetActiveFast(false);
            }
        });
    }

    /// <summary>
    /// The first CashBuyUI is kept in the static Instance; any later one destroys its own
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if(Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void setContent(CashBuyBean paramCashBuyBean)
    {
        cashBuyBean = paramCashBuyBean;
        // Stops the previous expiry timer, so a reopened dialog gets a full 15 minutes and the
        // overlay left by the old code is hidden.
        if (cancelCodeRoutine != null)
        {
            StopCoroutine(cancelCodeRoutine);
        }
        invalidCodeObj.SetActive(false);
        cancelCodeRoutine = StartCoroutine(CancelCode());
        buyCourseNameText.text = cashBuyBean.name;
        // Default format if the type matches no case; every format gets the price as {0} in the
        // string.Format call below.
        string priceTextString = "{0}元";
        switch (cashBuyBean.cashBuyType)
        {
            case CashBuyType.Workout:
                priceTextString = I18N.manager.GetText("BLS_960");
                break;
            case CashBuyType.Equipment:
                priceTextString = I18N.manager.GetText("BLS_973");
                break;
            case CashBuyType.Subscribe:
                priceTextString = I18N.manager.GetText("BLS_989");
                break;
            case CashBuyType.Stamp:
                priceTextString = I18N.manager.GetText("BLS_999");
                break;
        }

        buyCoursePriceText.text = string.Format(priceTextString, cashBuyBean.price);
        // For a type with no case, url stays empty and the request goes to the base URL followed
        // directly by buyId.
        string url = "";
        switch (cashBuyBean.cashBuyType)
        {
            case CashBuyType.Workout:
                url = "/api/v2/match/workout/buy/";
                break;
            case CashBuyType.Equipment:
                url = "/api/v2/match/equipment/buy/";
                break;
            case CashBuyType.Subscribe:
                url = "/api/v2/match/subscribe/wechat_code/";
                break;
            case CashBuyType.Stamp:
                url = "/api/v2/match/gpoint/wechat_code/";
                break;
        }
        string fullUrl = NetworkController.manager.HttpReqUrl + url + cashBuyBean.buyId;
        // Success passes code_url to ShowErCode; an error code closes the dialog.
        StartCoroutine(SmartHTTP.SmartHTTP.GET(fullUrl, GameController.manager.serverToken, delegate (JsonData data)
        {
            ShowErCode(buyCourseCodeImage, (string)data["code_url"]);

        }, delegate (long code)
        {
            Debug.Log("code : " + code);
            cashBuyUIObj.SetActiveFast(false);
        }));
    }


    /// <summary>
    /// Hiding the dialog stops the timer, so a closed dialog cannot show the overlay later; the
    /// next setContent starts a fresh timer.
    /// </summary>
    private void OnDisable()
    {
        invalidCodeObj.SetActive(false);
        if (cancelCodeRoutine != null)
        {
            StopCoroutine(cancelCodeRoutine);
            cancelCodeRoutine = null;
        }
    }

    /// <summary>
    /// Waits 15 * 60 = 900 seconds of scaled game time, then shows the invalid-code overlay.
    /// </summary>
    private IEnumerator CancelCode()
    {
        yield return new WaitForSeconds(15 * 60);
        invalidCodeObj.SetActive(true);
    }
    

    /// <summary>
    /// Encodes url as a 256×256 QR code with low error correction and no margin. It copies the
    /// returned Color32 pixels into a new texture of the same size, because SetPixels32 needs one
    /// color per pixel, and wraps the texture in a sprite pivoted at its center. Any exception is
    /// only logged, and the image keeps its previous sprite.
    /// </summary>
    private static void ShowErCode(Image image, string url)
    {

        try
        {
            ZXing.BarcodeWriter barcodeWriter = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    Height = 256,
                    Width = 256,
                    ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                    Margin = 0
                }
            };
            Texture2D texture = new Texture2D(256, 256, TextureFormat.ARGB32, false);

            Color32[] colors = barcodeWriter.Write(url);
            texture.SetPixels32(colors);
            texture.Apply();
            Sprite codeImage = Sprite.Create(texture, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f));
            image.sprite = codeImage;
        }

        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
}
