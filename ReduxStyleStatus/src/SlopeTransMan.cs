/*
 * Feeds the connected trainer its resistance target from a background thread. In workout modes,
 * with ERG on and a step power target, it sends target power; otherwise it sends a slope, either a
 * fixed one or the player's current slope, plus wind drafting on some paths.
 * SetGradeAndTargetPowerThreadOn starts the loop through SetGradeAndTargetPowerThreadOnANT, which
 * first aborts any running thread, and Empty aborts it. Each pass picks the SpinningBike or Fec
 * device by connect mode. It then takes the ANT path, which reads game state on the main thread
 * under the device mutex, or the BLE path, which calls BLEBridge directly and splits Wahoo devices
 * from standard ones. GradeRoutine is a coroutine that makes the same per-device choices on a
 * one-second tick.
 */
using System.Collections;
using DeviceInfoFramework;
using UnityEngine;
using UnityThreading;

public class SlopeTransMan
{
    private Coroutine gradeCoroutine;
    private ActionThread gradeThread;

    public void SetGradeAndTargetPowerThreadOn()
    {
        SetGradeAndTargetPowerThreadOnANT();
    }
    /// <summary>
    /// Aborts the running worker thread, if there is one, and clears the coroutine reference.
    /// </summary>
    public void Empty()
    {
        if(gradeThread!=null)
        {
            gradeThread.AbortWaitForSeconds();
        }
        gradeCoroutine = null;
    }

