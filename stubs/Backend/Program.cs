// Stand-in for the game's web API server (the host QuavaVoAPI calls): HTTP on 127.0.0.1, the client's request encoding, JSON replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    // A request as the client sends it: function path, its parameters (query, form and the decrypted "e" fields).
    public class Req
    {
        public string Path;
        public string Agent = "User";
        public readonly Dictionary<string, string> P = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string S(string key) => P.TryGetValue(key, out string v) ? v : null;
        public long L(string key) => long.TryParse(S(key), out long v) ? v : throw new ApiError(2, "Missing or bad parameter " + key);
        public int I(string key, int def = 0) => int.TryParse(S(key), out int v) ? v : def;
        public bool B(string key) => bool.TryParse(S(key), out bool v) && v;
    }

    public class ApiError : Exception
    {
        public readonly int Code;
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    public static class Program
    {
        static string s_Secret;
        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static int Main(string[] args)
        {
            int port = 37748;
            string data = null, lobby = "127.0.0.1";
            var developers = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], next = i + 1 < args.Length ? args[i + 1] : null;
                if (a == "--port" && next != null) { port = int.Parse(next); i++; }
                else if (a == "--data" && next != null) { data = next; i++; }
                else if (a == "--secret" && next != null) { s_Secret = next; i++; }
                else if (a == "--lobby" && next != null) { lobby = next; i++; }
                else if (a == "--developer" && next != null) { developers.Add(next); i++; }
                else if (int.TryParse(a, out int p)) port = p;
                else { Console.Error.WriteLine("usage: Backend [port] [--data store.json] [--secret KEY] [--lobby ADDRESS] [--developer PLATFORM_USER_ID ...]"); return 2; }
            }

            var routes = new Routes(new Store(data == null ? null : File.ReadAllText(data), lobby));
            routes.Store.Developers.UnionWith(developers);
            // The data files (language files) are served from the stand-in's own address, the game info's CDN path.
            if (string.IsNullOrEmpty((string)routes.Store.Game["SecureCdnPath"])) routes.Store.Game["SecureCdnPath"] = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            // Both names of the loopback address, so that http://localhost:PORT/ (the client's SYLELIX_LOCAL URL) is answered too.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Backend stand-in listening on http://127.0.0.1:" + port + "/ (" + routes.Store.Options.Count + " options"
                + (data != null ? " from " + data : ", built-in") + (s_Secret != null ? ", secret set" : "") + ")");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try { Serve(ctx, routes); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }

        static void Serve(HttpListenerContext ctx, Routes routes)
        {
            var req = new Req { Path = ctx.Request.Url.AbsolutePath.Trim('/') };
            if (LangFile(req.Path) != null) { ServeFile(ctx, req.Path); return; }
            JsonObject reply;
            try
            {
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                if (q >= 0) CheckAuth(raw.Substring(q));
                if (q >= 0) Parse(raw.Substring(q + 1), req.P);
                if (ctx.Request.HasEntityBody)
                    using (var body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        Parse(body.ReadToEnd(), req.P);
                if (req.P.TryGetValue("agent", out string agent)) req.Agent = agent;
                reply = routes.Handle(req);
                reply["success"] = true;
            }
            catch (ApiError e) { reply = Error(e.Code, e.Message); }
            catch (Exception e) { reply = Error(500, e.GetType().Name + ": " + e.Message); }
            Console.WriteLine(ctx.Request.HttpMethod + " /" + req.Path + " -> " + ((bool)reply["success"] ? "ok" : "error " + reply["error"] + ": " + reply["error_description"]));

            // Always 200: the client reads success/error/error_description from the body and treats other statuses as lost requests.
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString(s_Json));
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // A language file shipped beside the stand-in ("lang/<code>.json"), or null.
        public static string LangFile(string path)
        {
            string code = path.StartsWith("lang/") && path.EndsWith(".json") ? path.Substring(5, path.Length - 10) : null;
            string file = code != null && code.Length > 0 && code.All(char.IsLetter) ? Path.Combine(AppContext.BaseDirectory, "lang", code + ".json") : null;
            return file != null && File.Exists(file) ? file : null;
        }

        static void ServeFile(HttpListenerContext ctx, string path)
        {
            byte[] bytes = File.ReadAllBytes(LangFile(path));
            Console.WriteLine(ctx.Request.HttpMethod + " /" + path + " -> ok");
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static JsonObject Error(int code, string description) =>
            new JsonObject { ["success"] = false, ["error"] = code, ["error_description"] = description };

        // Form or query text (k=v&k=v, escaped); an "e" field holds the same text encrypted with the shared secret.
        static void Parse(string text, Dictionary<string, string> into)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq)), value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
                if (key == "e")
                {
                    if (s_Secret == null) throw new ApiError(9, "Encrypted request, but the backend has no --secret");
                    Parse(Decrypt(value), into);
                }
                else into[key] = value;
            }
        }

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        // "auth=KEY:" HMAC-MD5 (hex) of KEY + lower-cased query, with the signed length put in after the fifth character.
        static void CheckAuth(string query)
        {
            int at = query.LastIndexOf("&auth=", StringComparison.Ordinal);
            if (s_Secret == null || at < 0) return;
            string auth = Unescape(query.Substring(at + 6));
            int colon = auth.IndexOf(':');
            string apiKey = colon < 0 ? "" : auth.Substring(0, colon);
            string message = apiKey + query.Substring(0, at).ToLowerInvariant();
            using (var hmac = new HMACMD5(Encoding.UTF8.GetBytes(s_Secret)))
            {
                string hash = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
                if (hash.Length > 5) hash = hash.Insert(5, message.Length.ToString());
                if (!string.Equals(hash, auth.Substring(colon + 1), StringComparison.OrdinalIgnoreCase))
                    throw new ApiError(9, "Bad request signature");
            }
        }

        // The client's request encryption: base64 of a 16-byte IV and AES-CBC (PKCS7) text, keyed by the shared secret's UTF-8 bytes.
        public static string Decrypt(string text)
        {
            if (s_Secret == null) throw new ApiError(9, "Encrypted data, but the backend has no --secret");
            byte[] buffer = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(s_Secret);
                byte[] iv = new byte[16];
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(buffer, 16, buffer.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }

        // A payload field that the client encrypts when request encryption is on (saved options, batched achievements).
        public static string Payload(string text) =>
            string.IsNullOrEmpty(text) || text.StartsWith("[") || text.StartsWith("{") ? text : Decrypt(text);
    }
}
