/*
 * Shows the live "match" ranking as a pool of 51 pooled rows and can export it as a CSV text file.
 * Update polls every 5 seconds. UpdateRankItem rebuilds the rows only when the entry count
 * changes: it fills up to 50 rows from the ranking, filtered by the device dropdown, and reserves
 * the 51st row for the player's own entry. OnEnable and OnDropDownValueChanged clear latestcount,
 * containSelf and the scroll flag, so the next poll rebuilds and re-scrolls. showCount,
 * CurrentPlayerIndex and containSelf are written during the rebuild and read by ScrollRectToMiddle
 * afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.UI;

using Newtonsoft.Json;
using DG.Tweening;

public class RacingResultUI : MonoBehaviour
{
    public RacingResultItem prefab;
    public Transform content;
    public Button Exit;
	public Text Title;
	public ScrollRect scrollView;
    private StageRankItem[] tempItem;

    public Dropdown deviceDropDown;
    public Text DropDownText;
    ResultDeviceType currentType = ResultDeviceType.All;
    bool shouldScroll = true;
    /// <summary>
    /// Entry count at the last rebuild; a poll rebuilds only when the count differs from it.
    /// </summary>
    uint latestcount = 0;
    /// <summary>
    /// Filtered position of the player's row, or 9999 when the player sits in the reserved 51st
    /// row.
    /// </summary>
    uint CurrentPlayerIndex = 0;

    private bool containSelf = false;

    float timer = 0.0f;
    /// <summary>
    /// Number of rows counted under the current filter in the latest rebuild.
    /// </summary>
    uint showCount = 0;
    LayoutElement[] layoutElementArr = null;
    uint rankIndex = 0;

    /// <summary>
    /// timer = 0 makes the first Update poll at once. latestcount = 0 forces a rebuild unless the
    /// ranking is empty.
    /// </summary>
    void OnEnable(){
        shouldScroll = true;
        timer = 0;
        latestcount = 0;
        containSelf = false;
    }

    public InfoConfirmAlert alert;
    /// <summary>
    /// Writes every ranking entry, not just the 50 shown rows and ignoring the device filter, as
    /// one CSV line. It then shows the saved path in the alert.
    /// </summary>
    public void saveRecordButtonOnClick()
    {
        StageRankWrap rank = GameController.manager.stageMan.GetRankContent("match", true);
        if (rank.count == 0)
        {
            return;
        }

        List<string> items = new List<string>((int)rank.count);

        int baseSecs = 0;

        if (rank.count > 0)
        {
            // Every time difference is measured from the first entry's secs.
            baseSecs = (int)rank.items[0].secs;
        }

        for (int i = 0; i < rank.count; i++)
        {
            var t = rank.items[i];
            string timeTaken = "--";
            string diffCounted = "--";
            // An entry with secs of zero or below has no time, so both time columns show "--".
            if (t.secs > 0)
            {
                int formattedSecs = (int)t.secs;
                // The divisions are on ints, so the fractions are dropped before the float
                // assignment. For example, 3725 s gives 1, 2 and 5, printed as "01:02:05".
                float hours = formattedSecs / 3600;
                float minutes = (formattedSecs % 3600) / 60;
                float seconds = ((formattedSecs % 3600) % 60);
                timeTaken = hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");

                // The difference puts hours into minutes: with a base of 3600, 3725 gives 125 s,
                // shown as "2:05". A positive difference gets a "+" prefix: "+2:05".
                formattedSecs = (int)t.secs - baseSecs;
                hours = formattedSecs / 3600;
                minutes = (formattedSecs % 3600) / 60;
                seconds = ((formattedSecs % 3600) % 60);
                diffCounted = (hours * 60 + minutes).ToString("0") + ":" + seconds.ToString("00");
                if(formattedSecs > 0)
                {
                    diffCounted = "+" + diffCounted;
                }
            }
            else
            {
                timeTaken = "--";
                diffCounted = "--";
            }

            string wkg = "--";

            // NP divided by W/kg gives kilograms, the weight column of the header. It is left as
            // "--" when WKG is zero or below.
            if (t.WKG > 0)
            {
                wkg = ((float)t.NP / t.WKG).ToString("0");
            }

            // The field order matches the eight columns of head: rank, name, time, difference, NP,
            // W/kg, weight, heart rate.
            string item = (i+1) + "," + 
                          t.name + "," +
                           timeTaken + "," + 
                           diffCounted + "," +
                           t.NP + "," +
                           t.WKG + "," +
                          wkg + "," +
                           t.heartrate;
            items.Add(item);
        }

        string documentpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        // The folder under the user's personal folder is created on first save.
        string directory = Path.Combine(Path.Combine(documentpath, "LanveVia"), "MatchResults");

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        long servertime = NetworkController.manager.GetServerTime(Time.fixedTime);

        System.DateTime turnDate = System.DateTime.Now;

        // The name carries the user id and the local time down to the second, so saves in
        // different seconds get different files.
        string filename = "MatchRecord_" + GameController.manager.userInfo.id.ToString("0") + "_" + turnDate.Year + "-" + turnDate.Month + "-" + turnDate.Day + "-" + turnDate.Hour + "-" + turnDate.Minute + "-" + turnDate.Second + ".txt";

        string path = Path.Combine(directory, filename);
        FileInfo info = new FileInfo(path);

        string head = "排名,昵称,用时,时间差,NP,W/KG,体重,平均心率";

        // A new file is created; an existing one of the same name is truncated. Both branches
        // write the same content.
        if (!info.Exists)
        {
            //创建文件流
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);

            //写入
            sw.WriteLine(head);
            for (int i = 0; i < items.Count; i++)
            {
                sw.WriteLine(items[i]);
            }

            //清理缓存
            sw.Close();
            //关闭文件
            fs.Close();

            alert.ShowWithText(I18N.manager.GetText("MatchResult") + " " + path + " " + I18N.manager.GetText("SaveSuc"));
        }
        else
        {
            //打开文件流
            FileStream fs = new FileStream(path, FileMode.Truncate, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);

            //写入
            sw.WriteLine(head);
            for (int i = 0; i < items.Count; i++)
            {
                sw.WriteLine(items[i]);
            }

            //清理缓存
            sw.Close();
            //关闭文件
            fs.Close();

            alert.ShowWithText(I18N.manager.GetText("MatchResult") + " " + path + " " + I18N.manager.GetText("SaveSuc"));
        }
    }

    void Start()
    {
        DropDownText.text = I18N.manager.GetText("AllDeviceDropDown");
        // Creates the 51-row pool once. The first 11 rows are active with their content hidden, as
        // empty placeholders; the others start inactive.
        for (int i = 0; i < 51; i++)
        {
            RacingResultItem t = GameObject.Instantiate(prefab) as RacingResultItem;
            t.transform.SetParent(content, false);

            if (i < 11)
            {
                t.gameObject.SetActive(true);
                t.GetComponent<RacingResultItem>().HideContent();
            }
            else
            {
                t.gameObject.SetActive(false);
            }
        }

        // Exit only deactivates the panel, so OnEnable resets the state when it reopens.
        Exit.onClick.AddListener(delegate ()
        {
            this.gameObject.SetActive(false);
        });

		// The title defaults to the generic label and is replaced by the current room's name.
		Title.text = I18N.manager.GetText("MatchResult");
		int id = GameController.manager.roomMan.roomId;
		for(int i = 0; i < GameController.manager.roomMan.rooms.Count;i++){
			if(GameController.manager.roomMan.rooms[i].id == id){
				Title.text = GameController.manager.roomMan.rooms[i].name;
				break;
			}
		}

		// The actRooms loop runs after the rooms loop, so a match there overrides the name found
		// in rooms.
		for(int i = 0; i < GameController.manager.roomMan.actRooms.Count;i++){
			if(GameController.manager.roomMan.actRooms[i].rid == id){
				Title.text = GameController.manager.roomMan.actRooms[i].name;
				break;
			}
		}
    }

    void Update()
    {
        // Counts down and polls every 5 seconds. Setting timer to 0 elsewhere makes the next frame
        // poll.
        timer -= Time.deltaTime;
        if (timer < 0)
        {
            timer = 5.0f;
            UpdateRankItem();
        }
    }

    void UpdateRankItem()
    {
        try
        {
            StageRankWrap rank = GameController.manager.stageMan.GetRankContent("match", true);

            uint count = (uint)rank.count;

            // Only a change in the entry count triggers a rebuild; changed times with the same
            // count are not redrawn.
            if (count != latestcount)
            {
                latestcount = count;

                uint i = 0;
                uint index = 0;

                int baseSecs = 0;
                showCount = 0;

                if (count > 0)
                {
                    baseSecs = (int)rank.items[0].secs;
                }

                // Passing true includes inactive rows, so the whole pool is walked in hierarchy
                // order.
                RacingResultItem[] items = content.GetComponentsInChildren<RacingResultItem>(true);

                foreach (RacingResultItem t in items)
                {
                    t.gameObject.SetActive(false);
                    // Slots past the entry count stay as empty placeholders only within the first
                    // 11, keeping a minimum-height list. Later slots stay hidden.
                    if (i >= count)
                    {
                        if (i < 11)
                        {//只有[0, 10]范围内的元素设置为InActive后再Active，便可以立刻刷新成正常布局。
                            t.HideContent();
                            t.gameObject.SetActive(true);
                        }
                        i++;
                        continue;
                    }
                    //[11,end]范围内的元素设置为InActive后再Active，其布局会花几帧时间才从不正常刷新为正常。
                    //所以先设置正常的布局，后续对其里面具体设置时还可再调整布局，保证[11,end]范围内的元素第一帧就是正常的布局。
                    t.ResetToNormal();
                    // Slot 50 is the 51st row. It is never filled from the top 50 entries.
                    if (i == 50)
                    {
                        //第51项为self，使其固定，不从排行榜计算出。
                        for (uint j = i; j < count; j++)
                        {
                            // Searches only entries from index 50 on, so the player appears here
                            // only when ranked outside the top 50.
                            var self = rank.items[j];
                            if (self.id == GameController.manager.userInfo.id)
                            {
                                bool showSelf = ChangeItemActive(t, self);
                                if (showSelf)
                                {
                                    JudgeIfContainsSelf(self);
                                    CurrentPlayerIndex = 9999;
                                    t.SetContent(CurrentPlayerIndex, self.id, self.name, (int)self.secs, (int)self.secs - baseSecs, self.NP, self.WKG, self.heartrate, self.device, self.limit);
                                    t.SetSelf();
                                    t.gameObject.SetActive(true);
                                }
                                break;
                            }
                        }
                        // When present, additionSelf is written to the same reserved row after the
                        // search, so it replaces a player entry found there.
                        if (rank.additionSelf != null)
                        {
                            bool hasUpdated = ChangeItemActive(t, rank.additionSelf);
                            if (hasUpdated)
                            {
                                JudgeIfContainsSelf(rank.additionSelf);
                                CurrentPlayerIndex = 9999;
                                t.SetContent(CurrentPlayerIndex, rank.additionSelf.id, rank.additionSelf.name, (int)rank.additionSelf.secs, (int)rank.additionSelf.secs - baseSecs, rank.additionSelf.NP, rank.additionSelf.WKG, rank.additionSelf.heartrate, rank.additionSelf.device, rank.additionSelf.limit);
                                t.SetSelf();
                                t.gameObject.SetActive(true);
                            }
                        }
                        break;
                    }

                    var item = rank.items[i];

                    rankIndex = 0;
                    // A slot is used up by every entry, even one the filter hides, so non-matching
                    // entries leave inactive gaps. Speed keeps only device 3; Power keeps devices
                    // 1 and 2.
                    switch (currentType)
                    {
                        case ResultDeviceType.All:
                            // showCount counts unlimited entries. Only those with a time (secs not
                            // -1) get it as their rank; the others get 9999. For example,
                            // unlimited 100 s, limited, unlimited -1, then unlimited 120 s give
                            // ranks 1, 9999, 9999 and 3.
                            if (item.limit == 0)
                            {
                                showCount++;
                            }
                           if (item.secs != -1 && item.limit == 0)
                            {
                                rankIndex = showCount;
                            }
                            else
                            {
                                rankIndex = 9999;
                            }
                            t.SetContent(rankIndex, item.id, item.name, (int)item.secs, (int)item.secs - baseSecs, item.NP, item.WKG, item.heartrate, item.device, item.limit);
                            t.gameObject.SetActive(true);
                            break;
                        case ResultDeviceType.Speed:
                            if (item.device == 3)
                            {
                                if (item.limit == 0)
                                {
                                    showCount++;
                                }
                                if (item.secs != -1 && item.limit == 0)
                                {
                                    rankIndex = showCount;
                                }
                                else
                                {
                                    rankIndex = 9999;
                                }
                                t.SetContent(rankIndex, item.id, item.name, (int)item.secs, (int)item.secs - baseSecs, item.NP, item.WKG, item.heartrate, item.device, item.limit);
                                t.gameObject.SetActive(true);
                            }
                            break;
                        case ResultDeviceType.Power:
                            if (item.device == 2 || item.device == 1)
                            {
                                if (item.limit == 0)
                                {
                                    showCount++;
                                }
                                if (item.secs != -1 && item.limit == 0)
                                {
                                    rankIndex = showCount;
                                }
                                else
                                {
                                    rankIndex = 9999;
                                }
                                t.SetContent(rankIndex, item.id, item.name, (int)item.secs, (int)item.secs - baseSecs, item.NP, item.WKG, item.heartrate, item.device, item.limit);
                                t.gameObject.SetActive(true);
                            }
                            break;
                        default: break;
                    }

                    // Only an active row counts as the player's, so a row the filter hides does
                    // not set containSelf.
                    if (item.id == GameController.manager.userInfo.id && t.gameObject.activeSelf == true)
                    {//如果前50中有自己，则此设备类型下自己显示为red中的一项
                        t.SetSelf();
                        CurrentPlayerIndex = showCount;
                        containSelf = true;
                    }
                    i++;
                }
                //限制项调整到列表最后。
                foreach (RacingResultItem t in items)
                {
                    if (t.IsLimit)
                    {
                        t.transform.SetSiblingIndex((int)rank.count);
                    }
                }
                // Scrolling happens only on the first rebuild after enabling or a filter change,
                // so polls later leave the user's scroll position alone.
                if (shouldScroll)
                {
                    ScrollRectToMiddle(rank, count, showCount);
                    shouldScroll = false;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    //是否显示数据，返回结果为true表显示数据，为false表不显示数据仅占位。
    bool ChangeItemActive(RacingResultItem t, StageRankItem i)
    {
        if (i.device == 3 && currentType == ResultDeviceType.Speed)
        {
            t.gameObject.SetActive(true);
            showCount++;
            return true;
        }
        if (i.device == 2 || i.device == 1)
        {
            if (currentType == ResultDeviceType.Power)
            {
                t.gameObject.SetActive(true);
                showCount++;
                return true;
            }
        }
        if (currentType == ResultDeviceType.All)
        {
            t.gameObject.SetActive(true);
            showCount++;
            return true;
        }
        t.gameObject.SetActive(false);
        return false;
    }

    /// <summary>
    /// Sets containSelf from whether the player's entry matches the current filter.
    /// </summary>
    void JudgeIfContainsSelf(StageRankItem t)
    {
        if (currentType == ResultDeviceType.All)
        {
            containSelf = true;
        }
        else if (currentType == ResultDeviceType.Power)
        {
            if (t.device == 1 || t.device == 2)
            {
                containSelf = true;
            }
            else
            {
                containSelf = false;
            }
        }
        else if (currentType == ResultDeviceType.Speed)
        {
            if (t.device == 3)
            {
                containSelf = true;
            }
            else
            {
                containSelf = false;
            }
        }
        else
        {
            containSelf = false;
        }
    }

    void ScrollRectToMiddle(StageRankWrap w, uint count, uint showCount)
    {
        if (currentType != ResultDeviceType.All)
        {
            count = showCount;
        }
        else if (count > 50 && w.additionSelf != null)
        {
            count = 51;
        }
        else if (count > 50 && w.additionSelf == null)
        {
            count = 50;
        }

        // Without the player in view it goes to the top (1). Near the top (index below 6) it also
        // goes to the top, and past showCount - 5 it goes to the bottom (0). Otherwise it goes
        // proportionally: showCount 40 and index 20 give (40-20)/40 = 0.5. Index 9999 goes to the
        // bottom whenever at least five rows were counted.
        if (containSelf)
        {
            if (CurrentPlayerIndex < 6)
                StartCoroutine(ChangeVerticalPos(1));
            else if (CurrentPlayerIndex > showCount - 5)
                StartCoroutine(ChangeVerticalPos(0));
            else if (CurrentPlayerIndex >= 6 && CurrentPlayerIndex <=showCount - 5)
                StartCoroutine(ChangeVerticalPos((showCount - (float)CurrentPlayerIndex) / showCount));
        }
        else
        {
            scrollView.verticalNormalizedPosition = 1f;
        }
    }

    /// <summary>
    /// Applies the position at the end of the frame, after the rows switched during this refresh.
    /// </summary>
    IEnumerator ChangeVerticalPos(float offset)
    {
        yield return new WaitForEndOfFrame();
        scrollView.verticalNormalizedPosition = offset;
    }

    public void OnDropDownValueChanged(int index)
    {
        switch (index)
        {
            case 0:
                currentType = ResultDeviceType.All;
                DropDownText.text = I18N.manager.GetText("AllDeviceDropDown");
                break;
            case 1:
                currentType = ResultDeviceType.Speed;
                DropDownText.text = I18N.manager.GetText("SpeedDeviceDropDown");
                break;
            case 2:
                currentType = ResultDeviceType.Power;
                DropDownText.text = I18N.manager.GetText("PowerDeviceDropDown");
                break;
            default:
                break;
        }
        //Refresh
        timer = 0.0f;
        shouldScroll = true;
        latestcount = 0;
        containSelf = false;
    }
}
