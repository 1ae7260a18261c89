/*
 * Serializes riding-session events as protobuf packets and appends each one to a file in the
 * layout the decoder reads: a type byte, a one-byte payload size, then the payload. Every Write
 * method fills a message, turning floats into scaled integers and absolute millisecond timestamps
 * into offsets from startStamp. It then calls SaveToCache, which builds the packet in the cache
 * buffer and writes it straight to the file. Offsets are stored as seconds for most messages and
 * as milliseconds for instant and challenge messages. Record and instant messages reuse single
 * objects, so fields a call leaves unset keep their earlier values.
 */
using System.IO;
using com.dalmenex.app.proto;

public class LanveviaSTEncoder {
	/// <summary>
	/// Staging buffer. pointer returns to 0 after each successful write, so the buffer normally
	/// holds one packet at a time.
	/// </summary>
	byte[] cache;
	public FileStream file;
	int pointer;
	/// <summary>
	/// Session start in milliseconds. Every offset below is measured from it.
	/// </summary>
	public long startStamp;
	/// <summary>
	/// The MemoryStream over the cache cannot grow past this many bytes, so a larger message makes
	/// Serialize throw.
	/// </summary>
	int max_packet_len = 1024;
	/// <summary>
	/// _r and _oi are reused across calls, not recreated.
	/// </summary>
	com.dalmenex.app.proto.Record _r = new com.dalmenex.app.proto.Record();
	LanveviaInstant _oi = new LanveviaInstant();
	public LanveviaSTEncoder(FileStream fs, long startStamp) {
		cache = new byte[1024 * 100]; //100KB
		file = fs;
		this.startStamp = startStamp;
	}

	/// <summary>
	/// Flushing after every packet makes each one reach the file at once. A thrown exception is
	/// swallowed and pointer keeps its value, so those bytes stay in the cache and the next packet
	/// is placed after them.
	/// </summary>
	private void DumpToFile() {
		try {
			file.Write(cache, 0, pointer);
			file.Flush();
			pointer = 0;
		} catch (System.Exception) {
		}
	}
	/// <summary>
	/// Packet layout: byte 0 is the type, byte 1 is the size filled in afterwards, and the payload
	/// follows.
	/// </summary>
	void SaveToCache<T>(T t, byte type) {
		cache[pointer] = type;
		pointer += 2;  //跳过2个字节,
		// The substream begins at pointer, so its own Position starts at 0 while its writes land
		// directly in cache.
		Stream s = new MemoryStream(cache, pointer, max_packet_len);
		long st = s.Position;
		ProtoBuf.Serializer.Serialize(s, t);
		// The byte cast keeps only the low 8 bits, matching the single size byte the decoder
		// reads. For example, a 40-byte payload stores 40.
		byte length = (byte)(s.Position - st);
		
		cache[pointer - 1] = length;  //回头写入包大小
		pointer += length;
		DumpToFile();
	}

	//写文件头
	public void WriteHeader(int version, long timestamp) {
		var h = new com.dalmenex.app.proto.Header();
		h.Version         = version;  //版本号
		// Milliseconds are divided by 1000 and truncated to whole seconds.
		h.Timestamp = (uint)(timestamp / 1000);  //从1970起始的时间戳
		h.Platform        = Utils.Util.GetPlatformID();
		SaveToCache(h, 1);
	}

	//设置开始时间
	public void WriteActStart(long timestamp, uint acttype) {
		var h = new com.dalmenex.app.proto.ActStart();
		// Example: startStamp 1,000,000 and timestamp 1,065,400 give 65.
		h.Timestampoffset = (uint)((timestamp - startStamp) / 1000);  //从开始时间偏移的时间, 单位秒
		h.Acttype         = (int)acttype;
		SaveToCache(h, 2);
	}
	
