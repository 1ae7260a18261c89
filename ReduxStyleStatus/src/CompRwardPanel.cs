/*
 * Shows a competition's rewards. SetContent fills the header, requests the competition's awards
 * over HTTP, turns each JSON entry into a RewardInfo and instantiates one CompRewardItem per entry
 * under itemParent. Start wires the back button to hide the panel, and wires two buttons to open
 * and close a purchase sub-panel. The loading overlay is shown before the request and hidden in
 * both the success callback and the error callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using SmartHTTP;

public class CompRwardPanel : MonoBehaviour
{
    public Button backButton;
    public Button purchFucitionBtn;
    public Button purchFuctionBackBtn;

    public Text titleNameText;
    public Text activeTimeText;

    public GameObject purchFuctionObj;

    public Transform itemParent;
    public CompRewardItem item;

    public Image titleBg;
    public Image titleLeftBg;

    private void Start()
    {
        backButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });

        purchFuctionBackBtn.onClick.AddListener(() =>
        {
            purchFuctionObj.SetActive(false);
        });

        purchFucitionBtn.onClick.AddListener(() =>
        {
            purchFuctionObj.SetActive(true);
        });
    }
    /// <summary>
    /// Each call activates the panel and hides the purchase sub-panel, so reopening starts from the
    /// list.
    /// </summary>
    public void SetContent(CompetionInfo info)
    {
        gameObject.SetActive(true);
        titleNameText.text = info.name;
        purchFuctionObj.SetActiveFast(false);
        activeTimeText.text = Util.TimeStampToTimeStr(info.startTime, "yyyy-MM-dd") + " ~ " + Util.TimeStampToTimeStr(info.endTime, "yyyy-MM-dd");

        // The header art comes from the competition's bundled resource. Any failure, including
        // GetResource returning null, leaves the previous sprite and colour in place.
        try
        {
            titleBg.sprite = GameController.manager.compMan.GetResource(info.symbol).titleSp;
            titleLeftBg.color = GameController.manager.compMan.GetResource(info.symbol).titleColor;
        }
        catch { }

        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        // The URL ends with the competition id. The success callback receives the parsed array of
        // awards, and the error callback receives a code.
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/challenge/award/" + info.cid, GameController.manager.serverToken,(data)=> {
            Debug.Log(data.ToJson());
            // Old rows are removed only here, on success, so repeated opens do not pile up items.
            Util.DeleteChildren(itemParent);
            for (int i = 0; i < data.Count; i++)
            {
                var item = data[i];
                Debug.Log(item.ToJson());
                RewardInfo rewardInfo = new RewardInfo();
                rewardInfo.name = (string)item["name"];
                rewardInfo.intro = (string)item["intro"];
                rewardInfo.startTime = (int)item["start_at"];
                rewardInfo.endTime = (int)item["end_at"];
                rewardInfo.price = (float)item["price"];
                // The acode and rule fields are optional for each award. When one is missing, the
                // failure is logged and the fields not yet read stay null.
                try
                {
                    rewardInfo.code = (string)item["acode"];
                }
                catch(System.Exception e)
                {
                    Debug.Log(e + ":" + rewardInfo.name + "acode is null");
                }
                try
                {
                    rewardInfo.rewardCondition = (string)item["rule"]["type"];
                    rewardInfo.legName = (string)item["rule"]["legs_name"];
                }
                catch(System.Exception e)
                {
                    Debug.Log(e + ":" + rewardInfo.name + "type is null");
                }
                // The server's integer state is cast straight to RewardState, so the enum's
                // numbers must match the server's.
                rewardInfo.rewardState = (RewardState)(int)item["state"];
                string categroy = (string)item["category"];
                Debug.Log(categroy+"============");
                // Any category other than "equipment" is treated as a code reward.
                if(categroy == "equipment")
                {
                    rewardInfo.rewardType = RewardType.Equipment;
                    // The equipment details and the icon are read in separate try blocks. So a
                    // missing icon resource still keeps the equipment info that the check button
                    // needs.
                    try
                    {
                        EquipmentInfo equipmentInfo = new EquipmentInfo();
                        equipmentInfo.eid = (string)item["equipment"]["eid"];
                        equipmentInfo.rid = (string)item["equipment"]["rid"];
                        equipmentInfo.scene = (string)item["equipment"]["scene"];
                        equipmentInfo.type = (string)item["equipment"]["type"];
                        rewardInfo.equipmentInfo = equipmentInfo;
                    }
                    catch
                    {
                        rewardInfo.equipmentInfo = null;
                    }
                    try
                    {
                        rewardInfo.rewardSprite = GameController.manager.equipMan.GetResource((string)item["equipment"]["rid"]).theIcon;
                    }
                    catch
                    {
                        rewardInfo.rewardSprite = null;
                    }
                }
                else
                {
                    rewardInfo.rewardType = RewardType.Code;
                    try
                    {
                        // Code-reward icons are taken by list position, so the i-th award gets the
                        // i-th sprite in rewardSps. An index out of range or a missing resource
                        // leaves the icon null.
                        rewardInfo.rewardSprite = GameController.manager.compMan.GetResource(info.symbol).rewardSps[i];
                    }
                    catch { }
                }
                // Passing false keeps the copy from holding its world position, so it takes on
                // itemParent's layout.
                CompRewardItem obj = Instantiate(this.item);
                obj.transform.SetParent(itemParent, false);
                obj.SetContent(rewardInfo,info.name);
            }
            GameController.manager.loadingUI.Hide();
        }, (code)=> {
            // On failure, only the code is logged and the overlay hidden, and the rows already
            // listed stay on screen.
            Debug.Log(code);
            GameController.manager.loadingUI.Hide();
        }));
    }
}
