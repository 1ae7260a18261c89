/*
 * Declares the protobuf-net contracts for the ST stream: a header, ride start and end markers, and
 * per-device readings. Required members are plain auto-properties. Each optional member keeps its
 * value in a nullable backing field, with ShouldSerializeX telling protobuf-net whether to write
 * it and ResetX returning it to unset. Getters hide the difference by returning 0 or an empty
 * string when unset. The ProtoMember numbers are each field's wire identity, so renumbering breaks
 * reading of streams already written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
using UnityEngine;


/// <summary>
/// Start marker: offset and riding type are required, and the room, map, workout and line ids are
/// written only when set.
/// </summary>
[ProtoContract()]
public class RidingStart {

	[ProtoMember(1, Name = "timestampoffset", IsRequired = true)]
	public int Timestampoffset {
		get;
		set;
	}

	[ProtoMember(2, Name = "ridingtype", IsRequired = true)]
	public int Ridingtype {
		get;
		set;
	}

	[ProtoMember(3, Name = "roomid", IsRequired = false)]
	public  int Roomid
	{
		// Reads 0 both when unset and when set to 0; ShouldSerializeRoomid tells the two apart.
		get { return __pbn__Roomid.GetValueOrDefault(); }
		set { __pbn__Roomid = value; }
	}

	public bool ShouldSerializeRoomid() {return __pbn__Roomid != null;}
	public void ResetRoomid() {     __pbn__Roomid = null; }  
	/// <summary>
	/// null means absent; any assignment through the setter, 0 included, makes the field
	/// serialized.
	/// </summary>
	private global::System.Nullable<int> __pbn__Roomid;

	[ProtoMember(4, Name = "mapid", IsRequired = false)]
	public  int Mapid
	{
		get { return __pbn__Mapid.GetValueOrDefault(); }
		set { __pbn__Mapid = value; }
	}

	public bool ShouldSerializeMapid() {return __pbn__Mapid != null;}
	public void ResetMapid() {     __pbn__Mapid = null; }  
	private global::System.Nullable<int> __pbn__Mapid;

	[ProtoMember(5, Name = "workoutid", IsRequired = false)]
	public  long Workoutid
	{
		get { return __pbn__Workoutid.GetValueOrDefault(); }
		set { __pbn__Workoutid = value; }
	}

	/// <summary>
	/// Workoutid is 64-bit, unlike the other optional ids, but follows the same nullable scheme.
	/// </summary>
	public bool ShouldSerializeWorkoutid() {return __pbn__Workoutid != null;}
	public void ResetWorkoutid() {     __pbn__Workoutid = null; }  
	private global::System.Nullable<long> __pbn__Workoutid;

	[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"lineid", DataFormat = global::ProtoBuf.DataFormat.Default),DefaultValue("")]
	public string Lineid
	{
		// An unset line id reads as an empty string, and assigning null through the setter unsets
		// it again.
		get { return __pbn__Lineid ?? ""; }
		set { __pbn__Lineid = value; }
	}
	public bool ShouldSerializeLineid() {return __pbn__Lineid != null;}
	public void ResetLineid() {     __pbn__Lineid = null; }  
	private string __pbn__Lineid;
}


/// <summary>
/// End marker: only the offset is required, and the record id is written only once it has been
/// assigned.
/// </summary>
[ProtoContract()]
public class RidingEnd {

	[ProtoMember(1, Name = "timestampoffset", IsRequired = true)]
	public int Timestampoffset {
		get;
		set;
	}

	[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"recordid", DataFormat = global::ProtoBuf.DataFormat.Default),DefaultValue("")]
	public string Recordid
	{
		// Same scheme as Lineid: an empty string comes back until a value is set.
		get { return __pbn__Recordid ?? ""; }
		set { __pbn__Recordid = value; }
	}
	public bool ShouldSerializeRecordid() {return __pbn__Recordid != null;}
	public void ResetRecordid() {     __pbn__Recordid = null; }  
	private string __pbn__Recordid;

}


/// <summary>
/// One device's readings inside a record. Only Id is required; LanveviaRecorder fills it with its
/// small per-AID number and sets the identity fields only in a device's first record, so later
/// entries carry Id and readings alone.
/// </summary>
[ProtoContract()]
public class DeviceData {

	[ProtoMember(1, Name = "id", IsRequired = true)]
	public int Id {
		get;
		set;
	}

	[ProtoMember(2, Name = "devicenumber", IsRequired = false)]
	public  int Devicenumber
	{
		get { return __pbn__Devicenumber.GetValueOrDefault(); }
		set { __pbn__Devicenumber = value; }
	}

	public bool ShouldSerializeDevicenumber() {return __pbn__Devicenumber != null;}
	public void ResetDevicenumber() {     __pbn__Devicenumber = null; }  
	private global::System.Nullable<int> __pbn__Devicenumber;

	[ProtoMember(3, Name = "devicetype", IsRequired = false)]
	public  int Devicetype
	{
		get { return __pbn__Devicetype.GetValueOrDefault(); }
		set { __pbn__Devicetype = value; }
	}

	public bool ShouldSerializeDevicetype() {return __pbn__Devicetype != null;}
	public void ResetDevicetype() {     __pbn__Devicetype = null; }  
	private global::System.Nullable<int> __pbn__Devicetype;

	[ProtoMember(4, Name = "transmissiontype", IsRequired = false)]
	public  int Transmissiontype
	{
		get { return __pbn__Transmissiontype.GetValueOrDefault(); }
		set { __pbn__Transmissiontype = value; }
	}

	public bool ShouldSerializeTransmissiontype() {return __pbn__Transmissiontype != null;}
	public void ResetTransmissiontype() {     __pbn__Transmissiontype = null; }  
	private global::System.Nullable<int> __pbn__Transmissiontype;

	[ProtoMember(5, Name = "manufactureid", IsRequired = false)]
	public  int Manufactureid
	{
		get { return __pbn__Manufactureid.GetValueOrDefault(); }
		set { __pbn__Manufactureid = value; }
	}

	public bool ShouldSerializeManufactureid() {return __pbn__Manufactureid != null;}
	public void ResetManufactureid() {     __pbn__Manufactureid = null; }  
	private global::System.Nullable<int> __pbn__Manufactureid;

	[ProtoMember(6, Name = "modelnumber", IsRequired = false)]
	public  int Modelnumber
	{
		get { return __pbn__Modelnumber.GetValueOrDefault(); }
		set { __pbn__Modelnumber = value; }
	}

	public bool ShouldSerializeModelnumber() {return __pbn__Modelnumber != null;}
	public void ResetModelnumber() {     __pbn__Modelnumber = null; }  
	private global::System.Nullable<int> __pbn__Modelnumber;

	/// <summary>
	/// Heart, cadence, speed and power are ints; LanveviaRecorder truncates its float readings and
	/// raises negatives to 0 before setting them.
	/// </summary>
	[ProtoMember(7, Name = "heart", IsRequired = false)]
	public  int Heart
	{
		get { return __pbn__Heart.GetValueOrDefault(); }
		set { __pbn__Heart = value; }
	}

	public bool ShouldSerializeHeart() {return __pbn__Heart != null;}
	public void ResetHeart() {     __pbn__Heart = null; }  
	private global::System.Nullable<int> __pbn__Heart;

	[ProtoMember(8, Name = "cadence", IsRequired = false)]
	public  int Cadence
	{
		get { return __pbn__Cadence.GetValueOrDefault(); }
		set { __pbn__Cadence = value; }
	}

	public bool ShouldSerializeCadence() {return __pbn__Cadence != null;}
	public void ResetCadence() {     __pbn__Cadence = null; }  
	private global::System.Nullable<int> __pbn__Cadence;

	[ProtoMember(9, Name = "speed", IsRequired = false)]
	public  int Speed
	{
		get { return __pbn__Speed.GetValueOrDefault(); }
		set { __pbn__Speed = value; }
	}

	public bool ShouldSerializeSpeed() {return __pbn__Speed != null;}
	public void ResetSpeed() {     __pbn__Speed = null; }  
	private global::System.Nullable<int> __pbn__Speed;

	[ProtoMember(10, Name = "power", IsRequired = false)]
	public  int Power
	{
		get { return __pbn__Power.GetValueOrDefault(); }
		set { __pbn__Power = value; }
	}

	public bool ShouldSerializePower() {return __pbn__Power != null;}
	public void ResetPower() {     __pbn__Power = null; }  
	private global::System.Nullable<int> __pbn__Power;
}

/// <summary>
/// Both members are required; Timestamp is unsigned 64-bit.
/// </summary>
[ProtoContract()]
public class Header {

	[ProtoMember(1, Name = "version", IsRequired = true)]
	public int Version {
		get;
		set;
	}

	[ProtoMember(2 , Name = "timestamp", IsRequired = true)]
	public UInt64 Timestamp {
		get;
		set;
	}

}