	public void WriteActEnd(
		float 	totalEle, float accumDis, float ridingTime, float cal,  //数据描述
		float 	maxPower, float maxSpeed, float maxCadence, float maxHeart, //各项最大值
		float 	avgPower, float avgSpeed, float avgCadence, float avgHeart, //各项平均值
		long 	time) { 
		var h = new com.dalmenex.app.proto.ActEnd();
		// This offset is in seconds, while Totalelapsedtime below keeps the full millisecond
		// difference.
		h.Timestampoffset = (uint)((time - startStamp) / 1000);
		h.Recordid   = "";
		h.Totalascent      = (uint)totalEle;
		// Example: accumDis 3.5 is stored as 350.
		h.Totaldistance    = (int)(accumDis * 100);
		h.Totaltime        = (int)(ridingTime * 1000);
		h.Totalelapsedtime = (int)(time - startStamp);
		h.Totalcalories    =  (uint)cal;
		h.Maxpower         =  (uint)maxPower;
		// Example: maxSpeed 8.25 is stored as 8250.
		h.Maxspeed         =  (int)(maxSpeed * 1000);
		h.Maxcadence       =  (uint)maxCadence;
		h.Maxheart         =  (uint)maxHeart;
		h.Avgpower         =  (uint)avgPower;
		h.Avgspeed         = (int)(avgSpeed * 1000);
		h.Avgcadence       =  (uint)avgCadence;
		h.Avgheart         =  (uint)avgHeart;
		
		SaveToCache(h, 3);  //写入
	}
	
	/// <summary>
	/// 保存每秒的数据
	/// </summary>
	/// <param name="power">Power.</param>
	/// <param name="speed">Speed.</param>
	/// <param name="cadence">Cadence.</param>
	/// <param name="heartrate">Heartrate. 心率</param>
	/// <param name="accumulateDistance">Accumulate distance. 累计距离</param>
	/// <param name="elevation">Elevation. 累计海拔</param>
	/// <param name="slope">Slope.  坡度</param>
	/// <param name="timestamp">Timestamp. 记录点时间</param>
	/// <param name="posx">Posx.</param>
	/// <param name="posz">Posz.路线坐标</param>
	/// <param name="dualPower">Dual power.  双电位信息</param>
	public void WriteRecord(float power, float speed, float cadence, float heartrate, float accumulateDistance, float elevation, float slope,
	                        long timestamp, float posx, float posz, DeviceStatus dualPower = null) {
		// Integer division truncates toward zero, so a timestamp up to 999 ms before startStamp
		// gives 0 and is still written. Only earlier timestamps are dropped.
		long offset = (timestamp - startStamp) / 1000;
		if (offset < 0) {
			return;
		}
		_r.Timestampoffset = (uint)offset;
		_r.Power           = (int)power;
		_r.Speed           = (int)(speed * 1000);
		_r.Cadence         = (int)cadence;
		_r.Heart           = (int)heartrate;
		_r.Distance        = (int)(accumulateDistance * 100);
		_r.Slope           = (int)(slope * 100);
		_r.Targetpower     = 0;  //目标功率,暂时没有
		//海拔加上500米,然后乘以5倍
		_r.Altitude        = (int)(elevation + 500) * 5;
		// In competition the coordinates come from the route data instead of posx and posz, with
		// Key stored as latitude and Value as longitude.
		if (GameController.manager.CurMatchType == MatchType.Competition) {
			var location = GameController.manager.compMan.routeDataMan.GetLocation();
			int longit = (int)(location.Value * 11930465f);
			int latit  = (int)(location.Key * 11930465);

			_r.Positionlat     = latit;
			_r.Positionlong    = longit;
		} else {
			// posx maps to longitude and posz to latitude through fixed linear formulas.
			int longit = (int)(posx * 107.37525615 + 1437171099.864);
			int latit = (int)(posz * 107.481664064064 + 429884195.30242);
			_r.Positionlat     = latit;
			_r.Positionlong    = longit;
		}
		
		// Balance is assigned only here, so once set it stays on _r and goes out with later
		// records, including those from WriteLapRecord, until it is replaced.
		if (dualPower != null) {
			_r.Balance = new com.dalmenex.app.proto.DualBalance();
			_r.Balance.LefRightBalance = dualPower.left_right_balance;  //左右功率平衡
			_r.Balance.LeftTorqueEffectiveness = dualPower.left_torque_effectiveness;  //左扭力效能
			_r.Balance.LeftPedalSmoothness = dualPower.left_pedal_smoothness;  //左顺滑度
			_r.Balance.RightPedalSmoothness = dualPower.right_pedal_smoothness;  //右顺滑度
			_r.Balance.RightTorqueEffectiveness = dualPower.right_torque_effectiveness;  //右扭力效能
		}
		
		SaveToCache(_r, 4);  //写入文件
	}

