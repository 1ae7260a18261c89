/*
 * Declares protobuf-net data contracts for messages about an activity: an end-of-activity summary,
 * device details, five zone bounds, per-sample records with an optional nested balance message,
 * lap start and end, a timestamp reset, challenge start and end, and a route-position instant.
 * Each class is a plain holder with no behaviour of its own, and the classes share no state; the
 * only link between them is that Record holds a DualBalance. Required members are auto-properties
 * that are written on every serialization, even when zero. Optional scalar members keep a nullable
 * backing field with a matching ShouldSerialize/Reset pair, so only values that were explicitly
 * set reach the wire. The tag numbers in the ProtoMember attributes are the wire identity of each
 * field, and every sender and reader must agree on them.
 */
using ProtoBuf;

namespace com
{
 namespace dalmenex
 {
  namespace app
  {
   namespace proto
   {

	/// <summary>
	/// End-of-activity summary: tags 1 and 2 are required and tags 3 to 15 are optional. Decoding
	/// goes by tag number, not by the order of properties in the class, so renumbering a member
	/// breaks any data already written with the old numbers.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class ActEnd
	{

        #region The fields and public properties
        /// <summary>
        /// Each nullable field records whether its value was ever set: null means never assigned,
        /// or cleared through the matching Reset method. The public property hides this, so any
        /// code that needs presence must call ShouldSerialize instead of comparing the value with
        /// zero.
        /// </summary>
        private uint? __pbn__Totalascent;
		private int? __pbn__Totaldistance;
		private int? __pbn__Totalelapsedtime;
		private int? __pbn__Totaltime;
		private uint? __pbn__Totalcalories;
		private uint? __pbn__Maxpower;
		private int? __pbn__Maxspeed;
		private uint? __pbn__Maxcadence;
		private uint? __pbn__Maxheart;
		private uint? __pbn__Avgcadence;
		private int? __pbn__Avgspeed;
		private uint? __pbn__Avgpower;
		private uint? __pbn__Avgheart;

		/// <summary>
		/// IsRequired makes protobuf-net write this member even when it is zero. The value is
		/// encoded as a varint; for example, 300 is written as the tag byte 0x08 (field 1, wire
		/// type 0), followed by 0xAC 0x02.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"timestampoffset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Timestampoffset { get; set; }

		/// <summary>
		/// Strings use wire type 2 with a length prefix and UTF-8 bytes, so the tag byte for field
		/// 2 is (2&lt;&lt;3)|2 = 0x12. An empty string still costs two bytes: the tag and a zero
		/// length.
		/// </summary>
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"recordid", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string Recordid { get; set; }

		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"totalascent", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Totalascent
		{
			// An unset value and an explicit zero both read back as 0 here. Only
			// ShouldSerializeTotalascent can tell them apart.
			get { return __pbn__Totalascent ?? default(uint); }
			set { __pbn__Totalascent = value; }
		}
		/// <summary>
		/// protobuf-net finds ShouldSerializeX by naming convention and asks it whether to emit
		/// member X. It returns true once the setter has run, even with 0. Setting Totalascent = 0
		/// emits 0x18 0x00, while never setting it emits nothing for tag 3.
		/// </summary>
		public bool ShouldSerializeTotalascent() { return __pbn__Totalascent != null; }
		/// <summary>
		/// Puts the member back into the absent state, so the next serialization skips tag 3.
		/// protobuf-net also recognises ResetX by convention.
		/// </summary>
		public void ResetTotalascent() { __pbn__Totalascent = null; }
        	    	    	    	    	    	
		/// <summary>
		/// A signed int with TwosComplement encoding is written as a plain varint. Negative values
		/// therefore take the full ten bytes: -1 becomes nine 0xFF bytes followed by 0x01. Positive
		/// distances stay short.
		/// </summary>
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"totaldistance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Totaldistance
		{
			get { return __pbn__Totaldistance ?? default(int); }
			set { __pbn__Totaldistance = value; }
		}
		public bool ShouldSerializeTotaldistance() { return __pbn__Totaldistance != null; }
		public void ResetTotaldistance() { __pbn__Totaldistance = null; }
        	    	    	    	    	    	
		/// <summary>
		/// Tags 5 and 6 are two independent optional ints. Setting one marks only that one as
		/// present, and the other stays absent until its own setter runs.
		/// </summary>
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"totalelapsedtime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Totalelapsedtime
		{
			get { return __pbn__Totalelapsedtime ?? default(int); }
			set { __pbn__Totalelapsedtime = value; }
		}
		public bool ShouldSerializeTotalelapsedtime() { return __pbn__Totalelapsedtime != null; }
		public void ResetTotalelapsedtime() { __pbn__Totalelapsedtime = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"totaltime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Totaltime
		{
			get { return __pbn__Totaltime ?? default(int); }
			set { __pbn__Totaltime = value; }
		}
		public bool ShouldSerializeTotaltime() { return __pbn__Totaltime != null; }
		public void ResetTotaltime() { __pbn__Totaltime = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"totalcalories", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Totalcalories
		{
			get { return __pbn__Totalcalories ?? default(uint); }
			set { __pbn__Totalcalories = value; }
		}
		public bool ShouldSerializeTotalcalories() { return __pbn__Totalcalories != null; }
		public void ResetTotalcalories() { __pbn__Totalcalories = null; }
        	    	    	    	    	    	
		/// <summary>
		/// Power, cadence and heart members in this class are uint, while the speed members are
		/// int. Both use the same varint wire type. Changing a CLR type here keeps the bytes the
		/// same but changes how values at or above 2^31 are read back.
		/// </summary>
		[global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"maxpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Maxpower
		{
			get { return __pbn__Maxpower ?? default(uint); }
			set { __pbn__Maxpower = value; }
		}
		public bool ShouldSerializeMaxpower() { return __pbn__Maxpower != null; }
		public void ResetMaxpower() { __pbn__Maxpower = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"maxspeed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Maxspeed
		{
			get { return __pbn__Maxspeed ?? default(int); }
			set { __pbn__Maxspeed = value; }
		}
		public bool ShouldSerializeMaxspeed() { return __pbn__Maxspeed != null; }
		public void ResetMaxspeed() { __pbn__Maxspeed = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"maxcadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Maxcadence
		{
			get { return __pbn__Maxcadence ?? default(uint); }
			set { __pbn__Maxcadence = value; }
		}
		public bool ShouldSerializeMaxcadence() { return __pbn__Maxcadence != null; }
		public void ResetMaxcadence() { __pbn__Maxcadence = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"maxheart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Maxheart
		{
			get { return __pbn__Maxheart ?? default(uint); }
			set { __pbn__Maxheart = value; }
		}
		public bool ShouldSerializeMaxheart() { return __pbn__Maxheart != null; }
		public void ResetMaxheart() { __pbn__Maxheart = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"avgcadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Avgcadence
		{
			get { return __pbn__Avgcadence ?? default(uint); }
			set { __pbn__Avgcadence = value; }
		}
		public bool ShouldSerializeAvgcadence() { return __pbn__Avgcadence != null; }
		public void ResetAvgcadence() { __pbn__Avgcadence = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"avgspeed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Avgspeed
		{
			get { return __pbn__Avgspeed ?? default(int); }
			set { __pbn__Avgspeed = value; }
		}
		public bool ShouldSerializeAvgspeed() { return __pbn__Avgspeed != null; }
		public void ResetAvgspeed() { __pbn__Avgspeed = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"avgpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Avgpower
		{
			get { return __pbn__Avgpower ?? default(uint); }
			set { __pbn__Avgpower = value; }
		}
		public bool ShouldSerializeAvgpower() { return __pbn__Avgpower != null; }
		public void ResetAvgpower() { __pbn__Avgpower = null; }
        	    	    	    	    	    	
		/// <summary>
		/// This is the highest tag in ActEnd. A new optional member needs an unused number above
		/// 15, plus its own nullable field and ShouldSerialize/Reset pair, to keep the same
		/// presence rules.
		/// </summary>
		[global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"avgheart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Avgheart
		{
			get { return __pbn__Avgheart ?? default(uint); }
			set { __pbn__Avgheart = value; }
		}
		public bool ShouldSerializeAvgheart() { return __pbn__Avgheart != null; }
		public void ResetAvgheart() { __pbn__Avgheart = null; }
        	    	    	    	    	    	
        #endregion
	  }

	/// <summary>
	/// Device details: one required Id and five optional ints. All of them are plain varints.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class DeviceData
	{

        #region The fields and public properties
        private int? __pbn__Devicenumber;
		private int? __pbn__Devicetype;
		private int? __pbn__Transmissiontype;
		private int? __pbn__Manufactureid;
		private int? __pbn__Modelnumber;

		/// <summary>
		/// The required Id is always written, so a freshly constructed DeviceData still serializes
		/// as 0x08 0x00.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Id { get; set; }

		/// <summary>
		/// Follows the same presence pattern as the other optional members: absent until set, and
		/// the getter returns 0 while absent.
		/// </summary>
		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"devicenumber", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Devicenumber
		{
			get { return __pbn__Devicenumber ?? default(int); }
			set { __pbn__Devicenumber = value; }
		}
		public bool ShouldSerializeDevicenumber() { return __pbn__Devicenumber != null; }
		public void ResetDevicenumber() { __pbn__Devicenumber = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"devicetype", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Devicetype
		{
			get { return __pbn__Devicetype ?? default(int); }
			set { __pbn__Devicetype = value; }
		}
		public bool ShouldSerializeDevicetype() { return __pbn__Devicetype != null; }
		public void ResetDevicetype() { __pbn__Devicetype = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"transmissiontype", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Transmissiontype
		{
			get { return __pbn__Transmissiontype ?? default(int); }
			set { __pbn__Transmissiontype = value; }
		}
		public bool ShouldSerializeTransmissiontype() { return __pbn__Transmissiontype != null; }
		public void ResetTransmissiontype() { __pbn__Transmissiontype = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"manufactureid", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Manufactureid
		{
			get { return __pbn__Manufactureid ?? default(int); }
			set { __pbn__Manufactureid = value; }
		}
		public bool ShouldSerializeManufactureid() { return __pbn__Manufactureid != null; }
		public void ResetManufactureid() { __pbn__Manufactureid = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"modelnumber", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Modelnumber
		{
			get { return __pbn__Modelnumber ?? default(int); }
			set { __pbn__Modelnumber = value; }
		}
		public bool ShouldSerializeModelnumber() { return __pbn__Modelnumber != null; }
		public void ResetModelnumber() { __pbn__Modelnumber = null; }
        	    	    	    	    	    	
        #endregion
    }

	/// <summary>
	/// Five bounds, all required, with no presence tracking. Every instance writes all five tags
	/// even when the values are zero. An all-zero HrZone serializes to 10 bytes, two bytes for each
	/// field.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class HrZone
	{

        #region The fields and public properties
     
		/// <summary>
		/// The Name text such as high_bpm1 is a schema name only. On the wire just the tag numbers
		/// 1 to 5 appear, in the same order as HighBpm1 to HighBpm5.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"high_bpm1", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int HighBpm1 { get; set; }

		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"high_bpm2", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int HighBpm2 { get; set; }

		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"high_bpm3", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int HighBpm3 { get; set; }

		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"high_bpm4", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int HighBpm4 { get; set; }
		
		[global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"high_bpm5", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int HighBpm5 { get; set; }

        #endregion
    }

	/// <summary>
	/// A single sample: one required offset, ten optional ints, and an optional nested DualBalance
	/// under tag 12.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class Record
	{

        #region The fields and public properties
        private int? __pbn__Power;
		private int? __pbn__Speed;
		private int? __pbn__Cadence;
		private int? __pbn__Heart;
		private int? __pbn__Distance;
		private int? __pbn__Slope;
		private int? __pbn__Targetpower;
		private int? __pbn__Altitude;
		/// <summary>
		/// The two position fields are the only members in the file encoded as ZigZag, and both
		/// their setters and readers depend on that format.
		/// </summary>
		private int? __pbn__Positionlat;
		private int? __pbn__Positionlong;

		/// <summary>
		/// This is the only member of Record that is always written, so a Record with nothing else
		/// set is two bytes once the offset is small.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"timestampoffset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Timestampoffset { get; set; }

		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"power", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Power
		{
			get { return __pbn__Power ?? default(int); }
			set { __pbn__Power = value; }
		}
		public bool ShouldSerializePower() { return __pbn__Power != null; }
		public void ResetPower() { __pbn__Power = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"speed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Speed
		{
			get { return __pbn__Speed ?? default(int); }
			set { __pbn__Speed = value; }
		}
		public bool ShouldSerializeSpeed() { return __pbn__Speed != null; }
		public void ResetSpeed() { __pbn__Speed = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"cadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Cadence
		{
			get { return __pbn__Cadence ?? default(int); }
			set { __pbn__Cadence = value; }
		}
		public bool ShouldSerializeCadence() { return __pbn__Cadence != null; }
		public void ResetCadence() { __pbn__Cadence = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"heart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Heart
		{
			get { return __pbn__Heart ?? default(int); }
			set { __pbn__Heart = value; }
		}
		public bool ShouldSerializeHeart() { return __pbn__Heart != null; }
		public void ResetHeart() { __pbn__Heart = null; }
        	    	    	    	    	    	
		/// <summary>
		/// Distance here is the per-sample value. It is separate from the Totaldistance members of
		/// ActEnd and LapEnd and has no link to them in code.
		/// </summary>
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"distance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Distance
		{
			get { return __pbn__Distance ?? default(int); }
			set { __pbn__Distance = value; }
		}
		public bool ShouldSerializeDistance() { return __pbn__Distance != null; }
		public void ResetDistance() { __pbn__Distance = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"slope", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Slope
		{
			get { return __pbn__Slope ?? default(int); }
			set { __pbn__Slope = value; }
		}
		public bool ShouldSerializeSlope() { return __pbn__Slope != null; }
		public void ResetSlope() { __pbn__Slope = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"targetpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Targetpower
		{
			get { return __pbn__Targetpower ?? default(int); }
			set { __pbn__Targetpower = value; }
		}
		public bool ShouldSerializeTargetpower() { return __pbn__Targetpower != null; }
		public void ResetTargetpower() { __pbn__Targetpower = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"altitude", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Altitude
		{
			get { return __pbn__Altitude ?? default(int); }
			set { __pbn__Altitude = value; }
		}
		public bool ShouldSerializeAltitude() { return __pbn__Altitude != null; }
		public void ResetAltitude() { __pbn__Altitude = null; }
        	    	    	    	    	    	
		/// <summary>
		/// ZigZag maps signed values to small unsigned ones: -1 becomes 1, 1 becomes 2, and -5
		/// becomes 9. Each of these fits in one byte, where TwosComplement would spend ten bytes on
		/// any negative. The reader must use the same format, because switching formats changes the
		/// meaning of the same bytes.
		/// </summary>
		[global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"positionlat", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int Positionlat
		{
			get { return __pbn__Positionlat ?? default(int); }
			set { __pbn__Positionlat = value; }
		}
		public bool ShouldSerializePositionlat() { return __pbn__Positionlat != null; }
		public void ResetPositionlat() { __pbn__Positionlat = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"positionlong", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int Positionlong
		{
			get { return __pbn__Positionlong ?? default(int); }
			set { __pbn__Positionlong = value; }
		}
		public bool ShouldSerializePositionlong() { return __pbn__Positionlong != null; }
		public void ResetPositionlong() { __pbn__Positionlong = null; }
        	    	    	    	    	    	
		/// <summary>
		/// A nested message is written as wire type 2 with a length prefix, so the tag byte for
		/// field 12 is (12&lt;&lt;3)|2 = 0x62. Presence is tracked by the object reference rather
		/// than a ShouldSerialize method.
		/// </summary>
		[global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"balance", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public DualBalance Balance { get; set; }

      
        #endregion

    }

	/// <summary>
	/// Once a Record carries a Balance, all five of these uints are written, because each one is
	/// required.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class DualBalance
	{

        #region The fields and public properties
       
		/// <summary>
		/// The property name is kept exactly as spelled. Renaming it does not change the wire
		/// format, because decoding uses tag 1.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"lef_right_balance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint LefRightBalance { get; set; }

		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"left_torque_effectiveness", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint LeftTorqueEffectiveness { get; set; }

		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"right_torque_effectiveness", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint RightTorqueEffectiveness { get; set; }

		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"left_pedal_smoothness", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint LeftPedalSmoothness { get; set; }

		[global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"right_pedal_smoothness", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint RightPedalSmoothness { get; set; }

        #endregion

    }
      
	/// <summary>
	/// Holds only a required offset, so even a default LapStart produces the two bytes 0x08 0x00.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class LapStart
	{
        #region The fields and public properties

		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"timestampoffset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Timestampoffset { get; set; }

        #endregion
      }

	/// <summary>
	/// Uses the same optional pattern as ActEnd, but with different tag numbers. Totalelapsedtime
	/// is tag 2 here but 5 in ActEnd, and Totalascent is tag 5 here but 3 in ActEnd. Tags must not
	/// be copied between the two classes. This class also adds Totaldescent and the two temperature
	/// members.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class LapEnd
	{

        #region The fields and public properties
        /// <summary>
        /// As in ActEnd, each nullable field is the presence flag and the storage for its property
        /// at once.
        /// </summary>
        private int? __pbn__Totalelapsedtime;
		private int? __pbn__Totaltime;
		private int? __pbn__Totaldistance;
		private uint? __pbn__Totalascent;
		private uint? __pbn__Totaldescent;
		private uint? __pbn__Totalcalories;
		private uint? __pbn__Maxpower;
		private int? __pbn__Maxspeed;
		private uint? __pbn__Maxcadence;
		private uint? __pbn__Maxheart;
		private uint? __pbn__Avgcadence;
		private int? __pbn__Avgspeed;
		private uint? __pbn__Avgpower;
		private uint? __pbn__Avgheart;
		private uint? __pbn__Maxtemperature;
		private uint? __pbn__Avgtemperature;

		/// <summary>
		/// This is the only required member of LapEnd; everything from tag 2 onward is written only
		/// when set.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"timestampoffset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Timestampoffset { get; set; }

		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"totalelapsedtime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Totalelapsedtime
		{
			get { return __pbn__Totalelapsedtime ?? default(int); }
			set { __pbn__Totalelapsedtime = value; }
		}
		public bool ShouldSerializeTotalelapsedtime() { return __pbn__Totalelapsedtime != null; }
		public void ResetTotalelapsedtime() { __pbn__Totalelapsedtime = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"totaltime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Totaltime
		{
			get { return __pbn__Totaltime ?? default(int); }
			set { __pbn__Totaltime = value; }
		}
		public bool ShouldSerializeTotaltime() { return __pbn__Totaltime != null; }
		public void ResetTotaltime() { __pbn__Totaltime = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"totaldistance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Totaldistance
		{
			get { return __pbn__Totaldistance ?? default(int); }
			set { __pbn__Totaldistance = value; }
		}
		public bool ShouldSerializeTotaldistance() { return __pbn__Totaldistance != null; }
		public void ResetTotaldistance() { __pbn__Totaldistance = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"totalascent", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Totalascent
		{
			get { return __pbn__Totalascent ?? default(uint); }
			set { __pbn__Totalascent = value; }
		}
		public bool ShouldSerializeTotalascent() { return __pbn__Totalascent != null; }
		public void ResetTotalascent() { __pbn__Totalascent = null; }
        	    	    	    	    	    	
		/// <summary>
		/// Totaldescent exists only in this class; ActEnd has no descent member.
		/// </summary>
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"totaldescent", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Totaldescent
		{
			get { return __pbn__Totaldescent ?? default(uint); }
			set { __pbn__Totaldescent = value; }
		}
		public bool ShouldSerializeTotaldescent() { return __pbn__Totaldescent != null; }
		public void ResetTotaldescent() { __pbn__Totaldescent = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"totalcalories", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Totalcalories
		{
			get { return __pbn__Totalcalories ?? default(uint); }
			set { __pbn__Totalcalories = value; }
		}
		public bool ShouldSerializeTotalcalories() { return __pbn__Totalcalories != null; }
		public void ResetTotalcalories() { __pbn__Totalcalories = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"maxpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Maxpower
		{
			get { return __pbn__Maxpower ?? default(uint); }
			set { __pbn__Maxpower = value; }
		}
		public bool ShouldSerializeMaxpower() { return __pbn__Maxpower != null; }
		public void ResetMaxpower() { __pbn__Maxpower = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"maxspeed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Maxspeed
		{
			get { return __pbn__Maxspeed ?? default(int); }
			set { __pbn__Maxspeed = value; }
		}
		public bool ShouldSerializeMaxspeed() { return __pbn__Maxspeed != null; }
		public void ResetMaxspeed() { __pbn__Maxspeed = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"maxcadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Maxcadence
		{
			get { return __pbn__Maxcadence ?? default(uint); }
			set { __pbn__Maxcadence = value; }
		}
		public bool ShouldSerializeMaxcadence() { return __pbn__Maxcadence != null; }
		public void ResetMaxcadence() { __pbn__Maxcadence = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"maxheart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Maxheart
		{
			get { return __pbn__Maxheart ?? default(uint); }
			set { __pbn__Maxheart = value; }
		}
		public bool ShouldSerializeMaxheart() { return __pbn__Maxheart != null; }
		public void ResetMaxheart() { __pbn__Maxheart = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"avgcadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Avgcadence
		{
			get { return __pbn__Avgcadence ?? default(uint); }
			set { __pbn__Avgcadence = value; }
		}
		public bool ShouldSerializeAvgcadence() { return __pbn__Avgcadence != null; }
		public void ResetAvgcadence() { __pbn__Avgcadence = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"avgspeed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int Avgspeed
		{
			get { return __pbn__Avgspeed ?? default(int); }
			set { __pbn__Avgspeed = value; }
		}
		public bool ShouldSerializeAvgspeed() { return __pbn__Avgspeed != null; }
		public void ResetAvgspeed() { __pbn__Avgspeed = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"avgpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Avgpower
		{
			get { return __pbn__Avgpower ?? default(uint); }
			set { __pbn__Avgpower = value; }
		}
		public bool ShouldSerializeAvgpower() { return __pbn__Avgpower != null; }
		public void ResetAvgpower() { __pbn__Avgpower = null; }
        	    	    	    	    	    	
		[global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"avgheart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Avgheart
		{
			get { return __pbn__Avgheart ?? default(uint); }
			set { __pbn__Avgheart = value; }
		}
		public bool ShouldSerializeAvgheart() { return __pbn__Avgheart != null; }
		public void ResetAvgheart() { __pbn__Avgheart = null; }
        	    	    	    	    	    	
		/// <summary>
		/// Tags from 16 upward need a two-byte key. (16&lt;&lt;3)|0 = 128 is written as 0x80 0x01,
		/// so this member costs at least three bytes when present.
		/// </summary>
		[global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"maxtemperature", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Maxtemperature { get { return __pbn__Maxtemperature ?? default(uint); }
			set { __pbn__Maxtemperature = value; }
		}
		public bool ShouldSerializeMaxtemperature() { return __pbn__Maxtemperature != null; }
		public void ResetMaxtemperature() { __pbn__Maxtemperature = null; }

		/// <summary>
		/// Same pattern as the member above, under tag 17, whose key is 0x88 0x01.
		/// </summary>
		[global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"avgtemperature", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Avgtemperature { get { return __pbn__Avgtemperature ?? default(uint); }
			set { __pbn__Avgtemperature = value; }
		}
		public bool ShouldSerializeAvgtemperature() { return __pbn__Avgtemperature != null; }
		public void ResetAvgtemperature() { __pbn__Avgtemperature = null; }
		#endregion
    }

	/// <summary>
	/// A single required 64-bit value, the only ulong in the file. A value near 2^64 takes ten
	/// varint bytes, and zero still takes two.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class ResetTimeStamp
	{

        #region The fields and public properties

		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public ulong Timestamp { get; set; }

        #endregion
      }
      
	/// <summary>
	/// mSecOffset has no Name argument, so protobuf-net falls back to the member name for schema
	/// purposes. The wire still uses only tag 1.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class ChallengeStart
	{
        #region The fields and public properties

		/// <summary>
		/// This offset is a signed int with TwosComplement encoding, so a negative offset is
		/// written as ten bytes.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int mSecOffset { get; set; }

		/// <summary>
		/// Lid is a required string, so it is written with a length prefix on every serialization.
		/// </summary>
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"lid", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string Lid { get; set; }

        #endregion
      }

	/// <summary>
	/// Uses tags 1 and 2 with the same types as ChallengeStart, so both messages encode those
	/// fields identically. It adds a required bool under tag 3.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class ChallengeEnd
	{
        #region The fields and public properties

		[global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int mSecOffset { get; set; }

		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"lid", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string Lid { get; set; }

		/// <summary>
		/// A bool is written as a varint 0 or 1, and because it is required, false is still emitted
		/// as 0x18 0x00.
		/// </summary>
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"finish", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public bool Finish { get; set; }

        #endregion
    }

	/// <summary>
	/// Four required members and one optional member. The nullable field for the optional member is
	/// declared above the region, unlike in the other classes.
	/// </summary>
	[global::ProtoBuf.ProtoContract()]
    public class LanveviaInstant
	{
        private int? __pbn__coachRidingTime;

        #region The fields and public properties
       
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int mSecOffset { get; set; }

		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"routeid", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Routeid { get; set; }

		/// <summary>
		/// Required, so Direction is always written, 0x18 0x00 when false.
		/// </summary>
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"direction", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public bool Direction { get; set; }

		/// <summary>
		/// An unsigned varint; for example, 1000 is written as 0xE8 0x07 after the tag byte 0x20.
		/// </summary>
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"positiondistance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint Positiondistance { get; set; }

		/// <summary>
		/// The convention methods must be named ShouldSerialize or Reset followed by the exact
		/// property name, lowercase c included. If the property is renamed without renaming the
		/// methods, protobuf-net no longer pairs them with it.
		/// </summary>
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"coachRidingTime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public int coachRidingTime
		{
			get { return __pbn__coachRidingTime ?? default(int); }
			set { __pbn__coachRidingTime = value; }
		}
		public bool ShouldSerializecoachRidingTime() { return __pbn__coachRidingTime != null; }
		public void ResetcoachRidingTime() { __pbn__coachRidingTime = null; }

        #endregion
    }
  }
 }
}
}
