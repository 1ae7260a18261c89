/*
 * A protobuf-net message for one recorded sample. It carries a required timestamp offset, a list
 * of device data, and a set of optional numeric fields. Each optional field sits in a nullable
 * backing value. The getter turns "unset" into 0 or false. The matching ShouldSerialize and Reset
 * methods follow protobuf-net's naming convention, so only fields that were set are written and
 * Reset returns a field to unset.
 */
using ProtoBuf;
using System.Collections.Generic;
using UnityEngine;

[global::ProtoBuf.ProtoContract()]
public class Record
{
    /// <summary>
    /// The list is created here and has a private setter, so deserialized entries go into this
    /// instance, and callers never see a null list.
    /// </summary>
    public Record() {
        this.Devicedatas = new List<DeviceData>();
    }
    /// <summary>
    /// Required tag 1 is always written, even when it is 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, Name=@"timestampoffset", IsRequired = true)]
    public int Timestampoffset { get; set; }
    [global::ProtoBuf.ProtoMember(2, Name=@"devicedata")]
    public List<DeviceData> Devicedatas { get; private set; }
    
    /// <summary>
    /// Null means absent; the getter still reports 0, so check ShouldSerializePower to tell a real
    /// 0 from a missing value.
    /// </summary>
    private int? __pbn__Power;
    /// <summary>
    /// With TwosComplement, a negative value becomes a 10-byte varint on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"power", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Power
    {
        get { return __pbn__Power ?? default(int); }
        // Any assignment, including 0, marks the field as present and makes it serialized.
        set { __pbn__Power = value; }
    }
    public bool ShouldSerializePower()
    {
        return __pbn__Power != null;
    }
    public void ResetPower()
    {
        // Clearing back to null drops the field from the next serialization.
        __pbn__Power = null;
    }
    
    private int? __pbn__Speed;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"speed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Speed
    {
        get { return __pbn__Speed ?? default(int); }
        set { __pbn__Speed = value; }
    }
    public bool ShouldSerializeSpeed()
    {
        return __pbn__Speed != null;
    }
    public void ResetSpeed()
    {
        __pbn__Speed = null;
    }
    
    private int? __pbn__Cadence;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"cadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Cadence
    {
        get { return __pbn__Cadence ?? default(int); }
        set { __pbn__Cadence = value; }
    }
    public bool ShouldSerializeCadence()
    {
        return __pbn__Cadence != null;
    }
    public void ResetCadence()
    {
        __pbn__Cadence = null;
    }
    
    private int? __pbn__Heart;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"heart", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Heart
    {
        get { return __pbn__Heart ?? default(int); }
        set { __pbn__Heart = value; }
    }
    public bool ShouldSerializeHeart()
    {
        return __pbn__Heart != null;
    }
    public void ResetHeart()
    {
        __pbn__Heart = null;
    }
    
    private int? __pbn__Accumudistance;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"accumudistance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Accumudistance
    {
        get { return __pbn__Accumudistance ?? default(int); }
        set { __pbn__Accumudistance = value; }
    }
    public bool ShouldSerializeAccumudistance()
    {
        return __pbn__Accumudistance != null;
    }
    public void ResetAccumudistance()
    {
        __pbn__Accumudistance = null;
    }
    
    /// <summary>
    /// Slope uses TwosComplement, so negative slopes cost the full 10 bytes each.
    /// </summary>
    private int? __pbn__Slope;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"slope", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Slope
    {
        get { return __pbn__Slope ?? default(int); }
        set { __pbn__Slope = value; }
    }
    public bool ShouldSerializeSlope()
    {
        return __pbn__Slope != null;
    }
    public void ResetSlope()
    {
        __pbn__Slope = null;
    }
    
    private int? __pbn__Targetpower;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"targetpower", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Targetpower
    {
        get { return __pbn__Targetpower ?? default(int); }
        set { __pbn__Targetpower = value; }
    }
    public bool ShouldSerializeTargetpower()
    {
        return __pbn__Targetpower != null;
    }
    public void ResetTargetpower()
    {
        __pbn__Targetpower = null;
    }
    
    private int? __pbn__Positionlat;
    /// <summary>
    /// ZigZag maps small negative values to small varints, e.g. -1 is encoded as 1 and 1 as 2,
    /// which keeps signed coordinates compact.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"positionlat", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int Positionlat
    {
        get { return __pbn__Positionlat ?? default(int); }
        set { __pbn__Positionlat = value; }
    }
    public bool ShouldSerializePositionlat()
    {
        return __pbn__Positionlat != null;
    }
    public void ResetPositionlat()
    {
        __pbn__Positionlat = null;
    }
    
    private int? __pbn__Positionlong;
    /// <summary>
    /// Also ZigZag, like latitude; changing either format breaks compatibility with data already
    /// encoded.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"positionlong", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int Positionlong
    {
        get { return __pbn__Positionlong ?? default(int); }
        set { __pbn__Positionlong = value; }
    }
    public bool ShouldSerializePositionlong()
    {
        return __pbn__Positionlong != null;
    }
    public void ResetPositionlong()
    {
        __pbn__Positionlong = null;
    }
    
    private int? __pbn__Positiondistance;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"positiondistance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int Positiondistance
    {
        get { return __pbn__Positiondistance ?? default(int); }
        set { __pbn__Positiondistance = value; }
    }
    public bool ShouldSerializePositiondistance()
    {
        return __pbn__Positiondistance != null;
    }
    public void ResetPositiondistance()
    {
        __pbn__Positiondistance = null;
    }
    
    /// <summary>
    /// A bool with a nullable backing value, so false and unset differ only through
    /// ShouldSerializeDirection.
    /// </summary>
    private bool? __pbn__Direction;
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"direction", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public bool Direction
    {
        get { return __pbn__Direction ?? default(bool); }
        set { __pbn__Direction = value; }
    }
    public bool ShouldSerializeDirection()
    {
        return __pbn__Direction != null;
    }
    public void ResetDirection()
    {
        __pbn__Direction = null;
    }
}
