/*
 * Keeps client-side leaderboards per stage type, with one set per direction: ranks and winner for
 * true ("1" in the snapshot), ranks_rev and winner_rev for false ("0"). Each board is a 100-slot
 * array with a count of filled leading slots. A board also has an additionSelf entry for the local
 * user when that user ranks beyond the array. SetRankContent rebuilds everything from a full
 * server snapshot, ModifyStageRank applies single achieve or cancel updates by 1-based rank, and
 * AddUnFinishContent appends unfinished participants to the "match" board. Each of these sets
 * isDirty on every board it writes, so readers can tell which boards changed.
 */
using System.Collections.Generic;
using sync_messages;
using UnityEngine;
using LitJson;

public class StageRankItem
{
    /// <summary>
    /// Score from the server; AddUnFinishContent stores -1 for riders who have not finished.
    /// </summary>
    public float secs;
    public string name;
    public uint id;
    public uint device;
    public uint NP;
    public float WKG;
    public uint heartrate;
    public uint limit;
}

public class StageRankWrap
{
    /// <summary>
    /// Slots 0 to count-1 are filled in rank order; rank r is at index r-1.
    /// </summary>
    public StageRankItem[] items;
    public bool isDirty;
    public int count;
    public StageRankItem additionSelf;

    public StageRankWrap(StageRankItem[] items, int count, StageRankItem additionSelf)
    {
        this.items = items;
        this.isDirty = true;
        this.count = count;
        this.additionSelf = additionSelf;
    }
}

public class StageRankMan
{


    /// <summary>
    /// Keyed by stage type.
    /// </summary>
    public Dictionary<string, StageRankWrap> ranks = new Dictionary<string, StageRankWrap>();

    public Dictionary<string, StageRankWrap> ranks_rev = new Dictionary<string, StageRankWrap>();

    /// <summary>
    /// Id of the rank-1 entry per type; the key is removed when its board becomes empty.
    /// </summary>
    public Dictionary<string, uint> winner = new Dictionary<string, uint>();
    public Dictionary<string, uint> winner_rev = new Dictionary<string, uint>();

    public List<StageRankItem> doubtList = new List<StageRankItem>();

    public StageRankMan()
    {
        this.ranks = new Dictionary<string, StageRankWrap>();


        this.ranks_rev = new Dictionary<string, StageRankWrap>();
        this.winner = new Dictionary<string, uint>();
        this.winner_rev = new Dictionary<string, uint>();
    }

    public StageRankWrap GetRankContent(string type, bool direction = true)
    {

        if (direction)
        {

            try
            {
                // A missing key makes the indexer throw KeyNotFoundException; the catch creates an
                // empty 100-slot board, stores it and returns it.
                return ranks[type];
            }
            catch
            {
                StageRankItem[] arr = new StageRankItem[100];
                ranks[type] = new StageRankWrap(arr, 0, null);
                return ranks[type];
            }

        }
        else
        {
            try
            {
                return ranks_rev[type];
            }
            catch
            {
                StageRankItem[] arr = new StageRankItem[100];
                ranks_rev[type] = new StageRankWrap(arr, 0, null);
                return ranks_rev[type];
            }
        }

    }

    /// <summary>
    /// Uses the dictionary indexer, so it throws for a type with no winner, including one whose
    /// board has been emptied.
    /// </summary>
    public uint GetWinnerId(string type, bool direction)
    {
        if (direction)
        {
            return winner[type];
        }
        else
        {
            return winner_rev[type];
        }
    }

