/*
 * Turns a ranking JSON array into two ordered linked lists and an optional extra entry for the
 * local rider, stored together as one MatchRankAllInfo in rankInfo. SetRankContent reads each row
 * and keeps ranks 1 to 100 as full entries. It passes each of these through FindPosition, which
 * appends rows with a nonzero limit to a separate list and inserts the rest in rank order. A row
 * ranked above 100 becomes additionSelf, named from the local user's profile. When the match is
 * closed but not completed, a GetSelfInfo snapshot of the local rider is placed too.
 */
using System.Collections.Generic;
using LitJson;
using sync_messages;
using UnityEngine;

public class MatchRankInfo {
	public int rank;
    public double secs;
    public string name;
    public uint id;
    public uint device;
    public uint NP;
    public float WKG;
    public uint heartrate;
    public uint limit;
    public string ability;
}
/// <summary>
/// Snapshot built by SetRankContent. Each call replaces the previous instance with a new one that
/// starts with isDirty true.
/// </summary>
public class MatchRankAllInfo {
    public LinkedList<MatchRankInfo> items;
    public LinkedList<MatchRankInfo> limitItems;
    public bool isDirty;
    public MatchRankInfo additionSelf;

    public MatchRankAllInfo(LinkedList<MatchRankInfo> items, LinkedList<MatchRankInfo> limitItems,MatchRankInfo additionSelf) {
        this.items = items;
        this.limitItems = limitItems;
        this.isDirty = true;
        this.additionSelf = additionSelf;
    }
}

public class MatchRankMan {
    public MatchRankAllInfo rankInfo;

    public void SetRankContent(JsonData data){
        Debug.Log(data.ToJson());
        var linkedList = new LinkedList<MatchRankInfo> ();
        var limitLinkedList = new LinkedList<MatchRankInfo>();
        MatchRankInfo additionSelf = null;
        for (int i = 0; i < data.Count; i++) {
            // 解析成自定义结构
            JsonData item = data[i];
            var curRank = (int)item["rank"];
            // Rows with rank 0 or below are logged and dropped, so they reach neither list.
            if (curRank <= 0) {
                Debug.LogError("RECEIVED RANK ERROR");
                continue;
            }
            var curId = (uint)(int)item["id"];
            double curScore = 0;
            // The score may arrive as an integer or as a floating value, and each needs its own
            // cast before widening to double.
            if (item["score"].IsInt) {
                curScore = (int)item["score"];
            } else {
                curScore = (double)item["score"];
            }

            if (curRank <= 100) {
                // 进入前100，加入到列表里面
                UserInfo userInfo;
                var info = new MatchRankInfo();
                info.rank = curRank;
                info.id = curId;
                if(GameController.manager.TryGetUser(curId, out userInfo)) {
                    info.name = userInfo.nickname;
                } else {
                    info.name = "--";
                }
                info.secs = curScore;
                info.device = (uint)(long)item["device"];
                info.WKG = (float)item["WKG"];
                info.NP = (uint)(long)item["NP"];
                info.limit = (uint)(long)item["limit"];

                // A username in the row overrides the nickname or the "--" placeholder set above.
                // If reading it throws, the earlier name stays.
                try {
                    info.name = (string)item["username"];
                } catch (System.Exception) {
                }

                try {
                    info.ability = (string)item["ability"];
                } catch {
                    info.ability = "--";
                }
                
                try {
                    if (item["heartrate"].IsInt) {
                        info.heartrate = (uint)(long)item["heartrate"];
                    } else {
                        var s = (double)item["heartrate"];
                        info.heartrate = (uint)s;
                    }
                } catch {
                    info.heartrate = 0;
                }
                FindPosition(info, linkedList, limitLinkedList);
            } else {
                // Each row past 100 overwrites additionSelf, so only the last such row is kept.
                // Its id and nickname come from the local profile, not from the row.
                additionSelf = new MatchRankInfo();
                additionSelf.rank = curRank;
                additionSelf.id = GameController.manager.userInfo.id;
                additionSelf.name = GameController.manager.userInfo.nickname;
                additionSelf.secs = curScore;
                
                int device = (int)item["device"];
                additionSelf.device = (uint)device;
                additionSelf.WKG = (float)item["WKG"];
                additionSelf.NP = (uint)(long)item["NP"];
                additionSelf.limit = (uint)(long)item["limit"];
                try {
                    additionSelf.name = (string)item["username"];
                } catch (System.Exception) {
                }
                try {
                    if (item["heartrate"].IsInt) {
                        additionSelf.heartrate = (uint)(long)item["heartrate"];
                    } else {
                        var s = (double)item["heartrate"];
                        additionSelf.heartrate = (uint)s;
                    }
                } catch {
                    additionSelf.heartrate = 0;
                }
            }
        }

        if(GameController.manager.activityCtrlMan.CheckMatchClose() &&
            !GameController.manager.activityCtrlMan.CheckMatchComplete()) {
            // 如果比赛结束，没有完成的，则插入自身到列表
            FindPosition(GetSelfInfo(), linkedList, limitLinkedList);
        }
        
        rankInfo = new MatchRankAllInfo(linkedList, limitLinkedList, additionSelf);
    }
    
    public MatchRankInfo GetSelfInfo() {
        var info = new MatchRankInfo();
        info.NP = (uint)(BikeManager.manager.NP);
        info.WKG = (float)(BikeManager.manager.NP / BikeManager.manager.GetPlayer().Muser);
        info.heartrate = (uint)(BikeManager.manager.statsData.AvgHeartRate(false));
        info.device = BikeManager.manager.GetDeviceType();
        info.limit = BikeManager.manager.limitChecker.LockTimes;
        info.ability = GameController.manager.userInfo.ability;
        info.NP = (uint)BikeManager.manager.NP;
        info.NP = (uint)BikeManager.manager.NP;

        info.name = GameController.manager.userInfo.nickname;
        // secs of -1 and rank int.MaxValue mark a rider with no result. The maximum rank makes
        // FindPosition place it after every ranked entry.
        info.secs = -1;
        info.rank = int.MaxValue;
        return info;
    }
    
    
    private void FindPosition(
        MatchRankInfo info, 
        LinkedList<MatchRankInfo> linkedList,
        LinkedList<MatchRankInfo> limitLinkedList
    ) {
        // limit is unsigned, so this branch means limit equals 0. Such entries are kept sorted;
        // limited ones are only appended in arrival order.
        if(info.limit <= 0) {
            if(linkedList.Last == null) {linkedList.AddLast(info); return;}
            var index = linkedList.Last;
            // Walks back from the tail to the last node whose rank is not greater. Example: with
            // ranks 1, 3, 5, a new 4 stops at 3, giving 1, 3, 4, 5. An equal rank lands after the
            // existing one. A rank below every node runs off the head and is added first.
            while(index != null && info.rank < index.Value.rank) {
                index = index.Previous;
            }
            if(index == null) {
                linkedList.AddFirst(info);
            } else {
                linkedList.AddAfter(index, info);
            }
        }else{
            limitLinkedList.AddLast(info);
        }
    }
}
