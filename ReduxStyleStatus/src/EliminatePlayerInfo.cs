/*
 * Fills and animates the pre-match panel that lists entrants, and counts down to the match start.
 * Show clears old rows and labels the panel from the combat manager's match name and type. It then
 * builds one row per member, adding gaps between rows for chase races and between the two teams
 * for team matches. Each row's slide-in tween is collected into one sequence, nested behind the
 * whole-panel and top cartoons. Hide plays the end tweens and deactivates the panel after the last
 * one.
 */
using System.Collections.Generic;
using DG.Tweening;
using KartGame.KartBehaviours;
using UnityEngine;
using UnityEngine.UI;

//淘汰赛的展示界面
public class EliminatePlayerInfo : MonoBehaviour {
    public Transform playerInfoContent;
    public MatchPlayerInfoItem infoPrefab;
    public Transform gapPrefab;
    public Text playerPanelNameText;
    public Text playerPanelTypeText;
	public TopCartoon topCartoon;
    public Image bottomImage;
    public Text titleText;
    public Text leftNameText;
    public Text rightNameText;
    public Text timeIndiCat;
    public List<MatchPlayerInfoItem> itemList = new List<MatchPlayerInfoItem>();

    public void UpdateTimeRemaining()
    {
        // The difference is treated as milliseconds and divided by 1000 below to get seconds.
        long begin = GameController.manager.combatMan.rstart;
        long serverTime = NetworkController.manager.GetServerTime(Time.fixedTime);
        long remainTime = begin - serverTime;
        // The division is done on longs, so the fraction is dropped before the float conversion:
        // 2500 gives 2, not 2.5. The value goes negative once the start time has passed.
        float remainSecond = remainTime / 1000;
        //计算秒数
        timeIndiCat.text = I18N.manager.GetText("CombatModeMathBeginAt") + UISceneGameCtrl.SecondToMinuteSecondString(remainSecond);
    }