    /// <summary>
    /// Every second, once a BikeManager exists and the device reports connectStatus 1, sends the
    /// trainer its target; the loop never exits on its own, so it runs until the coroutine is
    /// stopped.
    /// </summary>
    IEnumerator GradeRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (!BikeManager.manager)
            {
                continue;
            }
            DeviceStatus info = null;
            if (BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike)
            {
                info = BLEBridge.manager.GetDeviceInfoByType(DeviceType.SpinningBike);
            }
            else
            {
                info = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec);
            }
            if (info != null)
            {
                if (info.connectStatus == 1)
                {
                    if (info.supportWahoo)
                    {
                        // Sim mode is sent once per device, tracked by the flag on its
                        // DeviceStatus.
                        if (!info.wahooSimModeSended)
                        {
                            BLEBridge.manager.WahooSetSimMode(info.UUID);
                            info.wahooSimModeSended = true;
                        }
                        if (GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout)
                        {
                            // A step target power of -1 counts as no power target, so even with
                            // ERG on the trainer gets a fixed grade instead.
                            if (GameController.manager.ergOn && !Mathf.Approximately(GameController.manager.trainingMan.CurStep.targetPower, -1))
                            {
                                BLEBridge.manager.WahooSetTargetPower(info.UUID, (int)GameController.manager.trainingMan.TargetPower);
                            }
                            else
                            {
                                BLEBridge.manager.WahooSetGrade(info.UUID, 0.01f);
                            }
                        }
                        else
                        {
                            // The Wahoo grade takes the player's slope divided by 100, while the
                            // standard SendSlope path passes the slope unchanged; a slope of 5
                            // goes out as 0.05 to Wahoo and as 5 otherwise.
                            BLEBridge.manager.WahooSetGrade(info.UUID, BikeManager.manager.GetPlayer().CurrentSlopeForCal / 100);
                        }
                    }
                    else
                    {
                        if (GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout)
                        {
                            if (GameController.manager.ergOn && !Mathf.Approximately(GameController.manager.trainingMan.CurStep.targetPower, -1))
                            {
                                BLEBridge.manager.SendTargetPower(info.UUID, (int)GameController.manager.trainingMan.TargetPower);
                            }
                            else
                            {
                                BLEBridge.manager.SendSlope(info.UUID, 1);
                            }
                        }
                        else
                        {
                            BLEBridge.manager.SendSlope(info.UUID, BikeManager.manager.GetPlayer().CurrentSlopeForCal);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Snapshot of what to send, taken on the main thread and handed to the worker; the defaults
    /// slope 0, targetPower -1 and windRatio 1 stand when a branch does not set them.
    /// </summary>
    private class ANTSlopeOrTargetPower
    {
        public float slope;
        public float targetPower;
        public float windRatio;


    }

    /// <summary>
    /// Replaces any running worker with a new one that loops forever, sleeping lastUploadPeriod
    /// milliseconds between passes; with a null device, or one that is neither ANT nor BLE, a pass
    /// only sleeps.
    /// </summary>
    private void SetGradeAndTargetPowerThreadOnANT()
    {
        if (gradeThread != null)
        {
            gradeThread.AbortWaitForSeconds();
            gradeThread = null;
        }
        if (gradeThread == null)
        {
            gradeThread = UnityThreadHelper.CreateThread(thread =>
            {
                // Sleep length in milliseconds for the next pass: 100 after an accepted send, 500
                // after a rejected slope, 800 otherwise. The BLE path changes it only on error, so
                // there it keeps its last value.
                int lastUploadPeriod = 800;
                while (true)
                {
                    DeviceStatus info = null;
                    if (BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike)
                    {
                        info = BLEBridge.manager.GetDeviceInfoByType(DeviceType.SpinningBike);
                    }
                    else
                    {
                        info = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec);
                    }
                    if (info != null && info.DeviceMode == DeviceMode.ANT)
                    {
                        try
                        {
                            // The mutex is held across both the read and the send, and it is
                            // released in finally even when the dispatch or a send throws.
                            BLEBridge.deviceMan.AcquireDeviceOpMutex();
                            // Game objects are read on the Unity main thread through the
                            // dispatcher; the worker then waits on the task with
                            // WaitForSeconds(0.1f).
                            Task<ANTSlopeOrTargetPower> grabTask = UnityThreadHelper.Dispatcher.Dispatch(() =>
                            {
                                if (!BikeManager.manager)
                                {
                                    // With no BikeManager yet this returns null, so nothing is
                                    // sent this pass and the period stays 800.
                                    return null;
                                }
                                ANTSlopeOrTargetPower toRet = new ANTSlopeOrTargetPower { slope = 0f, targetPower = -1, windRatio = 1 };
                                switch (GameController.manager.CurMatchType)
                                {
                                    case MatchType.Workout:
                                    case MatchType.TeamWorkout:
                                        {
                                            if (GameController.manager.ergOn && !Mathf.Approximately(GameController.manager.trainingMan.CurStep.targetPower, -1))
                                            {
                                                toRet.targetPower = GameController.manager.trainingMan.TargetPower;
                                            }
                                            else
                                            {
                                                toRet.slope = 1;
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            MBike bike = BikeManager.manager.GetPlayer();
                                            toRet.slope = bike.CurrentSlopeForCal;
                                            toRet.windRatio = bike.fdrafting;
                                            break;
                                        }
                                }
                                return toRet;
                            });
                            // Reset before each send, so a pass without an accepted send sleeps
                            // 800 ms.
                            lastUploadPeriod = 800;
                            ANTSlopeOrTargetPower val = grabTask.WaitForSeconds(0.1f);
                            if (val != null)
                            {
                                if (val.targetPower > 0)//如果有目标功率，发送目标功率
                                {
                                    // A return of 0 counts as accepted and shortens the next wait
                                    // to 100 ms; any other return keeps 800.
                                    if (BLEBridge.deviceMan.SetTargetPower((int)(val.targetPower), 0) == 0)
                                    {
                                        lastUploadPeriod = 100;
                                    }
                                }
                                else
                                {
                                    // Wind resistance goes out first, using the drafting ratio
                                    // from the snapshot, and then the slope, whose result sets the
                                    // period.
                                    BLEBridge.deviceMan.SetWindResistance(-1, 0, val.windRatio);
                                    if (BLEBridge.deviceMan.SetSlope(val.slope) == 0)
                                    {
                                        lastUploadPeriod = 100;
                                    }
                                    else
                                    {
                                        lastUploadPeriod = 500;
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any error resets the period to 800 and is logged on the main thread.
                            lastUploadPeriod = 800;
                            UnityThreadHelper.Dispatcher.Dispatch(() =>
                            {
                                Debug.LogError(ex.ToString());
                            });
                        }
                        finally
                        {
                            BLEBridge.deviceMan.ReleaseDeviceOpMutex();
                        }
                    }
                    else if (info != null && info.DeviceMode == DeviceMode.BLE)
                    {
                        try
                        {
                        // BLE sends run on the worker thread with neither the device mutex nor a
                        // main-thread snapshot.
                        if (info.supportWahoo)
                        {
                            if (!info.wahooSimModeSended)
                            {
                                BLEBridge.manager.WahooSetSimMode(info.UUID);
                                info.wahooSimModeSended = true;
                            }
                            // TeamWorkout uses workout targets on BLE only in Bicycle mode;
                            // otherwise it follows the route slope.
                            if (GameController.manager.CurMatchType == MatchType.Workout || (GameController.manager.CurMatchType == MatchType.TeamWorkout && BLEBridge.manager.ConnectMode == ConnectMode.Bicycle))
                            {
                                if (GameController.manager.ergOn && !Mathf.Approximately(GameController.manager.trainingMan.CurStep.targetPower, -1))
                                {
                                    BLEBridge.manager.WahooSetTargetPower(info.UUID, (int)GameController.manager.trainingMan.TargetPower);
                                }
                                else
                                {
                                    BLEBridge.manager.WahooSetGrade(info.UUID, 0.01f);
                                }
                            }
                            else
                            {
                                BLEBridge.manager.WahooSetGrade(info.UUID, BikeManager.manager.GetPlayer().CurrentSlopeForCal / 100);
                            }
                        }
                        else
                        {
                            if (GameController.manager.CurMatchType == MatchType.Workout || (GameController.manager.CurMatchType == MatchType.TeamWorkout && BLEBridge.manager.ConnectMode == ConnectMode.Bicycle))
                            {
                                if (GameController.manager.ergOn && !Mathf.Approximately(GameController.manager.trainingMan.CurStep.targetPower, -1))
                                {
                                    BLEBridge.manager.SendTargetPower(info.UUID, (int)GameController.manager.trainingMan.TargetPower);
                                }
                                else
                                {
                                    BLEBridge.manager.SendSlope(info.UUID, 1);
                                }
                            }
                            else
                            {
                                // Drafting goes out before the slope, with a 200 ms pause between
                                // the two writes.
                                BLEBridge.manager.SendWindResistance(info.UUID, BikeManager.manager.GetPlayer().fdrafting);
                                System.Threading.Thread.Sleep(200);
                                BLEBridge.manager.SendSlope(info.UUID, BikeManager.manager.GetPlayer().CurrentSlopeForCal);
                            }
                        }
                        }
                        // An abort's interrupt still ends the thread.
                        catch (System.Exception ex) when (!(ex is System.Threading.ThreadInterruptedException))
                        {
                            lastUploadPeriod = 800;
                            UnityThreadHelper.Dispatcher.Dispatch(() =>
                            {
                                Debug.LogError(ex.ToString());
                            });
                        }
                    }

                    // Runs on every pass, including passes that found no device.
                    System.Threading.Thread.Sleep(lastUploadPeriod);
                }
            });
            gradeThread.Priority = System.Threading.ThreadPriority.Normal;
            gradeThread.Start();
        }
    }
}
