/*
 * Lists the player's titles, shows the selected one's details and lets an unlocked title be
 * equipped. Each enable selects the equipped title in PersonalInfoReducer, requests the title
 * list, parses it into equipMan and refreshes the reducer. While isDirty is set, Update calls
 * CreateItems with the selected tid. CreateItems rebuilds the rows, fills the detail panel,
 * fetches a title's detail when it has none and picks the first title when the selection is not in
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ReduxStyleStatus;
using SmartHTTP;

public class TitlePanelComponent : UIComponent
{
    public TitleItem itemPrefab;
    public Transform content;
    public Text TitleDescText;
    public Text TitleUnlockText;
    public Text TitleNameText;
    public Button equipBtn;
    public Text indicateText;

	public Text unlockNumber;

    Color ActColor = Utils.Util.ColorFromString("#FFDB43");
	Color DisColor = Utils.Util.ColorFromString("#878787");
	Color ActTextColor = Utils.Util.ColorFromString("#000000");

    PersonalInfoReducer reducer;
    bool isInit;
    void Init()
    {
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.PersonalInfoReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
    }
    void Update()
    {
        if (!isDirty) return;
        PersonalInfoStatus status = reducer.GetCurrentStatus();
        CreateItems(status.selected_tid);
    }

    void OnEnable()
    {
        if (!isInit)
        {
            Init();
        }

        // Selecting the equipped title first makes the panel open on it once the list arrives.
        reducer.SelectOneTitle(GameController.manager.userInfo.achievementInfo.tid);
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v1/title", GameController.manager.serverToken, (data) =>
        {
            Debug.Log(data.ToJson());
            GameController.manager.equipMan.ParseAchievementList(data);
            reducer.Refresh();
        }, (code) =>
        {
            Debug.LogError("ERROR WIth CODE: " + code);
        }));
    }
    void CreateItems(string select_tid)
    {
        List<EquipmentItem> data = null;
        // Without a title category nothing is drawn, and the counter keeps its old text.
        if (!GameController.manager.equipMan.equipCat.TryGetValue("title", out data)) return;
        int unlock_count = 0;
        bool find = false;
        Utils.Util.RenderItemList<EquipmentItem, TitleItem>(content, data, itemPrefab, (item,ds, idx) =>
        {
            // Only state 1 rows count as unlocked; in the detail branch below, state 0 is locked
            // and -1 expired.
            if(ds.state == 1) unlock_count++;
            item.SetContent(ds);
            item.SetSelected(ds.tid == select_tid);
            if (ds.tid == select_tid)
            {
                find = true;
				
                EquipmentItem eq = ds;
                TitleNameText.text = eq.name;
                // An empty intro is read as details not yet loaded: the panel shows only the name,
                // the button is disabled, and the title's detail is fetched and parsed before
                // Refresh is called.
                if (eq.intro == string.Empty)
                {
                    TitleDescText.text = string.Empty;
                    TitleUnlockText.text = string.Empty;
                        
                    equipBtn.interactable = false;
                    equipBtn.GetComponent<Image>().color = DisColor;
                    equipBtn.GetComponentInChildren<Text>().color = DisColor;
                    StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v1/title/" + eq.tid, GameController.manager.serverToken, (itemData) =>
                    {
                        GameController.manager.equipMan.ParseOneEquipItem(itemData);
                        reducer.Refresh();
                    }, (code) => 
                    {
                        Debug.Log(code);
                    }));
                }
                else
                {
                    TitleDescText.text = eq.intro;
                    TitleUnlockText.text = string.Empty;
                    // A state outside -1, 0 and 1 leaves indicateText and the button as they were.
                    if (eq.state == -1)
                    {
                        indicateText.text = I18N.manager.GetText("Expired");
                        TitleUnlockText.text = string.Empty;
                        equipBtn.interactable = false;
                        equipBtn.GetComponent<Image>().color = DisColor;
                        equipBtn.GetComponentInChildren<Text>().color = DisColor;
                    }
                    else if (eq.state == 0)
                    {
                        // Each rule line is desc(current/target), with target arg2 unless null or
                        // empty, else arg1; unlike the task panel, every line, the last included,
                        // ends in a newline.
                        string ruleText = string.Empty;
                        foreach (EquipmentRule rule in eq.rules)
                        {
                            if (rule.arg2 == string.Empty || rule.arg2 == null)
                            {
                                ruleText += rule.desc + "(" + rule.current + "/" + rule.arg1.ToString() + ")";
                            }
                            else
                            {
                                ruleText += rule.desc + "(" + rule.current + "/" + rule.arg2 + ")";
                            }
                            ruleText += '\n';
                        }
                        TitleUnlockText.text = ruleText;
                        indicateText.text = I18N.manager.GetText("UnlockRule");
                        equipBtn.interactable = false;
                        equipBtn.GetComponent<Image>().color = DisColor;
                        equipBtn.GetComponentInChildren<Text>().color = DisColor;
                    }
                    else if (eq.state == 1)
                    {
                        indicateText.text = I18N.manager.GetText("Acquired");
                        TitleUnlockText.text = string.Empty;
                        equipBtn.interactable = true;
						equipBtn.GetComponent<Image>().color = ActColor;
						equipBtn.GetComponentInChildren<Text>().color = ActTextColor;
                    }
                    
                    // Copies taken now fix the values the click handler uses, and removing old
                    // listeners first keeps re-renders from stacking handlers on the one button.
                    string __tid = eq.tid;
                    string __rid = eq.rid;
                    string __name = eq.name;
                    equipBtn.onClick.RemoveAllListeners();
                    // Equipping updates the local achievementInfo, publishes the tid through
                    // NetworkController, sets the home page title and refreshes this panel's
                    // reducer.
                    equipBtn.onClick.AddListener(() =>
                    {
                        PersonalInfoStatus ct = reducer.GetCurrentStatus();
                        GameController.manager.userInfo.achievementInfo.tid = __tid;
                        GameController.manager.userInfo.achievementInfo.rid = __rid;
                        GameController.manager.userInfo.achievementInfo.name = __name;
                        NetworkController.manager.PublishAchievenmentChange(__tid);
                        GameStatusManager.Inst().GetReducer<HomePageReducer>().SetTitle(__name);
                        reducer.Refresh();
                    });
                }
            }
        });
        // With no match the first title is selected instead; an empty list selects nothing.
        if (!find)
        {
            if (data.Count > 0)
            {
                reducer.SelectOneTitle(data[0].tid);
            }
        }
        // This check runs after the rows, so for the equipped title it overrides the button state
        // set above and relabels it.
        if (select_tid == GameController.manager.userInfo.achievementInfo.tid)
        {
            equipBtn.interactable = false;
            equipBtn.GetComponent<Image>().color = DisColor;
            equipBtn.GetComponentInChildren<Text>().color = DisColor;
            equipBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Equiped");
        }
        else
        {
            equipBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Equip");
        }
        // Rich text shows unlocked over total, with the slash and total inside a color tag; e.g. 3
        // unlocked of 10 gives 3 then /10.
        unlockNumber.text = unlock_count.ToString() + "<color=#f0f0f07f>/" + data.Count.ToString() + "</color>";
    }
}
