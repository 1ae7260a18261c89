/*
 * Holds the rider's membership data and derives a level from experience using the thresholds in
 * experience_levels. Both level calculations read GameController.manager.memberShipInfo rather
 * than the instance they are called on. CurrentLevelStatus also caps that shared experience at the
 * last threshold.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class MemberShip
{
    public int experience;                         

    // The rider's VIP level (0 or less: none), its icon resource and badge resources, the renames
    // left and the VIP's end (seconds since 1970).
    public int vid;
    public string icon;
    public List<string> symbols = new List<string>();
    public int renameTime;
    public long experied_at;

    /// <summary>
    /// Experience thresholds. The level is the index of the first threshold above the experience.
    /// </summary>
    public List<int> experience_levels = new List<int>();

    public Dictionary<int, KeyValuePair<string, string>> vip_levels = new Dictionary<int, KeyValuePair<string, string>>();

    // horns left for ride-wide messages (ChatUI, HornMsgControl); no reply in the tree fills it
    public int typhonNumber;

    public struct LevelStatus
    {
        public int level;
        public int prev_exp;
        public int next_exp;
        public int current_exp;
        public int next_level;

    }

    public LevelStatus CurrentLevelStatus
    {
        get
        {
            int nowExp = GameController.manager.memberShipInfo.experience;
            int level = 1;
            int nextLevelExp = 0;
            int prevLevelExp = 0;
            bool isFinished = false;
            for (int i = 0; i < GameController.manager.memberShipInfo.experience_levels.Count; ++i)
            {

                // With thresholds [0, 100, 300, 600] and 150 experience, index 2 is the first
                // above it. That gives level 2, previous 100, next 300 and next level 3.
                if (GameController.manager.memberShipInfo.experience_levels[i] > nowExp)
                {
                    level = i;
                    nextLevelExp = GameController.manager.memberShipInfo.experience_levels[i];
                    prevLevelExp = i > 0 ? GameController.manager.memberShipInfo.experience_levels[i - 1] : 0;
                    isFinished = true;
                    break;
                }
            }
            if (!isFinished)
            {
                // Past every threshold, the last index is the level, experience is capped to that
                // threshold and next_level stays the same. With the thresholds above, 700 gives
                // level 3 and 600 experience. The list needs at least one threshold for this
                // indexing.
                level = GameController.manager.memberShipInfo.experience_levels.Count - 1;
                prevLevelExp = level - 1 >= 0 ? GameController.manager.memberShipInfo.experience_levels[level - 1] : 0;
                nextLevelExp = GameController.manager.memberShipInfo.experience_levels[level];
                nowExp = GameController.manager.memberShipInfo.experience_levels[level];

                GameController.manager.memberShipInfo.experience = nowExp;
            }
            return new LevelStatus
            {
                level = level,
                next_exp = nextLevelExp,
                prev_exp = prevLevelExp,
                current_exp = nowExp,
                next_level = isFinished ? level + 1 : level,
            };
        }
    }

    public int GetLevel(int exp)
    {
        int level = 1;

        bool isFinished = false;
        for (int i = 0; i < GameController.manager.memberShipInfo.experience_levels.Count; ++i)
        {
            // Same rule, but without capping. With the thresholds above, 300 gives level 3, and
            // experience below the first threshold gives level 0.
            if (GameController.manager.memberShipInfo.experience_levels[i] > exp)
            {
                level = i;
                isFinished = true;
                break;
            }
        }
        if (!isFinished)
        {
            level = GameController.manager.memberShipInfo.experience_levels.Count - 1;
        }

        return level;
    }
   
}
