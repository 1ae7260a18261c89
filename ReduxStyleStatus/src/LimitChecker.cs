using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Watches the rider's power against the W/kg limit of the rider's ability level.
/// Power above the limit for WarnSeconds in a row sets LimitSelf (a warning); staying above it
/// for LockAfterSeconds locks the rider (LockSelf) for a time that grows with each lock, up to
/// MaxLockSeconds. LockTimes counts the locks of the ride and is reported with the result.
/// The limits per level come from the server's boot config ("wkgLimit", see setWKGLimit).
/// The tree gives none of the numbers (3 s warning, 15 s lock, 60 s more a lock up to 600 s): they were chosen here.
/// </summary>
public class LimitChecker
{
    const float WarnSeconds = 3f;
    const float LockAfterSeconds = 15f;
    const int LockSecondsPerTime = 60;
    const int MaxLockSeconds = 600;

    // W/kg limit per ability level ("junior", "normal", ...)
    private static Dictionary<string, float> wkgLimits = new Dictionary<string, float>();

    // state handed to a checker that is recreated (a resumed ride, or an ability change)
    private static uint lastLockTimes;
    private static float lastLockEnd;

    private readonly string ability;
    private float overSince = -1f;
    private float lockEnd = -1f;

    public uint LockTimes;
    public float LimitWKG;
    public bool LimitSelf;
    public bool shownLimitUI;

    public LimitChecker(string ability, bool recreate)
    {
        this.ability = ability;
        wkgLimits.TryGetValue(ability, out LimitWKG);
        if (recreate)
        {
            LockTimes = lastLockTimes;
            lockEnd = lastLockEnd;
        }
        else
        {
            lastLockTimes = 0;
            lastLockEnd = -1f;
        }
    }

    /// <summary>
    /// Reads the config: an object of level name to W/kg.
    /// </summary>
    public static void setWKGLimit(JsonData data)
    {
        wkgLimits.Clear();
        foreach (string key in data.Keys)
        {
            wkgLimits[key] = data[key].IsDouble ? (float)(double)data[key] : (int)data[key];
        }
    }

    public bool LockSelf
    {
        get { return lockEnd > 0 && Time.time < lockEnd; }
    }

    /// <summary>Whole seconds left of the current lock, 0 when not locked.</summary>
    public int RemainLockTime
    {
        get { return LockSelf ? Mathf.CeilToInt(lockEnd - Time.time) : 0; }
    }

    /// <summary>True when the rider's ability level is no longer the one this checker was made for.</summary>
    public bool ShouldRecreate
    {
        get
        {
            return GameController.manager.userInfo.ability != ability;
        }
    }

    /// <summary>Takes one power sample (W).</summary>
    public void CheckState(float power)
    {
        float now = Time.time;
        float limit = LimitWKG * GameController.manager.userInfo.weight;
        if (LimitWKG <= 0 || LockSelf || power <= limit)
        {
            overSince = -1f;
            if (LimitSelf && !LockSelf && (LimitWKG <= 0 || power <= limit))
            {
                LimitSelf = false;
                shownLimitUI = false;
            }
            return;
        }

        if (overSince < 0)
            overSince = now;
        float over = now - overSince;
        if (over >= WarnSeconds)
            LimitSelf = true;
        if (over >= LockAfterSeconds)
        {
            LockTimes++;
            lockEnd = now + Mathf.Min(LockSecondsPerTime * (int)LockTimes, MaxLockSeconds);
            overSince = -1f;
            LimitSelf = false;
            shownLimitUI = false;
            lastLockTimes = LockTimes;
            lastLockEnd = lockEnd;
        }
    }
}
