/*
 * Writes small ride files made of type-byte, length-byte, protobuf-payload packets into a per-test
 * temp directory and reads them back with LanveviaSTDecoder. In the handler form each handled
 * packet adds one line to m_Seen. Only the end handler returns true, so decoding stops at the ride
 * end. Decode's return value is checked against summed packet lengths. Further tests cover the
 * two-stream form that logs a line per packet, files cut short mid-packet, and packets with no
 * handler or an unknown type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.dalmenex.app.proto;
using ProtoRecord = com.dalmenex.app.proto.Record;
using Xunit;

namespace Tests.Game
{
    /// <summary>J29: LanveviaSTDecoder reading a ride record file (type byte, length byte, protobuf bytes) as the
    /// crash-resume and the retransmission replay do.</summary>
    public class RideRecordDecoderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own directory and
        /// Write's fixed file name never clashes with another test.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "riderecord-" + Guid.NewGuid().ToString("N"));
        readonly List<string> m_Seen = new List<string>();

        public RideRecordDecoderTests() { Directory.CreateDirectory(m_Dir); }

        /// <summary>
        /// IOException, including a directory that is already gone, is swallowed so that cleanup
        /// cannot fail a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        /// <summary>
        /// Serialises the message with protobuf-net's runtime-typed serializer and frames it as
        /// type byte, one-byte length, then payload. The assertion holds because a payload of 256
        /// bytes or more would not fit in the length byte.
        /// </summary>
        static byte[] Packet(int type, object message)
        {
            MemoryStream body = new MemoryStream();
            ProtoBuf.Serializer.NonGeneric.Serialize(body, message);
            byte[] payload = body.ToArray();
            Assert.True(payload.Length < 256);
            byte[] packet = new byte[payload.Length + 2];
            packet[0] = (byte)type;
            packet[1] = (byte)payload.Length;
            payload.CopyTo(packet, 2);
            return packet;
        }

        /// <summary>
        /// FileMode.Create truncates, so each call replaces the single ride.st file in the test
        /// directory.
        /// </summary>
        string Write(params byte[][] packets)
        {
            string path = Path.Combine(m_Dir, "ride.st");
            using (FileStream fs = new FileStream(path, FileMode.Create))
                foreach (byte[] p in packets) fs.Write(p, 0, p.Length);
            return path;
        }

        static ProtoRecord Sample(uint offset, int power, int speed, int lat)
        {
            // Cadence, heart, distance and altitude are fixed, which is why 3000 ends every
            // expected record line.
            return new ProtoRecord { Timestampoffset = offset, Power = power, Speed = speed, Cadence = 85, Heart = 130, Distance = 1250, Altitude = 3000, Positionlat = lat };
        }

        // The handlers RecordRetransmissionMan.ConvertFromSTMani passes: ActEnd stops the replay.
        long Decode(string path, bool withOptional = true)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                // Each handler returns whether decoding should stop, and in both forms only the
                // end handler returns true.
                LanveviaSTDecoder decoder = withOptional
                    ? new LanveviaSTDecoder(fs,
                        h => { m_Seen.Add("header " + h.Timestamp); return false; },
                        s => { m_Seen.Add("start " + s.Acttype); return false; },
                        e => { m_Seen.Add("end " + e.Recordid); return true; },
                        r => { m_Seen.Add("record " + r.Timestampoffset + " " + r.Power + " " + r.Speed + " " + r.Positionlat + " " + r.Altitude); return false; },
                        d => { m_Seen.Add("device " + d.Uuid); return false; },
                        t => { m_Seen.Add("reset " + t.Timestamp); return false; },
                        cs => { m_Seen.Add("challenge " + cs.Lid); return false; },
                        ce => { m_Seen.Add("challenge end " + ce.Finish); return false; },
                        i => { m_Seen.Add("instant " + i.mSecOffset + " " + i.Positiondistance); return false; },
                        ls => { m_Seen.Add("lap " + ls.Timestampoffset); return false; },
                        le => { m_Seen.Add("lap end " + le.Totaldistance); return false; })
                    // Only the five handlers that must be given.
                    : new LanveviaSTDecoder(fs,
                        h => { m_Seen.Add("header " + h.Timestamp); return false; },
                        s => false,
                        e => true,
                        r => { m_Seen.Add("record " + r.Timestampoffset); return false; },
                        d => false);
                // The returned count is compared with the sum of packet lengths, not with the
                // file's size.
                return decoder.Decode();
            }
        }

        [Fact]
        public void RideFile_ReplaysEveryPacketInOrder_UntilTheRideEnd()
        {
            // There are ten packets: the ActEnd is at index 8 and one more record follows it.
            byte[][] ride =
            {
                Packet(1, new Header { Version = 2, Timestamp = 1700000000 }),
                Packet(2, new ActStart { Timestampoffset = 0, Acttype = 3 }),
                Packet(104, new DeviceEvent { Uuid = "hr-1", Name = "Heart" }),
                Packet(103, new LanveviaInstant { mSecOffset = 1000, Routeid = 7, Direction = true, Positiondistance = 5000 }),
                Packet(4, Sample(1000, 210, 30500, -1234567)),
                Packet(5, new LapStart { Timestampoffset = 2 }),
                Packet(4, Sample(2000, 0, 0, 1)),
                Packet(6, new LapEnd { Timestampoffset = 3, Totaldistance = 900 }),
                Packet(3, new ActEnd { Timestampoffset = 3000, Recordid = "r-9" }),
                Packet(4, Sample(4000, 99, 99, 99)),
            };

            long decoded = Decode(Write(ride));

            // The record after the ActEnd never reaches its handler, so "end r-9" is the last
            // line.
            Assert.Equal(new[]
            {
                "header 1700000000", "start 3", "device hr-1", "instant 1000 5000",
                "record 1000 210 30500 -1234567 3000", "lap 2", "record 2000 0 0 1 3000", "lap end 900", "end r-9",
            }, m_Seen);
            // Whole packets before the end marker: the resume appends from there.
            long expected = 0;
            // The sum stops at index 7, so the ActEnd's own bytes are left out of the count.
            for (int i = 0; i < 8; i++) expected += ride[i].Length;
            Assert.Equal(expected, decoded);
        }

        // LanveviaDecoder's key A: each packet of the file a line of its .log, to the file's end
        [Fact]
        public void LogDecoder_WritesALineAPacket()
        {
            // The record written after the ActEnd still gets its log line.
            string path = Write(Packet(1, new Header { Version = 2, Timestamp = 1700000000 }), Packet(3, new ActEnd { Recordid = "r-9" }), Packet(4, Sample(1000, 210, 30500, 0)));
            string log = Path.Combine(m_Dir, "ride.log");
            using (FileStream fs = new FileStream(path, FileMode.Open))
            using (FileStream ls = new FileStream(log, FileMode.OpenOrCreate))
                new LanveviaSTDecoder(fs, ls).Decode();

            // There is one line per packet, each starting with the message type name followed by
            // its fields as JSON.
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Header {", lines[0]);
            Assert.StartsWith("ActEnd {", lines[1]);
            Assert.Contains("\"Recordid\":\"r-9\"", lines[1]);
            Assert.Contains("\"Power\":210", lines[2]);
        }

        [Theory]
        [InlineData(1)]      // the last packet's payload is short
        [InlineData(-1)]     // only the last packet's type byte was written
        public void CrashCutFile_DecodesTheWholePacketsOnly(int cut)
        {
            byte[] header = Packet(1, new Header { Version = 2, Timestamp = 1700000000 });
            byte[] record = Packet(4, Sample(1000, 210, 30500, 0));
            byte[] last = Packet(4, Sample(2000, 220, 31000, 0));
            // A cut of 1 drops the payload's last byte, so the length byte promises one byte more
            // than remains. A cut of -1 keeps only the type byte, with no length byte at all.
            Array.Resize(ref last, cut > 0 ? last.Length - cut : 1);

            long decoded = Decode(Write(header, record, last));

            // Neither form of the cut packet reaches a handler, and the count stops after the two
            // whole packets.
            Assert.Equal(new[] { "header 1700000000", "record 1000 210 30500 0 3000" }, m_Seen);
            Assert.Equal(header.Length + record.Length, decoded);
        }

        [Fact]
        public void PacketsWithoutHandlerOrOfUnknownType_AreSkippedByLength()
        {
            // Types 103, 101 and 100 have handlers only in the eleven-handler form, and type 99 is
            // handled by neither. With five handlers, all four packets must be skipped by their
            // length byte.
            byte[][] ride =
            {
                Packet(1, new Header { Version = 2, Timestamp = 1700000000 }),
                Packet(103, new LanveviaInstant { mSecOffset = 1000, Routeid = 7, Direction = false, Positiondistance = 5000 }),
                Packet(101, new ChallengeStart { mSecOffset = 1500, Lid = "4" }),
                Packet(100, new ResetTimeStamp { Timestamp = 5 }),
                Packet(99, new Header { Version = 9, Timestamp = 9 }),
                Packet(4, Sample(2000, 220, 31000, 0)),
            };

            long decoded = Decode(Write(ride), withOptional: false);

            // Seeing the final record intact shows that the skipping kept the reader on packet
            // boundaries.
            Assert.Equal(new[] { "header 1700000000", "record 2000" }, m_Seen);
            long expected = 0;
            // With no ActEnd the decoder reads to the file's end, and the count covers every
            // packet.
            foreach (byte[] p in ride) expected += p.Length;
            Assert.Equal(expected, decoded);
        }
    }
}
