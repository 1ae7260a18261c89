/*
 * Defines protobuf-net contracts for real-time riding traffic: per-rider display stats, per-rider
 * motion updates, batches of motion updates stamped with server time, and rank lists. Each class
 * implements IExtensible, so fields this contract does not know survive a deserialise and
 * serialise round trip in `extensionObject`. Helper methods convert between wire integers and the
 * values callers use. Speed, distance, acceleration and offset are fixed point in hundredths.
 * Several booleans are packed as single bits of a `status` word, and the server time is split into
 * two uints.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace virtual_riding
{
    /// <summary>
    /// Display stats for one rider. Fields 1 to 4 are required. Fields 5 to 8 are optional with a
    /// default of 0, and protobuf-net leaves them off the wire when they hold that default.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MsgRidingRealTimeDisplay")]
    public class MsgRidingRealTimeDisplay : global::ProtoBuf.IExtensible
    {
        private uint _id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint id
        {
            get { return _id;}
            set { _id = value;}
        }
        private uint _ridingtime;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"ridingtime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint ridingtime
        {
            get { return _ridingtime;}
            set { _ridingtime = value;}
        }
        private uint _totalDistance;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"totalDistance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint totalDistance
        {
            get { return _totalDistance;}
            set { _totalDistance = value;}
        }
        private uint _elevation;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"elevation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint elevation
        {
            get { return _elevation;}
            set { _elevation = value;}
        }
        private uint _calories;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"calories", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint calories
        {
            get { return _calories;}
            set { _calories = value;}
        }
        private uint _heartrate;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"heartrate", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint heartrate
        {
            get { return _heartrate;}
            set { _heartrate = value;}
        }
        private uint _cadence;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"cadence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint cadence
        {
            get { return _cadence;}
            set { _cadence = value;}
        }
        /// <summary>
        /// A bit set read and written by the helpers below. Bit 0 is the limit flag, bit 1 is "in
        /// same racing" (read only here), bit 2 is real-map simulation and bit 3 is team training
        /// mode.
        /// </summary>
        private uint _status;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint status
        {
            get { return _status;}
            set { _status = value;}
        }

        /// <summary>
        /// Created lazily by protobuf-net when createIfMissing is true. It holds unrecognised
        /// fields so that re-serialising keeps them.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

        /// <summary>
        /// Convert.ToBoolean on a uint is true for any nonzero value, so masking with 1 isolates
        /// bit 0.
        /// </summary>
        public bool GetLimitStatus ()
        {
            return Convert.ToBoolean(status & (uint)1);
        }

        /// <summary>
        /// Changes only bit 0. For example, status 6 becomes 7 when set, and stays 6 when cleared.
        /// </summary>
        public void SetLimitStatus (bool isLimit)
        {
            if (isLimit)
            {
                status |= 1U;
            }
            else
            {
                status &= ~(1U);
            }
        }

        public bool GetInSameRacing ()
        {
            return Convert.ToBoolean(status & (uint)2);
        }

        /// <summary>
        /// Mask 4 selects bit 2, the same bit that SetRealMapSimulateStatus writes with 1U &lt;&lt;
        /// 2.
        /// </summary>
        public bool GetRealMapSimulateStatus ()
        {
            return Convert.ToBoolean(status &  (uint)4);
        }

        /// <summary>
        /// Clearing ANDs with the inverted mask, so other bits survive. For example, status 5 (bits
        /// 0 and 2) becomes 1.
        /// </summary>
        public void SetRealMapSimulateStatus(bool s)
        {
            if (s)
            {
                status |= 1U << 2;
            }
            else
            {
                status &= ~(1U << 2);
            }
        }

        /// <summary>
        /// Mask 8 is bit 3, matching the shift of 3 in SetTeamTrainingMode.
        /// </summary>
        public bool GetTeamTrainingMode()
        {
            return Convert.ToBoolean(status &  (uint)8);
        }

        public void SetTeamTrainingMode(bool s)
        {
            if (s)
            {
                status |= 1U << 3;
            }
            else
            {
                status &= ~(1U << 3);
            }
        }

    }
    /// <summary>
    /// Motion update for one rider. All fields up to offset are required, and serverTimeSec,
    /// serverTimeUsec, status and roadNo are optional with a default of 0. Speed, acceleration,
    /// distance and offset are stored as integer hundredths and should be set through the float
    /// helpers.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MsgRidingRealTimeMessage")]
    public class MsgRidingRealTimeMessage : global::ProtoBuf.IExtensible
    {
        private uint _id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint id
        {
            get { return _id;}
            set { _id = value;}
        }
        private uint _power;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"power", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint power
        {
            get { return _power;}
            set { _power = value;}
        }
        private bool _direction;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"direction", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool direction
        {
            get { return _direction;}
            set { _direction = value;}
        }
        private uint _speed;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"speed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint speed
        {
            get { return _speed;}
            set { _speed = value;}
        }
        /// <summary>
        /// Acceleration and offset are signed so they can hold negative values. Speed, power and
        /// distance are unsigned, and their setters clamp negatives to 0.
        /// </summary>
        private int _acceleration;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"acceleration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int acceleration
        {
            get { return _acceleration;}
            set { _acceleration = value;}
        }
        private uint _distance;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"distance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint distance
        {
            get { return _distance;}
            set { _distance = value;}
        }
        private int _offset;
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"offset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int offset
        {
            get { return _offset;}
            set { _offset = value;}
        }
        private uint _serverTimeSec;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"serverTimeSec", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint serverTimeSec
        {
            get { return _serverTimeSec;}
            set { _serverTimeSec = value;}
        }
        private uint _serverTimeUsec;
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"serverTimeUsec", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint serverTimeUsec
        {
            get { return _serverTimeUsec;}
            set { _serverTimeUsec = value;}
        }
        private uint _status;
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint status
        {
            get { return _status;}
            set { _status = value;}
        }
        private uint _roadNo;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"roadNo", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint roadNo
        {
            get { return _roadNo;}
            set { _roadNo = value;}
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

        /// <summary>
        /// Power is stored in whole units. SetPower truncates with a plain cast, so 250.7 becomes
        /// 250, and a value of 0 or below becomes 0.
        /// </summary>
        public float GetPower ()
        {
            return (float)_power;
        }

        public void SetPower (float value)
        {
            if (value <= 0)
            {
                _power = 0;
            }
            else
            {
                _power = (uint)value;
            }
        }

        public float GetSpeed ()
        {
            return (float)_speed / 100.0f;
        }

        /// <summary>
        /// Convert.ToUInt32 rounds to the nearest integer rather than truncating. For example,
        /// 3.456 is stored as 346 and read back as 3.46. Values past the uint range throw
        /// OverflowException.
        /// </summary>
        public void SetSpeed (float value)
        {
            if (value <= 0)
            {
                _speed = 0;
            }
            else
            {
                _speed = Convert.ToUInt32(value * 100.0f);
            }
        }

        public float GetAccelaration ()
        {
            return _acceleration / 100.0f;
        }

        /// <summary>
        /// No clamp here. For example, -1.25 is stored as -125 and read back as -1.25.
        /// </summary>
        public void SetAccelaration (float value)
        {
            _acceleration = Convert.ToInt32(value * 100.0f);
        }

        public float GetDistance ()
        {
            return (float)_distance / 100.0f;
        }

        /// <summary>
        /// Same hundredths encoding and clamping as SetSpeed. For example, 12.5 is stored as 1250.
        /// </summary>
        public void SetDistance (float value)
        {
            if (value <= 0)
            {
                _distance = 0;
            }
            else
            {
                _distance = Convert.ToUInt32(value * 100.0f);
            }
        }

        public float GetOffset ()
        {
            return _offset / 100.0f;
        }

        /// <summary>
        /// Signed hundredths like acceleration. For example, -0.3 is stored as -30.
        /// </summary>
        public void SetOffset (float value)
        {
            _offset = Convert.ToInt32(value * 100.0f);
        }

        /// <summary>
        /// Recombines the two fields as sec * 1000 + usec. SetServerTime splits a value into
        /// quotient and remainder by 1000, so 1234567 becomes 1234 and 567 and reads back as
        /// 1234567.
        /// </summary>
        public long GetServerTime ()
        {
            return _serverTimeSec * 1000L + _serverTimeUsec;
        }

        public void SetServerTime(long value)
        {
            _serverTimeSec = (uint)(value / 1000L);
            _serverTimeUsec = (uint)(value % 1000L);
        }

        public void SetCurrentRouteId (uint id)
        {
            roadNo = id;
        }

        /// <summary>
        /// Casts roadNo to int, so stored values above int.MaxValue come back negative.
        /// </summary>
        public int GetCurrentRouteId()
        {
            return (int)roadNo;
        }

        /// <summary>
        /// Bit 0 of this message's own status word. It is independent of the display message's
        /// limit bit.
        /// </summary>
        public bool GetIsWaitingRacing()
        {
            return Convert.ToBoolean(status &  (uint)1);
        }

        public void SetWaitingRacing(bool s)
        {
            if (s)
            {
                status |= 1U;
            }
            else
            {
                status &= ~(1U);
            }
        }
    }

    /// <summary>
    /// A batch of motion updates. It carries the same sec and usec time split as
    /// MsgRidingRealTimeMessage. `messages` is a repeated field exposed through a get-only list
    /// that protobuf-net fills by adding items.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MsgRidingRealTimeMessages")]
    public class MsgRidingRealTimeMessages : global::ProtoBuf.IExtensible
    {
        private uint _serverTimeSec;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"serverTimeSec", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint serverTimeSec
        {
            get { return _serverTimeSec;}
            set { _serverTimeSec = value;}
        }
        private uint _serverTimeUsec;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"serverTimeUsec", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint serverTimeUsec
        {
            get { return _serverTimeUsec;}
            set { _serverTimeUsec = value;}
        }
        private readonly List<MsgRidingRealTimeMessage> _messages = new List<MsgRidingRealTimeMessage>();
        [global::ProtoBuf.ProtoMember(3, Name=@"messages", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<MsgRidingRealTimeMessage> messages
        {
            get { return _messages; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    /// <summary>
    /// One ranking entry. Rank is required, and id is optional with a default of 0.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MsgRankingMessage")]
    public class MsgRankingMessage : global::ProtoBuf.IExtensible
    {
        private uint _rank;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"rank", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint rank
        {
            get { return _rank;}
            set { _rank = value;}
        }
        private uint _id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint id
        {
            get { return _id;}
            set { _id = value;}
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    /// <summary>
    /// Pairs a rider id with a distance. The distance is the raw wire integer, because this class
    /// has no scaling helper.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MsgMatchDistanceMessage")]
    public class MsgMatchDistanceMessage : global::ProtoBuf.IExtensible
    {
        private uint _id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint id
        {
            get { return _id;}
            set { _id = value;}
        }
        private uint _distance;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"distance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint distance
        {
            get { return _distance;}
            set { _distance = value;}
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A repeated list of distance entries, exposed get-only and filled in place during
    /// deserialisation.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MsgMatchDistanceRanksMessage")]
    public class MsgMatchDistanceRanksMessage : global::ProtoBuf.IExtensible
    {
        private readonly List<MsgMatchDistanceMessage> _ranks = new List<MsgMatchDistanceMessage>();
        [global::ProtoBuf.ProtoMember(1, Name=@"ranks", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<MsgMatchDistanceMessage> ranks
        {
            get { return _ranks; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

  /// <summary>
  /// A repeated list of ranking entries, filled in place like the other get-only lists.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MsgMatchRanksMessage")]
    public class MsgMatchRanksMessage : global::ProtoBuf.IExtensible
    {
        private readonly List<MsgRankingMessage> _ranks = new List<MsgRankingMessage>();
        [global::ProtoBuf.ProtoMember(1, Name=@"ranks", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<MsgRankingMessage> ranks
        {
            get { return _ranks; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
