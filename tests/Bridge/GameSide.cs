/*
 * Plays the game's side of the link for the Bridge collection. The constructor writes the
 * simulated peripherals to a temporary JSON file named by BLE_STANDIN_DEVICES and copies the
 * console into a buffer. It then listens on the bridge's port, installs a quit action, lets the
 * bridge connect, and starts BLEUtil only after the link is up. A background thread adds each
 * framed JSON message from the bridge, with its arrival time, to a list. Tests take a mark, send,
 * and wait on that list or the console text from the mark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DordeFen.Script;
using Newtonsoft.Json;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests.Bridge
{
    /// <summary>The bridge tests share port 13000 and the bridge's singletons: one collection, run alone.</summary>
    [CollectionDefinition("Bridge", DisableParallelization = true)]
    public class BridgeCollection : ICollectionFixture<GameSide>
    {
    }

    /// <summary>Runs the tests of a class in the order of their names.</summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        /// <summary>
        /// Ordinal order sorts by character code, so Job1 to Job6 run in number order; a Job10
        /// would sort before Job2.
        /// </summary>
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// The game's side of the link: a listener on 127.0.0.1:13000 that the bridge's SocketUtil connects to, started
    /// as the bridge's Program starts (quit action, SocketUtil, then BLEUtil once the link is up), with the simulated
    /// peripherals of the WinRT stand-in and a copy of the console, where the stand-in prints its writes.
    /// </summary>
    public sealed class GameSide : IDisposable
    {
        public const string Heart = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c1:d3:0a:ea:33:07";
        public const string Trainer = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-d4:5e:12:34:56:78";
        public const string SpinBike = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-e5:6f:00:00:00:01";

        /// <summary>
        /// Written in single quotes and turned into double quotes before writing. The trainer has
        /// no rssi, so it gets the default -60.
        /// </summary>
        private const string Devices = @"[
 { 'name': 'HRM-Pro', 'address': 'c1:d3:0a:ea:33:07', 'rssi': -58,
   'services': [ { 'uuid': '180d', 'characteristics': [ { 'uuid': '2a37', 'notify': [ '0048', '004A', '004C' ] } ] } ] },
 { 'name': 'Smart Trainer T1', 'address': 'd4:5e:12:34:56:78',
   'manufacturerData': 'ffff6b00393005110002010703', 'serviceData': '2618012000',
   'services': [
     { 'uuid': '1826', 'characteristics': [ { 'uuid': '2ad2', 'notify': [ '4402C800', '4402D200' ] }, { 'uuid': '2ad9' } ] },
     { 'uuid': '1818', 'characteristics': [ { 'uuid': '2a63' } ] },
     { 'uuid': '6e40fec1-b5a3-f393-e0a9-e50e24dcca9e', 'characteristics': [ { 'uuid': '6e40fec3-b5a3-f393-e0a9-e50e24dcca9e' } ] } ] },
 { 'name': 'FS-B1', 'address': 'e5:6f:00:00:00:01' } ]";

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 13000);
        private readonly TcpClient _client;
        private readonly List<(DateTime At, SocketMessageModel Message)> _received = new List<(DateTime, SocketMessageModel)>();
        private readonly StringBuilder _console = new StringBuilder();
        /// <summary>
        /// Taken at field initialisation, before SetOut replaces it, so Dispose can put it back.
        /// </summary>
        private readonly TextWriter _consoleBefore = Console.Out;
        private int _quits;

        public GameSide()
        {
            var file = Path.Combine(Path.GetTempPath(), "ble-standin-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, Devices.Replace('\'', '"'));
            // StandInDevice.Load reads this variable on each call, so it must be set before the
            // bridge starts scanning or connecting.
            Environment.SetEnvironmentVariable("BLE_STANDIN_DEVICES", file);
            Console.SetOut(new Tee(_consoleBefore, _console));

            _listener.Start();
            // Records the quit, then holds the bridge's thread as ending the process would.
            SocketUtil.Instance.SetQuitDetectionAction(() =>
            {
                Interlocked.Increment(ref _quits);
                // Lets the process exit even though this thread never wakes.
                Thread.CurrentThread.IsBackground = true;
                Thread.Sleep(Timeout.Infinite);
            });
            SocketUtil.Instance.Init();
            // The listener was started before Init, so the bridge's connect finds it; this blocks
            // until it does.
            _client = _listener.AcceptTcpClient();
            new Thread(Receive) { IsBackground = true }.Start();
            // BLEUtil starts only on a live link, so the status it reports, which Job1 waits for,
            // can be sent.
            while (!SocketUtil.Instance.IsConnected)
                Thread.Sleep(50);
            BLEUtil.Instance.Init();
        }

        /// <summary>
        /// The count is raised on a bridge thread, so it is read with a volatile read.
        /// </summary>
        public int Quits => Volatile.Read(ref _quits);

        /// <summary>
        /// Runs until any exception, which is how a closed link ends it.
        /// </summary>
        private void Receive()
        {
            var helper = new DordeFen.Script.TCPBufferHelper();
            var stream = _client.GetStream();
            try
            {
                while (true)
                {
                    helper.ReadHeader(stream);
                    helper.UpdateHeaderReadStatus();
                    helper.ReadData(stream);
                    var message = JsonConvert.DeserializeObject<SocketMessageModel>(helper.GetReadString());
                    helper.Reset();
                    lock (_received)
                    {
                        _received.Add((DateTime.UtcNow, message));
                        // Wakes every WaitFor so it can search the list again.
                        Monitor.PulseAll(_received);
                    }
                }
            }
            catch (Exception)
            {
                // The link is closed.
            }
        }

        public void Send(SocketMessageModel message)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            var stream = _client.GetStream();
            stream.Write(DordeFen.Script.TCPBufferHelper.GetBytesHeader(bytes));
            stream.Write(bytes);
        }

        public void CloseLink()
        {
            _client.Close();
            _listener.Stop();
        }

        /// <summary>The number of messages received so far, to look only at later ones.</summary>
        public int Mark()
        {
            lock (_received)
                return _received.Count;
        }

        public List<(DateTime At, SocketMessageModel Message)> Received(int from)
        {
            lock (_received)
                return _received.Skip(from).ToList();
        }

        /// <summary>
        /// Searches the messages from index from each time one arrives or the time runs out.
        /// Monitor.Wait gives up the lock, so Receive can add meanwhile; with the default 5000 ms
        /// it throws after five seconds without a match.
        /// </summary>
        public SocketMessageModel WaitFor(Func<SocketMessageModel, bool> match, int from = 0, int timeoutMs = 5000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_received)
            {
                while (true)
                {
                    var found = _received.Skip(from).Select(r => r.Message).FirstOrDefault(match);
                    var left = until - DateTime.UtcNow;
                    if (found != null || left <= TimeSpan.Zero)
                        return found ?? throw new TimeoutException("no such message from the bridge");
                    Monitor.Wait(_received, left);
                }
            }
        }

        /// <summary>
        /// Picks the ScanedDevice message whose device JSON has this UUID, then parses the match
        /// again to return it.
        /// </summary>
        public BLEDevice ScannedDevice(string id, int from)
        {
            var message = WaitFor(m => m.MessageType == "ScanedDevice" && JsonConvert.DeserializeObject<BLEDevice>(m.ScanDeviceModel).UUID == id, from);
            return JsonConvert.DeserializeObject<BLEDevice>(message.ScanDeviceModel);
        }

        public int ConsoleMark()
        {
            lock (_console)
                return _console.Length;
        }

        /// <summary>The console text printed since the mark, once it holds the given text.</summary>
        public string WaitForConsole(string text, int from, int timeoutMs = 5000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // Polls every 50 ms and returns all the text since the mark, so callers can check the
            // order of lines, as Job4 does.
            while (true)
            {
                string printed;
                lock (_console)
                    printed = _console.ToString(from, _console.Length - from);
                if (printed.Contains(text))
                    return printed;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("not printed: " + text);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            CloseLink();
            Console.SetOut(_consoleBefore);
        }

        /// <summary>
        /// The base TextWriter routes its other Write and WriteLine overloads through these two
        /// methods, so all printed text reaches both the old console and the buffer.
        /// </summary>
        private class Tee : TextWriter
        {
            private readonly TextWriter _first;
            private readonly StringBuilder _second;

            public Tee(TextWriter first, StringBuilder second)
            {
                _first = first;
                _second = second;
            }

            public override Encoding Encoding => _first.Encoding;

            public override void Write(char value)
            {
                _first.Write(value);
                // Locks the same buffer that ConsoleMark and WaitForConsole lock.
                lock (_second)
                    _second.Append(value);
            }

            public override void Write(string value)
            {
                _first.Write(value);
                lock (_second)
                    _second.Append(value);
            }
        }
    }
}
