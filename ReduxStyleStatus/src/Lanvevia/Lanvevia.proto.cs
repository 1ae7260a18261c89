/*
 * Declares protobuf-net message contracts for a rider's live state, user profiles, batched
 * positions and minimap positions, and gives MsgRidingState helpers that turn its packed integer
 * fields into usable values. Each optional field keeps a nullable backing field whose getter reads
 * as zero when unset, while the ShouldSerialize and Reset methods beside it let protobuf-net skip
 * the field and let callers clear it. Speed, distance, offset and acceleration travel as
 * hundredths, and status, roadNo and equit pack several values into bits, each read and written by
 * a matching getter and setter pair. The equipment helpers read the shared equipment lists on
 * GameController.manager.equipMan, so SetEquipInfo packs ids it finds there and
 * ParseAndSetEquipInfo hands decoded ids back to SetEquipment.
 */
using System.Collections.Generic;
using static System.Convert;

namespace Lanvevia
{
  namespace proto
  {
    /// <summary>
    /// One rider's state message: fields marked IsRequired are written on every serialization, the
    /// rest only once assigned. Field numbers, not names, identify values on the wire, so changing
    /// a number stops old and new messages matching.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class MsgRidingState
    {
      public MsgRidingState() {}

      [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint id { get; set; }
      [global::ProtoBuf.ProtoMember(2, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint power { get; set; }
      [global::ProtoBuf.ProtoMember(3, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint speed { get; set; }
      /// <summary>
      /// ZigZag suits this signed field, because negative values then encode in a few bytes instead
      /// of the ten a plain varint spends on a negative int.
      /// </summary>
      [global::ProtoBuf.ProtoMember(4, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
      public int acceleration { get; set; }
      [global::ProtoBuf.ProtoMember(5, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint distance { get; set; }
      [global::ProtoBuf.ProtoMember(6, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
      public int offset { get; set; }
      /// <summary>
      /// Null here means roadNo is absent; the getter turns that into 0, so reading the property
      /// cannot tell an unset value from an explicit 0, and ShouldSerializeroadNo is the way to
      /// check.
      /// </summary>
      private uint? __pbn__roadNo;
      [global::ProtoBuf.ProtoMember(7, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint roadNo
      {
        get { return __pbn__roadNo ?? default(uint); }
        set { __pbn__roadNo = value; }
      }
      /// <summary>
      /// protobuf-net looks for ShouldSerialize and Reset methods named after a member and uses
      /// them to decide whether to write it and to clear it; the same pair follows every optional
      /// field below.
      /// </summary>
      public bool ShouldSerializeroadNo() { return __pbn__roadNo != null; }
      public void ResetroadNo() { __pbn__roadNo = null; }
      /// <summary>
      /// Holds the equipment bit layout that ParseAndSetEquipInfo decodes and SetEquipInfo builds.
      /// </summary>
      private uint? __pbn__equit;
      [global::ProtoBuf.ProtoMember(8, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint equit
      {
        get { return __pbn__equit ?? default(uint); }
        set { __pbn__equit = value; }
      }
      public bool ShouldSerializeequit() { return __pbn__equit != null; }
      public void Resetequit() { __pbn__equit = null; }
      [global::ProtoBuf.ProtoMember(9, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint elevation { get; set; }
      [global::ProtoBuf.ProtoMember(10, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint ridingtime { get; set; }
      [global::ProtoBuf.ProtoMember(11, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint totalDistance { get; set; }
      /// <summary>
      /// Microseconds as an unsigned 64-bit value; GetServerTime and SetServerTime expose it as a
      /// signed long.
      /// </summary>
      private ulong? __pbn__serverTimeUsec;
      [global::ProtoBuf.ProtoMember(12, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public ulong serverTimeUsec
      {
        get { return __pbn__serverTimeUsec ?? default(ulong); }
        set { __pbn__serverTimeUsec = value; }
      }
      public bool ShouldSerializeserverTimeUsec() { return __pbn__serverTimeUsec != null; }
      public void ResetserverTimeUsec() { __pbn__serverTimeUsec = null; }
      private uint? __pbn__symbol;
      [global::ProtoBuf.ProtoMember(13, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint symbol
      {
        get { return __pbn__symbol ?? default(uint); }
        set { __pbn__symbol = value; }
      }
      public bool ShouldSerializesymbol() { return __pbn__symbol != null; }
      public void Resetsymbol() { __pbn__symbol = null; }
      private uint? __pbn__x;
      [global::ProtoBuf.ProtoMember(14, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint x
      {
        get { return __pbn__x ?? default(uint); }
        set { __pbn__x = value; }
      }
      public bool ShouldSerializex() { return __pbn__x != null; }
      public void Resetx() { __pbn__x = null; }
      private uint? __pbn__z;
      [global::ProtoBuf.ProtoMember(15, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint z
      {
        get { return __pbn__z ?? default(uint); }
        set { __pbn__z = value; }
      }
      public bool ShouldSerializez() { return __pbn__z != null; }
      public void Resetz() { __pbn__z = null; }
      private uint? __pbn__cadence;
      [global::ProtoBuf.ProtoMember(16, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint cadence
      {
        get { return __pbn__cadence ?? default(uint); }
        set { __pbn__cadence = value; }
      }
      public bool ShouldSerializecadence() { return __pbn__cadence != null; }
      public void Resetcadence() { __pbn__cadence = null; }
      private uint? __pbn__heartrate;
      [global::ProtoBuf.ProtoMember(17, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint heartrate
      {
        get { return __pbn__heartrate ?? default(uint); }
        set { __pbn__heartrate = value; }
      }
      public bool ShouldSerializeheartrate() { return __pbn__heartrate != null; }
      public void Resetheartrate() { __pbn__heartrate = null; }
      private uint? __pbn__rid;
      [global::ProtoBuf.ProtoMember(18, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint rid
      {
        get { return __pbn__rid ?? default(uint); }
        set { __pbn__rid = value; }
      }
      public bool ShouldSerializerid() { return __pbn__rid != null; }
      public void Resetrid() { __pbn__rid = null; }
      private uint? __pbn__posture;
      [global::ProtoBuf.ProtoMember(19, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint posture
      {
        get { return __pbn__posture ?? default(uint); }
        set { __pbn__posture = value; }
      }
      public bool ShouldSerializeposture() { return __pbn__posture != null; }
      public void Resetposture() { __pbn__posture = null; }
      /// <summary>
      /// Bit field: bit 0 is read by IsLimit and bit 1 by IsLockingSpeed; an unset status reads as
      /// 0, so both report false.
      /// </summary>
      private uint? __pbn__status;
      [global::ProtoBuf.ProtoMember(20, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint status
      {
        get { return __pbn__status ?? default(uint); }
        set { __pbn__status = value; }
      }
      public bool ShouldSerializestatus() { return __pbn__status != null; }
      public void Resetstatus() { __pbn__status = null; }
      private uint? __pbn__watchingId;
      [global::ProtoBuf.ProtoMember(21, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint watchingId
      {
        get { return __pbn__watchingId ?? default(uint); }
        set { __pbn__watchingId = value; }
      }
      public bool ShouldSerializewatchingId() { return __pbn__watchingId != null; }
      public void ResetwatchingId() { __pbn__watchingId = null; }
      private uint? __pbn__device;
      [global::ProtoBuf.ProtoMember(22, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint device
      {
        get { return __pbn__device ?? default(uint); }
        set { __pbn__device = value; }
      }
      public bool ShouldSerializedevice() { return __pbn__device != null; }
      public void Resetdevice() { __pbn__device = null; }

      public bool IsLimit()
      {
        // Convert.ToBoolean on a uint returns true for any nonzero value, so the masked bit maps
        // straight to the flag.
        return ToBoolean(status & 1u);
      }

      /// <summary>
      /// Sets or clears bit 0 and leaves the other status bits as they are. A zero result is stored
      /// only when status is already set.
      /// </summary>
      public void SetLimitStatus(bool isLimit)
      {
        uint s = status;
        if (isLimit)
          s |= 1u;
        else
          s &= ~1u;

        // A zero result is written back only when status is already set. An unset status stays
        // unset and is omitted from the message.
        if (s > 0 || ShouldSerializestatus())
        {
          status = s;
        }
      }

      public bool IsLockingSpeed()
      {
        // Mask 2 isolates bit 1; status 3 gives 2, which is true, and status 1 gives 0, which is
        // false.
        return ToBoolean(status & 2u);
      }

      /// <summary>
      /// Works like SetLimitStatus but on bit 1. A zero result is written back only when status is set.
      /// </summary>
      public void SetLockingSpeed(bool lockSpeed)
      {
        uint s = status;
        if (lockSpeed)
          s |= 2u;
        else
          s &= ~2u;

        if (s > 0 || ShouldSerializestatus())
        {
          status = s;
        }
      }

      /// <summary>
      /// acceleration holds hundredths, so -150 reads as -1.5; casting to float before dividing
      /// keeps the fraction.
      /// </summary>
      public float GetAccelaration()
      {
        return (float) acceleration / 100;
      }

      public void SetAccelaration(float value)
      {
        // Convert.ToInt32 rounds to the nearest integer, so 1.234 stores 123; a product beyond the
        // int range throws OverflowException.
        acceleration = ToInt32(value * 100);
      }

      public float GetSpeed()
      {
        return (float) speed / 100;
      }

      public void SetSpeed(float value)
      {
        // Values at or below zero store 0 because speed is unsigned and Convert.ToUInt32 throws on
        // a negative result; a positive value is scaled and rounded, so 3.456 stores 346.
        if (value <= 0)
          speed = 0;
        else
          speed = ToUInt32(value * 100);
      }

      public float GetOffset()
      {
        return (float) offset / 100;
      }

      public void SetOffset(float value)
      {
        // Unlike speed and distance, offset is signed and takes negative input unclamped, so -0.25
        // stores -25.
        offset = ToInt32(value * 100);
      }

      public float GetDistance()
      {
        return (float) distance / 100;
      }

      public void SetDistance(float value)
      {
        // Clamped like SetSpeed: zero or negative input stores 0, and 12.5 stores 1250.
        if (value <= 0)
          distance = 0;
        else
          distance = ToUInt32(value * 100);
      }

      public long GetServerTime()
      {
        // The cast reinterprets the bits in an unchecked context, and an unset field reads as 0.
        return (long) serverTimeUsec;
      }

      public void SetServerTime(long value)
      {
        // Assigning makes serverTimeUsec present even for 0; a negative long wraps to a large
        // ulong that GetServerTime casts back to the same value.
        serverTimeUsec = (ulong) value;
      }

      /// <summary>
      /// Bit 0 of equit picks the layout. When set, bits 1 to 9 hold a single dress id; when clear,
      /// bits 1 to 9 hold jerseys, bits 10 to 17 bicycle, bits 18 to 24 helmet and the bits from 25
      /// up glasses. Every slot, including one that reads 0, is passed to SetEquipment. For example
      /// equit 3080 has bit 0 clear and yields jerseys 4, bicycle 3, helmet 0 and glasses 0.
      /// </summary>
      public void ParseAndSetEquipInfo(global::sync_messages.UserInfo userInfo)
      {
        // dress
        if ((equit & 1) == 1)
        {
          // For equit 5, binary 101, this gives dress id 2.
          uint dressindex = (equit >> 1) & 511;
          GameController.manager.equipMan.SetEquipment("dress", dressindex, userInfo);
          // The early return skips the dressInfo reset below, so a dress leaves userInfo.dressInfo
          // untouched.
          return;
        }
        else
        {
          uint jerseysIndex = (equit >> 1) & 511;
          GameController.manager.equipMan.SetEquipment("jerseys", jerseysIndex, userInfo);

          uint bicycleIndex = (equit >> 10) & 255;
          GameController.manager.equipMan.SetEquipment("bicycle", bicycleIndex, userInfo);

          uint helmetIndex = (equit >> 18) & 127;
          GameController.manager.equipMan.SetEquipment("helmet", helmetIndex, userInfo);

          uint glassesIndex = (equit >> 25) & 511;
          GameController.manager.equipMan.SetEquipment("glasses", glassesIndex, userInfo);
        }

        // Reached only in the equipment layout; for any user other than the local one held in
        // GameController.manager.userInfo, dressInfo is dropped.
        if (userInfo.id != GameController.manager.userInfo.id)
        {
          userInfo.dressInfo = null;
        }
      }

      /// <summary>
      /// Rebuilds equit in the layout ParseAndSetEquipInfo reads. Ids are ORed in without masking,
      /// so each must fit its slot (9 bits for jerseys, 8 for bicycle, 7 for helmet) or it spills
      /// into the next slot's bits.
      /// </summary>
      public void SetEquipInfo(global::sync_messages.UserInfo userInfo)
      {
        // Clearing first makes the result depend only on userInfo, not on any earlier equit.
        equit = 0;

        if (userInfo.dressInfo != null && userInfo.dressInfo.visible == true)
        {
          equit |= 1 << 0;

          // If the dress id is not among the local entries, the method returns with equit left at
          // 1, the dress flag with id 0.
          uint dressIndex = FindLocalEquipIndex("dress", userInfo.dressInfo.eid);
          if (dressIndex == uint.MaxValue)
            return;
          else
            equit |= dressIndex << 1;
        }
        else
        {
          // Keys missing from localEqiupDict are skipped before lookup, since FindLocalEquipIndex
          // indexes localEqiupDict[type] with no check of its own.
          foreach (string key in userInfo.equipmentDict.Keys)
          {
            if (!GameController.manager.equipMan.localEqiupDict.ContainsKey(key))
              continue;

            uint index = FindLocalEquipIndex(key, userInfo.equipmentDict[key].eid);
            if (index == uint.MaxValue)
              continue;

            // Only these four slots are packed; any other key that passes the checks falls to
            // default and leaves equit unchanged.
            switch (key)
            {
              case "bicycle":
                {
                  equit |= (index << 10);
                }
                break;

              case "jerseys":
                {
                  equit |= (index << 1);
                }
                break;

              case "helmet":
                {
                  equit |= (index << 18);
                }
                break;

              case "glasses":
                {
                  equit |= (index << 25);
                }
                break;

              default:break;
            }
          }
        }
      }

      /// <summary>
      /// Scans the type's local list in order and returns the id field of the first entry whose eid
      /// matches by string equality, not the position i; uint.MaxValue means no match, and both
      /// callers test for it.
      /// </summary>
      private uint FindLocalEquipIndex(string type, string eid)
      {
        for (int i = 0; i < GameController.manager.equipMan.localEqiupDict[type].Count; ++i)
        {
          if (GameController.manager.equipMan.localEqiupDict[type][i].eid == eid)
          {
            return (uint) GameController.manager.equipMan.localEqiupDict[type][i].id;
          }
        }

        return uint.MaxValue;
      }

      /// <summary>
      /// Bit 0 is the next direction and bits 1 to 8 the next id; roadNo 0x0C05 gives next id 2
      /// with direction true. An unset roadNo reads as 0, giving id 0 and false.
      /// </summary>
      public KeyValuePair<uint, bool> GetNextRoadInfo()
      {
        uint nextId = (roadNo & 0x1FE) >> 1;
        bool nextDir = (roadNo & 0x1) == 0 ? false : true;

        return new KeyValuePair<uint, bool>(nextId, nextDir);
      }

      public KeyValuePair<uint, bool> GetCurRoadInfo()
      {
        // Bits 10 to 17 hold the current id and bit 9 its direction; for 0x0C05 the mask leaves
        // 0xC00, shifted to 3, and bit 9 is clear, so the direction is false.
        uint curId = (roadNo & 0x3FC00) >> 10;
        bool curDir = (roadNo & 0x200) == 0 ? false : true;

        return new KeyValuePair<uint, bool>(curId, curDir);
      }

      /// <summary>
      /// Writes the four road fields into the layout read by GetNextRoadInfo and GetCurRoadInfo,
      /// replacing any road info set before. For example, curId 3, curDir false, nextId 2, nextDir
      /// true gives 0x0C05.
      /// </summary>
      public void SetRoadInfo(uint curId, bool curDir, uint nextId, bool nextDir)
      {
        // Assigning first replaces the old value and marks roadNo present, so it is written even
        // when every part is 0.
        roadNo = (uint) (nextDir ? 1 : 0);
        // Ids are shifted without masking, so nextId and curId must each stay under 256 to keep
        // clear of the neighbouring bits the getters read.
        roadNo |= (uint) (nextId << 1);
        roadNo |= (uint) ((curDir ? 1 : 0) << 9);
        roadNo |= (uint) (curId << 10);
      }
    }
  }

  namespace proto
  {
    /// <summary>
    /// A user's profile record; weight and height travel as tenths, and avatar as a number that
    /// GetAvatar turns into a name.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class Profile
    {
      public Profile() {}

      [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint id { get; set; }
      /// <summary>
      /// DataFormat.Default writes a string length-prefixed and an int as a plain varint, under
      /// which a negative int takes ten bytes.
      /// </summary>
      [global::ProtoBuf.ProtoMember(2, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.Default)]
      public string username { get; set; }
      [global::ProtoBuf.ProtoMember(3, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint avatar { get; set; }
      [global::ProtoBuf.ProtoMember(4, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.Default)]
      public int sex { get; set; }
      [global::ProtoBuf.ProtoMember(5, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.Default)]
      public int weight { get; set; }
      [global::ProtoBuf.ProtoMember(6, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.Default)]
      public int height { get; set; }
      [global::ProtoBuf.ProtoMember(7, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.Default)]
      public int platform { get; set; }
      private uint? __pbn__countryCode;
      [global::ProtoBuf.ProtoMember(8, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint countryCode
      {
        get { return __pbn__countryCode ?? default(uint); }
        set { __pbn__countryCode = value; }
      }
      public bool ShouldSerializecountryCode() { return __pbn__countryCode != null; }
      public void ResetcountryCode() { __pbn__countryCode = null; }
      private uint? __pbn__device;
      [global::ProtoBuf.ProtoMember(9, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint device
      {
        get { return __pbn__device ?? default(uint); }
        set { __pbn__device = value; }
      }
      public bool ShouldSerializedevice() { return __pbn__device != null; }
      public void Resetdevice() { __pbn__device = null; }

      public float GetWeight()
      {
        // weight 705 reads as 70.5.
        return (float) weight / 10;
      }

      public int GetHeight()
      {
        // Integer division truncates, so height 1755 reads as 175 and the tenths are lost.
        return height / 10;
      }

      public string GetAvatar()
      {
        // "D4" pads to at least four digits, so avatar 7 gives "P50007"; a longer number is not
        // cut, so 12345 gives "P512345".
        return "P5" + avatar.ToString("D4");
      }
    }

    [global::ProtoBuf.ProtoContract()]
    public class Profiles
    {
      /// <summary>
      /// Creating the list here means profiles is never null after construction; with a private
      /// setter, entries are added through the list itself.
      /// </summary>
      public Profiles()
      {
        profiles = new List<Profile>();
      }

      [global::ProtoBuf.ProtoMember(1)]
      public List<Profile> profiles { get; private set; }
    }
  }

  namespace proto
  {
    /// <summary>
    /// One user's position entry. Tags jump from 5 to 11 and then to 13 and 14, so a new field
    /// needs a number not yet used. Here roadNo is a required plain uint with no unpacking helpers.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class MsgUserPositionMessage
    {
      public MsgUserPositionMessage() {}

      [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint id { get; set; }
      [global::ProtoBuf.ProtoMember(2, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint totalDistance { get; set; }
      [global::ProtoBuf.ProtoMember(3, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint power { get; set; }
      [global::ProtoBuf.ProtoMember(4, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint x { get; set; }
      [global::ProtoBuf.ProtoMember(5, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint z { get; set; }
      [global::ProtoBuf.ProtoMember(11, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint roadNo { get; set; }
      private uint? __pbn__distance;
      [global::ProtoBuf.ProtoMember(13, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint distance
      {
        get { return __pbn__distance ?? default(uint); }
        set { __pbn__distance = value; }
      }
      public bool ShouldSerializedistance() { return __pbn__distance != null; }
      public void Resetdistance() { __pbn__distance = null; }
      private uint? __pbn__symbol;
      [global::ProtoBuf.ProtoMember(14, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint symbol
      {
        get { return __pbn__symbol ?? default(uint); }
        set { __pbn__symbol = value; }
      }
      public bool ShouldSerializesymbol() { return __pbn__symbol != null; }
      public void Resetsymbol() { __pbn__symbol = null; }
    }

    /// <summary>
    /// A batch of positions stamped with whole seconds, unlike the microsecond stamp in
    /// MsgRidingState.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class MsgUserPositionsMessage
    {
      public MsgUserPositionsMessage()
      {
        // Created here so positions is never null after construction.
        positions = new List<MsgUserPositionMessage>();
      }

      [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint serverTimeSec { get; set; }

      [global::ProtoBuf.ProtoMember(2)]
      public List<MsgUserPositionMessage> positions { get; private set; }
    }
  }

  namespace proto
  {
    /// <summary>
    /// Trimmed entry holding only an id and x, z coordinates, all required.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class MiniPositionMessage
    {
      public MiniPositionMessage() {}

      [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint id { get; set; }
      [global::ProtoBuf.ProtoMember(2, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint x { get; set; }
      [global::ProtoBuf.ProtoMember(3, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint z { get; set; }
    }

    /// <summary>
    /// Minimap batch with the same shape as MsgUserPositionsMessage but carrying
    /// MiniPositionMessage entries.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class MsgUserMiniMapMessage
    {
      public MsgUserMiniMapMessage()
      {
        positions = new List<MiniPositionMessage>();
      }

      [global::ProtoBuf.ProtoMember(1, IsRequired = true, DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      public uint serverTimeSec { get; set; }

      [global::ProtoBuf.ProtoMember(2)]
      public List<MiniPositionMessage> positions { get; private set; }
    }
  }
}
