// Stand-in for the Garmin/Dynastream FIT SDK (namespace Dynastream.Fit) as FitWriter.cs and TestTT.cs
// use it: Mesg classes with their setters/getters, Encode, Decode, MesgBroadcaster, enums.
// Plain stand-in, not the FIT binary format: Encode writes each message as one text line
// ("FIT-STANDIN 1" header, then "MesgName<TAB>field=typecode:value<TAB>..."), and Decode reads such
// a file back into the same Mesg classes, so a file this stand-in wrote round-trips.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dynastream.Fit
{
    /// <summary>
    /// Imitates the FIT SDK types the game calls. Each message keeps its fields in a dictionary
    /// sorted by name. Encode writes them out through FieldCodec between Open and Close, and Decode
    /// parses such lines back into messages, finding the message and enum types by name, then
    /// raises MesgEvent for each one. Each enum here holds only a few members, unlike the much
    /// longer lists in the SDK.
    /// </summary>
    public enum ProtocolVersion { V20 }

    public enum File : byte { Activity = 4, Workout = 5 }

    public enum Activity : byte { Manual = 0 }

    public enum Sport : byte { Cycling = 2 }

    public enum SubSport : byte { IndoorCycling = 6 }

    public enum EventType : byte { Stop = 4 }

    public enum Event : byte { Activity = 26 }

    public enum SessionTrigger : byte { ActivityEnd = 0 }

    public enum LapTrigger : byte { Manual = 0 }

    public enum Intensity : byte { Active = 0 }

    public enum WktStepDuration : byte { Time = 0 }

    public enum WktStepTarget : byte { Cadence = 3, Power = 4 }

    // A FIT time: seconds since 1989-12-31 00:00 UTC.
    public class DateTime
    {
        private static readonly System.DateTime fitEpoch = new System.DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);
        private readonly uint timeStamp;

        public DateTime(uint timeStamp)
        {
            this.timeStamp = timeStamp;
        }

        public DateTime(System.DateTime dateTime)
        {
            timeStamp = (uint)Math.Max(0, (dateTime.ToUniversalTime() - fitEpoch).TotalSeconds);
        }

        public uint GetTimeStamp()
        {
            return timeStamp;
        }
    }

    public class Mesg
    {
        internal readonly SortedDictionary<string, object> fields = new SortedDictionary<string, object>(StringComparer.Ordinal);

        internal void Set(string name, object value)
        {
            if (value == null) fields.Remove(name);
            else fields[name] = value;
        }

        internal T? Get<T>(string name) where T : struct
        {
            object v;
            return fields.TryGetValue(name, out v) ? (T?)v : null;
        }

        internal DateTime GetDateTime(string name)
        {
            object v;
            return fields.TryGetValue(name, out v) ? (DateTime)v : null;
        }
    }

    public class FileIdMesg : Mesg
    {
        public void SetType(File? type) { Set("Type", type); }
        public void SetManufacturer(ushort? manufacturer) { Set("Manufacturer", manufacturer); }
        public void SetProduct(ushort? product) { Set("Product", product); }
        public void SetSerialNumber(uint? serialNumber) { Set("SerialNumber", serialNumber); }
        public void SetTimeCreated(DateTime timeCreated) { Set("TimeCreated", timeCreated); }
    }

    /// <summary>
    /// This stub class has no setters or getters, unlike the SDK class, which carries the fields of
    /// a developer-field description.
    /// </summary>
    public class FieldDescriptionMesg : Mesg
    {
    }

    public class DeviceInfoMesg : Mesg
    {
        public void SetTimestamp(DateTime timestamp) { Set("Timestamp", timestamp); }
        public void SetSerialNumber(uint? serialNumber) { Set("SerialNumber", serialNumber); }
        public void SetCumOperatingTime(uint? cumOperatingTime) { Set("CumOperatingTime", cumOperatingTime); }
        public void SetManufacturer(ushort? manufacturer) { Set("Manufacturer", manufacturer); }
        public void SetProduct(ushort? product) { Set("Product", product); }
        public void SetSoftwareVersion(float? softwareVersion) { Set("SoftwareVersion", softwareVersion); }
        public void SetBatteryVoltage(float? batteryVoltage) { Set("BatteryVoltage", batteryVoltage); }
        public void SetDeviceIndex(byte? deviceIndex) { Set("DeviceIndex", deviceIndex); }
        public void SetDeviceType(byte? deviceType) { Set("DeviceType", deviceType); }
        public void SetHardwareVersion(byte? hardwareVersion) { Set("HardwareVersion", hardwareVersion); }
        public void SetBatteryStatus(byte? batteryStatus) { Set("BatteryStatus", batteryStatus); }
    }

    public class RecordMesg : Mesg
    {
        public void SetTimestamp(DateTime timestamp) { Set("Timestamp", timestamp); }
        public DateTime GetTimestamp() { return GetDateTime("Timestamp"); }
        public void SetHeartRate(byte? heartRate) { Set("HeartRate", heartRate); }
        public void SetCadence(byte? cadence) { Set("Cadence", cadence); }
        public void SetDistance(float? distance) { Set("Distance", distance); }
        public float? GetDistance() { return Get<float>("Distance"); }
        public void SetSpeed(float? speed) { Set("Speed", speed); }
        public void SetPower(ushort? power) { Set("Power", power); }
        public ushort? GetPower() { return Get<ushort>("Power"); }
        public void SetAltitude(float? altitude) { Set("Altitude", altitude); }
        public void SetGrade(float? grade) { Set("Grade", grade); }
        public void SetPositionLong(int? positionLong) { Set("PositionLong", positionLong); }
        public void SetPositionLat(int? positionLat) { Set("PositionLat", positionLat); }
    }

    public class SessionMesg : Mesg
    {
        public void SetTimestamp(DateTime timestamp) { Set("Timestamp", timestamp); }
        public void SetStartTime(DateTime startTime) { Set("StartTime", startTime); }
        public void SetTotalAscent(ushort? totalAscent) { Set("TotalAscent", totalAscent); }
        public void SetTotalDescent(ushort? totalDescent) { Set("TotalDescent", totalDescent); }
        public void SetTotalDistance(float? totalDistance) { Set("TotalDistance", totalDistance); }
        public void SetTotalElapsedTime(float? totalElapsedTime) { Set("TotalElapsedTime", totalElapsedTime); }
        public void SetTotalTimerTime(float? totalTimerTime) { Set("TotalTimerTime", totalTimerTime); }
        public void SetTotalCalories(ushort? totalCalories) { Set("TotalCalories", totalCalories); }
        public void SetTotalFatCalories(ushort? totalFatCalories) { Set("TotalFatCalories", totalFatCalories); }
        public void SetTotalCycles(uint? totalCycles) { Set("TotalCycles", totalCycles); }
        public void SetTotalTrainingEffect(float? totalTrainingEffect) { Set("TotalTrainingEffect", totalTrainingEffect); }
        public void SetMaxPower(ushort? maxPower) { Set("MaxPower", maxPower); }
        public void SetMaxSpeed(float? maxSpeed) { Set("MaxSpeed", maxSpeed); }
        public void SetMaxCadence(byte? maxCadence) { Set("MaxCadence", maxCadence); }
        public void SetMaxHeartRate(byte? maxHeartRate) { Set("MaxHeartRate", maxHeartRate); }
        public void SetAvgPower(ushort? avgPower) { Set("AvgPower", avgPower); }
        public void SetAvgSpeed(float? avgSpeed) { Set("AvgSpeed", avgSpeed); }
        public void SetAvgCadence(byte? avgCadence) { Set("AvgCadence", avgCadence); }
        public void SetAvgHeartRate(byte? avgHeartRate) { Set("AvgHeartRate", avgHeartRate); }
        public void SetStartPositionLat(int? startPositionLat) { Set("StartPositionLat", startPositionLat); }
        public void SetStartPositionLong(int? startPositionLong) { Set("StartPositionLong", startPositionLong); }
        public void SetNecLat(int? necLat) { Set("NecLat", necLat); }
        public void SetNecLong(int? necLong) { Set("NecLong", necLong); }
        public void SetSwcLat(int? swcLat) { Set("SwcLat", swcLat); }
        public void SetSwcLong(int? swcLong) { Set("SwcLong", swcLong); }
        public void SetSport(Sport? sport) { Set("Sport", sport); }
        public void SetSubSport(SubSport? subSport) { Set("SubSport", subSport); }
        public void SetFirstLapIndex(ushort? firstLapIndex) { Set("FirstLapIndex", firstLapIndex); }
        public void SetNumLaps(ushort? numLaps) { Set("NumLaps", numLaps); }
        public void SetMessageIndex(ushort? messageIndex) { Set("MessageIndex", messageIndex); }
        public void SetEventGroup(byte? eventGroup) { Set("EventGroup", eventGroup); }
        public void SetTrigger(SessionTrigger? trigger) { Set("Trigger", trigger); }
        public void SetEventType(EventType? eventType) { Set("EventType", eventType); }
        public void SetEvent(Event? @event) { Set("Event", @event); }
    }

    public class LapMesg : Mesg
    {
        public void SetTimestamp(DateTime timestamp) { Set("Timestamp", timestamp); }
        public void SetStartTime(DateTime startTime) { Set("StartTime", startTime); }
        public void SetTotalAscent(ushort? totalAscent) { Set("TotalAscent", totalAscent); }
        public void SetTotalDescent(ushort? totalDescent) { Set("TotalDescent", totalDescent); }
        public void SetTotalDistance(float? totalDistance) { Set("TotalDistance", totalDistance); }
        public void SetTotalElapsedTime(float? totalElapsedTime) { Set("TotalElapsedTime", totalElapsedTime); }
        public void SetTotalTimerTime(float? totalTimerTime) { Set("TotalTimerTime", totalTimerTime); }
        public void SetTotalCalories(ushort? totalCalories) { Set("TotalCalories", totalCalories); }
        public void SetTotalFatCalories(ushort? totalFatCalories) { Set("TotalFatCalories", totalFatCalories); }
        public void SetTotalCycles(uint? totalCycles) { Set("TotalCycles", totalCycles); }
        public void SetMaxPower(ushort? maxPower) { Set("MaxPower", maxPower); }
        public void SetMaxSpeed(float? maxSpeed) { Set("MaxSpeed", maxSpeed); }
        public void SetMaxCadence(byte? maxCadence) { Set("MaxCadence", maxCadence); }
        public void SetMaxHeartRate(byte? maxHeartRate) { Set("MaxHeartRate", maxHeartRate); }
        public void SetAvgPower(ushort? avgPower) { Set("AvgPower", avgPower); }
        public void SetAvgSpeed(float? avgSpeed) { Set("AvgSpeed", avgSpeed); }
        public void SetAvgCadence(byte? avgCadence) { Set("AvgCadence", avgCadence); }
        public void SetAvgHeartRate(byte? avgHeartRate) { Set("AvgHeartRate", avgHeartRate); }
        public void SetStartPositionLat(int? startPositionLat) { Set("StartPositionLat", startPositionLat); }
        public void SetStartPositionLong(int? startPositionLong) { Set("StartPositionLong", startPositionLong); }
        public void SetEndPositionLat(int? endPositionLat) { Set("EndPositionLat", endPositionLat); }
        public void SetEndPositionLong(int? endPositionLong) { Set("EndPositionLong", endPositionLong); }
        public void SetSport(Sport? sport) { Set("Sport", sport); }
        public void SetSubSport(SubSport? subSport) { Set("SubSport", subSport); }
        public void SetMessageIndex(ushort? messageIndex) { Set("MessageIndex", messageIndex); }
        public void SetIntensity(Intensity? intensity) { Set("Intensity", intensity); }
        public void SetLapTrigger(LapTrigger? lapTrigger) { Set("LapTrigger", lapTrigger); }
        public void SetEventGroup(byte? eventGroup) { Set("EventGroup", eventGroup); }
    }

    public class ActivityMesg : Mesg
    {
        public void SetTimestamp(DateTime timestamp) { Set("Timestamp", timestamp); }
        public void SetNumSessions(ushort? numSessions) { Set("NumSessions", numSessions); }
        public void SetLocalTimestamp(uint? localTimestamp) { Set("LocalTimestamp", localTimestamp); }
        public void SetTotalTimerTime(float? totalTimerTime) { Set("TotalTimerTime", totalTimerTime); }
        public void SetType(Activity? type) { Set("Type", type); }
        public void SetEvent(Event? @event) { Set("Event", @event); }
        public void SetEventType(EventType? eventType) { Set("EventType", eventType); }
        public void SetEventGroup(byte? eventGroup) { Set("EventGroup", eventGroup); }
    }

    public class WorkoutMesg : Mesg
    {
        public void SetNumValidSteps(ushort? numValidSteps) { Set("NumValidSteps", numValidSteps); }
    }

    public class WorkoutStepMesg : Mesg
    {
        public void SetMessageIndex(ushort? messageIndex) { Set("MessageIndex", messageIndex); }
        public ushort? GetMessageIndex() { return Get<ushort>("MessageIndex"); }
        public void SetWktStepName(string wktStepName) { Set("WktStepName", wktStepName); }
        public void SetDurationType(WktStepDuration? durationType) { Set("DurationType", durationType); }
        // Duration in seconds (a Time step).
        public void SetDurationTime(float? durationTime) { Set("DurationTime", durationTime); }
        public float? GetDurationTime() { return Get<float>("DurationTime"); }
        public void SetTargetType(WktStepTarget? targetType) { Set("TargetType", targetType); }
        public WktStepTarget? GetTargetType() { return Get<WktStepTarget>("TargetType"); }
        public void SetCustomTargetValueLow(uint? customTargetValueLow) { Set("CustomTargetValueLow", customTargetValueLow); }
        public void SetCustomTargetValueHigh(uint? customTargetValueHigh) { Set("CustomTargetValueHigh", customTargetValueHigh); }
        public uint? GetCustomTargetValueHigh() { return Get<uint>("CustomTargetValueHigh"); }

        // The high custom target read as power or as cadence: present only when the target type says so.
        public uint? GetCustomTargetPowerHigh()
        {
            return GetTargetType() == WktStepTarget.Power ? GetCustomTargetValueHigh() : null;
        }

        public uint? GetCustomTargetCadenceHigh()
        {
            return GetTargetType() == WktStepTarget.Cadence ? GetCustomTargetValueHigh() : null;
        }
    }

    public class Encode
    {
        internal const string Header = "FIT-STANDIN 1";
        private StreamWriter writer;

        /// <summary>
        /// The protocol version is ignored in this stub, whereas the SDK's Encode uses it to choose
        /// the protocol the file is written for.
        /// </summary>
        public Encode(ProtocolVersion version)
        {
        }

        public void Open(Stream fitDest)
        {
            writer = new StreamWriter(fitDest, new UTF8Encoding(false), 4096, true);
            writer.NewLine = "\n";
            writer.WriteLine(Header);
        }

        public void Write(Mesg mesg)
        {
            if (writer == null) throw new InvalidOperationException("Encode.Open was not called");
            StringBuilder sb = new StringBuilder(mesg.GetType().Name);
            foreach (KeyValuePair<string, object> f in mesg.fields)
            {
                sb.Append('\t').Append(f.Key).Append('=').Append(FieldCodec.Format(f.Value));
            }
            writer.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Close only flushes and releases the writer, and leaves the stream open because the
        /// writer was opened with leaveOpen. The SDK's Close also rewrites the binary file header
        /// with the data size and appends the file CRC.
        /// </summary>
        public void Close()
        {
            if (writer == null) return;
            writer.Flush();
            writer.Dispose();
            writer = null;
        }
    }

    public class MesgEventArgs : EventArgs
    {
        public Mesg mesg;

        internal MesgEventArgs(Mesg mesg)
        {
            this.mesg = mesg;
        }
    }

    public delegate void MesgEventHandler(object sender, MesgEventArgs e);

    public class Decode
    {
        public event MesgEventHandler MesgEvent;

        // Reads every message of a file written by Encode and raises MesgEvent for each; false if the
        // stream is not such a file.
        public bool Read(Stream fitStream)
        {
            StreamReader reader = new StreamReader(fitStream, Encoding.UTF8, false, 4096, true);
            if (reader.ReadLine() != Encode.Header) return false;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0) continue;
                string[] parts = line.Split('\t');
                Type t = typeof(Mesg).Assembly.GetType("Dynastream.Fit." + parts[0]);
                if (t == null || !typeof(Mesg).IsAssignableFrom(t)) return false;
                Mesg mesg = (Mesg)Activator.CreateInstance(t);
                for (int i = 1; i < parts.Length; i++)
                {
                    int eq = parts[i].IndexOf('=');
                    if (eq <= 0) return false;
                    mesg.Set(parts[i].Substring(0, eq), FieldCodec.Parse(parts[i].Substring(eq + 1)));
                }
                MesgEventHandler h = MesgEvent;
                if (h != null) h(this, new MesgEventArgs(mesg));
            }
            return true;
        }
    }

    /// <summary>
    /// This broadcaster has only a workout-step event and drops every other message, unlike the
    /// SDK's, which has an event for each message type and a general message event.
    /// </summary>
    public class MesgBroadcaster
    {
        public event MesgEventHandler WorkoutStepMesgEvent;

        public void OnMesg(object sender, MesgEventArgs e)
        {
            if (e.mesg is WorkoutStepMesg)
            {
                MesgEventHandler h = WorkoutStepMesgEvent;
                if (h != null) h(sender, e);
            }
        }
    }

    internal static class FieldCodec
    {
        internal static string Format(object v)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            if (v is DateTime) return "t:" + ((DateTime)v).GetTimeStamp().ToString(ci);
            if (v is string) return "s:" + Convert.ToBase64String(Encoding.UTF8.GetBytes((string)v));
            if (v is Enum) return "e:" + v.GetType().Name + ":" + Convert.ToInt64(v, ci).ToString(ci);
            if (v is float) return "f:" + ((float)v).ToString("R", ci);
            if (v is byte) return "b:" + ((byte)v).ToString(ci);
            if (v is ushort) return "H:" + ((ushort)v).ToString(ci);
            if (v is uint) return "I:" + ((uint)v).ToString(ci);
            if (v is int) return "i:" + ((int)v).ToString(ci);
            throw new ArgumentException("Unsupported FIT field value " + v.GetType());
        }

        internal static object Parse(string s)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            string body = s.Substring(2);
            switch (s[0])
            {
                case 't': return new DateTime(uint.Parse(body, ci));
                case 's': return Encoding.UTF8.GetString(Convert.FromBase64String(body));
                case 'f': return float.Parse(body, ci);
                case 'b': return byte.Parse(body, ci);
                case 'H': return ushort.Parse(body, ci);
                case 'I': return uint.Parse(body, ci);
                case 'i': return int.Parse(body, ci);
                case 'e':
                    int colon = body.IndexOf(':');
                    Type et = typeof(Mesg).Assembly.GetType("Dynastream.Fit." + body.Substring(0, colon));
                    return Enum.ToObject(et, long.Parse(body.Substring(colon + 1), ci));
            }
            throw new FormatException("Bad FIT field " + s);
        }
    }
}
