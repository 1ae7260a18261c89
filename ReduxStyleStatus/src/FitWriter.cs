/*
 * Writes one indoor-cycling activity as a FIT file through the Dynastream FIT SDK. The constructor
 * creates the file and writes the file-id and device-info messages. WriteRecord appends one record
 * message per sample. EndWriting appends lap, session and activity summaries and closes both the
 * encoder and the stream. Every method takes timestamps as milliseconds since the Unix epoch and
 * turns them into FIT date-times. The first WriteRecord call fixes the start time the summaries
 * use, while Destroy closes and deletes the partial file.
 */
using System;
using System.IO;
using UnityEngine;
using Dynastream.Fit;

public class FitWriter
{
	/// <summary>
	/// Milliseconds from the Unix epoch to the FIT epoch; adding 0.5 before the cast to long rounds
	/// the double to the nearest whole millisecond.
	/// </summary>
	private static long timestampDiff = (long)((new System.DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc) - new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds  + 0.5);

	private Encode encode;
	private FileStream file;

	/// <summary>
	/// Unix-millisecond timestamp of the first record; it stays -1 until WriteRecord runs, and
	/// EndWriting reads it for the start time and the elapsed time.
	/// </summary>
	private long startTimer = -1;

	/// <summary>
	/// FileMode.Create replaces any existing file of this name; timestamp becomes both the file's
	/// creation time and the device-info timestamp.
	/// </summary>
	public FitWriter(string fileName, long timestamp){
		System.DateTime rbase = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		#region fileID write

		FileIdMesg fileIdMesg = new FileIdMesg();

		fileIdMesg.SetType(Dynastream.Fit.File.Activity); // Set File Type to Activity
		fileIdMesg.SetManufacturer((ushort)107);
		fileIdMesg.SetProduct(22);
		fileIdMesg.SetSerialNumber(1234);

		fileIdMesg.SetTimeCreated(new Dynastream.Fit.DateTime(rbase.AddMilliseconds (timestamp)));

		#endregion


		#region DeviceInfo

		DeviceInfoMesg deviceInfoMesg = new DeviceInfoMesg();
		deviceInfoMesg.SetTimestamp(new Dynastream.Fit.DateTime(rbase.AddMilliseconds(timestamp)));
		deviceInfoMesg.SetSerialNumber(1234);
		deviceInfoMesg.SetCumOperatingTime(0);
		deviceInfoMesg.SetManufacturer((ushort)107);
		deviceInfoMesg.SetProduct(22);
		deviceInfoMesg.SetSoftwareVersion(1.00f);
		deviceInfoMesg.SetBatteryVoltage(0);
		deviceInfoMesg.SetDeviceIndex(0);
		deviceInfoMesg.SetDeviceType(0);
		deviceInfoMesg.SetHardwareVersion(0);
		deviceInfoMesg.SetBatteryStatus(0);

		#endregion

		encode = new Encode(ProtocolVersion.V20);

		file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);

