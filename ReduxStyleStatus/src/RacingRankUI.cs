/*
 * Fills a fixed set of existing RankListItem rows under listParent with match rankings and titles
 * the panel with the selected room's name. Start sets the title once. Until real results arrive,
 * ShowTempRank fills the rows from distance-rank messages. Every 5 seconds UpdateRankItem reads
 * the match rank content, and when it has entries it sets shouldShowRealRank. From then on
 * temporary ranks are ignored, and the rows show up to 10 timed results.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Network;
using virtual_riding;

public class RacingRankUI : MonoBehaviour
{
    public RankListItem itemPrefab;
    public Transform listParent;
    public Text nameText;
    /// <summary>
    /// Set only by UpdateRankItem and read by ShowTempRank; it decides which of the two sources
    /// owns the rows.
    /// </summary>
    bool shouldShowRealRank = false;
	Color priColor = new Color(255 / 255f, 204 / 255f, 51 / 255f);
    /// <summary>
    /// Starting at 5 puts the first rank check about 5 seconds after the panel starts.
    /// </summary>
    float timer = 5f;
    void Start()
    {
        // Used as the title when neither room list has an entry matching the selected room id.
        nameText.text = I18N.manager.GetText("TeamMatch");
        int selectedRoomId = GameController.manager.roomMan.roomId;
        for (int i = 0; i < GameController.manager.roomMan.rooms.Count; ++i)
        {
            if (GameController.manager.roomMan.rooms[i].id == selectedRoomId)
            {
                nameText.text = GameController.manager.roomMan.rooms[i].name;
                break;
            }
        }
        
        // An entry in actRooms with the same id overrides the name taken from rooms.
        for(int i = 0; i < GameController.manager.roomMan.actRooms.Count; ++i)
        {
            if (GameController.manager.roomMan.actRooms[i].rid == selectedRoomId)
            {
                nameText.text = GameController.manager.roomMan.actRooms[i].name;
                break;
            }
        }
    }

    /// <summary>
    /// Checks the rank data every 5 seconds rather than every frame.
    /// </summary>
    void Update()
    {
        timer -= Time.deltaTime;

        if (timer < 0)
        {
            timer = 5f;
            UpdateRankItem();
        }
    }

    void UpdateRankItem()
    {
        // The timer is reset before this call, so when an exception is logged here the next
        // attempt still comes 5 seconds later.
        try
        {

        StageRankWrap rankContent = GameController.manager.stageMan.GetRankContent("match", true);

        // Rows are rebuilt only when the data is marked dirty; the flag is cleared first.
        if(rankContent.isDirty)
        {
            rankContent.isDirty = false;
            // An empty result switches back to temporary distance ranks.
            if(rankContent.count < 1)
            {
                shouldShowRealRank = false;
                return;
            }

            shouldShowRealRank = true;
            int count = 0;
            // With 14 entries and 12 child rows, rows 1 to 10 get entries and rows 11 and 12 are
            // hidden; with fewer than 10 rows, only that many entries are shown.
            int shownCount = Mathf.Min(rankContent.count,10);
            // Inactive children are included so rows hidden earlier can be reused; entries go to
            // rows in the order this call returns them.
            RankListItem[] rankList = listParent.GetComponentsInChildren<RankListItem>(true);
            foreach (RankListItem item in rankList)
            {
                if (count < shownCount)
                {
                    StageRankItem temp = rankContent.items[count];
                    // Entries with no time hide their row but keep their place number.
                    if (temp.secs <= 0)
                    {
                        count++;
                        item.gameObject.SetActive(false);
                        continue;
                    }
                    item.gameObject.SetActive(true);
                    // Places are 1-based: the first entry shows as 1.
                    item.SetContent(count + 1, temp.name, temp.secs, temp.device);
                    if (temp.id == GameController.manager.userInfo.id)
                    {
                        item.SetPriColor();
                    }
                    else
                    {
                        item.ClearPriColor();
                    }

                }
                else
                {
                    item.gameObject.SetActive(false);
                }
                ++count;
            }
        }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
    
    public void ShowTempRank(virtual_riding.MsgMatchDistanceRanksMessage msg)
    {
        // Temporary ranks are ignored once real results are shown.
        if (shouldShowRealRank)
        {
            return;
        }
        int count = 0;
        // Temporary ranks have no cap of 10; every child row gets an entry while the message has
        // ranks left.
        int rankCount = msg.ranks.Count;
        RankListItem[] rankList = listParent.GetComponentsInChildren<RankListItem>(true);
        foreach (RankListItem item in rankList)
        {
            if (count < rankCount)
            {
                MsgMatchDistanceMessage rangItem = msg.ranks[count];
                item.gameObject.SetActive(true);
                sync_messages.UserInfo info;
                string nickname = "--";
                if (GameController.manager.TryGetUser(rangItem.id,out info))
                {
                    nickname = info.nickname;
                }
                else
                {
                    // Unknown riders appear as "--" until their info arrives and a later update
                    // fills it in.
                    NetworkController.manager.RequestUserProfile (new System.Collections.Generic.List<uint> { rangItem.id });
                }
                item.SetDistanceContent(count + 1, nickname, rangItem.distance);
                // The local user's row is highlighted, and every other row has its highlight
                // cleared, so reused rows lose an earlier highlight.
                if (rangItem.id == GameController.manager.userInfo.id)
                {
                    item.SetPriColor();
                }
                else
                {
                    item.ClearPriColor();
                }
            }
            else
            {
                item.gameObject.SetActive(false);
            }
            ++count;
        }
    }
}
