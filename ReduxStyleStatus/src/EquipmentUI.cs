/*
 * Runs the equipment page. OnEnable shows loading and fetches the normal and track catalogs one
 * after the other, then selects the scene and type toggles: the defaults, or those of the static
 * equipInfo. Toggle handlers only record the type or set firstComeIn. Update notices the change,
 * resets the player model and rebuilds the item list from the out or field dictionary. The static
 * selectedItem, cleared on each rebuild, is read every frame by ShowEquipBtn to label the action
 * button, and OnClickEquipBtn acts on it: it equips, takes off a dress, opens a challenge or buys
 * with gold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using ReduxStyleStatus;
using sync_messages;
using UnityEngine;
using UnityEngine.UI;
using Fit;
using SmartHTTP;
using Utils;

public class EquipmentUI : MonoBehaviour
{
    public EquipBuyFinishUI equipBuyFinishUi;
    [Header("Header")] public Button backBtn;
    public Text moneyText;

    [Header("Describe")] public EquipDescribe equipDes;
    public EquipDescribe dressDes;
    public Button equipBtn;
    public Sprite[] equipBtnBgSprites;
    public Text equipBtnText;

    public Toggle outBtn;
    public Text outText;
    public Toggle fieldBtn;
    public Text fieldText;

    /// <summary>
    /// Same order as typeBtns: toggle i selects entry i, so toggles 3 and 4 are glasses and dress.
    /// </summary>
    private readonly List<string> _equipTypes = new List<string>()
    {
        "bicycle", "jerseys", "helmet", "glasses", "dress"
    };

    public Toggle[] typeBtns;
    /// <summary>
    /// Static, and read every frame. ShowItems resets it to null each time the list is rebuilt.
    /// </summary>
    public static EquipItem selectedItem;

    private string curEquipType = "bicycle";
    private string lastEquipType = "bicycle";
    /// <summary>
    /// Makes Update rebuild even when the type hasn't changed. It is set when a scene toggle
    /// changes and when FetchData finishes.
    /// </summary>
    private bool firstComeIn;

    /// <summary>
    /// Static. When it is set, FetchData preselects its scene and type. The back button clears it.
    /// </summary>
    public static EquipmentInfo equipInfo = null;
    public EquipItem itemPrefab;
    public Transform itemParent;

    #region MonoBehaviours

    private void Start()
    {
        backBtn.onClick.AddListener((() =>
        {
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
            // Cleared so the next visit opens on the default toggles.
            equipInfo = null;
        }));

        outBtn.onValueChanged.AddListener((value =>
        {
            // Scene toggles only recolor their label and ask for a rebuild. Update then reads
            // fieldBtn.isOn to pick the dictionary.
            outText.color = value ? Util.ColorFromString("#000000") : Util.ColorFromString("#ffffff", 0.7f);
            firstComeIn = true;
        }));

        fieldBtn.onValueChanged.AddListener((value =>
        {
            fieldText.color = value ? Util.ColorFromString("#000000") : Util.ColorFromString("#ffffff", 0.7f);
            firstComeIn = true;
        }));

        for (int i = 0; i < typeBtns.Length; i++)
        {
            // Copying i binds each closure to its own index, since a for loop shares one variable
            // across all iterations.
            int temp = i;
            typeBtns[i].onValueChanged.AddListener((isOn) =>
            {
                // The handler also fires when a toggle turns off, and those calls are ignored.
                if (!isOn) return;

                // Glasses and dress force the out scene toggle on.
                if (temp > 2)
                {
                    InvokeToggle(outBtn, true);
                }

                curEquipType = _equipTypes[temp];
            });
        }

        equipBtn.onClick.AddListener(OnClickEquipBtn);
    }

    /// <summary>
    /// Acts on selectedItem by its state. State 1 equips the item, or for a dress, puts it on or
    /// takes it off. Other states open a challenge if there is one, and otherwise buy with gold
    /// when goldOriginal is positive. Anything else does nothing.
    /// </summary>
    private void OnClickEquipBtn()
    {
        if (selectedItem == null) return;

        if (selectedItem.equipInfo.state == 1)
        {
            UserDressInfo dressInfo = GameController.manager.userInfo.dressInfo;

            if (selectedItem.equipInfo.type != "dress")
            {
                NetworkController.manager.UseEquip(selectedItem.equipInfo.type, selectedItem.equipInfo.eid, true);
            }
            else
            {
                // The dress is put on when no dress is set, when it is a different dress, or when
                // it is the same dress but hidden. Only the same visible dress falls to the else
                // branch and is taken off.
                if (dressInfo == null || (selectedItem.equipInfo.eid != dressInfo.eid) ||
                    (selectedItem.equipInfo.eid == dressInfo.eid && dressInfo.visible == false))
                {
                    // Captured in a local so the callback uses this item even if the static
                    // selectedItem changes before the response arrives.
                    var dressEquip = selectedItem.equipInfo;
                    NetworkController.manager.UseEquip(selectedItem.equipInfo.type,
                        selectedItem.equipInfo.eid, true, () =>
                        {
                            PlayerControl.player.ChangeDress(dressEquip.eid,
                                dressEquip.rid, true);
                            var dressI = GameStatusManager.Inst().GetReducer<IndexReducer>().GetCurrentStatus()
                                .indexDressInfo;
                            // Creates the index dress info when the status has none, then marks it
                            // as the player's own with this dress's name.
                            if (dressI == null)
                                dressI = new IndexDressInfo();
                            dressI.showType = IndexDressShowType.Mine;
                            dressI.current = dressEquip.name;
                            GameStatusManager.Inst().GetReducer<IndexReducer>().ChangeIndexDressInfo(dressI);
                        });
                }
                else
                {
                    NetworkController.manager.UseEquip(selectedItem.equipInfo.type,
                        selectedItem.equipInfo.eid, false,
                        () =>
                        {
                            PlayerControl.player.RemoveDress(GameController.manager.userInfo);
                        });
                }
            }
        }
        //回家挑战
        else if (selectedItem.equipInfo.challenge != null)
        {
            // Records a competition return anchor with ids "0" and the challenge's cid, then
            // switches to the competition page.
            GameController.manager.backAnchorInfo = new BackAnchorInfo(MatchType.Competition);
            GameController.manager.backAnchorInfo.AddId("0");
            GameController.manager.backAnchorInfo.AddId(selectedItem.equipInfo.challenge.cid);
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Competition);
        }

        else if (selectedItem.equipInfo.goldOriginal > 0)
        {
            // The body is a JSON object with eid and currency "gold", sent as UTF-8.
            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb);
            writer.WriteObjectStart();
            writer.WritePropertyName("eid");
            writer.Write(selectedItem.equipInfo.eid);
            writer.WritePropertyName("currency");
            writer.Write("gold");
            writer.WriteObjectEnd();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            var buyEquip = selectedItem.equipInfo;
            StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/equipment/buy", GameController.manager.serverToken,
                data, (dt) =>
                {
                    Debug.Log(dt.ToJson());
                    // Marking the local item as state 1 makes ShowEquipBtn switch to the equip
                    // wording on the next frame. The response's number feeds the purchase dialog,
                    // and count becomes the new gold balance.
                    buyEquip.state = 1;
                    equipBuyFinishUi.SetContent(buyEquip, (int) dt["number"]);
                    equipBuyFinishUi.gameObject.SetActiveFast(true);
                    GameController.manager.userInfo.gold = (int) dt["count"];
                    moneyText.text = GameController.manager.userInfo.gold.ToString("0");
                },
                code =>
                {
                    Debug.Log("code : " + code);
                    // A 404 gets its own message. Every other failure code shares one message.
                    if (code == 404)
                    {
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_341"));
                    }
                    else
                    {
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_340"));
                    }
                }));
        }
    }

    void Update()
    {
        // Runs every frame so the button follows changes in selection and ownership. The list and
        // the model are rebuilt only on a type change or when firstComeIn is set, which is then
        // cleared.
        ShowEquipBtn();
        if (curEquipType != lastEquipType || firstComeIn)
        {
            lastEquipType = curEquipType;
            firstComeIn = false;
            // The dress tab resets the model to the user's dress. Every other tab resets the bike.
            if (curEquipType == "dress")
            {
                PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
            }
            else
            {
                PlayerControl.player.ChangeBikes(GameController.manager.userInfo);
            }

            ShowItems(curEquipType);
        }
    }
    
    /// <summary>
    /// Clears the selection and all children, then picks fieldEquipDic or outEquipDic by
    /// fieldBtn.isOn. A type missing from that dictionary leaves the list empty.
    /// </summary>
    void ShowItems(string equipType)
    {
        selectedItem = null;
        Dictionary<string, List<EquipInfo>> equipDic = fieldBtn.isOn
            ? GameController.manager.equipMan.fieldEquipDic
            : GameController.manager.equipMan.outEquipDic;
        Util.DeleteChildren(itemParent, 0);
        if (!equipDic.ContainsKey(equipType)) return;

        for (int i = 0; i < equipDic[equipType].Count; i++)
        {
            EquipItem item = Instantiate(itemPrefab, itemParent, false);
            var index = i;
            // Captured for each item, so every click handler previews its own entry.
            EquipInfo info = equipDic[equipType][index];
            item.SetContent(info, equipType, () =>
            {
                OnClickEquipItem(info, equipType);
            });
        }
    }
    
    /// <summary>
    /// Starts from a disabled Equip label on the first background, then overrides it by state.
    /// States 0 and 2 show a price, a challenge label or a level requirement, and they are disabled
    /// for state 2, an unmet level or a missing challenge resource. Other states show Equip or
    /// Equiped.
    /// </summary>
    void ShowEquipBtn()
    {
        Sprite bgSprite = equipBtnBgSprites[0];
        string content = I18N.manager.GetText("Equip");
        bool interactable = false;
        if (selectedItem != null)
        {
            UserDressInfo dressInfo = GameController.manager.userInfo.dressInfo;
            Dictionary<string, sync_messages.UserEquipmentInfo> equipmentDictionary =
                GameController.manager.userInfo.equipmentDict;
            if (selectedItem.equipInfo.state == 0 || selectedItem.equipInfo.state == 2)
            {
                interactable = true;
                int level = GameController.manager.memberShipInfo.CurrentLevelStatus.level;
                if (selectedItem.equipInfo.goldOriginal > 0)
                {
                    // Uses the lower of the discount and original prices. Original 100 with
                    // discount 80 shows 80, and a discount of 120 shows 100.
                    content = (selectedItem.equipInfo.goldDiscount < selectedItem.equipInfo.goldOriginal
                                  ? selectedItem.equipInfo.goldDiscount
                                  : selectedItem.equipInfo.goldOriginal)
                              + I18N.manager.GetText("BLS_978");
                }

                // Later checks write content last, so a challenge label replaces the price and a
                // level requirement replaces both.
                if (selectedItem.equipInfo.challenge != null)
                {
                    content = I18N.manager.GetText("BLS_977"); // 挑战赛
                }

                EquipChallenge equipChallenge = selectedItem.equipInfo.challenge;
                if (equipChallenge != null)
                {
                    // The challenge stays disabled until its competition resource and that
                    // resource's detailSp both exist.
                    if (GameController.manager.compMan.GetResource(equipChallenge.symbol) == null ||
                        GameController.manager.compMan.GetResource(equipChallenge.symbol).detailSp == null)
                        interactable = false;
                }

                if (level < selectedItem.equipInfo.level)
                {
                    interactable = false;
                    content = String.Format(I18N.manager.GetText("BLS_979"), selectedItem.equipInfo.level); //级可兑换
                }

                if (selectedItem.equipInfo.state == 2)
                {
                    interactable = false;
                }
            }
            else
            {
                bool equiped = false;
                if (selectedItem.equipInfo.type != "dress")
                {
                    // The type is used directly as a key, so equipmentDict must hold an entry for
                    // it.
                    equiped = equipmentDictionary[selectedItem.equipInfo.type].eid == selectedItem.equipInfo.eid;
                }
                else
                {
                    equiped = dressInfo != null && dressInfo.eid == selectedItem.equipInfo.eid;
                }

                content = (equiped) ? I18N.manager.GetText("Equiped") : I18N.manager.GetText("Equip");
                interactable = !equiped;

                // Dresses override the result above and always stay clickable. A dress that is
                // worn and visible shows BLS_976 on the second background, and clicking it takes
                // the dress off through OnClickEquipBtn.
                if (selectedItem.equipInfo.type == "dress")
                {
                    interactable = true;
                    if (dressInfo != null && dressInfo.eid == selectedItem.equipInfo.eid &&
                        GameController.manager.userInfo.dressInfo.visible)
                    {
                        content = I18N.manager.GetText("BLS_976");
                        bgSprite = equipBtnBgSprites[1];
                    }
                    else
                    {
                        content = I18N.manager.GetText("Equip");
                    }
                }
            }
        }

        equipBtn.SetInteractable(interactable);
        equipBtn.GetComponent<Image>().sprite = bgSprite;
        equipBtnText.text = content;
    }

    /// <summary>
    /// Hides both describe panels, shows equipDes for bicycles and dressDes for every other type,
    /// then previews the item on the player model.
    /// </summary>
    void OnClickEquipItem(EquipInfo info, string equipType)
    {
        equipDes.gameObject.SetActiveFast(false);
        dressDes.gameObject.SetActiveFast(false);

        EquipDescribe showDes = (equipType == "bicycle") ? equipDes : dressDes;
        showDes.Show(info);


        if (equipType == "dress")
        {
            PlayerControl.player.ChangeDress(info.eid, info.rid, true);
        }
        else
        {
            PlayerControl.player.ChangeGear(info.eid, info.rid, info.type);
        }
    }

    /// <summary>
    /// Loads the normal catalog into outEquipDic, then the track catalog into fieldEquipDic,
    /// waiting for each request in turn through GameController's coroutine runner. Two frames later
    /// it selects the toggles and sets firstComeIn so Update rebuilds the list.
    /// </summary>
    IEnumerator FetchData()
    {
        yield return new WaitForEndOfFrame();

        yield return GameController.manager.StartCoroutine(
            SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/equipment/catalog?scene=normal",
                GameController.manager.serverToken, (data) =>
                {
                    GameController.manager.loadingUI.Hide();
                    GameController.manager.equipMan.PraseEquipData(data, GameController.manager.equipMan.outEquipDic);
                },
                (code) =>
                {
                    GameController.manager.loadingUI.Hide();
                    Debug.LogError("normal data error +" + code);
                }));

        // Shown again between the requests because the first request's callbacks hide it.
        GameController.manager.loadingUI.ShowWithText("");

        yield return GameController.manager.StartCoroutine(
            SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/equipment/catalog?scene=track",
                GameController.manager.serverToken, (data) =>
                {
                    GameController.manager.equipMan.PraseEquipData(data, GameController.manager.equipMan.fieldEquipDic);
                    GameController.manager.loadingUI.Hide();
                },
                (code) =>
                {
                    GameController.manager.loadingUI.Hide();
                    Debug.LogError("track data error +" + code);
                }));

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (equipInfo == null)
        {
            InvokeToggle(outBtn, true);
            InvokeToggle(typeBtns[0], true);
        }
        else
        {
            // Scene "normal" picks the out toggle and any other scene picks the field toggle. A
            // type missing from _equipTypes leaves the type toggles as they were.
            InvokeToggle(equipInfo.scene == "normal" ? outBtn : fieldBtn, true);
            for (int i = 0; i < _equipTypes.Count; i++)
            {
                if (_equipTypes[i] == equipInfo.type)
                {
                    InvokeToggle(typeBtns[i], true);
                    break;
                }
            }
        }

        firstComeIn = true;
    }

    /// <summary>
    /// Setting the opposite value first makes onValueChanged fire with the wanted value even if the
    /// toggle already had it. The first change fires too, with the opposite value.
    /// </summary>
    private static void InvokeToggle(Toggle t, bool value)
    {
        t.isOn = !value;
        t.isOn = value;
    }

    private void OnEnable()
    {
        IndexPageCtrl.Instance.SceneUI.ChangeCameraToEquip();
        GameController.manager.loadingUI.ShowWithText("");
        GameController.manager.StartCoroutine(FetchData());
        moneyText.text = GameController.manager.userInfo.gold.ToString("0");
    }

    /// <summary>
    /// Hides both panels and clears the list, so the page reopens empty until FetchData has run.
    /// </summary>
    private void OnDisable()
    {
        equipDes.gameObject.SetActiveFast(false);
        dressDes.gameObject.SetActiveFast(false);
        Util.DeleteChildren(itemParent, 0);
    }

    #endregion
}