		// Open must come before any Write, and these two messages go out ahead of every record
		// that WriteRecord adds.
		encode.Open(file);
		encode.Write(fileIdMesg);
		encode.Write(deviceInfoMesg); 
	}

	/// <summary>
	/// Discards the output: a failing Close is swallowed so that the delete on the next step still
	/// runs.
	/// </summary>
	public void Destroy(){
		if (file != null) {
			try{
				file.Close();
			}catch{

			}

			System.IO.File.Delete (file.Name);
		}
	}


	/// <summary>
	/// Appends one sample. heart and cadence are truncated and clamped to 0..254 to fit a byte, so
	/// 300.7 becomes 254, while power is cast straight to ushort. x_pos and z_pos become longitude
	/// and latitude, through a fixed linear mapping by default or, with raw_coord, as degrees
	/// scaled to semicircles.
	/// </summary>
	public void WriteRecord(float power, float speed, float cadence, float heart, float dis, float ati, float grade, long timestamp, float x_pos = 0, float z_pos = 0, bool raw_coord = false)
	{
		System.DateTime rbase = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		RecordMesg recordMesg = new RecordMesg();
		// The first call's timestamp becomes the session start that EndWriting uses.
		if (startTimer < 0) {
			startTimer = timestamp;
		}

		recordMesg.SetTimestamp (new Dynastream.Fit.DateTime(rbase.AddMilliseconds(timestamp)));

		int heart_val  = (int)heart;
		heart_val = Mathf.Clamp (heart_val, 0, 254);
		recordMesg.SetHeartRate((byte) heart_val);
		int cadence_val = (int)cadence;
		cadence_val = Mathf.Clamp (cadence_val, 0, 254);
		recordMesg.SetCadence((byte)cadence_val);
		recordMesg.SetDistance(dis);
		recordMesg.SetSpeed(speed);
		recordMesg.SetPower((ushort) power);
		recordMesg.SetAltitude(ati);
		recordMesg.SetGrade(grade);

		int posx, posz;
		// Same linear mapping as the non-real-map branch of LanveviaRecorder.recordST, so
		// positions in both outputs line up.
		if (!raw_coord) {
			posx = (int)(x_pos * 107.37525615 + 1437171099.864);
			posz = (int)(z_pos * 107.481664064064 + 429884195.30242);
		} else {
			// 2^32/360 semicircles per degree, so 90 degrees gives 1073741824; the product is
			// computed in float, so large values lose low bits.
			posx = (int)(x_pos * (4294967296.0f / 360.0f));
			posz = (int)(z_pos * (4294967296.0f / 360.0f));
		}
		recordMesg.SetPositionLong(posx);
		recordMesg.SetPositionLat(posz);

		encode.Write(recordMesg);
	}

	public void EndWriting(float totalAs, float totalDis, float total_time, float caroli, 
	                       float maxPower, float maxSpeed, float maxCadence, float maxHeart, 
	                       float avgPower, float avgSpeed, float avgCadence, float avgHeart, 
	                       long timestamp)
	{
		System.DateTime rbase = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		SessionMesg sessionsMesg = new SessionMesg();

		// Elapsed seconds from the first record to this call. At one second or less, for example
		// startTimer 1000000 and timestamp 1000500 giving 0.5, the caller's total_time is used
		// instead.
		float session_time = (timestamp - startTimer) / 1000.0f;
		if (session_time <= 1) {
			session_time = total_time;
		}

		sessionsMesg.SetTimestamp (new Dynastream.Fit.DateTime(rbase.AddMilliseconds(timestamp)));
		sessionsMesg.SetTotalAscent((ushort) totalAs);
		sessionsMesg.SetTotalDistance (totalDis);
		sessionsMesg.SetTotalElapsedTime (session_time);
		sessionsMesg.SetTotalCalories ((ushort) caroli);
		sessionsMesg.SetMaxPower((ushort)  maxPower);
		sessionsMesg.SetMaxSpeed (maxSpeed);
		sessionsMesg.SetMaxCadence((byte)  maxCadence);
		sessionsMesg.SetMaxHeartRate((byte)  maxHeart);
		sessionsMesg.SetAvgCadence((byte) avgCadence);
		sessionsMesg.SetAvgSpeed (avgSpeed);
		sessionsMesg.SetAvgPower((ushort)  avgPower);
		sessionsMesg.SetAvgHeartRate((byte)  avgHeart);
		// WRITE DEFAULT VALUES
		sessionsMesg.SetStartTime(new Dynastream.Fit.DateTime(rbase.AddMilliseconds(startTimer)));
		// Timer time always comes from total_time, while elapsed time may come from the timestamps
		// above.
		sessionsMesg.SetTotalTimerTime (total_time);
		sessionsMesg.SetStartPositionLat (0);
		sessionsMesg.SetStartPositionLong (0);
		sessionsMesg.SetNecLat (0);
		sessionsMesg.SetNecLong (0);
		sessionsMesg.SetTotalCycles (0);
		sessionsMesg.SetSwcLat (0);
		sessionsMesg.SetSwcLong (0);
		sessionsMesg.SetSport (Sport.Cycling);
		sessionsMesg.SetSubSport (SubSport.IndoorCycling);
		sessionsMesg.SetTotalDescent ((ushort) 0);
		sessionsMesg.SetTotalTrainingEffect (0);
		sessionsMesg.SetFirstLapIndex ((ushort) 0);
		sessionsMesg.SetNumLaps ((ushort) 1);
		sessionsMesg.SetTotalFatCalories ((ushort) 0);
		sessionsMesg.SetMessageIndex ((ushort) 0);
		sessionsMesg.SetEventGroup ((byte) 0);
		sessionsMesg.SetTrigger (SessionTrigger.ActivityEnd);
		sessionsMesg.SetEventType (EventType.Stop);

		sessionsMesg.SetEvent (Dynastream.Fit.Event.Activity);
		sessionsMesg.SetMessageIndex ((ushort) 0);

		ActivityMesg activityMesg = new ActivityMesg ();

		activityMesg.SetTimestamp (new Dynastream.Fit.DateTime(rbase.AddMilliseconds(timestamp)));
		activityMesg.SetNumSessions ((ushort) 1);
		activityMesg.SetLocalTimestamp (0);
		activityMesg.SetTotalTimerTime (total_time);
		activityMesg.SetType (Dynastream.Fit.Activity.Manual);
		activityMesg.SetEvent (Dynastream.Fit.Event.Activity);
		activityMesg.SetEventType (EventType.Stop);
		activityMesg.SetEventGroup((byte) 0);

		LapMesg lapMesg = new LapMesg ();

		// The lap is stamped with the start time, not with the end timestamp that the session and
		// activity use.
		lapMesg.SetTimestamp (new Dynastream.Fit.DateTime(rbase.AddMilliseconds(startTimer)));
		lapMesg.SetTotalAscent ((ushort) totalAs);
		lapMesg.SetTotalDistance (totalDis);
		lapMesg.SetTotalElapsedTime (session_time);
		lapMesg.SetTotalCalories ((ushort) caroli);
		lapMesg.SetMaxPower ((ushort) maxPower);
		lapMesg.SetMaxSpeed (maxSpeed);
		lapMesg.SetMaxCadence ((byte) maxCadence);
		lapMesg.SetMaxHeartRate ((byte) maxHeart);
		lapMesg.SetAvgCadence ((byte) avgCadence);
		lapMesg.SetAvgSpeed (avgSpeed);
		lapMesg.SetAvgPower ((ushort) avgPower);
		lapMesg.SetAvgHeartRate ((byte) avgHeart);
		lapMesg.SetStartTime(new Dynastream.Fit.DateTime(rbase.AddMilliseconds(startTimer)));
		lapMesg.SetTotalTimerTime (total_time);
		lapMesg.SetStartPositionLat (0);
		lapMesg.SetEndPositionLat (0);
		lapMesg.SetStartPositionLong (0);
		lapMesg.SetEndPositionLong (0);
		lapMesg.SetTotalCycles (0);
		lapMesg.SetSport (Sport.Cycling);
		lapMesg.SetSubSport (SubSport.IndoorCycling);
		lapMesg.SetTotalDescent ((ushort) 0);
		lapMesg.SetMessageIndex ((ushort) 0);
		lapMesg.SetTotalFatCalories ((ushort) 0);
		lapMesg.SetIntensity (Intensity.Active);
		lapMesg.SetLapTrigger (LapTrigger.Manual);
		lapMesg.SetEventGroup ((byte) 0);


		// Lap, session, then activity; encode.Close finishes the FIT data before the stream under
		// it is closed, so the two closes must not swap.
		encode.Write(lapMesg);
		encode.Write(sessionsMesg); 
		encode.Write(activityMesg);

		encode.Close();
		file.Close();

	}
		
}
