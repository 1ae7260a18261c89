/*
 * Declares protobuf-net contracts for a snapshot of rider positions: MsgUserPositionsMessage pairs
 * a server time in seconds with a repeated list of MsgUserPositionMessage entries. Each entry
 * always carries id, totalDistance and power, while roadNo, direction, distance and status are
 * optional, use tags 11 to 14, and are left off the wire when they hold their defaults. Tag
 * numbers decide decoding and must not change. Both classes implement IExtensible so fields they
 * do not declare are kept for re-serialization.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf.Meta;
namespace virtual_riding {
  
  [Serializable, ProtoContract(Name=@"MsgUserPositionMessage")]
  public class MsgUserPositionMessage : IExtensible
  {
    
    private uint _id;
    /// <summary>
    /// Required fields are always written, even when 0; TwosComplement stores the uint as a plain
    /// varint.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = DataFormat.TwosComplement)]
    public uint id
    {
      get { return _id; }
      set { _id = value; }
    }
    private uint _totalDistance;
    [ProtoMember(2, IsRequired = true, Name=@"totalDistance", DataFormat = DataFormat.TwosComplement)]
    public uint totalDistance
    {
      get { return _totalDistance; }
      set { _totalDistance = value; }
    }
    private uint _power;
    [ProtoMember(3, IsRequired = true, Name=@"power", DataFormat = DataFormat.TwosComplement)]
    public uint power
    {
      get { return _power; }
      set { _power = value; }
    }
    private uint _roadNo;
    /// <summary>
    /// Optional with a default of 0, so road 0 is omitted when writing and comes back as 0 when
    /// reading; tags 4 to 10 are not used.
    /// </summary>
    [ProtoMember(11, IsRequired = false, Name=@"roadNo", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(default(uint))]
    public uint roadNo
    {
      get { return _roadNo; }
      set { _roadNo = value; }
    }
    private bool _direction;
    /// <summary>
    /// Default false, so only a true direction produces bytes on the wire.
    /// </summary>
    [ProtoMember(12, IsRequired = false, Name=@"direction", DataFormat = DataFormat.Default)]
    [DefaultValue(default(bool))]
    public bool direction
    {
      get { return _direction; }
      set { _direction = value; }
    }
    private uint _distance;
    [ProtoMember(13, IsRequired = false, Name=@"distance", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(default(uint))]
    public uint distance
    {
      get { return _distance; }
      set { _distance = value; }
    }
    private uint _status;
    [ProtoMember(14, IsRequired = false, Name=@"status", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(default(uint))]
    public uint status
    {
      get { return _status; }
      set { _status = value; }
    }
    private IExtension extensionObject;
    /// <summary>
    /// Keeps unknown fields from incoming data so a round trip does not lose them.
    /// </summary>
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
  [Serializable, ProtoContract(Name=@"MsgUserPositionsMessage")]
  public class MsgUserPositionsMessage : IExtensible
  {
    /// <summary>
    /// Getter-only list; deserialization appends into this same instance instead of replacing it.
    /// </summary>
    private readonly List<virtual_riding.MsgUserPositionMessage> _positions = new List<virtual_riding.MsgUserPositionMessage>();
    
    private uint _serverTimeSec;
    /// <summary>
    /// Always written; the list below carries no count of its own, so its length is simply the
    /// number of repeated entries read.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"serverTimeSec", DataFormat = DataFormat.TwosComplement)]
    public uint serverTimeSec
    {
      get { return _serverTimeSec; }
      set { _serverTimeSec = value; }
    }
    /// <summary>
    /// Each position is a nested message under repeated tag 2, kept in wire order.
    /// </summary>
    [ProtoMember(2, Name=@"positions", DataFormat = DataFormat.Default)]
    public List<virtual_riding.MsgUserPositionMessage> positions
    {
      get { return _positions; }
    }
  
    private IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
