// Stand-in for the game's server (plain): an HTTP proxy endpoint on 127.0.0.1. The game keeps its own hosts
// and reaches this through HTTP_PROXY, so requests arrive with absolute URIs ("GET http://dev-a.example/api/v1/endpoints
// HTTP/1.1"). Each is answered by its path alone from the files under data/:
//   data/<path>.json   a JSON reply, served as it is (the {"code":200,"data":...} envelope the client reads)
//   data/<path>        any other file (the asset bundles), served as bytes
//   data/<dir>/_.json  stands for any last path segment (an id) under <dir> that has no file of its own
// A request body naming an "account" (the login) for which data/accounts/<account>/ exists makes that folder's
// <path>.json replies stand before the common ones until the next such body (an account whose answers differ).
// Some answers are computed from the request, its data and the clock: an item equipped (POST .../equipment/use) gets
// its eid, rid, attribute and addition from equipment/catalog.json; a join of a full event (POST .../event/enroll) is
// refused with 406; the daily reward's refreshTime (.../award/gold) is the next UTC midnight; a redeem code
// (GET .../exchange?code=CODE) is answered from exchange/CODE.json.
// Anything else is answered 404 with {"code":404,...}, which the client treats as a failure. Each request line is logged,
// with its body when that is JSON.
// What it receives is kept under the received folder (when one is given): each request body on a line of
// requests.log ("METHOD path body"), and an upload (the cloud-storage form: fields token, key and file, sent to
// the upload host) as the file uploads/<key>, answered {"hash":...,"key":...}; an upload without a token is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public sealed class Server : IDisposable
    {
        private readonly string m_DataDir;
        private readonly TextWriter m_Log;
        private readonly TcpListener m_Listener;
        private readonly List<string> m_Requests = new List<string>();
        private readonly List<TcpClient> m_Clients = new List<TcpClient>();
        private string m_AccountDir;
        private readonly string m_ReceivedDir;

        public Server(string dataDir, int port, TextWriter log, string receivedDir = null)
        {
            m_DataDir = Path.GetFullPath(dataDir);
            m_ReceivedDir = receivedDir == null ? null : Path.GetFullPath(receivedDir);
            m_Log = log ?? TextWriter.Null;
            m_Listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

        /// <summary>The request lines answered so far ("GET /api/v1/endpoints 200").</summary>
        public string[] Requests { get { lock (m_Requests) return m_Requests.ToArray(); } }

        // An enrolment ({"eid":..,"action":"join"|"quit"}) is remembered (the data files do not hold it), and the event
        // list and an event's detail answer with it: enrolled, and the count one more (or one less).
        private readonly Dictionary<long, bool> m_Enrolled = new Dictionary<long, bool>();

        // A join of a full event (its detail's enroll_num at its userLimit) is refused with 406 and not remembered.
        private void Enrol(byte[] sent, out int status, out byte[] body, out string type)
        {
            JsonNode request = JsonNode.Parse(sent);
            long eid = (long)request["eid"];
            bool join = (string)request["action"] == "join";
            Answer("/api/v2/match/event/" + eid, out status, out body, out type);
            JsonNode e = status == 200 ? JsonNode.Parse(body)["data"] : null;
            if (join && e != null && !(bool)e["enrolled"] && (int)e["enroll_num"] >= (int)e["userLimit"])
            {
                status = 406;
                body = Encoding.UTF8.GetBytes("{\"code\":406,\"msg\":\"the event is full\"}");
                return;
            }
            lock (m_Enrolled) m_Enrolled[eid] = join;
            Answer("/api/v2/match/event/enroll", out status, out body, out type);
        }

        // An item equipped ({"type":..,"eid":..}) is answered with its eid, rid, attribute and addition from the catalogue.
        private void UseEquipment(byte[] sent, out int status, out byte[] body, out string type)
        {
            string eid = (string)JsonNode.Parse(sent)["eid"];
            Answer("/api/v2/match/equipment/catalog", out status, out body, out type);
            foreach (JsonNode kind in JsonNode.Parse(body)["data"].AsArray())
                foreach (JsonNode item in kind["items"].AsArray())
                {
                    if ((string)item["eid"] != eid) continue;
                    JsonObject used = new JsonObject();
                    foreach (string key in new[] { "eid", "rid", "attribute", "addition" })
                        if (item[key] != null) used[key] = item[key].DeepClone();
                    body = Encoding.UTF8.GetBytes(new JsonObject { ["code"] = 200, ["data"] = used }.ToJsonString());
                    return;
                }
            status = 404;
            body = Encoding.UTF8.GetBytes("{\"code\":404,\"msg\":\"no equipment " + eid.Replace("\"", "") + " in the catalogue\"}");
        }

        // The daily reward's refreshTime is the next UTC midnight (UTC seconds), read from the clock when asked.
        private static byte[] WithRefreshTime(byte[] body)
        {
            JsonNode reply = JsonNode.Parse(body);
            reply["data"]["refreshTime"] = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400 + 1) * 86400;
            return Encoding.UTF8.GetBytes(reply.ToJsonString());
        }

        private byte[] WithEnrolments(byte[] body)
        {
            JsonNode reply = JsonNode.Parse(body);
            JsonNode data = reply["data"];
            List<JsonNode> events = new List<JsonNode>();
            if (data is JsonArray) events.AddRange(data.AsArray());
            else if (data is JsonObject) events.Add(data);
            lock (m_Enrolled)
                foreach (JsonNode e in events)
                {
                    bool joined;
                    if (e == null || e["eid"] == null || !m_Enrolled.TryGetValue((long)e["eid"], out joined) || (bool)e["enrolled"] == joined) continue;
                    e["enrolled"] = joined;
                    e["enroll_num"] = (int)e["enroll_num"] + (joined ? 1 : -1);
                }
            return Encoding.UTF8.GetBytes(reply.ToJsonString());
        }

        public void Start()
        {
            m_Listener.Start();
            Task.Run(AcceptLoop);
        }

        // The server stops: its kept-alive connections close too, and their threads end.
        public void Dispose()
        {
            m_Listener.Stop();
            lock (m_Clients) foreach (TcpClient c in m_Clients) c.Close();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await m_Listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                lock (m_Clients) m_Clients.Add(client);
                // a kept-alive connection blocks its thread while it waits: a thread of its own, not the pool's
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (ServeOne(stream)) { }
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
            lock (m_Clients) m_Clients.Remove(client);
        }

        // One request on a kept-alive connection; false when the connection ends.
        private bool ServeOne(Stream stream)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine)) return false;
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string[] parts = requestLine.Split(' ');
            string method = parts[0];
            string target = parts.Length > 1 ? parts[1] : "/";
            byte[] sent = ReadBody(stream, headers);
            string account = AccountOf(sent);
            if (account != null)
            {
                string dir = Path.Combine(m_DataDir, "accounts", account);
                m_AccountDir = account.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !account.Contains("..") && Directory.Exists(dir) ? dir : null;
            }

            string path = target;
            string query = target.IndexOf('?') >= 0 ? target.Substring(target.IndexOf('?') + 1) : "";
            Uri uri;
            if (Uri.TryCreate(target, UriKind.Absolute, out uri)) path = uri.AbsolutePath;
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            path = Uri.UnescapeDataString(path);

            int status;
            byte[] body;
            string type, form;
            if (method == "CONNECT")
            {
                status = 405;
                body = Encoding.UTF8.GetBytes("{\"code\":405,\"msg\":\"no https here\"}");
                type = "application/json";
            }
            else if (method == "POST" && headers.TryGetValue("Content-Type", out form) && form.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                Upload(form, sent, out status, out body, out type);
            else if (method == "POST" && path == "/api/v2/match/event/enroll") Enrol(sent, out status, out body, out type);
            else if (method == "POST" && path == "/api/v2/match/equipment/use") UseEquipment(sent, out status, out body, out type);
            // a redeem code is answered from the file named after it (exchange/<code>.json)
            else if (path == "/api/v2/match/exchange") Answer(path + "/" + HttpUtility.ParseQueryString(query)["code"], out status, out body, out type);
            else Answer(path, out status, out body, out type);
            Keep(method, path, headers, sent);

            string logLine = method + " " + target + " " + status;
            // a JSON body is logged after the request line, as the game sent it
            string v;
            if (sent.Length > 0 && headers.TryGetValue("Content-Type", out v) && v.Contains("json")) logLine += " " + Encoding.UTF8.GetString(sent);
            lock (m_Requests) m_Requests.Add(method + " " + path + " " + status);
            m_Log.WriteLine(logLine);
            m_Log.Flush();

            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(status).Append(status == 200 ? " OK" : status == 404 ? " Not Found" : " Error").Append("\r\n");
            head.Append("Content-Type: ").Append(type).Append("\r\n");
            head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            head.Append("Connection: keep-alive\r\n\r\n");
            byte[] h = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(h, 0, h.Length);
            if (method != "HEAD") stream.Write(body, 0, body.Length);
            stream.Flush();
            return method != "CONNECT";
        }

        private void Answer(string path, out int status, out byte[] body, out string type)
        {
            string rel = path.Trim('/');
            string file = rel.Length == 0 || rel.Contains("..") ? null : Path.Combine(m_DataDir, rel.Replace('/', Path.DirectorySeparatorChar));
            string accountDir = m_AccountDir;
            if (file != null && accountDir != null && File.Exists(Path.Combine(accountDir, rel.Replace('/', Path.DirectorySeparatorChar)) + ".json"))
                file = Path.Combine(accountDir, rel.Replace('/', Path.DirectorySeparatorChar));
            if (file != null)
            {
                string dir = Path.GetDirectoryName(file);
                foreach (string candidate in new[] { file + ".json", file, Path.Combine(dir, "_.json") })
                {
                    if (!File.Exists(candidate)) continue;
                    status = 200;
                    body = File.ReadAllBytes(candidate);
                    if (path == "/api/v2/match/events" || path.StartsWith("/api/v2/match/event/")) body = WithEnrolments(body);
                    if (path == "/api/v2/match/award/gold") body = WithRefreshTime(body);
                    type = candidate.EndsWith(".json") ? "application/json" : "application/octet-stream";
                    return;
                }
            }
            status = 404;
            body = Encoding.UTF8.GetBytes("{\"code\":404,\"msg\":\"the server stand-in has no data for " + path.Replace("\"", "") + "\"}");
            type = "application/json";
        }

        // The "account" field of a JSON object body, or null
        private static string AccountOf(byte[] body)
        {
            if (body.Length == 0 || body[0] != '{') return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(body))
                {
                    JsonElement a;
                    return doc.RootElement.TryGetProperty("account", out a) && a.ValueKind == JsonValueKind.String ? a.GetString().Trim() : null;
                }
            }
            catch (JsonException) { return null; }
        }

        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            string v;
            MemoryStream body = new MemoryStream();
            if (headers.TryGetValue("Content-Length", out v))
            {
                long left = long.Parse(v);
                byte[] buf = new byte[8192];
                while (left > 0)
                {
                    int n = stream.Read(buf, 0, (int)Math.Min(buf.Length, left));
                    if (n <= 0) throw new IOException("body cut short");
                    body.Write(buf, 0, n);
                    left -= n;
                }
            }
            else if (headers.TryGetValue("Transfer-Encoding", out v) && v.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                while (true)
                {
                    string size = ReadLine(stream);
                    int semi = size.IndexOf(';');
                    int n = Convert.ToInt32(semi >= 0 ? size.Substring(0, semi) : size, 16);
                    if (n == 0)
                    {
                        while (!string.IsNullOrEmpty(ReadLine(stream))) { }
                        return body.ToArray();
                    }
                    for (int i = 0; i < n; i++)
                    {
                        int b = stream.ReadByte();
                        if (b < 0) throw new IOException("body cut short");
                        body.WriteByte((byte)b);
                    }
                    ReadLine(stream);
                }
            }
            return body.ToArray();
        }

        // A request body, kept as a line of requests.log (uploads are kept as files instead).
        private void Keep(string method, string path, Dictionary<string, string> headers, byte[] request)
        {
            string type;
            if (m_ReceivedDir == null || request.Length == 0) return;
            if (headers.TryGetValue("Content-Type", out type) && type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) return;
            lock (m_Requests)
            {
                Directory.CreateDirectory(m_ReceivedDir);
                File.AppendAllText(Path.Combine(m_ReceivedDir, "requests.log"), method + " " + path + " " + Encoding.UTF8.GetString(request).Replace("\n", " ") + "\n");
            }
        }

        // The cloud-storage form upload: the file part is kept under uploads/<key>.
        private void Upload(string contentType, byte[] request, out int status, out byte[] body, out string type)
        {
            type = "application/json";
            Dictionary<string, byte[]> fields = new Dictionary<string, byte[]>();
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"'));
            int at = IndexOf(request, boundary, 0);
            while (at >= 0)
            {
                int start = at + boundary.Length + 2;
                int next = IndexOf(request, boundary, start);
                int headEnd = next < 0 ? -1 : IndexOf(request, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headEnd < 0 || headEnd > next) break;
                string head = Encoding.UTF8.GetString(request, start, headEnd - start);
                int n = head.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
                string name = head.Substring(n + 5).Split(';', '\r')[0].Trim('"');
                byte[] value = new byte[next - 2 - (headEnd + 4)];
                Array.Copy(request, headEnd + 4, value, 0, value.Length);
                fields[name] = value;
                at = next;
            }
            byte[] token, key, file;
            if (!fields.TryGetValue("token", out token) || token.Length == 0 || !fields.TryGetValue("file", out file))
            {
                status = 401;
                body = Encoding.UTF8.GetBytes("{\"error\":\"no upload token or file\"}");
                return;
            }
            string k = fields.TryGetValue("key", out key) ? Encoding.UTF8.GetString(key) : "";
            string hash = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(file)).ToLowerInvariant();
            if (k.Length == 0) k = hash;
            if (m_ReceivedDir != null)
            {
                string dest = Path.Combine(m_ReceivedDir, "uploads", k.Replace("..", "_").TrimStart('/', '\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.WriteAllBytes(dest, file);
            }
            status = 200;
            body = Encoding.UTF8.GetBytes("{\"hash\":\"" + hash + "\",\"key\":\"" + k.Replace("\"", "") + "\"}");
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }
    }
}
