/*
 * Declares protobuf-net contracts for a device event and for the start and end of a race. Each
 * ProtoMember gives a field number, which alone identifies the value on the wire, and often a Name
 * that sets the field's name in the contract apart from the C# property. Required members are
 * plain auto-properties; each optional one keeps a nullable backing field, reads as 0, false or ""
 * while unset, and has ShouldSerialize and Reset methods that protobuf-net uses to skip or clear
 * it. Signed ints use DataFormat.Default and unsigned ones TwosComplement; both are plain varints,
 * so a negative int costs ten bytes.
 */
namespace com.dalmenex.app.proto
{
  /// <summary>
  /// Describes one device event; only Uuid is required, and every other field is sent only after it
  /// has been assigned.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class DeviceEvent
  {
    /// <summary>
    /// Null in any of these backing fields means the matching field is absent; the properties hide
    /// that by returning a default.
    /// </summary>
    private int? __pbn__Type;
    /// <summary>
    /// For the string fields null and "" differ: assigning "" makes ShouldSerializeName true and
    /// the empty string is written, while an unset field reads as "" but is skipped.
    /// </summary>
    private string __pbn__Name;
    private uint? __pbn__Cinfo;
    private int? __pbn__Devicenumber;
    private int? __pbn__Transmissiontype;
    private int? __pbn__Manufactureid;
    private int? __pbn__Modelnumber;
    private string __pbn__ManufactunerNameString;
    private string __pbn__ModelNumberString;
    private string __pbn__Sn;
    /// <summary>
    /// An unset Disconnect reads as false, so ShouldSerializeDisconnect is the only way to tell it
    /// from an explicit false.
    /// </summary>
    private bool? __pbn__Disconnect;
    public DeviceEvent()
    {
    }
    /// <summary>
    /// Required and stored without a nullable backing field, so it has no ShouldSerialize or Reset
    /// pair.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"uuid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Uuid { get; set; }
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Type
    {
      get { return __pbn__Type ?? default(int); }
      set { __pbn__Type = value; }
    }
    public bool ShouldSerializeType() { return __pbn__Type != null; }
    public void ResetType() { __pbn__Type = null; }
    /// <summary>
    /// Matches the "" the getter returns when Name is unset.
    /// </summary>
    [global::System.ComponentModel.DefaultValue("")]
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Name
    {
      get { return __pbn__Name ?? ""; }
      set { __pbn__Name = value; }
    }
    public bool ShouldSerializeName() { return __pbn__Name != null; }
    public void ResetName() { __pbn__Name = null; }
    /// <summary>
    /// Named C_info in the contract while the property is Cinfo; the field is unsigned and written
    /// as a varint.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"C_info", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Cinfo
    {
      get { return __pbn__Cinfo ?? default(uint); }
      set { __pbn__Cinfo = value; }
    }
    public bool ShouldSerializeCinfo() { return __pbn__Cinfo != null; }
    public void ResetCinfo() { __pbn__Cinfo = null; }
    /// <summary>
    /// Devicenumber, Transmissiontype, Manufactureid and Modelnumber are signed and read as 0 while
    /// unset, so a device reporting 0 can only be told apart through its ShouldSerialize method.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"devicenumber", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Devicenumber
    {
      get { return __pbn__Devicenumber ?? default(int); }
      set { __pbn__Devicenumber = value; }
    }
    public bool ShouldSerializeDevicenumber() { return __pbn__Devicenumber != null; }
    public void ResetDevicenumber() { __pbn__Devicenumber = null; }
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"transmissiontype", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Transmissiontype
    {
      get { return __pbn__Transmissiontype ?? default(int); }
      set { __pbn__Transmissiontype = value; }
    }
    public bool ShouldSerializeTransmissiontype() { return __pbn__Transmissiontype != null; }
    public void ResetTransmissiontype() { __pbn__Transmissiontype = null; }
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"manufactureid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Manufactureid
    {
      get { return __pbn__Manufactureid ?? default(int); }
      set { __pbn__Manufactureid = value; }
    }
    public bool ShouldSerializeManufactureid() { return __pbn__Manufactureid != null; }
    public void ResetManufactureid() { __pbn__Manufactureid = null; }
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"modelnumber", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Modelnumber
    {
      get { return __pbn__Modelnumber ?? default(int); }
      set { __pbn__Modelnumber = value; }
    }
    public bool ShouldSerializeModelnumber() { return __pbn__Modelnumber != null; }
    public void ResetModelnumber() { __pbn__Modelnumber = null; }
    [global::System.ComponentModel.DefaultValue("")]
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"manufactuner_name_string", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string ManufactunerNameString
    {
      get { return __pbn__ManufactunerNameString ?? ""; }
      set { __pbn__ManufactunerNameString = value; }
    }
    public bool ShouldSerializeManufactunerNameString() { return __pbn__ManufactunerNameString != null; }
    public void ResetManufactunerNameString() { __pbn__ManufactunerNameString = null; }
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"model_number_string", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string ModelNumberString
    {
      get { return __pbn__ModelNumberString ?? ""; }
      set { __pbn__ModelNumberString = value; }
    }
    public bool ShouldSerializeModelNumberString() { return __pbn__ModelNumberString != null; }
    public void ResetModelNumberString() { __pbn__ModelNumberString = null; }
    /// <summary>
    /// Named SN in the contract; the getter returns "" when unset.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"SN", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string Sn
    {
      get { return __pbn__Sn ?? ""; }
      set { __pbn__Sn = value; }
    }
    public bool ShouldSerializeSn() { return __pbn__Sn != null; }
    public void ResetSn() { __pbn__Sn = null; }
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"disconnect", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool Disconnect
    {
      get { return __pbn__Disconnect ?? default(bool); }
      set { __pbn__Disconnect = value; }
    }
    public bool ShouldSerializeDisconnect() { return __pbn__Disconnect != null; }
    public void ResetDisconnect() { __pbn__Disconnect = null; }
  }
  /// <summary>
  /// Start-of-race message: both fields are required, so each is written every time. mSecOffset has
  /// no Name, so its contract name comes from the property.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class BeginRace
  {
    public BeginRace() {}
    
    /// <summary>
    /// A signed int written as a plain varint; a negative value takes ten bytes.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int mSecOffset { get; set; }
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Id { get; set; }
  }
  
