/*
 * Reads a file of packets, each made of a type byte, a one-byte payload size and that many bytes
 * of protobuf data, and passes each decoded message to the matching callback. The first
 * constructor takes the callbacks directly. The second sends every packet type to one logging
 * routine. Decode drives the loop: it reads packets until the stream runs out or a callback
 * returns true, then reports how many bytes of whole, accepted packets it got through. The type
 * codes are the ones the encoder below writes.
 */
using System.IO;

public class LanveviaSTDecoder {
	public delegate bool HandleHeader(com.dalmenex.app.proto.Header h);
	public delegate bool HandleRidingStart(com.dalmenex.app.proto.ActStart h);
	public delegate bool HandleRidingEnd(com.dalmenex.app.proto.ActEnd h);
	public delegate bool HandleRecord(com.dalmenex.app.proto.Record h);
	public delegate bool HandleDevice(com.dalmenex.app.proto.DeviceEvent h);
	public delegate bool HandleLapStart(com.dalmenex.app.proto.LapStart h);
	public delegate bool HandleLapEnd(com.dalmenex.app.proto.LapEnd h);
	public delegate bool HandleInstant(com.dalmenex.app.proto.LanveviaInstant h);
	public delegate bool HandleResetTimeStamp(com.dalmenex.app.proto.ResetTimeStamp h);
	public delegate bool HandleChallengeStart(com.dalmenex.app.proto.ChallengeStart h);
	public delegate bool HandleChallengeEnd(com.dalmenex.app.proto.ChallengeEnd h);
	FileStream file;
	HandleHeader hFunc;
	HandleRidingStart sFunc;
	HandleRidingEnd eFunc;
	HandleRecord rFunc;
	HandleDevice dFunc;
	HandleResetTimeStamp tFunc;
	HandleChallengeStart csFunc;
	HandleChallengeEnd ceFunc;
	HandleInstant iFunc;
	HandleLapStart start;
	HandleLapEnd end;
	/// <summary>
	/// Decode calls h, s, e, r and d without a null check, so they must be supplied. The remaining
	/// handlers may be null, and their packet types are then read past without a callback.
	/// </summary>
	public LanveviaSTDecoder(FileStream fs, HandleHeader h, HandleRidingStart s, HandleRidingEnd e, HandleRecord r, HandleDevice d, 
	                          HandleResetTimeStamp t = null, HandleChallengeStart csFunc = null, HandleChallengeEnd ceFunc = null, HandleInstant iFunc = null,
	                          HandleLapStart start = null, HandleLapEnd end = null) {
		this.file = fs;
		hFunc = h;
		sFunc = s;
		eFunc = e;
		rFunc = r;
		dFunc = d;
		tFunc = t;
		this.csFunc = csFunc;
		this.ceFunc = ceFunc;
		this.iFunc = iFunc;
		this.start = start;
		this.end = end;
	}

	/// <summary>
	/// Writes each packet it decodes to the log stream, one line a packet: its type and its fields as JSON.
	/// </summary>
	public LanveviaSTDecoder(FileStream fs, FileStream logStream) {
		// Every lambda captures this one writer, so it lives as long as the decoder. Log flushes
		// it after each line.
		StreamWriter log = new StreamWriter(logStream);
		file = fs;
		hFunc = h => Log(log, h);
		sFunc = s => Log(log, s);
		eFunc = e => Log(log, e);
		rFunc = r => Log(log, r);
		dFunc = d => Log(log, d);
		tFunc = t => Log(log, t);
		csFunc = cs => Log(log, cs);
		ceFunc = ce => Log(log, ce);
		iFunc = i => Log(log, i);
		start = ls => Log(log, ls);
		end = le => Log(log, le);
	}

