/*
 * Protobuf-net contract for one rider's published state: identity, avatar, speed, power, weight,
 * distance, tracker index, world position and delay. Each property wraps a private field and
 * declares its field number, name and wire format. Tags 1 to 13 are required, while delay (tag 14)
 * is optional with a default of 0. The IExtensible member keeps fields this contract does not know
 * in extensionObject.
 */
using sync_messages;
using System;
using System.ComponentModel;
using ProtoBuf;

namespace public_data
{
	[Serializable, ProtoContract(Name="MsgPublishData")]
	public class MsgPublishData : ProtoBuf.IExtensible
	{
		/// <summary>
		/// The fields only hold the data; serialization goes through the annotated properties
		/// below.
		/// </summary>
		private string _id;
		private string _nickname;
		private uint _sex;
		private string _avatar;
		private uint _direction;
		private float _speed;
		private float _power;
		private float _weight;
		private float _distance;
		private uint _trackerIdx;
		private float _posX;
		private float _posY;
		private float _posZ;
		private uint _delay;
		private IExtension extensionObject;

		/// <summary>
		/// The field numbers identify values on the wire. Changing or reusing one breaks exchange
		/// with peers that use the current numbering.
		/// </summary>
		[ProtoMember(1, IsRequired=true, Name="id", DataFormat=DataFormat.Default)]
		public string id
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}
		[ProtoMember(2, IsRequired=true, Name="nickname", DataFormat=DataFormat.Default)]
		public string nickname
		{
			get
			{
				return this._nickname;
			}
			set
			{
				this._nickname = value;
			}
		}
		/// <summary>
		/// TwosComplement encodes the value as a plain varint, as for sex, direction, trackerIdx
		/// and delay.
		/// </summary>
		[ProtoMember(3, IsRequired=true, Name="sex", DataFormat=DataFormat.TwosComplement)]
		public uint sex
		{
			get
			{
				return this._sex;
			}
			set
			{
				this._sex = value;
			}
		}
		[ProtoMember(4, IsRequired=true, Name="avatar", DataFormat=DataFormat.Default)]
		public string avatar
		{
			get
			{
				return this._avatar;
			}
			set
			{
				this._avatar = value;
			}
		}
		[ProtoMember(5, IsRequired=true, Name="direction", DataFormat=DataFormat.TwosComplement)]
		public uint direction
		{
			get
			{
				return this._direction;
			}
			set
			{
				this._direction = value;
			}
		}
		/// <summary>
		/// FixedSize writes each float as four bytes, as for every float field here.
		/// </summary>
		[ProtoMember(6, IsRequired=true, Name="speed", DataFormat=DataFormat.FixedSize)]
		public float speed
		{
			get
			{
				return this._speed;
			}
			set
			{
				this._speed = value;
			}
		}
		[ProtoMember(7, IsRequired=true, Name="power", DataFormat=DataFormat.FixedSize)]
		public float power
		{
			get
			{
				return this._power;
			}
			set
			{
				this._power = value;
			}
		}
		[ProtoMember(8, IsRequired=true, Name="weight", DataFormat=DataFormat.FixedSize)]
		public float weight
		{
			get
			{
				return this._weight;
			}
			set
			{
				this._weight = value;
			}
		}
		[ProtoMember(9, IsRequired=true, Name="distance", DataFormat=DataFormat.FixedSize)]
		public float distance
		{
			get
			{
				return this._distance;
			}
			set
			{
				this._distance = value;
			}
		}
		[ProtoMember(10, IsRequired=true, Name="trackerIdx", DataFormat=DataFormat.TwosComplement)]
		public uint trackerIdx
		{
			get
			{
				return this._trackerIdx;
			}
			set
			{
				this._trackerIdx = value;
			}
		}
		[ProtoMember(11, IsRequired=true, Name="posX", DataFormat=DataFormat.FixedSize)]
		public float posX
		{
			get
			{
				return this._posX;
			}
			set
			{
				this._posX = value;
			}
		}
		[ProtoMember(12, IsRequired=true, Name="posY", DataFormat=DataFormat.FixedSize)]
		public float posY
		{
			get
			{
				return this._posY;
			}
			set
			{
				this._posY = value;
			}
		}
		[ProtoMember(13, IsRequired=true, Name="posZ", DataFormat=DataFormat.FixedSize)]
		public float posZ
		{
			get
			{
				return this._posZ;
			}
			set
			{
				this._posZ = value;
			}
		}
		/// <summary>
		/// protobuf-net skips a value equal to the declared default, so a delay of 0 is not written
		/// and reads back as 0.
		/// </summary>
		[ProtoMember(14, IsRequired=false, Name="delay", DataFormat=DataFormat.TwosComplement), DefaultValue(0L)]
		public uint delay
		{
			get
			{
				return this._delay;
			}
			set
			{
				this._delay = value;
			}
		}
		/// <summary>
		/// The extension store is created on demand only when createIfMissing is true.
		/// </summary>
		IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
		}
	}
}
