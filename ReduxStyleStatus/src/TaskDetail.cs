/*
 * Shows the detail panel for one task: its name, intro, time window, progress on each rule, reward
 * icons and a claim button styled by the task state. RenderWithTaskItem fills the panel from a
 * TaskItemDetail that ParseOneItem has completed, keeps it in current and reports its tid to
 * TaskReducer. Clear empties current and hides the panel. The claim handler wired in Start reads
 * current, so a task has to be rendered first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SmartHTTP;
using DG.Tweening;
using ReduxStyleStatus;

using System.Text;
using LitJson;
public class TaskDetail : MonoBehaviour
{
    public Text nameText;
    public Text desText;
    public Text ruleText;
    public Text timeText;
    public Transform equipContent;
    public CanvasGroup cg;
    public TaskItemDetail current;

	public GameObject goldGo;
	public GameObject expGo;

    public Button finishBtn;

	private Color ActColor = Utils.Util.ColorFromString("#FFDB43");
	private Color DisColor = Utils.Util.ColorFromString("#878787");

	public TaskEquipItem itemPrefab;

	// Use this for initialization
	void Start ()
    {
        // Claiming sends an empty JSON object as the body; on success the claimed task's reward is
        // added locally, even if another task is shown by then, then the task's category is
        // reloaded and the first remaining task (or 0 when none remain) is selected.
        finishBtn.onClick.AddListener(() =>{
			TaskItemDetail claimed = current;
			StringBuilder sb = new StringBuilder();
			JsonWriter jw = new JsonWriter(sb);
			jw.WriteObjectStart();
			jw.WriteObjectEnd();
			byte[] b = Encoding.UTF8.GetBytes(sb.ToString());

			StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/task/" + current.tid, GameController.manager.serverToken, b, (data) =>
				{
					ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().AddAward(claimed.award.experice,claimed.award.gold);
					// The tid leaves itemDict right away, so if the reload below fails, lookups by
					// tid no longer return the claimed task even though its category list still
					// holds it.
					GameController.manager.taskMan.itemDict.Remove(claimed.tid);
					StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/task/" + TaskComponent.currentType, GameController.manager.serverToken, (data2) =>
						{
							Debug.Log(data2.ToJson());
							GameController.manager.taskMan.ParseTaskCat(data2, TaskComponent.currentType);
							// ParseTaskCat has just added an entry for this category, so the
							// lookup finds it; the list is in response order.
							if (GameController.manager.taskMan.dict[TaskComponent.currentType].Count > 0)
							{
								ReduxStyleStatus.GameStatusManager.Inst().GetReducer<TaskReducer>().SelectTask(GameController.manager.taskMan.dict[TaskComponent.currentType][0].tid);
							}
							else
							{
								ReduxStyleStatus.GameStatusManager.Inst().GetReducer<TaskReducer>().SelectTask(0);
							}
						}, (code) =>
							{
								Debug.Log(code);
							}));
				}, (code) =>
					{
						Debug.Log(code);
					}));

		});
	}

    public void Clear(bool noTask = false)
    {
        current = null;
        Utils.Util.SetCanvasGroupState(false, cg);
    }
    
    public void RenderWithTaskItem(TaskItemDetail item)
    {
        this.current = item;
        nameText.text = item.name;
        desText.text = item.intro;

		// The time window comes from the first rule only, so ruleList must hold at least one
		// entry; both ends use the pattern yyyy/MM/dd HH:mm:ss, joined by a hyphen.
		timeText.text = Utils.Util.TimeStampToTimeStr(item.ruleList[0].start_at,"yyyy/MM/dd HH:mm:ss") + "-" + Utils.Util.TimeStampToTimeStr(item.ruleList[0].end_at,"yyyy/MM/dd HH:mm:ss");

		string ruleStr = string.Empty;
        // Each rule becomes desc(current/target), where target is arg2 unless it is null or empty,
        // else arg1; e.g. desc Win, current 2, arg1 5 and arg2 null give Win(2/5). Lines are
        // joined with newlines, none after the last.
        for (int i = 0; i < item.ruleList.Count; i ++)
        {
            TaskRule rule = item.ruleList[i];
            if (rule.arg2 == string.Empty || rule.arg2 == null)
            {
				ruleStr += rule.desc + "(" + rule.current + "/" + rule.arg1.ToString() + ")";
            }
            else
            {
				ruleStr += rule.desc + "(" + rule.current + "/" + rule.arg2 + ")";
            }
            if (i != item.ruleList.Count - 1)
            {
				ruleStr += "\n";
            }
        }
        ruleText.text = ruleStr;

        // Rewards are rebuilt under equipContent on every render: equipment icons first, then
        // experience, then gold, with a zero amount skipped.
        Utils.Util.DeleteChildren(equipContent, 0);

        if (item.award.equipList.Count > 0)
        {
            for (int i = 0; i < item.award.equipList.Count; i ++)
            {
                TaskEquipItem eq = Instantiate(itemPrefab) as TaskEquipItem;
                eq.SetContent(item.award.equipList[i].rid);
                eq.transform.SetParent(equipContent, false);
            }
        }

        if (item.award.experice != 0)
        {
            // The clone is activated and labelled x plus the amount, e.g. x50.
            GameObject exp = Instantiate(expGo) as GameObject;
            exp.gameObject.SetActive(true);
            exp.transform.SetParent(equipContent, false);
            exp.GetComponentInChildren<Text>().text = "x" + item.award.experice;
        }

        if (item.award.gold != 0)
        {
            GameObject gold = Instantiate(goldGo) as GameObject;
            gold.gameObject.SetActive(true);
            gold.transform.SetParent(equipContent, false);
            gold.GetComponentInChildren<Text>().text = "x" + item.award.gold;
        }
		// Only states 0 and 1 restyle the claim button; any other state leaves it as the previous
		// render set it.
		if(item.state == 0){
			finishBtn.interactable = false;
			finishBtn.GetComponent<Image>().color = DisColor;
			finishBtn.GetComponentInChildren<Text>().color = DisColor;
		}else if(item.state == 1){
			finishBtn.interactable = true;
			finishBtn.GetComponent<Image>().color = ActColor;
			finishBtn.GetComponentInChildren<Text>().color = Color.black;
		}
        Utils.Util.SetCanvasGroupState(true, cg);
        ReduxStyleStatus.GameStatusManager.Inst().GetReducer<TaskReducer>().SelectTask(current.tid);
    }
}