  /// <summary>
  /// End-of-race message: the same required mSecOffset and Id as BeginRace, plus optional totals,
  /// maxima and averages, each written only once assigned.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class EndRace
  {
    public EndRace() {}
    
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int mSecOffset { get; set; }
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string Id { get; set; }
    /// <summary>
    /// Ascent, calories, power, cadence and heart fields are unsigned; the distance, time and speed
    /// fields are signed ints in Default format.
    /// </summary>
    private uint? __pbn__Totalascent;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"totalascent", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Totalascent
    {
      get { return __pbn__Totalascent ?? default(uint); }
      set { __pbn__Totalascent = value; }
    }
    public bool ShouldSerializeTotalascent() { return __pbn__Totalascent != null; }
    public void ResetTotalascent() { __pbn__Totalascent = null; }
    /// <summary>
    /// Signed here, unlike the unsigned totalDistance in MsgRidingState.
    /// </summary>
    private int? __pbn__Totaldistance;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"totaldistance", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Totaldistance
    {
      get { return __pbn__Totaldistance ?? default(int); }
      set { __pbn__Totaldistance = value; }
    }
    public bool ShouldSerializeTotaldistance() { return __pbn__Totaldistance != null; }
    public void ResetTotaldistance() { __pbn__Totaldistance = null; }
    private int? __pbn__Totalelapsedtime;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"totalelapsedtime", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Totalelapsedtime
    {
      get { return __pbn__Totalelapsedtime ?? default(int); }
      set { __pbn__Totalelapsedtime = value; }
    }
    public bool ShouldSerializeTotalelapsedtime() { return __pbn__Totalelapsedtime != null; }
    public void ResetTotalelapsedtime() { __pbn__Totalelapsedtime = null; }
    /// <summary>
    /// Totaltime and Totalelapsedtime are separate fields, 6 and 5, each with its own presence
    /// flag.
    /// </summary>
    private int? __pbn__Totaltime;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"totaltime", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Totaltime
    {
      get { return __pbn__Totaltime ?? default(int); }
      set { __pbn__Totaltime = value; }
    }
    public bool ShouldSerializeTotaltime() { return __pbn__Totaltime != null; }
    public void ResetTotaltime() { __pbn__Totaltime = null; }
    private uint? __pbn__Totalcalories;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"totalcalories", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Totalcalories
    {
      get { return __pbn__Totalcalories ?? default(uint); }
      set { __pbn__Totalcalories = value; }
    }
    public bool ShouldSerializeTotalcalories() { return __pbn__Totalcalories != null; }
    public void ResetTotalcalories() { __pbn__Totalcalories = null; }
    private uint? __pbn__Maxpower;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"maxpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Maxpower
    {
      get { return __pbn__Maxpower ?? default(uint); }
      set { __pbn__Maxpower = value; }
    }
    public bool ShouldSerializeMaxpower() { return __pbn__Maxpower != null; }
    public void ResetMaxpower() { __pbn__Maxpower = null; }
    /// <summary>
    /// Maxspeed and Avgspeed are signed while the other maxima and averages are unsigned; an unset
    /// one reads as 0.
    /// </summary>
    private int? __pbn__Maxspeed;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"maxspeed", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Maxspeed
    {
      get { return __pbn__Maxspeed ?? default(int); }
      set { __pbn__Maxspeed = value; }
    }
    public bool ShouldSerializeMaxspeed() { return __pbn__Maxspeed != null; }
    public void ResetMaxspeed() { __pbn__Maxspeed = null; }
    private uint? __pbn__Maxcadence;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"maxcadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Maxcadence
    {
      get { return __pbn__Maxcadence ?? default(uint); }
      set { __pbn__Maxcadence = value; }
    }
    public bool ShouldSerializeMaxcadence() { return __pbn__Maxcadence != null; }
    public void ResetMaxcadence() { __pbn__Maxcadence = null; }
    private uint? __pbn__Maxheart;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"maxheart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Maxheart
    {
      get { return __pbn__Maxheart ?? default(uint); }
      set { __pbn__Maxheart = value; }
    }
    public bool ShouldSerializeMaxheart() { return __pbn__Maxheart != null; }
    public void ResetMaxheart() { __pbn__Maxheart = null; }
    private uint? __pbn__Avgcadence;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"avgcadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Avgcadence
    {
      get { return __pbn__Avgcadence ?? default(uint); }
      set { __pbn__Avgcadence = value; }
    }
    public bool ShouldSerializeAvgcadence() { return __pbn__Avgcadence != null; }
    public void ResetAvgcadence() { __pbn__Avgcadence = null; }
    private int? __pbn__Avgspeed;
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"avgspeed", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public int Avgspeed
    {
      get { return __pbn__Avgspeed ?? default(int); }
      set { __pbn__Avgspeed = value; }
    }
    public bool ShouldSerializeAvgspeed() { return __pbn__Avgspeed != null; }
    public void ResetAvgspeed() { __pbn__Avgspeed = null; }
    private uint? __pbn__Avgpower;
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"avgpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Avgpower
    {
      get { return __pbn__Avgpower ?? default(uint); }
      set { __pbn__Avgpower = value; }
    }
    public bool ShouldSerializeAvgpower() { return __pbn__Avgpower != null; }
    public void ResetAvgpower() { __pbn__Avgpower = null; }
    /// <summary>
    /// Field 15 is the highest number used, so a new field needs 16 or another unused number.
    /// </summary>
    private uint? __pbn__Avgheart;
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"avgheart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint Avgheart
    {
      get { return __pbn__Avgheart ?? default(uint); }
      set { __pbn__Avgheart = value; }
    }
    public bool ShouldSerializeAvgheart() { return __pbn__Avgheart != null; }
    public void ResetAvgheart() { __pbn__Avgheart = null; }
  }
}
