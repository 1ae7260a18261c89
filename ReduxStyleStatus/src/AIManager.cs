/*
 * Spawns AI bikes in batches on a random timer and keeps a list of the bikes it created. Each
 * UpdateState call advances the timer. When the timer runs out, it makes one Forward and one
 * Backward batch of one to three bikes through BikeManager.MakeAIPlayer, skipping a batch once the
 * list holds maxBikeCount. Ids come from a counter that cycles from 5000 to 5999. RemoveBike only
 * drops a bike from the list. RandomEquipInfo builds one of three equipment sets for either
 * gender.
 */
using UnityEngine;
using System.Collections.Generic;
using sync_messages;

public class AIManager
{
    /// <summary>
    /// Holds every bike made here until RemoveBike takes it out. It is used for the cap check.
    /// </summary>
    public List<AIBike> AIBikeList = new List<AIBike>();

    private int maxBikeCount = 4;
    private float updateMaxTime;
    private float adjustTime;
    private float curUpdateTime = 0f;

    /// <summary>
    /// The next id to hand out. It stays within [minBikeID, maxBikeID) because of the wrap in
    /// CreateSomeBike.
    /// </summary>
    public uint bikeId = minBikeID;
    public const uint minBikeID = 5000;
    public const uint maxBikeID = 6000;

    public AIManager(float _updateMaxTime, float _adjustTime, int _maxBikeCount)
    {
        // The first interval is random between 10 and the given maximum.
        updateMaxTime = Random.Range(10f, _updateMaxTime);
        adjustTime = _adjustTime;
        maxBikeCount = _maxBikeCount;

        // Starting the timer full means the first UpdateState call spawns at once.
        curUpdateTime = updateMaxTime;
    }

    public void UpdateState()
    {
        CreateBikeOperation();
    }

    private void CreateBikeOperation()
    {
        curUpdateTime += Time.deltaTime;
        if (curUpdateTime < updateMaxTime)
        {
            return;
        }
        curUpdateTime -= updateMaxTime;
        // Each new interval is drawn between 10 and the previous one, so an interval of 10 or more
        // never grows. For example, 30 may become 18, and the next then falls in 10–18.
        updateMaxTime = Random.Range(10f, updateMaxTime);

        CreateBike(AIBikeType.Forward);
        CreateBike(AIBikeType.Backward);
    }

    private void CreateBike(AIBikeType t)
    {
        // The cap is checked only before a batch, not per bike, so the list can go over it. With a
        // cap of 4 and 3 bikes present, a batch of 3 gives 6.
        if (AIBikeList.Count >= maxBikeCount)
        {
            return;
        }

        // The integer Random.Range excludes 10, so k is 0–9. Values 5–9 (50%) make one bike, 2–4
        // (30%) make two, and 0–1 (20%) make three.
        int k = Random.Range(0, 10);
        if (k >= 5)
        {
            CreateSomeBike(1, t);
        }
        else if (k >= 2)
        {
            CreateSomeBike(2, t);
        }
        else
        {
            CreateSomeBike(3, t);
        }
    }

    private void CreateSomeBike(int count, AIBikeType t)
    {
        for (int i = 0; i < count; i++)
        {
            // The name is built from the id, for example "player5003".
            AIBike aiBike = BikeManager.manager.MakeAIPlayer(t, bikeId, "player" + bikeId, 0, adjustTime);
            bikeId++;
            // Reaching 6000 sends the counter back to 5000, so ids repeat after 1000 bikes.
            if (bikeId >= maxBikeID)
            {
                bikeId -= 1000;
            }
            AIBikeList.Add(aiBike);
        }
    }

    public void RemoveBike(AIBike bike)
    {
        AIBikeList.Remove(bike);
    }

