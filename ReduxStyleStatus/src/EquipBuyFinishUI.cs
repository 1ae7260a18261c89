/*
 * Shows the panel that appears after an item is bought. It previews the item on the player, lets
 * the player equip it through NetworkController, and shares a screenshot. SetContent is the entry
 * point: it fills the texts and activates the panel, which runs OnEnable to move the camera and
 * show the equip button again. It then rewires the back and equip buttons. The share button hides
 * the button row, captures the screen and opens a share list whose handler only logs the outcome.
 */
using System.Collections;
using cn.sharesdk.unity3d;
using UnityEngine;
using UnityEngine.UI;

public class EquipBuyFinishUI : MonoBehaviour
{
    public Button backBtn;
    public Button equipBtn;
    public Button shareBtn;
    public Text equipNameText;
    public Text equipCountText;
    public GameObject btnsParent;
    private EquipInfo equipInfo;

    // Use this for initialization
    private void Start()
    {
        // The buttons are hidden before the capture because a Unity screenshot is taken at the end
        // of the frame. ShowBtns brings them back two seconds later.
        shareBtn.onClick.AddListener(() =>
        {
            var screenshotName = "MatchResult.png";
            btnsParent.SetActive(false);
            StartCoroutine(ShowBtns());
            ScreenCapture.CaptureScreenshot(screenshotName);

            var content = new ShareContent();
            content.SetText("LanveviaMatch");
            content.SetTitle("LanveviaMatch");
            content.SetTitleUrl("http://www.lanvevia.cn");
            // A relative screenshot name is saved under persistentDataPath on mobile builds, so
            // the image path is rebuilt from that folder.
            content.SetImagePath(System.IO.Path.Combine(Application.persistentDataPath, screenshotName));
            content.SetShareType((int)ContentType.Image);
            var platforms = new System.Collections.Generic.List<string>();
            // Every PlatformType except QQ, WeChat and WeChatMoments goes into the hidden list,
            // written as its integer value in text.
            foreach (PlatformType type in System.Enum.GetValues(typeof(PlatformType)))
            {
                if (type != PlatformType.QQ &&
                    type != PlatformType.WeChat &&
                    type != PlatformType.WeChatMoments)
                {
                    platforms.Add(((int)type).ToString());
                }
            }

            content.SetHidePlatforms(platforms.ToArray());

            var sdk = GameController.manager.gameObject.GetComponentInChildren<ShareSDK>();
            // The handler is set on the shared ShareSDK component on every share, replacing
            // whatever handler was set there before.
            sdk.shareHandler = ShareResultHandler;

            sdk.ShowPlatformList(new PlatformType[] { PlatformType.QQ, PlatformType.WeChat }, content, 100, 100);
        });
    }

    private static void WearItem(EquipInfo data)
    {
        if (data.type == "dress")
        {
            PlayerControl.player.ChangeDress(data.eid, data.rid, true);
            return;
        }

        PlayerControl.player.ChangeGear(data.eid, data.rid, data.type);
    }

    private IEnumerator ShowBtns()
    {
        // Real time is used so the buttons return even when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(2);
        btnsParent.SetActive(true);
    }

    private void OnEnable()
    { 
        IndexPageCtrl.Instance.SceneUI.ChangeCameraToBuyEquip();
        equipBtn.gameObject.SetActive(true);
    }
    /// <summary>
    /// 设置内容
    /// </summary>
    public void SetContent(EquipInfo data, int number)
    {
        equipInfo = data;
        gameObject.SetActive(true);
        equipNameText.text = data.name;
        equipCountText.text = number.ToString();

        // Listeners are cleared first so that calling SetContent again does not stack a second
        // handler on the same button.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
            {
                IndexPageCtrl.Instance.SceneUI.ChangeCameraToEquip();
                gameObject.SetActive(false);
                });
        equipBtn.onClick.RemoveAllListeners();
        equipBtn.onClick.AddListener(() =>
            {
                var dress = GameController.manager.userInfo.dressInfo;
                bool showDress = false;
                // For a dress, showDress is true when no dress is worn or a different one is worn;
                // otherwise it flips the current visibility. For example, the same dress already
                // visible gives false. Other types always send false.
                if (equipInfo.type == "dress")
                {
                    if (dress == null || equipInfo.eid != dress.eid)
                    {
                        showDress = true;
                    }
                    else
                    {
                        showDress = !dress.visible;
                    }
                }
                  // WearItem is handed to UseEquip as its callback. The button is hidden straight
                  // away, and OnEnable shows it again the next time the panel opens.
                  NetworkController.manager.UseEquip(equipInfo.type, equipInfo.eid, showDress, () => WearItem(equipInfo));
                equipBtn.gameObject.SetActive(false);
            });

        // The coroutine is started after SetActive(true) because Unity will not start a coroutine
        // on an inactive object.
        StartCoroutine(ShowEquip(data));
    }

    /// <summary>
    /// Waits 0.1 s in scaled time, then previews the item. A non-dress item first removes the worn
    /// dress so the gear can be seen.
    /// </summary>
    static IEnumerator ShowEquip(EquipInfo data)
    {
        yield return new WaitForSeconds(0.1f);
        if (data.type == "dress")
        {
            PlayerControl.player.ChangeDress(data.eid, data.rid, true);
        }
        else
        {
            PlayerControl.player.RemoveDress(GameController.manager.userInfo);
            PlayerControl.player.ChangeGear(data.eid, data.rid, data.type);
        }
    }

    //分享回调方法
    void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            UnityEngine.Debug.Log("share result :");
            UnityEngine.Debug.Log(MiniJSON.jsonEncode(result));

        }
        else if (state == ResponseState.Fail)
        {

            // On failure the result table is read for its "stack" and "msg" entries.
            UnityEngine.Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
        }
        else if (state == ResponseState.Cancel)
        {

            UnityEngine.Debug.Log("cancel !");
        }


    }
}
