/*
 * Drives one computer-controlled rider. Once every adjustTime seconds it picks a random power
 * between bounds taken from the user's FTP and lets the MBike recompute its motion. It then packs
 * the bike's state into a MsgRidingState and hands it to BikeManager.AdjustPeerPlayer. Init must
 * run first, because Update does nothing until selfBike is set. When the bike is farther than
 * disRemove from the player, it asks BikeManager to remove it instead of updating.
 */
using UnityEngine;
using System.Collections.Generic;
using Lanvevia.proto;

public class AIBike : MonoBehaviour
{
    public float priStartDis = 0f;

    public AIBikeType type = AIBikeType.Forward;

    private MBike selfBike = null;
    private float adjustTime;
    private float curAdjustTime = 0f;
    private float minPower;
    private float maxPower;
    private float disRemove = 500f;

    public uint id = 0;
    public void Init(uint _id, MBike bike, AIBikeType t, float _adjustTime)
    {
        id = _id;
        selfBike = bike;
        adjustTime = _adjustTime;

        // Stores the player's accumulated distance at the moment this bike is set up.
        priStartDis = BikeManager.manager.GetPlayer().AccumulateDistance;

        type = t;
        // Forward bikes ride at 30–60% of FTP and Backward bikes at 100–150%, so FTP 200 gives
        // 60–120 or 200–300. Any other type leaves both bounds at 0, so the power drawn is always
        // 0.
        if (type == AIBikeType.Forward)
        {
            minPower = 0.3f * GameController.manager.userInfo.FTP;
            maxPower = 0.6f * GameController.manager.userInfo.FTP;
        }
        else if (type == AIBikeType.Backward)
        {
            minPower = 1f * GameController.manager.userInfo.FTP;
            maxPower = 1.5f * GameController.manager.userInfo.FTP;
        }
    }

    private void AdjustBike()
    {
        curAdjustTime += Time.deltaTime;
        if (curAdjustTime < adjustTime)
        {
            return;
        }
        // Subtracting instead of resetting keeps the overshoot. With adjustTime 1 and
        // curAdjustTime reaching 1.2, the next adjustment comes 0.8 s later.
        curAdjustTime -= adjustTime;

        float power = Random.Range(minPower, maxPower);
        selfBike.Power = power;

        selfBike.UpdateAccAndSpeed();

        MsgRidingState state = new MsgRidingState();
        state.id = selfBike.bikeID;
        state.power = (uint)(selfBike.Power);
        state.SetSpeed(selfBike.Speed);
        state.cadence = (uint)(selfBike.Cadence);
        state.heartrate = (uint)(selfBike.HeartRate);
        state.SetAccelaration(selfBike.Acceleration);
        state.SetDistance(selfBike.CurrentDistance);
        state.SetOffset(selfBike.Offset);
        state.elevation = (uint)(0);
        state.ridingtime = (uint)(selfBike.RidingTime);
        state.totalDistance = (uint)(selfBike.AccumulateDistance);
        state.posture = selfBike.Posture;
        state.SetServerTime(NetworkController.manager.GetServerTime(Time.fixedTime));
        state.SetLimitStatus(false);
        state.SetLockingSpeed(false);
        state.symbol = (uint)0;
        state.rid = (uint)GameController.manager.roomMan.roomId;

        // The pair from GetNextRoute goes unchanged into SetRoadInfo, together with the current
        // route id and direction.
        KeyValuePair<int, bool> p = selfBike.GetNextRoute(selfBike.Tracker.route.id, selfBike.Direction);
        state.SetRoadInfo((uint)selfBike.Tracker.route.id, selfBike.Direction, (uint)p.Key, p.Value);
        state.SetEquipInfo(selfBike.userInfo);
        state.watchingId = 0;

        BikeManager.manager.AdjustPeerPlayer(state);
    }

    void Update()
    {
        if (selfBike == null)
        {
            return;
        }

        // Distance is measured between world positions, in scene units.
        float dis = Vector3.Distance(transform.position, BikeManager.manager.GetPlayer().transform.position);
        if (dis > disRemove)
        {
            BikeManager.manager.RemovePlayer(id, true);
            // Returning here means a bike that has just been removed never runs its adjustment.
            return;
        }

        AdjustBike();
    }
}
