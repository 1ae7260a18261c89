/*
 * Records a ride into an ST stream once per second. Start launches recordST, which creates the
 * manager and an encoder for the current user and then loops while the manager is recording. Each
 * pass builds a Record holding one DeviceData per distinct device AID and, when a BikeManager
 * exists, the rider's totals, slope and position. Without a BikeManager, a record carrying device
 * data alone is written only while some device reports a value. OnDestroy appends the riding end
 * and hands the encoder back to the manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


/// <summary>
/// Per-device memory of which one-off identity fields have already gone into a record, plus the
/// small id that stands for the device in every DeviceData.
/// </summary>
internal class DeviceWrittenLog {
	public int id;
	public bool writtenAntId;
	public bool writtenManu;
	public bool writtenMode;
}

public class LanveviaRecorder : MonoBehaviour {

	public  LanveviaSTManager lanveviaStMan;
	public  LanveviaSTEncoder lanveviaStEncoder;

	private Dictionary<string, DeviceWrittenLog> deviceWrittenCache  = new Dictionary<string, DeviceWrittenLog>();

	/// <summary>
	/// Next id to hand out; ids start at 1 and rise by one for each newly seen AID.
	/// </summary>
	public int maxId = 1;

	/// <summary>
	/// Returns the same log for an AID every time and creates it on first sight, so AIDs seen as A,
	/// B, A get ids 1, 2, 1.
	/// </summary>
	private DeviceWrittenLog GetDeviceWrittenLog(string aid){

		if (deviceWrittenCache.ContainsKey (aid)) {
			return deviceWrittenCache [aid];
		}
		DeviceWrittenLog log = new DeviceWrittenLog();

		log.id = maxId;
		maxId = maxId + 1;
		deviceWrittenCache [aid] = log;

		return deviceWrittenCache [aid];

	}

	/// <summary>
	/// True when every non-null channel reads under 0.1 for power, heart, cadence and speed. It is
	/// also true when there are no channels, and it returns false at the first busy one.
	/// </summary>
	public bool isDeviceAllIdle(){
		bool rt = true;
		foreach (DeviceWrapper w in GameController.manager.deviceMan.channels) {
			if (w == null){
				continue;
			}
			rt = rt && (w != null && w.GetPower() < 0.1f && w.GetHeart() < 0.1f && w.GetCadence() < 0.1f && w.GetSpeed() < 0.1f);
			if (!rt) {
				return false;
			}
		}
		return rt;
	}

	public IEnumerator recordST(){
		Debug.Log (Path.Combine (Application.persistentDataPath, "ST"));
		this.lanveviaStMan = new LanveviaSTManager (Path.Combine (Application.persistentDataPath, "ST"));
		this.lanveviaStEncoder = lanveviaStMan.CreateEncoder(GameController.manager.userInfo.id);
	
		while (lanveviaStMan.duringRecording) {

			// The wait comes first, so the first record is written about one second after start.
			yield return new WaitForSeconds(1);

			if (BikeManager.manager != null) {
				Record newstRecord = new Record ();
				// Holds AIDs already written this pass, so a device on several channels appears
				// once, with the values from its first channel.
				List<string> writed = new List<string> ();
				// Offset from the manager's start stamp in NetManager.getTime units, truncated to
				// int.
				newstRecord.Timestampoffset = (int)(NetManager.getTime () - lanveviaStMan.startStamp);
				foreach (DeviceWrapper w in GameController.manager.deviceMan.channels) {
					if (w == null) {
						continue;
					}
					string myAID = w.AID;	
					if (writed.Contains (myAID)) {
						continue;
					}
					writed.Add (myAID);

					DeviceWrittenLog deviceLog = GetDeviceWrittenLog (myAID);
					DeviceData deviceData = new DeviceData ();
					deviceData.Id = deviceLog.id;
					deviceData.Power = (int)w.GetPower ();
					deviceData.Heart = (int)w.GetHeart ();
					deviceData.Cadence = (int)w.GetCadence ();
					deviceData.Speed = (int)w.GetSpeed ();
					// Negative readings become 0 after truncation: -3.7 becomes -3 and then 0.
					if (deviceData.Power < 0) {
						deviceData.Power = 0;
					}
					if (deviceData.Speed < 0) {
						deviceData.Speed = 0;
					}
					if (deviceData.Heart < 0) {
						deviceData.Heart = 0;
					}
					if (deviceData.Cadence < 0) {
						deviceData.Cadence = 0;
					}
						
					// Device number, type and transmission type go only into this device's first
					// record. Manufacturer and model each go into the first record in which the
					// channel reports a nonzero value.
					if (!deviceLog.writtenAntId) {
						deviceLog.writtenAntId = true;
						deviceData.Devicenumber = w.deviceNum;
						deviceData.Devicetype = w.GetChannel().DeviceTypeID;
						deviceData.Transmissiontype = w.transmitType;
					}
					if (!deviceLog.writtenManu && w.GetChannel().manufacturerID != 0) {
						deviceLog.writtenManu = true;
						deviceData.Manufactureid = w.GetChannel().manufacturerID;
					}
					if (!deviceLog.writtenMode && w.GetChannel().modelNumber != 0) {
						deviceLog.writtenMode = true;
						deviceData.Modelnumber = w.GetChannel().modelNumber;
					}
					newstRecord.Devicedatas.Add (deviceData);

				}

				MBike player = BikeManager.manager.GetPlayer();

				newstRecord.Power = (int)GameController.manager.GetPower();
				newstRecord.Speed = (int)GameController.manager.GetSpeed();
				newstRecord.Cadence = (int)GameController.manager.GetCandence();
				newstRecord.Heart = (int)GameController.manager.GetHeartRate();
				newstRecord.Accumudistance = (int)(player.AccumulateDistance);
				// Slope in hundredths, truncated: 0.057 becomes 5.
				newstRecord.Slope = (int)(player.CurrentSlope * 100.0f);

				if (GameController.manager.inTrainingMode) {
					newstRecord.Targetpower = (int)BikeManager.manager.trainingUIMan.GetTargetPower ();
				}
				// Distance in tenths, truncated: 123.45 becomes 1234.
				newstRecord.Positiondistance = (int)(player.CurrentDistance * 10.0f);
				newstRecord.Direction = player.Direction;

				// In real-map mode the map coordinate is taken as degrees and scaled to
				// semicircles; otherwise the scene position goes through the same linear mapping
				// as FitWriter.WriteRecord without raw_coord.
				if (GameController.manager.inRealMapTrainingMode) {
					Vector2 curPos = BikeManager.manager.realMapMan.ctrl.CurrentCoord ();
					newstRecord.Positionlong = (int)(curPos.x * (4294967296.0f / 360.0f));
					newstRecord.Positionlat = (int)(curPos.y * (4294967296.0f / 360.0f));
				} else {
					newstRecord.Positionlong = (int)(player.transform.position.x * 107.37525615 + 1437171099.864);
					newstRecord.Positionlat = (int)(player.transform.position.z * 107.481664064064 + 429884195.30242);
				}

				lanveviaStEncoder.WriteData (newstRecord.Timestampoffset, newstRecord);
			} else if (!isDeviceAllIdle ()) {
				Record newstRecord = new Record ();
				newstRecord.Timestampoffset = (int)(NetManager.getTime () - lanveviaStMan.startStamp);
				List<string> writed = new List<string> ();

				foreach (DeviceWrapper w in GameController.manager.deviceMan.channels) {
					if (w == null) {
						continue;
					}
					string myAID = w.AID;	
					if (writed.Contains (myAID)) {
						continue;
					}
					writed.Add (myAID);

					DeviceWrittenLog deviceLog = GetDeviceWrittenLog (myAID);
					DeviceData deviceData = new DeviceData ();
					deviceData.Id = deviceLog.id;
					deviceData.Power = (int)w.GetPower ();
					deviceData.Heart = (int)w.GetHeart ();
					deviceData.Cadence = (int)w.GetCadence ();
					deviceData.Speed = (int)w.GetSpeed ();
					if (deviceData.Power < 0) {
						deviceData.Power = 0;
					}
					if (deviceData.Speed < 0) {
						deviceData.Speed = 0;
					}
					if (deviceData.Heart < 0) {
						deviceData.Heart = 0;
					}
					if (deviceData.Cadence < 0) {
						deviceData.Cadence = 0;
					}

					if (!deviceLog.writtenAntId) {
						deviceLog.writtenAntId = true;
						deviceData.Devicenumber = w.deviceNum;
						deviceData.Devicetype = w.GetChannel().DeviceTypeID;
						deviceData.Transmissiontype = w.transmitType;
					}
					if (!deviceLog.writtenManu && w.GetChannel().manufacturerID != 0) {
						deviceLog.writtenManu = true;
						deviceData.Manufactureid = w.GetChannel().manufacturerID;
					}
					if (!deviceLog.writtenMode && w.GetChannel().modelNumber != 0) {
						deviceLog.writtenMode = true;
						deviceData.Modelnumber = w.GetChannel().modelNumber;
					}
					newstRecord.Devicedatas.Add (deviceData);
				}
				lanveviaStEncoder.WriteData (newstRecord.Timestampoffset, newstRecord);
			}


		}

	}

	// Use this for initialization
	void Start () {
		// The coroutine runs as far as its first yield before StartCoroutine returns, so
		// lanveviaStMan is already set when it is used in the next line.
		StartCoroutine (recordST ());

		lanveviaStMan.Upload (new LanveviaSTManager.UploadCallback (delegate ( string name, bool succ ) { }));

	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Closes the ride with an end marker at the current offset before the encoder goes back to the
	/// manager.
	/// </summary>
	void OnDestroy(){
		var now = NetManager.getTime ();
		int offset = (int)(now - lanveviaStMan.startStamp);
		lanveviaStEncoder.WriteRidingEnd (offset);
		lanveviaStMan.EndEncoding (this.lanveviaStEncoder);
	}


}

/// <summary>
/// Plain holder for a device's number, type, transmission type, manufacturer id and model number.
/// </summary>
internal class DeviceDetail {
	public int devicenum;
	public int devicetype;
	public int transmissionType;
	public int manuId;
	public int modeNum;
}
