/*
 * Declares protobuf-net contracts for a race ranking snapshot: MsgTrackRanksMessage carries a
 * count and a repeated list of MsgTrackRankingMessage entries. Each entry always sends id and lap,
 * while eliminated, distance, score and lapTime are optional. The numbers in ProtoMember are the
 * wire tags and must stay as they are for existing data to decode; tags 3 to 7 are not used. Both
 * classes implement IExtensible so fields they do not declare are kept and written back.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf.Meta;
namespace virtual_riding {
  
  [Serializable, ProtoContract(Name=@"MsgTrackRankingMessage")]
  public class MsgTrackRankingMessage : IExtensible
  {
    
    private uint _id;
    /// <summary>
    /// IsRequired makes protobuf-net always write the field, even when it is 0, and TwosComplement
    /// encodes the uint as a plain varint.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = DataFormat.TwosComplement)]
    public uint id
    {
      get { return _id; }
      set { _id = value; }
    }
    private uint _lap;
    [ProtoMember(2, IsRequired = true, Name=@"lap", DataFormat = DataFormat.TwosComplement)]
    public uint lap
    {
      get { return _lap; }
      set { _lap = value; }
    }
    private bool _eliminated;
    /// <summary>
    /// With IsRequired false and a DefaultValue, protobuf-net skips writing the field when it
    /// equals that default, so false or 0 is never sent and reads back as the default.
    /// </summary>
    [ProtoMember(8, IsRequired = false, Name=@"eliminated", DataFormat = DataFormat.Default)]
    [DefaultValue(default(bool))]
    public bool eliminated
    {
      get { return _eliminated; }
      set { _eliminated = value; }
    }
    private uint _distance;
    [ProtoMember(9, IsRequired = false, Name=@"distance", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(default(uint))]
    public uint distance
    {
      get { return _distance; }
      set { _distance = value; }
    }
    private uint _score;
    [ProtoMember(10, IsRequired = false, Name=@"score", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(default(uint))]
    public uint score
    {
      get { return _score; }
      set { _score = value; }
    }
    private uint _lapTime;
    [ProtoMember(11, IsRequired = false, Name=@"lapTime", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(default(uint))]
    public uint lapTime
    {
      get { return _lapTime; }
      set { _lapTime = value; }
    }
    private IExtension extensionObject;
    /// <summary>
    /// Holds unknown fields seen during deserialization so they survive a read followed by a write.
    /// </summary>
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
  [Serializable, ProtoContract(Name=@"MsgTrackRanksMessage")]
  public class MsgTrackRanksMessage : IExtensible
  {
    /// <summary>
    /// The list has no setter; protobuf-net adds decoded entries into this existing instance, and
    /// callers fill it the same way.
    /// </summary>
    private readonly List<virtual_riding.MsgTrackRankingMessage> _ranks = new List<virtual_riding.MsgTrackRankingMessage>();
    
    /// <summary>
    /// Sent separately from the list; nothing here keeps it equal to ranks.Count.
    /// </summary>
    private uint _count;
    [ProtoMember(1, IsRequired = true, Name=@"count", DataFormat = DataFormat.TwosComplement)]
    public uint count
    {
      get { return _count; }
      set { _count = value; }
    }
    /// <summary>
    /// Repeated tag 2: each entry is written as its own nested message, and an empty list writes
    /// nothing.
    /// </summary>
    [ProtoMember(2, Name=@"ranks", DataFormat = DataFormat.Default)]
    public List<virtual_riding.MsgTrackRankingMessage> ranks
    {
      get { return _ranks; }
    }
  
    private IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
