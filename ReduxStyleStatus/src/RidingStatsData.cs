using System;
using System.Collections.Generic;

/// <summary>
/// Statistics of the ride, fed one sample per second by AddOne (from the live ride in
/// BikeManager, or from a saved ride file when a record is rebuilt). Keeps the sample lists for
/// charts, totals, maxima, averages, best average power over fixed durations, normalized power
/// and the current lap (a workout step). Units: W, m/s, rpm, bpm, m, ms timestamps, s.
/// </summary>
public class RidingStatsData
{
    const int NPWindow = 30;

    public List<float> powerlst = new List<float>();
    public List<float> speedlst = new List<float>();
    public List<float> cadencelst = new List<float>();
    public List<float> heartlst = new List<float>();
    public List<float> distancelst = new List<float>();
    public List<long> timelst = new List<long>();
    // the coach (power) riding time of each sample
    public List<int> coachTimelst = new List<int>();
    // sample indexes where a lap started or ended
    public List<int> keyPointIndexes = new List<int>();

    public float AccumulateDistance;
    // metres climbed, and metres descended
    public float totalElevation;
    private float totalDrop;
    public float latestElevation;
    private bool hasElevation;

    // seconds ridden (moving)
    public float ridingTime;
    // kcal
    public float calerie;

    public float maxPower;
    public float maxSpeed;
    public float maxCadence;
    public float maxHeart;

    // best average power over 5 s, 1, 5 and 20 minutes so far
    public float avgPower5sec;
    public float avgPower1min;
    public float avgPower5min;
    public float avgPower20min;

    // running sums: powerSum[i] is the sum of the first i power samples
    private List<double> powerSum = new List<double>();
    private double npFourthSum;
    private int npCount;

    private Lap lap = new Lap();

    private class Lap
    {
        public bool open;
        public int startIndex;
        public int endIndex = -1;
        public long startTime;
        public long endTime;
        public float startDistance;
        public float startElevation;
        public float startDrop;
        public float startRidingTime;
        public float startCalerie;
        // totals when the lap ended
        public float endDistance;
        public float endDrop;
        public float endRidingTime;
        public float endCalerie;
        // values read back from a ride file (RestoreEndLap); null while the lap is computed from samples
        public float[] restored;
    }

    public RidingStatsData()
    {
        EmptyData();
    }

    public void EmptyData()
    {
        powerlst.Clear();
        speedlst.Clear();
        cadencelst.Clear();
        heartlst.Clear();
        distancelst.Clear();
        timelst.Clear();
        coachTimelst.Clear();
        keyPointIndexes.Clear();
        AccumulateDistance = 0;
        ClearElevation();
        ridingTime = 0;
        calerie = 0;
        maxPower = maxSpeed = maxCadence = maxHeart = 0;
        avgPower5sec = avgPower1min = avgPower5min = avgPower20min = 0;
        powerSum.Clear();
        powerSum.Add(0);
        npFourthSum = 0;
        npCount = 0;
        lap = new Lap();
    }

    /// <summary>Starts counting climb and descent again from the next sample.</summary>
    public void ClearElevation()
    {
        totalElevation = 0;
        totalDrop = 0;
        hasElevation = false;
    }

    /// <summary>
    /// Adds one sample. padding marks a filler sample (a gap in the record bridged with zeros):
    /// it goes into the lists but not into riding time, calories or maxima.
    /// </summary>
    public void AddOne(float power, float speed, float cadence, float heart, float distance, float elevation, long time, bool padding, int coachRidingTime)
    {
        float dt = 0;
        if (timelst.Count > 0)
        {
            dt = (time - timelst[timelst.Count - 1]) / 1000f;
            // a pause or a jump in time is not riding time
            if (dt < 0 || dt > 2f) dt = 0;
        }

        powerlst.Add(power);
        speedlst.Add(speed);
        cadencelst.Add(cadence);
        heartlst.Add(heart);
        distancelst.Add(distance);
        timelst.Add(time);
        coachTimelst.Add(coachRidingTime);
        AccumulateDistance = distance;

        if (hasElevation)
        {
            float d = elevation - latestElevation;
            if (d > 0) totalElevation += d;
            else totalDrop -= d;
        }
        latestElevation = elevation;
        hasElevation = true;

        if (!padding)
        {
            if (speed > 0) ridingTime += dt;
            // work in kJ is about the energy burned in kcal (efficiency ~24 %, 1 kcal = 4.184 kJ)
            calerie += power * dt / 1000f;
            if (power > maxPower) maxPower = power;
            if (speed > maxSpeed) maxSpeed = speed;
            if (cadence > maxCadence) maxCadence = cadence;
            if (heart > maxHeart) maxHeart = heart;
        }

        powerSum.Add(powerSum[powerSum.Count - 1] + power);
        avgPower5sec = Math.Max(avgPower5sec, LastAverage(5));
        avgPower1min = Math.Max(avgPower1min, LastAverage(60));
        avgPower5min = Math.Max(avgPower5min, LastAverage(300));
        avgPower20min = Math.Max(avgPower20min, LastAverage(1200));

        // normalized power: 30 s rolling average, raised to the 4th power, averaged, 4th root
        if (powerlst.Count >= NPWindow)
        {
            double a = LastAverage(NPWindow);
            npFourthSum += a * a * a * a;
            npCount++;
        }
    }