	public void WriteLapRecord(float power, float speed, float cadence, float heartrate, float accumulateDistance, float elevation, float slope,
						long timestamp) {
		// Same offset rule and scaling as WriteRecord, on the same shared _r.
		long offset = (timestamp - startStamp) / 1000;
		if (offset < 0) {
			return;
		}
		_r.Timestampoffset = (uint)offset;
		_r.Power           = (int)power;
		_r.Speed           = (int)(speed * 1000);
		_r.Cadence         = (int)cadence;
		_r.Heart           = (int)heartrate;
		_r.Distance        = (int)(accumulateDistance * 100);
		_r.Slope           = (int)(slope * 100);
		_r.Targetpower     = 0;  //目标功率,暂时没有
		_r.Altitude        = (int)(elevation + 500) * 5;
		
		// Outside competition no position is assigned, so the position an earlier call stored in
		// _r is written again.
		if (GameController.manager.CurMatchType == MatchType.Competition) {
			var location = GameController.manager.compMan.routeDataMan.GetLocation();
			int longit = (int)(location.Value * 11930465f);
			int latit  = (int)(location.Key * 11930465);
			
			_r.Positionlat     = latit;
			_r.Positionlong    = longit;
		} 
		
		SaveToCache(_r, 4);  //写入文件
	}

	public void WriteLapStart(long timestamp) {
		var h = new com.dalmenex.app.proto.LapStart();
		h.Timestampoffset   = (uint)((timestamp - startStamp) / 1000);  //从开始时间偏移的时间, 单位秒
		SaveToCache(h, 5);
	}

	public void WriteLapEnd(float totalEle, float totalDrop, long tatalLaptime, float accumDis, float ridingTime, float cal,  //数据描述
						float maxPower, float maxSpeed, float maxCadence, float maxHeart, //各项最大值
						float avgPower, float avgSpeed, float avgCadence, float avgHeart, //各项平均值
						long time) {
		var h = new com.dalmenex.app.proto.LapEnd();
		h.Timestampoffset = (uint)((time - startStamp) / 1000);
		// Unlike in WriteActEnd, the elapsed time is taken as passed in rather than computed from
		// startStamp.
		h.Totalelapsedtime = (int)tatalLaptime;
		h.Totaltime = (int)(ridingTime * 1000);
		h.Totalascent      = (uint)totalEle;
		h.Totaldescent = (uint)totalDrop;
		h.Totaldistance    = (int)(accumDis * 100);
		h.Totalcalories    =  (uint)cal;
		h.Maxpower         =  (uint)maxPower;
		h.Maxspeed		   =  (int)(maxSpeed * 1000);
		h.Maxcadence       =  (uint)maxCadence;
		h.Maxheart         =  (uint)maxHeart;
		h.Avgpower         =  (uint)avgPower;
		h.Avgspeed         = (int)(avgSpeed * 1000);
		h.Avgcadence       =  (uint)avgCadence;
		h.Avgheart         =  (uint)avgHeart;
		
		SaveToCache(h, 6);  //写入
	}

	/// <summary>
	/// 比赛过程中的实时消息, 配合比赛rpg角色状态变化进行描述
	/// </summary>
	public void WriteLanveviaInstantMsg(long time,  //相对本次比赛的时间差
	                                  uint routeid,  //本次方向的路线id
	                                  bool direction,
	                                  float distance,
	                                  int coachRidingTime = 0)
	{
		// This offset stays in milliseconds rather than seconds.
		_oi.mSecOffset              = (int)(time - startStamp);
		_oi.Routeid                 = routeid;
		_oi.Direction               = direction;
		// Example: distance 150.5 is stored as 15050.
		_oi.Positiondistance        = (uint)(distance * 100);
		_oi.coachRidingTime = coachRidingTime;
		SaveToCache(_oi, 103);
	}

	/// <summary>
	/// 写入device的事件
	/// </summary>
	/// <param name="e">E.</param>
	public void WriteDevice(com.dalmenex.app.proto.DeviceEvent e) {
		// The caller builds the event, and it is written unchanged under type 104.
		SaveToCache(e, 104);
	}

	/// <summary>
	/// 记录当前时间
	/// </summary>
	public void WriteReStamp(com.dalmenex.app.proto.ResetTimeStamp ts) {
		SaveToCache(ts, 100);
	}

	public void WriteRoadChallengeStart(long time, string lid) {
		var h = new com.dalmenex.app.proto.ChallengeStart();
		// Millisecond offset, the same as the instant message.
		h.mSecOffset = (int)(time - startStamp);
		h.Lid = lid;
		SaveToCache(h, 101);
	}

	public void WriteRoadChallengeEnd(long time, string lid, bool succ) {
		var h = new com.dalmenex.app.proto.ChallengeEnd();
		h.mSecOffset = (int)(time - startStamp);
		h.Lid = lid;
		h.Finish = succ;
		SaveToCache(h, 102);
	}
}