	/// <summary>
	/// Always returns false, so logging never asks Decode to stop and every packet up to end of
	/// file gets a line. Each line is the runtime type name, a space, then the JSON.
	/// </summary>
	static bool Log(StreamWriter log, object packet) {
		log.WriteLine(packet.GetType().Name + " " + Newtonsoft.Json.JsonConvert.SerializeObject(packet));
		log.Flush();
		return false;
	}
	
	/// <summary>
	/// 解码一个记录文件
	/// </summary>
	/// <returns>解析的有效数据大小</returns>
	public long Decode() {
		// Counts the bytes of packets that were handled without a stop request: two header bytes
		// plus the payload for each.
		long hitPoint = 0;
		while (file.Length > 0) {  //循环,直到文件结束, 或者解析出异常数据
			int type = file.ReadByte();  //读PacketType, 如果失败,说明到了文件尾部
            int length = file.ReadByte();  //读取包大小 用于读取packet 然后反序列化
			// ReadByte returns -1 at end of stream, so a truncated header ends decoding without
			// counting the partial packet.
			if (type < 0 || length < 0) {
				return hitPoint;
			}
			// length came from a single byte, so it lies between 0 and 255.
			byte[] data = new byte[length];
            // A short read means the file ends mid-packet, and those bytes are not counted.
            if (file.Read(data, 0, length) != length) { //读取数据内容, 刚才读取的大小要准确
				return hitPoint;
			}
			MemoryStream ms = new MemoryStream(data);
			bool needBreak = false;
			// Unknown type codes match no case, so they are skipped but still counted in hitPoint.
			switch (type) {
				case 1: 
					var header = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.Header>(ms);
					PrintHeader(header);
					needBreak = hFunc(header);
					break;
				case 2:
					var actStart = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.ActStart>(ms);
					PrintRidingStart(actStart);
					needBreak = sFunc(actStart);
					break;
				case 3:
					var actEnd = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.ActEnd>(ms);
					PrintRidingEnd(actEnd);
					needBreak = eFunc(actEnd);
					break;
				case 4:
					var r = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.Record>(ms);
					PrintRecord(r);
					needBreak = rFunc(r);
					break;
				case 5:
					var lapS = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.LapStart>(ms);
					if (start != null) {
						needBreak = start(lapS);
					}
					break;
				case 6:
					var lapE = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.LapEnd>(ms);
					if (end != null) {
						needBreak = end(lapE);
					}
					break;
				// For 101 to 103 the payload is deserialized only when a handler exists. For 5, 6
				// and 100 it is always deserialized.
				case 103:
					if(iFunc != null) {
						var i = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.LanveviaInstant>(ms);
						needBreak = iFunc(i);
					}
					break;
				case 104:
					var d = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.DeviceEvent>(ms);
					needBreak = dFunc(d);
					break;
				case 100:
					var t = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.ResetTimeStamp>(ms);
					if(tFunc != null) {
						needBreak = tFunc(t);
					}
					break;
				case 101:
					if(csFunc != null) {
						var cs = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.ChallengeStart>(ms);
						needBreak = csFunc(cs);
					}
					break;
				case 102:
					if(ceFunc != null) {
						var ce = ProtoBuf.Serializer.Deserialize<com.dalmenex.app.proto.ChallengeEnd>(ms);
						needBreak = ceFunc(ce);
					}
					break;
			}
			// A true result returns before this packet's size is added, so the count stops at the
			// start of the packet that asked to stop.
			if (needBreak) {  //循环体中断,所有解析完毕!
				return hitPoint;
			}
			// Example: a Record with a 30-byte payload adds 32.
			hitPoint += length + 2;//已解析数据大小
		}
		return hitPoint;
	}
	
	private void PrintHeader(com.dalmenex.app.proto.Header h) {
	}
		
	private void PrintRidingStart (com.dalmenex.app.proto.ActStart h) {
	}
		
	private void PrintRidingEnd(com.dalmenex.app.proto.ActEnd h) {
	}

	private void PrintRecord (com.dalmenex.app.proto.Record h) {
	}
}
