// Stand-in for the school's backend and the outside web services the game calls (token service,
// content host, avatar service): a local HttpListener answering from data/; not the real servers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SchoolServer
{
    public sealed class Server : IDisposable
    {
        private sealed record Reply(int Status, string Type, byte[] Body);

        private sealed class Request
        {
            public HttpListenerRequest Raw;
            public string First;
            public string Rest;
            public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

            public string Field(string key)
            {
                return Fields.TryGetValue(key, out string value) ? value : null;
            }
        }

        private static readonly Reply NotFound = Text(404, "not found");

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<Request, Reply>> _routes;
        private readonly object _lock = new object();
        private int _issuedTokens;
        private bool _disposed;

        public int Port { get; }
        public string BaseUrl { get; }
        public string DataDir { get; }
        // Per-instance folder for what clients write (uploads, saved avatars); read before DataDir.
        public string StorageDir { get; }
        public Action<string> Log;

        public Server(int port = 0, string dataDir = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            BaseUrl = $"http://127.0.0.1:{port}/";
            DataDir = Path.GetFullPath(dataDir ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data"));
            StorageDir = Path.Combine(Path.GetTempPath(), "SchoolServer-" + Guid.NewGuid().ToString("N"));
            _listener.Prefixes.Add(BaseUrl);
            _listener.Prefixes.Add($"http://localhost:{port}/");

            _routes = new Dictionary<string, Func<Request, Reply>>
            {
                ["urls"] = r => Serve("urls.json"),
                ["login"] = Login,
                ["avatar-save-root"] = SaveAvatar,
                ["get-bundle-root"] = r => Serve("bundles/" + r.Rest),
                ["get-bundle-size"] = BundleSize,
                ["get-mac-version"] = r => Serve("mac-versions.json"),
                ["get-mac-file"] = r => Serve("mac/" + (r.Field("filename") ?? r.Raw.Headers["filename"])),
                ["get-school-list"] = SchoolList,
                ["get-guidance"] = r => Json(new JObject { ["orientamento"] = BySchool(r, "guidance.json") ?? new JArray() }),
                ["get-faqs"] = Faqs,
                ["get-news"] = r => Json(BySchool(r, "news.json") ?? new JObject { ["news"] = new JArray(), ["documents"] = new JArray(), ["calendar"] = null }),
                ["get-on-demand-videos"] = r => Json(new JObject { ["ondemand"] = BySchool(r, "ondemand-videos.json") ?? new JArray() }),
                ["ondemand"] = r => Serve("ondemand/" + r.Rest + ".json"),
                ["media"] = r => Serve("media/" + r.Rest),
                ["get-models"] = Models,
                ["board"] = Board,
                ["tokens.example"] = AgoraToken,
                ["status"] = r => int.TryParse(r.Rest, out int code) && code >= 100 && code < 600 ? Text(code, "status " + code) : NotFound,
            };
        }

        public void Start()
        {
            Directory.CreateDirectory(StorageDir);
            _listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "SchoolServer" }.Start();
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
            if (Directory.Exists(StorageDir))
                Directory.Delete(StorageDir, true);
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                Request r = Parse(context.Request);
                if (_routes.TryGetValue(r.First, out Func<Request, Reply> route))
                    reply = route(r);
                else
                    reply = r.First.Contains('.') ? Serve("hosts/" + r.First + "/" + r.Rest) : NotFound;
            }
            catch (Exception e)
            {
                reply = Text(500, e.Message);
            }
            Log?.Invoke($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {reply.Status}");
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.Type;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to answer.
            }
        }

        // ---- routes ----

        private Reply Login(Request r)
        {
            string username = r.Field("username");
            JToken user = Users().FirstOrDefault(u => (string)u["username"] == username && (string)u["password"] == r.Field("password"));
            if (user == null)
                return Json(new JObject { ["auth_response"] = false });

            JToken school = Schools().First(s => (string)s["id_scuola"] == (string)user["school"]);
            string avatar = (string)LoadJson("avatars.json")?[username] ?? (string)user["avatar"];
            return Json(new JObject
            {
                ["auth_response"] = true,
                ["school"] = school,
                ["user"] = new JObject { ["username"] = username, ["avatar"] = avatar },
            });
        }

        private Reply SaveAvatar(Request r)
        {
            string username = r.Field("username");
            string avatar = r.Field("avatar");
            if (avatar == null || !Users().Any(u => (string)u["username"] == username))
                return Json(new JObject { ["saved"] = false }, 404);

            lock (_lock)
            {
                var saved = (JObject)LoadJson("avatars.json") ?? new JObject();
                saved[username] = avatar;
                Store("avatars.json", Encoding.UTF8.GetBytes(saved.ToString()));
            }
            return Json(new JObject { ["saved"] = true });
        }

        private Reply BundleSize(Request r)
        {
            string folder = "bundles/" + (r.Field("path") ?? "").Trim('/');
            var items = ListFiles(folder).Select(f => new JObject
            {
                ["name"] = Path.GetFileName(f),
                ["type"] = "file",
                ["size"] = SizeText(new FileInfo(f).Length),
            });
            return Json(new JObject { ["items"] = new JArray(items) });
        }

        private Reply SchoolList(Request r)
        {
            var schools = new JArray();
            foreach (JToken school in Schools())
            {
                JToken copy = school.DeepClone();
                // The list's "aule" is a flag (the school has classrooms); the login answer gives them.
                copy["aule"] = ((JArray)school["aule"]).Count > 0;
                schools.Add(copy);
            }
            return Json(new JObject { ["schools"] = schools });
        }

        private Reply Faqs(Request r)
        {
            JToken faqs = BySchool(r, "faqs.json");
            return faqs == null ? Json(new JArray("No parameters!")) : Json(new JObject { ["faqs"] = faqs });
        }

        private Reply Models(Request r)
        {
            if (r.Rest.Length > 0)
                return Serve("models/" + r.Rest);
            var names = ListFiles("models").Where(f => f.EndsWith(".glb")).Select(Path.GetFileNameWithoutExtension);
            return Json(new JArray(names));
        }

        private Reply Board(Request r)
        {
            string[] parts = r.Rest.Split('/', 2);
            switch (parts[0])
            {
                case "upload":
                    string name = Path.GetFileName(r.Field("name") ?? "");
                    string path = (r.Field("path") ?? "").Trim('/');
                    if (!r.Files.TryGetValue("item", out byte[] bytes) || name.Length == 0 || path.Length == 0
                        || !Store("board/" + path + "/" + name, bytes))
                        return Text(400, "the form needs item, name and path");
                    return Json(new JObject { ["uploaded"] = path + "/" + name });
                case "files":
                    var files = ListFiles("board/materialeLIM/" + r.Field("folder")).Select(f => "/" + Path.GetFileName(f));
                    return Json(new JObject { ["allFiles"] = new JArray(files) });
                case "public":
                    return Serve("board/" + (parts.Length > 1 ? parts[1] : ""));
                default:
                    return NotFound;
            }
        }

        private Reply AgoraToken(Request r)
        {
            string channel = r.Field("channelName");
            if (string.IsNullOrEmpty(channel))
                return Json(new JObject { ["error"] = "channelName is required" }, 400);
            return Json(new JObject { ["token"] = $"standin-{channel}-{Interlocked.Increment(ref _issuedTokens)}" });
        }

        // ---- data ----

        private IEnumerable<JToken> Users()
        {
            return LoadJson("users.json");
        }

        private IEnumerable<JToken> Schools()
        {
            return LoadJson("schools.json");
        }

        private JToken BySchool(Request r, string file)
        {
            return LoadJson(file)?[r.Field("school_id") ?? ""];
        }

        private static string SizeText(long bytes)
        {
            string[] units = { "KB", "MB", "GB" };
            double value = bytes / 1000.0;
            int unit = 0;
            while (value >= 1000 && unit < units.Length - 1)
            {
                value /= 1000;
                unit++;
            }
            return value.ToString("0.##", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        // ---- files: storage first, then data ----

        private static string Inside(string root, string rel)
        {
            string path = Path.GetFullPath(Path.Combine(root, rel));
            return path.StartsWith(root + Path.DirectorySeparatorChar) ? path : null;
        }

        private string Find(string rel)
        {
            foreach (string root in new[] { StorageDir, DataDir })
            {
                string path = Inside(root, rel);
                if (path != null && File.Exists(path))
                    return path;
            }
            return null;
        }

        private IEnumerable<string> ListFiles(string relDir)
        {
            var found = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string root in new[] { DataDir, StorageDir })
            {
                string dir = Inside(root, relDir);
                if (dir != null && Directory.Exists(dir))
                    foreach (string file in Directory.GetFiles(dir))
                        found[Path.GetFileName(file)] = file;
            }
            return found.Values;
        }

        private bool Store(string rel, byte[] bytes)
        {
            string path = Inside(StorageDir, rel);
            if (path == null)
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return true;
        }

        // JSON files may hold "{base}", replaced with this server's base URL.
        private JToken LoadJson(string rel)
        {
            string path = Find(rel);
            return path == null ? null : JToken.Parse(File.ReadAllText(path).Replace("{base}", BaseUrl));
        }

        private Reply Serve(string rel)
        {
            string path = Find(rel);
            if (path == null)
                return NotFound;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".json")
                return Json(LoadJson(rel));
            string type = ext switch
            {
                ".png" => "image/png",
                ".jpg" => "image/jpeg",
                ".mp3" => "audio/mpeg",
                ".mp4" => "video/mp4",
                ".glb" => "model/gltf-binary",
                ".pdf" => "application/pdf",
                _ => "application/octet-stream",
            };
            return new Reply(200, type, File.ReadAllBytes(path));
        }

        private static Reply Json(JToken json, int status = 200)
        {
            return new Reply(status, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        private static Reply Text(int status, string text)
        {
            return new Reply(status, "text/plain", Encoding.UTF8.GetBytes(text));
        }

        // ---- request parsing: path segments, query, url-encoded or multipart body ----

        private static Request Parse(HttpListenerRequest raw)
        {
            string[] segments = raw.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var r = new Request
            {
                Raw = raw,
                First = segments.FirstOrDefault() ?? "",
                Rest = string.Join("/", segments.Skip(1)),
            };
            ParseForm(raw.Url.Query.TrimStart('?'), r);

            var body = new MemoryStream();
            raw.InputStream.CopyTo(body);
            string contentType = raw.ContentType ?? "";
            if (contentType.StartsWith("application/x-www-form-urlencoded"))
                ParseForm(Encoding.UTF8.GetString(body.ToArray()), r);
            else if (contentType.StartsWith("multipart/form-data"))
                ParseMultipart(body.ToArray(), Regex.Match(contentType, "boundary=\"?([^\";]+)").Groups[1].Value, r);
            return r;
        }

        private static void ParseForm(string text, Request r)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                r.Fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        private static void ParseMultipart(byte[] body, string boundary, Request r)
        {
            byte[] separator = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int at = IndexOf(body, separator, 0);
            while (at >= 0)
            {
                int start = at + separator.Length + 2;
                int next = IndexOf(body, separator, start);
                int dataStart = IndexOf(body, headerEnd, start) + 4;
                if (next < 0 || dataStart < 4 || dataStart > next)
                    return;
                string headers = Encoding.UTF8.GetString(body, start, dataStart - 4 - start);
                byte[] data = body[dataStart..Math.Max(dataStart, next - 2)];
                string name = Regex.Match(headers, "[;\\s]name=\"?([^\";\r\n]*)").Groups[1].Value;
                r.Files[name] = data;
                if (!Regex.IsMatch(headers, "[;\\s]filename="))
                    r.Fields[name] = Encoding.UTF8.GetString(data);
                at = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] part, int from)
        {
            if (from > data.Length)
                return -1;
            int i = data.AsSpan(from).IndexOf(part);
            return i < 0 ? -1 : i + from;
        }
    }
}
