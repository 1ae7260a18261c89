/*
 * Runs the gear screen. It fetches the equipment catalogue, lists one category's items under
 * content, previews the selected item on the bike, and lets the player equip, buy or revert gear.
 * OnEnable records what is equipped in each category and, when a gear camera is set, takes over
 * the player view; OnDisable hands it back. The fetch callback parses the catalogue and builds
 * category 0, and each category switch rebuilds the list through CreateItems. Category indices are
 * shared by types_string, equiped_ids, equipTypes, imageList and EquipmentType, because the code
 * casts freely between them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System;
using SmartHTTP;
using System.Text;
using Shortcut;
using ReduxStyleStatus;

public class EquipmentController : MonoBehaviour, IShortcutHandler
{
    public static bool firstIn = true;
	public Text equipNameText, equipCountText, equipDesText, unlockRoleText, timeRemainText, goldText;
    public Transform content;
    /// <summary>
    /// The item being previewed. It is static, so it persists across enables and instances. Update
    /// puts it on the bike each frame and hides the detail panel while it is null.
    /// </summary>
    public static EquipItem selectedItem;

    public EquipItem prefab;

    public GameObject timeBg;

    public List<Image> imageList;

    public GameObject detailPanel;

    private EquipmentType currentType = EquipmentType.Shoe;
    Color selectItemColor = Utils.Util.ColorFromString("#08bc84");
    Color nonSelectItemColor = Utils.Util.ColorFromString("#ffffff");

    //equip btn
    public Sprite btnActBg, btnDisableBg;
    public Button gearBtn;
	public Text gearBtnText;
    Color useEquipBtnActColor = Utils.Util.ColorFromString("#ffd843");
    Color btnDisableColor = Utils.Util.ColorFromString("#c8c8c8");

    //restore btn
    public Button restoreBtn;
    public Text restoreBtnText;
    Color restoreBtnActColor = Utils.Util.ColorFromString("#08bc84");
    Color btnTextActColor = Utils.Util.ColorFromString("#1e160e");
    Color btnTextDisColor = Utils.Util.ColorFromString("#c8c8c8");

    //unlock btn
	public Button unlockBtn;

    public Text indicateText;

    //show detail button
    public Button showDetailButton;
    public GameObject detailGo;

    public Camera gearCamera;

    public RolePlayerControl rolePlayerController;

    /// <summary>
    /// Keys for equipmentDict, equipCat and GetAccessory. Their order must match EquipmentType's
    /// numbering.
    /// </summary>
    private string[] types_string = {"shoes","glove","glasses","frame","wheelGroup","jerseys","helmet"};
    /// <summary>
    /// Equipped id for each category. It is filled from the bike's user info on enable and updated
    /// on equip; the reset methods put these ids back on the bike.
    /// </summary>
    public string[] equiped_ids = new string[]{ string.Empty
        ,string.Empty
        ,string.Empty
        ,string.Empty
        ,string.Empty
        ,string.Empty
        ,string.Empty };

    /// <summary>
    /// Localization keys for the category title, in the same order as types_string.
    /// </summary>
    string[] equipTypes = new string[]{
        "Shoe",
        "Glove",
        "Glass",
        "Frame",
        "Wheel",
        "Cloth",
        "Helmet"
    };

    //return btn
    public Button backBtn;

    /// <summary>
    /// Uses the role player's bike when rolePlayerController is set, and otherwise the riding
    /// player.
    /// </summary>
    MBike Bike{
        get{
            if (rolePlayerController) {
                return rolePlayerController.bike.selfBike;
            }
            return BikeManager.manager.GetPlayer ();
        }
    }

    /// <summary>
    /// Shows the loader and GETs the catalogue. If the request fails, or if parsing or building the
    /// list throws, a retry dialog calls this method again. Cancelling after a parse error leaves
    /// the screen open; cancelling after an HTTP error leaves the screen like the back button.
    /// </summary>
    void FetchEquipmentList()
    {
		GameController.manager.loadingUI.ShowWithText("");
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/equipment", GameController.manager.serverToken,
            (JsonData data) =>
            {
                Debug.Log("Equip Data : " + data.ToJson());
				GameController.manager.loadingUI.Hide();
                try
                {
                    GameController.manager.equipMan.ParseEquipmentList(data);
                    // Forced so category 0 is rebuilt from the new catalogue even when it is
                    // already the current category.
                    EquipButtonOnClick(0, true);
                }
                catch (Exception)
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("FetchDataFailedRetry"), ()=>
					{
						FetchEquipmentList();
					}, ()=>{return;});
                }
            },
            (long code) =>
            {
				GameController.manager.loadingUI.Hide();
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("FetchDataFailedRetry"), ()=>
				{
					FetchEquipmentList();
				}, ()=>
				{
                    backBtn.onClick.Invoke();
				});
            }));
    }

    void OnEnable()
    {
        // Registers as the shortcut handler so Esc reaches EscKeyOnClick.
        ShortcutKeyCenter.center.currentInterface = this;
        FetchEquipmentList();
        firstIn = true;
        for(int i = 0; i < types_string.Length; i++)
        {
            // Snapshot of what is worn now, which back and restore return to.
            equiped_ids[i] = Bike.userInfo.equipmentDict[types_string[i]].eid;
        }

        // Only when a gear camera is assigned does the screen take over the view. It moves the
        // player to the RealMap layer, hides the name tag and riding cameras, pauses cloth
        // updates, blocks riding input and hides the real-map UI.
        if (gearCamera != null)
        {
            gearCamera.gameObject.SetActive(true);
            BikeManager.ChangeLayerRecursively(BikeManager.manager.GetPlayer().transform, "RealMap");
            BikeManager.manager.GetPlayer().theNameTag.SetShowStatus(false);
            BikeManager.manager.cameraGroup.gameObject.SetActiveFast (false);
            BikeManager.manager.GetPlayer().style.DisableWinClothUpdate();
            GameController.manager.disableRidingInput = true;

            if (BikeManager.manager.realMapMan != null)
            {
                BikeManager.manager.realMapMan.ctrl.theUI.alpha = 0.0f;
                BikeManager.manager.realMapMan.ctrl.theUI.interactable = false;
                BikeManager.manager.realMapMan.ctrl.theUI.blocksRaycasts = false;
            }
        }
    }

    void OnDisable()
    {
        // Undoes each step of OnEnable's takeover, so a change to one needs its counterpart in the
        // other.
        if (gearCamera != null)
        {
            gearCamera.gameObject.SetActive(false);
            BikeManager.manager.cameraGroup.gameObject.SetActiveFast (true);
            BikeManager.ChangeLayerRecursively(BikeManager.manager.GetPlayer().transform, "Bikes");
            BikeManager.manager.GetPlayer().theNameTag.SetShowStatus(true);
            BikeManager.manager.GetPlayer().style.EnableWinClothUpdate();
            GameController.manager.disableRidingInput = false;

            if (BikeManager.manager.realMapMan != null)
            {
                BikeManager.manager.realMapMan.ctrl.theUI.alpha = 1f;
                BikeManager.manager.realMapMan.ctrl.theUI.interactable = true;
                BikeManager.manager.realMapMan.ctrl.theUI.blocksRaycasts = true;
            }
        }
    }

    void Start()
    {
        gearBtn.onClick.AddListener(UseEquipButtonOnClick);

        showDetailButton.onClick.AddListener(()=>{

            // The state is read before toggling: hiding the detail turns the button 180 degrees,
            // and showing it turns the button back to 0.
            if(detailGo.activeSelf)
            {
                showDetailButton.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 180.0f));
            }
            else
            {
                showDetailButton.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
            }

            detailGo.SetActive(!detailGo.activeSelf);
        });



        restoreBtn.onClick.AddListener(RestoreEquipment);

        unlockBtn.onClick.AddListener(() => {
            // These four ids open an external web page instead of making a gold purchase.
            if(selectedItem.theItem.eid == "E005300" || selectedItem.theItem.eid == "E006300" || selectedItem.theItem.eid == "E015300" || selectedItem.theItem.eid == "E016300")
            {
                Application.OpenURL("http://promo.example/activity/new_year");
                return;
            }

            // The request body is the JSON object with eid and type "gold", sent as UTF-8 bytes.
            StringBuilder stringBuilder = new StringBuilder();
            JsonWriter writer = new JsonWriter(stringBuilder);

            writer.WriteObjectStart();

            writer.WritePropertyName("eid");
            writer.Write(selectedItem.theItem.eid);

            writer.WritePropertyName("type");
            writer.Write("gold");
            writer.WriteObjectEnd();

            byte[] dataBytes = UTF8Encoding.UTF8.GetBytes(stringBuilder.ToString());

		    StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/equipment/buy", GameController.manager.serverToken, dataBytes,
				(JsonData data) =>
				{
                    Debug.Log(data.ToJson());
                    // On success, the item is marked acquired (state 1), its cell is redrawn, and
                    // its gold price is deducted through AddAward with a negative amount.
                    selectedItem.theItem.state = 1;
                    selectedItem.SetContent(selectedItem.theItem, types_string[(int)currentType]);

                    GameStatusManager.Inst().GetReducer<HomePageReducer>().AddAward(0, -selectedItem.theItem.gold);
				}, 
                (long code) => {
                    Debug.Log(code); 
                    // Only 403, 404 and 422 get a message; other failure codes are only logged.
                    if (code == 403) {
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("CannotBuy"));
                    }
                    else if (code == 404) {
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("EquipNotExist"));
                    }
                    else if (code == 422) {
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("InputError"));
                    }
                }));
        });

        // Every category is reset to its recorded id before hiding, so an unequipped preview does
        // not stay on the bike. The screen returns to the riding UI when a gear camera is set, and
        // to the home page otherwise.
        backBtn.onClick.AddListener(() => {
            ResetEquipments();
            gameObject.SetActive(false);
            if(gearCamera != null)
            {
                BikeManager.manager.uiCtrl.ShowCanvasGroupForUI();
            }
            else
            {
                GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowHomePage();
            }
        });
    }

    public void EquipButtonOnClick(int type)
    {
        EquipButtonOnClick(type, false);
    }

    /// <summary>
    /// A click on the current category is ignored unless forced. type must be a valid index into
    /// equipTypes (0–6).
    /// </summary>
    public void EquipButtonOnClick(int type, bool force)
    {
        if (type == (int)currentType && !force)
        {
            return;
        }
        EquipmentType equipType = (EquipmentType)type;

        currentType = equipType;
		CreateItems();

		equipNameText.text = I18N.manager.GetText(equipTypes[type]);
    }

    /// <summary>
    /// ResetEquipments leaves currentType on the last category and clears the selection, so the
    /// current category is saved first and restored afterwards. The cell wearing the recorded id is
    /// then selected again for Update to preview. If no cell matches, selectedItem stays null and
    /// the detail panel hides.
    /// </summary>
    private void RestoreEquipment()
    {
        int currentTypeInt = (int)currentType;
        ResetEquipments();
        currentType = (EquipmentType)currentTypeInt;
        string equipedId = equiped_ids[currentTypeInt];

        EquipItem[] items = content.GetComponentsInChildren<EquipItem>();
        foreach (EquipItem item in items)
        {
            if (item.theItem.eid == equipedId)
            {
                selectedItem = item;
                break;
            }
        }
    }

    /// <summary>
    /// Puts the recorded id for currentType back on the bike. Accessories go through GetAccessory,
    /// and Cloth goes through the current cloth material. The selection is then cleared.
    /// </summary>
    private void ResetEquipment()
    {
        int type = (int)currentType;
        string theEquippedGearID = equiped_ids[type];

        if(currentType != EquipmentType.Cloth)
        {
            AccessoryChanger gearController = Bike.style.GetAccessory(types_string[type]);
            gearController.SetGear(theEquippedGearID);
        }
        else
        {
            ClothMaterialChanger clothChanger = Bike.style.currentClothM;
            clothChanger.SetCloth(theEquippedGearID);
        }
        selectedItem = null;
    }

    /// <summary>
    /// As a side effect, currentType ends on the last index (6), so callers must restore it
    /// themselves.
    /// </summary>
    private void ResetEquipments()
    {
        for (var i = 0; i < this.types_string.Length; ++i) {
            this.currentType = (EquipmentType)i;
            this.ResetEquipment ();
        }
    }

    public void UseEquipButtonOnClick()
    {
        // Reads the id the bike is wearing now, which Update keeps equal to the selection. It
        // looks that id up in the catalogue, records it as equipped, reports it through UseEquip,
        // and copies its rid and eid into the bike's equipment dictionary.
        int type = (int)currentType;
        string typeString = types_string[type];

        EquipmentItem item;

        if(currentType != EquipmentType.Cloth)
        {
            AccessoryChanger gearController = Bike.style.GetAccessory(typeString);
            // The third argument is true when userInfo.sex is 0.
            item = GameController.manager.equipMan.GetItem(gearController.gearID, typeString, GameController.manager.userInfo.sex == 0);
        }
        else
        {
            ClothMaterialChanger clothChanger = Bike.style.currentClothM;
            item = GameController.manager.equipMan.GetItem(clothChanger.clothId, typeString, GameController.manager.userInfo.sex == 0);
        }
        

        equiped_ids[type] = item.eid;

        NetworkController.manager.UseEquip(typeString, item.eid);

        Bike.userInfo.equipmentDict[typeString].rid = item.rid;
        Bike.userInfo.equipmentDict[typeString].eid = item.eid;

        GameController.manager.ShowWarningAlert(I18N.manager.GetText("GearChangeSuccessed"));
    }

    // Update is called once per frame
    public void Update()
    {
        // Highlights the tab for currentType, assigning a color only when it differs.
        for (int i = 0; i < imageList.Count; i++)
        {
            if (i == (int)currentType)
            {
                if (imageList[i].color != selectItemColor)
                    imageList[i].color = selectItemColor;
            }
            else
            {
                if (imageList[i].color != nonSelectItemColor)
                    imageList[i].color = nonSelectItemColor;
            }
        }

        goldText.text = GameController.manager.userInfo.gold.ToString();

        // While an item is selected, the bike wears it every frame. The ids are compared first, so
        // SetGear or SetCloth runs only on a change.
        if (selectedItem != null)
        {
            detailPanel.SetActiveFast(true);

            string selectedEid = selectedItem.theItem.eid;
            if (currentType != EquipmentType.Cloth)
            {
                int type = (int)currentType;
                AccessoryChanger gearController = Bike.style.GetAccessory(types_string[type]);
                if (gearController.gearID != selectedEid)
                    gearController.SetGear(selectedEid);
            }
            else
            {
                ClothMaterialChanger clothChanger = Bike.style.currentClothM;
                if (clothChanger.clothId != selectedEid)
                    clothChanger.SetCloth(selectedEid);
            }

            int index = selectedItem.transform.GetSiblingIndex();
            int count = content.childCount;


            // Position label: the third child of 12 reads "3/12".
            equipCountText.text = (index + 1).ToString() + "/" + count.ToString();

            int ct = (int)currentType;
            string equipedId = equiped_ids[ct];
            //equipped selected item or state not acquired
            if (selectedItem.theItem.state != 1 || equipedId == selectedItem.theItem.eid)
            {
                gearBtn.interactable = false;
                Image gearBtnImage = gearBtn.GetComponent<Image>();
                gearBtnImage.color = btnDisableColor;
                gearBtnImage.sprite = btnDisableBg;
                gearBtnText.color = btnTextDisColor;
            }
            else
            {
                gearBtn.interactable = true;
                Image gearBtnImage = gearBtn.GetComponent<Image>();
                gearBtnImage.color = useEquipBtnActColor;
                gearBtnImage.sprite = btnActBg;
                gearBtnText.color = btnTextActColor;
            }

            equipDesText.text = selectedItem.theItem.intro;

			//Expired
			if (selectedItem.theItem.state == -1) {
				indicateText.text = I18N.manager.GetText ("Expired");
                unlockRoleText.text = string.Empty;
			} 
			//UnlockRule
			else if (selectedItem.theItem.state == 0) {
                string tmpUnlockRuleStr = string.Empty;
                foreach(EquipmentRule rule in selectedItem.theItem.rules)
                {
                    // The target is arg2 when it is set, and arg1 otherwise. For current 3 and
                    // arg1 "10", this gives desc followed by "(3/10)".
                    if (rule.arg2 == string.Empty || rule.arg2 == null)
                    {
                        tmpUnlockRuleStr = rule.desc + "(" + rule.current + "/" + rule.arg1 + ")";
                    }
                    else
                    {
                        tmpUnlockRuleStr = rule.desc + "(" + rule.current + "/" + rule.arg2 + ")";
                    }
                    tmpUnlockRuleStr += '\n';
                }
				unlockRoleText.text = tmpUnlockRuleStr;
				indicateText.text = I18N.manager.GetText("UnlockRule");
			} else if (selectedItem.theItem.state == 1) {
                //Acquired
                indicateText.text = I18N.manager.GetText ("Acquired");
                unlockRoleText.text = string.Empty;

                if (selectedItem.theItem.expire <= 0)
                {
                    timeBg.SetActive(false);
                    timeRemainText.text =  string.Empty;
                }
                else
                {
                    timeBg.SetActive(true);
                    // expire is read as hours: 50 gives floor(50/24) = 2 days and 50 % 24 = 2
                    // hours.
                    timeRemainText.text = I18N.manager.GetText ("Remain") + " " + Mathf.Floor(selectedItem.theItem.expire / 24).ToString("0") + " " +
                    I18N.manager.GetText ("Day") + " " + (selectedItem.theItem.expire % 24).ToString("0") + " " + I18N.manager.GetText ("Hour");
                }
			}

            // Shown for items not yet acquired that have a nonzero gold price. The four web-page
            // ids below also show it when the price is zero, unless already acquired.
            unlockBtn.gameObject.SetActiveFast(selectedItem.theItem.state != 1 && selectedItem.theItem.gold != 0);

            if (selectedItem.theItem.eid == "E005300" || selectedItem.theItem.eid == "E006300" || selectedItem.theItem.eid == "E015300" || selectedItem.theItem.eid == "E016300")
            {
                if (selectedItem.theItem.state != 1)
                {
                    unlockBtn.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            detailPanel.SetActiveFast(false);
        }
    }

    /// <summary>
    /// Gathers the old cells first and then destroys them. Destroy takes effect only at the end of
    /// the frame, so DetachChildren empties content at once, and childCount and
    /// GetComponentsInChildren no longer see the dying cells. It then creates one cell per
    /// catalogue entry of currentType.
    /// </summary>
    private void CreateItems()
    {
        EquipmentType type = currentType;
        var removedChildren = new List<UnityEngine.Transform>{};
        foreach(Transform child in this.content) {
            removedChildren.Add (child);
        }
        removedChildren.ForEach ((t) => {
            GameObject.Destroy(t.gameObject);
        });
        content.DetachChildren();

        selectedItem = null;

		int type_num = (int)type;

		// The catalogue must already be parsed into equipCat for this key.
		List<EquipmentItem> equipList = GameController.manager.equipMan.equipCat[types_string[type_num]];
        string equippedId = string.Empty;

        if (type != EquipmentType.Cloth)
        {
            AccessoryChanger gearChagerController = Bike.style.GetAccessory(types_string[type_num]);
            equippedId = gearChagerController.gearID;
        }
        else
        {
            ClothMaterialChanger clothChanger = Bike.style.currentClothM;
            equippedId = clothChanger.clothId;
        }

		foreach(EquipmentItem item in equipList)
		{
            EquipItem equipItem = Instantiate(prefab);
			equipItem.SetContent(item, types_string[type_num]);
            equipItem.transform.SetParent(content, false);

            // A cell matches the worn id by eid, or by tid when eid is empty. If several match,
            // the last one is selected.
            if(item.eid != string.Empty)
            {
                if(equippedId == item.eid)
                {
                    selectedItem = equipItem;
                }
            }
            else if(item.tid != string.Empty)
            {
                if(equippedId == item.tid)
                {
                    selectedItem = equipItem;
                }
            }
		}
    }

    /// <summary>
    /// Esc acts as the back button; the other shortcut keys do nothing on this screen.
    /// </summary>
    void IShortcutHandler.EscKeyOnClick()
    {
        backBtn.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick()
    {
        
    }

    void IShortcutHandler.EnterKeyOnClick()
    {
        
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
        
    }
}