    public float NP
    {
        get
        {
            if (npCount == 0)
                return AvgPower();
            return (float)Math.Pow(npFourthSum / npCount, 0.25);
        }
    }

    public float AvgPower5sec { get { return avgPower5sec; } }
    public float AvgPower1min { get { return avgPower1min; } }
    public float AvgPower4min { get { return BestAverage(240); } }
    public float AvgPower5min { get { return avgPower5min; } }
    public float AvgPower8min { get { return BestAverage(480); } }
    public float AvgPower20min { get { return avgPower20min; } }

    public float Calorie()
    {
        return calerie;
    }

    public float AvgPower(bool lapOnly = false)
    {
        return Average(powerlst, lapOnly, false);
    }

    public float AvgSpeed(bool lapOnly = false)
    {
        return Average(speedlst, lapOnly, false);
    }

    public float AvgCadence(bool lapOnly = false)
    {
        return Average(cadencelst, lapOnly, true);
    }

    public float AvgHeartRate(bool lapOnly = false)
    {
        return Average(heartlst, lapOnly, true);
    }

    #region Lap

    public void StartLap(long time)
    {
        lap = new Lap();
        lap.open = true;
        lap.startIndex = powerlst.Count;
        lap.startTime = time;
        lap.startDistance = AccumulateDistance;
        lap.startElevation = totalElevation;
        lap.startDrop = totalDrop;
        lap.startRidingTime = ridingTime;
        lap.startCalerie = calerie;
        keyPointIndexes.Add(powerlst.Count);
    }

    public void EndLap(long time)
    {
        lap.open = false;
        lap.endIndex = powerlst.Count;
        lap.endTime = time;
        lap.endDistance = AccumulateDistance;
        lap.endDrop = totalDrop;
        lap.endRidingTime = ridingTime;
        lap.endCalerie = calerie;
        keyPointIndexes.Add(Math.Max(0, powerlst.Count - 1));
    }

    /// <summary>
    /// Closes the lap with the totals of a lap end read back from a ride file (distance m, riding
    /// time s, speed m/s); the Lap* values then give these totals.
    /// </summary>
    public void RestoreEndLap(long time, float distance, float ascent, float lapRidingTime, float descent, float calories, float maxCad, float maxHeartRate, float maxPow, float maxSpd)
    {
        EndLap(time);
        lap.restored = new float[] { distance, ascent, lapRidingTime, descent, calories, maxCad, maxHeartRate, maxPow, maxSpd };
    }

    public long LapTotalTime()
    {
        long end = lap.open ? (timelst.Count > 0 ? timelst[timelst.Count - 1] : lap.startTime) : lap.endTime;
        return Math.Max(0, end - lap.startTime);
    }

    public float LapAccumulateDistance()
    {
        if (lap.restored != null) return lap.restored[0];
        return (lap.open ? AccumulateDistance : lap.endDistance) - lap.startDistance;
    }

    public float LapDrop()
    {
        if (lap.restored != null) return lap.restored[3];
        return (lap.open ? totalDrop : lap.endDrop) - lap.startDrop;
    }

    public float LapRidingTime()
    {
        if (lap.restored != null) return lap.restored[2];
        return (lap.open ? ridingTime : lap.endRidingTime) - lap.startRidingTime;
    }

    public float LapCalerie()
    {
        if (lap.restored != null) return lap.restored[4];
        return (lap.open ? calerie : lap.endCalerie) - lap.startCalerie;
    }

    public float LapMaxCadence()
    {
        if (lap.restored != null) return lap.restored[5];
        return LapMax(cadencelst);
    }

    public float LapMaxHeartRate()
    {
        if (lap.restored != null) return lap.restored[6];
        return LapMax(heartlst);
    }

    public float LapMaxPower()
    {
        if (lap.restored != null) return lap.restored[7];
        return LapMax(powerlst);
    }

    public float LapMaxSpeed()
    {
        if (lap.restored != null) return lap.restored[8];
        return LapMax(speedlst);
    }

    #endregion

    private void LapRange(out int from, out int to)
    {
        from = Math.Min(lap.startIndex, powerlst.Count);
        to = lap.open || lap.endIndex < 0 ? powerlst.Count : Math.Min(lap.endIndex, powerlst.Count);
    }

    private float LapMax(List<float> list)
    {
        int from, to;
        LapRange(out from, out to);
        float m = 0;
        for (int i = from; i < to; i++)
            if (list[i] > m) m = list[i];
        return m;
    }

    private float Average(List<float> list, bool lapOnly, bool skipZero)
    {
        int from = 0, to = list.Count;
        if (lapOnly)
            LapRange(out from, out to);
        double sum = 0;
        int n = 0;
        for (int i = from; i < to; i++)
        {
            if (skipZero && list[i] <= 0) continue;
            sum += list[i];
            n++;
        }
        return n == 0 ? 0 : (float)(sum / n);
    }

    // average of the last n power samples, 0 while fewer were taken
    private float LastAverage(int n)
    {
        int c = powerSum.Count - 1;
        if (c < n) return 0;
        return (float)((powerSum[c] - powerSum[c - n]) / n);
    }

    // best average power over n consecutive samples
    private float BestAverage(int n)
    {
        int c = powerSum.Count - 1;
        double best = 0;
        for (int i = n; i <= c; i++)
            best = Math.Max(best, powerSum[i] - powerSum[i - n]);
        return (float)(best / n);
    }
}