    /// <summary>
    /// Picks one of three presets with equal chance. Only the bicycle differs between presets, in
    /// its ids, weight and two factors. Jerseys, glasses and helmet stay the same and change only
    /// with isWoman.
    /// </summary>
    public Dictionary<string, UserEquipmentInfo> RandomEquipInfo(bool isWoman)
    {
        int index = Random.Range(0, 3);
        Dictionary<string, UserEquipmentInfo> equipInfo = new Dictionary<string, UserEquipmentInfo>();
        switch (index)
        {
            case 0:
                if (isWoman)
                {
                    equipInfo["bicycle"] = GetEquipInfo("RF_B_BASIC01", "E10011", 7f, 1.05f, 1.08f);
                    equipInfo["jerseys"] = GetEquipInfo("RF_C_BASIC01", "E10015");
                    equipInfo["glasses"] = GetEquipInfo("RF_G_BASIC01", "E10016");
                    equipInfo["helmet"] = GetEquipInfo("RF_H_BASIC01", "E10017");
                }
                else
                {
                    equipInfo["bicycle"] = GetEquipInfo("RM_B_BASIC01", "E10001", 7f, 1.05f, 1.08f);
                    equipInfo["jerseys"] = GetEquipInfo("RM_C_BASIC01", "E10005");
                    equipInfo["glasses"] = GetEquipInfo("RM_G_BASIC01", "E10006");
                    equipInfo["helmet"] = GetEquipInfo("RM_H_BASIC01", "E10007");
                }
                break;
            case 1:
                if (isWoman)
                {
                    equipInfo["bicycle"] = GetEquipInfo("RF_B_BASIC02", "E10012", 9f, 1f, 1f);
                    equipInfo["jerseys"] = GetEquipInfo("RF_C_BASIC01", "E10015");
                    equipInfo["glasses"] = GetEquipInfo("RF_G_BASIC01", "E10016");
                    equipInfo["helmet"] = GetEquipInfo("RF_H_BASIC01", "E10017");
                }
                else
                {
                    equipInfo["bicycle"] = GetEquipInfo("RM_B_BASIC02", "E10002", 9f, 1f, 1f);
                    equipInfo["jerseys"] = GetEquipInfo("RM_C_BASIC01", "E10005");
                    equipInfo["glasses"] = GetEquipInfo("RM_G_BASIC01", "E10006");
                    equipInfo["helmet"] = GetEquipInfo("RM_H_BASIC01", "E10007");
                }
                break;
            case 2:
                if (isWoman)
                {
                    equipInfo["bicycle"] = GetEquipInfo("RF_B_BASIC03", "E10013", 11f, 0.95f, 0.88f);
                    equipInfo["jerseys"] = GetEquipInfo("RF_C_BASIC01", "E10015");
                    equipInfo["glasses"] = GetEquipInfo("RF_G_BASIC01", "E10016");
                    equipInfo["helmet"] = GetEquipInfo("RF_H_BASIC01", "E10017");
                }
                else
                {
                    equipInfo["bicycle"] = GetEquipInfo("RM_B_BASIC03", "E10003", 11f, 0.95f, 0.88f);
                    equipInfo["jerseys"] = GetEquipInfo("RM_C_BASIC01", "E10005");
                    equipInfo["glasses"] = GetEquipInfo("RM_G_BASIC01", "E10006");
                    equipInfo["helmet"] = GetEquipInfo("RM_H_BASIC01", "E10007");
                }
                break;
        }
        return equipInfo;
    }

    /// <summary>
    /// Any numeric argument left out stays 0. The calls shown never pass addition.
    /// </summary>
    private UserEquipmentInfo GetEquipInfo(string rid, string eid,
        float weight = 0f,
        float posture = 0f,
        float aerodynamic = 0f,
        float addition = 0f)
    {
        UserEquipmentInfo info = new UserEquipmentInfo();
        info.rid = rid;
        info.eid = eid;
        info.weight = weight;
        info.posture = posture;
        info.aerodynamic = aerodynamic;
        info.addition = addition;
        return info;
    }
}
