// Stand-in for UnityEngine.WWW and WWWForm (Unity 4 engine): real HTTP over HttpClient (file:// reads a file); AssetBundle loads nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        byte[] m_Bytes = new byte[0];
        string m_Error;
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        volatile bool m_Done;

        public WWW(string url) : this(url, (byte[])null, (Dictionary<string, string>)null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, ToDict(form.headers)) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(url, postData, headers));
        }

        static Dictionary<string, string> ToDict(Hashtable h)
        {
            var d = new Dictionary<string, string>();
            if (h != null) foreach (DictionaryEntry e in h) d[e.Key.ToString()] = e.Value?.ToString();
            return d;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(url.Substring(7));
                    if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
                    else m_Error = "Couldn't open file " + path;
                    return;
                }
                var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                bool typed = false;
                if (headers != null)
                    foreach (var kv in headers)
                    {
                        if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && req.Content != null)
                        { req.Content.Headers.TryAddWithoutValidation("Content-Type", kv.Value); typed = true; }
                        else req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                if (req.Content != null && !typed)
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                using (HttpResponseMessage res = await s_Client.SendAsync(req).ConfigureAwait(false))
                {
                    m_Bytes = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    m_Headers["STATUS"] = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
                    foreach (var h in res.Headers) m_Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in res.Content.Headers) m_Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!res.IsSuccessStatusCode) m_Error = (int)res.StatusCode + " " + res.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e.InnerException?.Message ?? e.Message;
            }
            finally { m_Done = true; }
        }

        public string url { get; }
        public bool isDone => m_Done;
        /// <summary>
        /// Only 0 or 1 here; Unity reports partial progress while the download runs.
        /// </summary>
        public float progress => m_Done ? 1f : 0f;
        public string error => m_Done ? m_Error : null;
        public byte[] bytes => m_Done ? m_Bytes : new byte[0];
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        AssetBundle m_Bundle;
        public AssetBundle assetBundle => m_Done ? m_Bundle ?? (m_Bundle = new AssetBundle(url)) : null;
        /// <summary>
        /// Does nothing in this stub; in Unity Dispose aborts a request still running.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// The version is ignored and nothing is cached here; Unity caches by version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        /// <summary>
        /// The encoding argument is ignored here; Unity escapes with it.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
    }

    public sealed class WWWForm
    {
        readonly List<(string name, byte[] data)> m_Fields = new List<(string, byte[])>();

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => m_Fields.Add((fieldName, e.GetBytes(value ?? "")));

        public Hashtable headers
        {
            get
            {
                var h = new Hashtable();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in m_Fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WWW.EscapeURL(f.name)).Append('=').Append(WWW.EscapeURL(Encoding.UTF8.GetString(f.data)));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public class AssetBundle : Object
    {
        internal AssetBundle(string source)
        {
            name = source;
            Debug.LogWarning("AssetBundle stand-in: '" + source + "' holds no assets; nothing is loaded from it.");
        }
        public Object mainAsset => null;
        public Object Load(string name, Type type) => null;
        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }

}
