/*
 * Fills GameController.manager.fitDataList in place from a FIT file on disk. ReadFitSource clears
 * the list, ReadRecords decodes the record messages into Samples, and BuildData rebases and scales
 * them into FitData entries. Exactly one of onSuccess or onFail then runs, if given. On any
 * failure the list is left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Dynastream.Fit;
using Utils;

/// <summary>
/// Reads a recorded ride (a FIT activity file, e.g. the mirror of a road challenge) into
/// GameController.fitDataList, for the mirror bike to replay. The records up to the challenge
/// distance are kept, and their times and distances are scaled so that the ride ends at that
/// distance after the recorded time (totalTimeMs), as the challenge result says.
/// </summary>
public class FitReader
{
    /// <summary>
    /// A raw record: time in ms on the FIT clock, distance in metres as stored in the file, power
    /// in W.
    /// </summary>
    private struct Sample
    {
        public long time;
        public float distance;
        public float power;
    }

    public void ReadFitSource(string path, long totalTimeMs, float distance, Util.NoneParamFunction onSuccess, Util.NoneParamFunction onFail)
    {
        List<FitData> list = GameController.manager.fitDataList;
        list.Clear();
        try
        {
            List<Sample> samples = ReadRecords(path);
            // A file with fewer than two records counts as a failure and goes to onFail.
            if (samples.Count < 2)
                throw new InvalidDataException("no records in " + path);
            BuildData(samples, totalTimeMs, distance, list);
        }
        catch (Exception e)
        {
            Debug.LogError("FitReader: " + e.Message);
            // BuildData may already have added entries before it threw, so the list is cleared
            // again.
            list.Clear();
            if (onFail != null)
                onFail();
            return;
        }
        if (onSuccess != null)
            onSuccess();
    }

    private static List<Sample> ReadRecords(string path)
    {
        List<Sample> samples = new List<Sample>();
        using (FileStream fitSource = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            Decode decode = new Decode();
            decode.MesgEvent += (object sender, MesgEventArgs e) =>
            {
                RecordMesg record = e.mesg as RecordMesg;
                if (record == null || record.GetTimestamp() == null)
                    return;
                Sample s = new Sample();
                // FIT timestamps are whole seconds, so records one second apart differ by 1000
                // here.
                s.time = (long)record.GetTimestamp().GetTimeStamp() * 1000;
                // A record without a distance keeps the previous one, or 0 for the first record.
                s.distance = record.GetDistance() ?? (samples.Count > 0 ? samples[samples.Count - 1].distance : 0f);
                s.power = record.GetPower() ?? 0;
                samples.Add(s);
            };
            if (!decode.Read(fitSource))
                throw new InvalidDataException("not a FIT file: " + path);
        }
        return samples;
    }

    private static void BuildData(List<Sample> samples, long totalTimeMs, float distance, List<FitData> list)
    {
        long t0 = samples[0].time;
        float d0 = samples[0].distance;

        // records up to the challenge distance
        int last = samples.Count - 1;
        if (distance > 0)
        {
            for (int i = 0; i < samples.Count; i++)
            {
                // The first record that reaches the challenge distance is the last one kept; if
                // none reaches it, all records are kept.
                if (samples[i].distance - d0 >= distance)
                {
                    last = i;
                    break;
                }
            }
        }
        long lastTime = samples[last].time - t0;
        float lastDistance = samples[last].distance - d0;
        // Example: 3,000,000 ms recorded up to the last kept record with totalTimeMs 2,700,000
        // gives a scale of 0.9, so a record at 1,000,000 ms lands at 900,000 ms.
        double timeScale = totalTimeMs > 0 && lastTime > 0 ? (double)totalTimeMs / lastTime : 1.0;
        float distanceScale = distance > 0 && lastDistance > 0 ? distance / lastDistance : 1f;

        float prevSpeed = 0f;
        for (int i = 0; i <= last; i++)
        {
            FitData data = new FitData();
            data.timestamp = (long)((samples[i].time - t0) * timeScale);
            data.totalDistance = (samples[i].distance - d0) * distanceScale;
            data.power = samples[i].power;
            if (i > 0)
            {
                // The list was empty on entry and gains one entry per i, so list[i - 1] is the
                // previous sample.
                FitData prev = list[i - 1];
                float dt = (data.timestamp - prev.timestamp) / 1000f;
                // When two timestamps are equal, the previous speed is reused and the acceleration
                // is 0. The first entry keeps acceleration 0.
                float speed = dt > 0 ? (data.totalDistance - prev.totalDistance) / dt : prevSpeed;
                data.acceleration = dt > 0 ? (speed - prevSpeed) / dt : 0f;
                prevSpeed = speed;
            }
            list.Add(data);
        }
    }
}