    /// <summary>
    /// Builds one row per entrant for the current match type, then chains the animations. The top
    /// cartoon plays first, the whole-panel cartoon starts at topCartoon.nextCartoonStartAt, and
    /// the rows slide in one after another. Rows from an earlier call are destroyed first.
    /// </summary>
    public void Show(string title)
    {
        foreach (MatchPlayerInfoItem oldItem in itemList)
        {
            Destroy(oldItem.gameObject);
        }
        itemList.Clear();
        gameObject.SetActive(true);
        playerPanelNameText.text = GameController.manager.combatMan.matchName;
        // Match types outside these three leave the type label with whatever text it already had.
        switch (GameController.manager.combatMan.matchType)
        {
            case CircleMatchType.Elimanate:
                playerPanelTypeText.text = I18N.manager.GetText("Knockout");
                break;
            case CircleMatchType.Chase:
                playerPanelTypeText.text = I18N.manager.GetText("Chaserace");
                break;
            case CircleMatchType.Team:
                playerPanelTypeText.text = I18N.manager.GetText("TeamCombat");
                break;
            default:
                break;
        }

        titleText.text = title;
        leftNameText.text = string.Empty;
        rightNameText.text = string.Empty;
        // Every row's start tween is appended to this sequence, so rows slide in one after another
        // in the order they are built.
        Sequence seq = DOTween.Sequence();

        if (GameController.manager.combatMan.matchType == CircleMatchType.Elimanate)
        {
            // Rows follow the dictionary's enumeration order of members.
            foreach (KeyValuePair<uint, CombatMemberInfo> pair in GameController.manager.combatMan.members)
            {
                uint id = pair.Key;
                MatchPlayerInfoItem item = Instantiate(infoPrefab) as MatchPlayerInfoItem;
                item.transform.SetParent(playerInfoContent, false);
                item.setContent(GameController.manager.combatMan.members[id]);
                itemList.Add(item);
                InCartoon cartoon = item.GetComponent<InCartoon>();
                seq.Append(cartoon.CreateStartTween());
            }
        }
        else if (GameController.manager.combatMan.matchType == CircleMatchType.Chase)
        {
            int count = GameController.manager.combatMan.members.Count;
            for (int i = 0; i < count; ++i)
            {
                uint id = GameController.manager.combatMan.members.Keys.ToList()[i];
                MatchPlayerInfoItem item = Instantiate(infoPrefab) as MatchPlayerInfoItem;
                item.transform.SetParent(playerInfoContent, false);
                item.setContent(GameController.manager.combatMan.members[id]);
                itemList.Add(item);
                InCartoon cartoon = item.GetComponent<InCartoon>();
                seq.Append(cartoon.CreateStartTween());

                // A gap of height 16 goes between rows but not after the last one: three members
                // give row, gap, row, gap, row.
                if (i != count - 1)
                {
                    Transform gap = Instantiate(gapPrefab) as Transform;
                    gap.transform.SetParent(playerInfoContent, false);
                    gap.GetComponent<LayoutElement>().preferredHeight = 16;
                }
            }
        }
        else if (GameController.manager.combatMan.matchType == CircleMatchType.Team)
        {
            CircleMatchTeamInfo info1 = null;
            CircleMatchTeamInfo info2 = null;
            // Only the teams whose ids are teamIdList[0] and teamIdList[1] are picked up, and any
            // other team is ignored. Both must be found, since info1 and info2 are dereferenced
            // below.
            foreach (KeyValuePair<int, CircleMatchTeamInfo> pair in GameController.manager.combatMan.teamInfos)
            {
                int teamId = pair.Key;
                if (teamId == GameController.manager.combatMan.teamIdList[0])
                {
                    info1 = GameController.manager.combatMan.teamInfos[teamId];
                }
                else if (teamId == GameController.manager.combatMan.teamIdList[1])
                {
                    info2 = GameController.manager.combatMan.teamInfos[teamId];
                }
            }

            int count = info1.players.Count;
            for (int i = 0; i < count; ++i)
            {
                CombatMemberInfo memberInfo = null;
                // Player ids with no entry in members get no row and no tween.
                if (GameController.manager.combatMan.members.TryGetValue(info1.players[i], out memberInfo))
                {
                    MatchPlayerInfoItem item = Instantiate(infoPrefab) as MatchPlayerInfoItem;
                    item.transform.SetParent(playerInfoContent, false);
                    item.setContent(memberInfo);
                    itemList.Add(item);
                    InCartoon cartoon = item.GetComponent<InCartoon>();
                    seq.Append(cartoon.CreateStartTween());
                }
            }

            // A single gap, at the prefab's own height, separates the first team's rows from the
            // second's.
            Transform space = Instantiate(gapPrefab) as Transform;
            space.transform.SetParent(playerInfoContent, false);

            int count2 = info2.players.Count;
            for (int i = 0; i < count2; ++i)
            {
                CombatMemberInfo memberInfo = null;
                if (GameController.manager.combatMan.members.TryGetValue(info2.players[i], out memberInfo))
                {
                    MatchPlayerInfoItem item = Instantiate(infoPrefab) as MatchPlayerInfoItem;
                    item.transform.SetParent(playerInfoContent, false);
                    item.setContent(memberInfo);
                    itemList.Add(item);
                    InCartoon cartoon = item.GetComponent<InCartoon>();
                    seq.Append(cartoon.CreateStartTween());
                }
            }

            // The side labels are fixed strings set only for team matches; the other match types
            // leave them empty from above.
            leftNameText.text = "Team1";
            rightNameText.text = "Team2";
        }

        Sequence seq2 = topCartoon.CreateStartTween();
        Sequence seq3 = GetComponent<WholeCartoon>().CreateStartTween();

        // Nesting seq into seq3, and seq3 into seq2, puts all three under seq2's control. The rows
        // therefore wait for the whole-panel cartoon, which waits nextCartoonStartAt into the top
        // cartoon.
        seq3.Append(seq);
        seq2.Insert(topCartoon.nextCartoonStartAt, seq3);

        // Sets the countdown label at once so it is not stale before the first Update.
        UpdateTimeRemaining();
    }


    void Update()
    {
        // Refreshes the countdown every frame while the panel is active.
        UpdateTimeRemaining();
    }


    public void Hide()
    {
        Sequence seq = DOTween.Sequence();

        if (itemList.Count > 0)
        {
            // Rows leave in reverse order, last built first, and each end tween waits for the one
            // before.
            for (int i = itemList.Count - 1; i >= 0; i--)
            {
                seq.Append(itemList[i].GetComponent<InCartoon>().CreateEndTween());
            }
        }

        seq.Append(GetComponent<WholeCartoon>().CreateEndTween());

        // Deactivation is the last step of the sequence, after the rows and the panel have
        // animated out. The rows are not destroyed here but by the next Show.
        seq.AppendCallback(() =>
        {
            this.gameObject.SetActive(false);
        });
    }
}