    public void ModifyStageRank(StageAchieve sa)
    {

        // Ranks are 1-based; zero or negative ranks are rejected before any board is created.
        if (sa.rank <= 0)
        {
            Debug.LogError("RANK RECEIVED FROM SERVER ERROR");
            return;
        }

        StageRankWrap wrapper = GetRankContent(sa.type, sa.direction);
        if (sa.action == "achieve")
        {

            // Ranks beyond the 100 slots are kept only for the local user, as additionSelf;
            // everyone else is ignored.
            if (sa.rank > wrapper.items.Length)
            {
                if (sa.id == GameController.manager.userInfo.id)
                {
                    wrapper.additionSelf = new StageRankItem();
                    wrapper.additionSelf.id = sa.id;
                    wrapper.additionSelf.name = GameController.manager.userInfo.nickname;
                    wrapper.additionSelf.secs = (float)sa.score;
                    wrapper.additionSelf.device = sa.device;
                    wrapper.additionSelf.NP = sa.NP;
                    wrapper.additionSelf.WKG = (float)sa.WKG;
                    wrapper.additionSelf.heartrate = sa.heartrate;
                    wrapper.additionSelf.limit = sa.limit;
                }
                return;
            }

            // A new rank may be at most one past the current end, so the array never gets a gap.
            if (sa.rank > wrapper.count + 1)
            {
                Debug.LogError("receive rank error, received: " + sa.rank);
                Debug.LogError("The Max now is " + wrapper.count);
                return;
            }

            int _count = wrapper.count;
            // When the board is full, shifting starts at the last slot, so the entry at rank 100
            // falls off and count stays 100.
            if (_count >= wrapper.items.Length)
            {
                _count = wrapper.items.Length - 1;
            }

            // Shifts the ranks at and below the new one down by one slot. For example, count 3 and
            // rank 2 move items[2] to [3] and items[1] to [2], then fill items[1]; count becomes
            // 4.
            for (int i = _count; i > sa.rank - 1; i--)
            {
                wrapper.items[i] = wrapper.items[i - 1];
            }
            wrapper.items[sa.rank - 1] = new StageRankItem();
            wrapper.items[sa.rank - 1].id = sa.id;
            wrapper.items[sa.rank - 1].secs = (float)sa.score;
            wrapper.items[sa.rank - 1].device = sa.device;
            wrapper.items[sa.rank - 1].NP = sa.NP;
            wrapper.items[sa.rank - 1].WKG = (float)sa.WKG;
            wrapper.items[sa.rank - 1].heartrate = sa.heartrate;
            wrapper.items[sa.rank - 1].limit = sa.limit;

            UserInfo temp_userinfo;
            if (GameController.manager.TryGetUser(sa.id, out temp_userinfo))
            {
                wrapper.items[sa.rank - 1].name = temp_userinfo.nickname;
            }
            else
            {
                // "--" is stored when the user is not known locally.
                wrapper.items[sa.rank - 1].name = "--";
            }


            wrapper.count = _count + 1;
            wrapper.isDirty = true;
        }
        else if (sa.action == "cancel")
        {
            if (sa.rank > wrapper.items.Length)
            {
                if (sa.id == GameController.manager.userInfo.id)
                {
                    wrapper.additionSelf = null;
                }
                return;
            }
            if (sa.rank > wrapper.count)
            {
                Debug.LogError("receive rank error, received delete rank at: " + sa.rank); ;
                Debug.LogError("The Max now is " + wrapper.count);
                return;
            }

            // The server's rank may not match the local order; the entry is then found by id, and
            // the cancel is dropped if the id is absent.
            if (sa.id != wrapper.items[sa.rank - 1].id)
            {
                bool found = false;
                for (int i = 0; i < wrapper.count; i++)
                {
                    if (wrapper.items[i].id == sa.id)
                    {
                        sa.rank = i + 1;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return;
                }
            }

            // Moves the entries below the removed one up by one slot.
            for (int i = sa.rank - 1; i < wrapper.count - 1; i++)
            {
                wrapper.items[i] = wrapper.items[i + 1];
            }
            wrapper.count--;

            if (wrapper.count < 0)
            {
                wrapper.count = 0;
            }

            wrapper.isDirty = true;
        }

        // Runs for any action that did not return early, so the winner always reflects slot 0 of
        // the board just touched.
        if (wrapper.count > 0)
        {
            if (sa.direction)
            {
                winner[sa.type] = wrapper.items[0].id;
            }
            else
            {
                winner_rev[sa.type] = wrapper.items[0].id;
            }
        }
        else
        {
            if (sa.direction)
            {
                winner.Remove(sa.type);
            }
            else
            {
                winner_rev.Remove(sa.type);
            }
        }

    }

    /// <summary>
    /// Only the "match" type in the true direction is filled. Each id from data["ids"] is appended
    /// after the existing entries with secs -1.
    /// </summary>
    public void AddUnFinishContent(JsonData data, string type)
    {
        if (type != "match")
        {
            return;
        }

        StageRankWrap wrapper = GetRankContent(type);

        bool containSelf = false;
        for (int i = 0; i < data["ids"].Count; i++)
        {
            int id = (int)data["ids"][i];
            uint Uid = (uint)id;

            UserInfo temp = null;
            StageRankItem item = new StageRankItem();
            item.secs = -1f;
            item.id = Uid;

            item.device = 0;
            item.NP = 0;
            item.device = 0;
            item.WKG = 0;
            item.heartrate = 0;
            // When the board is full, the local user goes to additionSelf and the scan stops.
            if (GameController.manager.userInfo.id == Uid)
            {
                item.name = GameController.manager.userInfo.nickname;
                if (wrapper.count < 100)
                {
                    wrapper.items[wrapper.count] = item;
                    wrapper.count = wrapper.count + 1;
                }
                else
                {
                    wrapper.additionSelf = item;
                    break;
                }
                containSelf = true;
            }
            else if (GameController.manager.TryGetUser(Uid, out temp))
            {
                item.name = temp.nickname;
                if (wrapper.count < 100)
                {
                    wrapper.items[wrapper.count] = item;
                    wrapper.count = wrapper.count + 1;
                }
                else if (containSelf)
                {
                    break;
                }
            }

        }
        wrapper.isDirty = true;

    }

    /// <summary>
    /// Moves the filled slots to the front in rank order and returns how many there are.
    /// </summary>
    private static int CompactRanks(StageRankItem[] items)
    {
        int n = 0;
        for (int r = 0; r < items.Length; r++)
        {
            if (items[r] != null)
            {
                items[n++] = items[r];
            }
        }
        // Clears the tail left behind by the move. For example, [A, null, B] becomes [A, B, null]
        // and 2 is returned.
        for (int r = n; r < items.Length; r++)
        {
            items[r] = null;
        }
        return n;
    }


    /// <summary>
    /// Replaces all four dictionaries, so boards, additionSelf entries and winners from earlier
    /// calls are dropped.
    /// </summary>
    public void SetRankContent(JsonData data)
    {
        this.ranks = new Dictionary<string, StageRankWrap>();
        this.ranks_rev = new Dictionary<string, StageRankWrap>();

        this.winner = new Dictionary<string, uint>();
        this.winner_rev = new Dictionary<string, uint>();

        // Each entry maps a stage type to an object keyed by rank strings; each value holds id,
        // score and device.
        System.Collections.IDictionary dict_true = data["1"]; //clockwise

        foreach (System.Collections.DictionaryEntry i in dict_true)
        {
            StageRankItem rfSelf = null;
            StageRankItem[] wrapper = new StageRankItem[100];
            int count = 0;

            System.Collections.IDictionary item = i.Value as System.Collections.IDictionary;
            string key = i.Key as string;
            foreach (System.Collections.DictionaryEntry j in item)
            {
                // Rank keys arrive as strings; int.Parse throws on one that is not numeric.
                int k = int.Parse(j.Key as string);

                if (k <= 0)
                {
                    UnityEngine.Debug.LogError("RECEIVED RANK ERROR,");
                    continue;
                }

                JsonData ItemData = j.Value as JsonData;

                int id = (int)ItemData["id"];
                uint Uid = (uint)id;

                double __Score = 0;
                // A score may be stored as an integer or a double in the JSON, so each form is
                // read with its matching cast before conversion to float.
                if (ItemData["score"].IsInt)
                {
                    __Score = (int)ItemData["score"];
                }
                else
                {
                    __Score = (double)ItemData["score"];
                }
                float Score = (float)__Score;

                // Only id, name, secs and device are filled here; NP, WKG, heartrate and limit
                // keep their defaults.
                if (k <= 100)
                {
                    wrapper[k - 1] = new StageRankItem();
                    wrapper[k - 1].id = Uid;

                    UserInfo temp_userinfo;
                    if (GameController.manager.TryGetUser(Uid, out temp_userinfo))
                    {
                        wrapper[k - 1].name = temp_userinfo.nickname;
                    }
                    else
                    {
                        wrapper[k - 1].name = "--";
                    }

                    wrapper[k - 1].secs = Score;

                    int device = (int)ItemData["device"];
                    wrapper[k - 1].device = (uint)device;
                    // count is the number of entries received, not the highest rank. A missing
                    // rank leaves a null slot here, which is closed up after the loop.
                    count++;

                }
                else
                {
                    rfSelf = new StageRankItem();
                    rfSelf.id = GameController.manager.userInfo.id;
                    rfSelf.name = GameController.manager.userInfo.nickname;
                    rfSelf.secs = Score;
                    int device = (int)ItemData["device"];
                    rfSelf.device = (uint)device;
                }
            }



            // After compaction, slot 0 holds the best received rank, so it gives the winner.
            count = CompactRanks(wrapper);
            if (count > 0)
            {
                winner[key] = wrapper[0].id;
            }

            ranks[key] = new StageRankWrap(wrapper, count, rfSelf);
        }




        // Same process as above for the false direction, writing into ranks_rev and winner_rev.
        System.Collections.IDictionary dict_false = data["0"]; //counterclockwise

        foreach (System.Collections.DictionaryEntry i in dict_false)
        {
            StageRankItem rfSelf = null;
            StageRankItem[] wrapper = new StageRankItem[100];
            int count = 0;

            System.Collections.IDictionary item = i.Value as System.Collections.IDictionary;
            string key = i.Key as string;
            foreach (System.Collections.DictionaryEntry j in item)
            {
                int k = int.Parse(j.Key as string);

                if (k <= 0)
                {
                    UnityEngine.Debug.LogError("RECEIVED RANK ERROR,");
                    continue;
                }

                JsonData ItemData = j.Value as JsonData;

                int id = (int)ItemData["id"];
                uint Uid = (uint)id;

                double __Score = 0;
                if (ItemData["score"].IsInt)
                {
                    __Score = (int)ItemData["score"];
                }
                else
                {
                    __Score = (double)ItemData["score"];
                }
                float Score = (float)__Score;




                if (k <= 100)
                {
                    wrapper[k - 1] = new StageRankItem();
                    wrapper[k - 1].id = Uid;

                    UserInfo temp_userinfo;
                    if (GameController.manager.TryGetUser(Uid, out temp_userinfo))
                    {
                        wrapper[k - 1].name = temp_userinfo.nickname;
                    }
                    else
                    {
                        wrapper[k - 1].name = "--";
                    }

                    wrapper[k - 1].secs = Score;

                    int device = (int)ItemData["device"];
                    wrapper[k - 1].device = (uint)device;
                    count++;

                }
                else
                {
                    rfSelf = new StageRankItem();
                    rfSelf.id = GameController.manager.userInfo.id;
                    rfSelf.name = GameController.manager.userInfo.nickname;
                    rfSelf.secs = Score;
                    int device = (int)ItemData["device"];
                    rfSelf.device = (uint)device;

                }
            }

            count = CompactRanks(wrapper);
            if (count > 0)
            {
                winner_rev[key] = wrapper[0].id;
            }

            ranks_rev[key] = new StageRankWrap(wrapper, count, rfSelf);

        }
    }
}
