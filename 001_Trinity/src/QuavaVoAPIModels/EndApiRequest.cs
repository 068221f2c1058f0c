// The game's web API: one request (function path, query string and post data), its reply from the web or the cache, and the reply read as a model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuavaVo.Localization;
using UnityEngine;

namespace QuavaVoAPIModels
{
    public class EndApiRequest
    {
        public static readonly JsonSerializerSettings s_JsonSettings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc };

        public string Function;
        public Hashtable Parameters;
        public Hashtable PostData;
        public float CacheSeconds;

        // Set by QuavaVoAPI.PrepareRequest.
        public QuavaVoAPI.ResponseFormat Format = QuavaVoAPI.ResponseFormat.JSON;
        public Locale Language = Locale.en;
        public bool Compressed;
        public float Version;
        public QuavaVoAPI.Environment Environment;
        public string Client;
        public bool Encrypt;
        public string EncryptionKey;

        public int MaxTries = 3;
        public bool Success;
        public string Message;
        public ResponseDelegate Callback;

        byte[] m_Response;
        string m_CacheID;

        /// <summary>
        /// cacheSeconds above 0 keeps the reply in QuavaVoAPICache for that long.
        /// </summary>
        public EndApiRequest(string function, Hashtable parameters, Hashtable postData = null, float cacheSeconds = 0f)
        {
            Function = function;
            Parameters = parameters;
            PostData = postData;
            CacheSeconds = cacheSeconds;
        }

        /// <summary>
        /// "?" and the parameters (sorted by name, so the text and its signature are stable), then the request
        /// settings. With Encrypt the parameters travel as one field "e" encrypted with EncryptionKey.
        /// </summary>
        public string GetQueryString()
        {
            string query = Join(Parameters);
            if (Encrypt && !string.IsNullOrEmpty(EncryptionKey) && query.Length > 0)
                query = "e=" + Uri.EscapeDataString(QuavaVoAPI.Encrypt(query, EncryptionKey));

            Hashtable settings = new Hashtable();
            settings["format"] = Format;
            settings["lang"] = Language;
            settings["compressed"] = Compressed;
            settings["version"] = Version;
            settings["environment"] = Environment;
            if (!string.IsNullOrEmpty(Client))
                settings["client"] = Client;
            string tail = Join(settings);
            return "?" + (query.Length > 0 ? query + "&" : "") + tail;
        }

        /// <summary>
        /// The post data as a form; with Encrypt as one field "e" holding the encrypted form text.
        /// </summary>
        public WWWForm GetPostForm()
        {
            WWWForm form = new WWWForm();
            if (PostData == null)
                return form;

            if (Encrypt && !string.IsNullOrEmpty(EncryptionKey))
            {
                form.AddField("e", QuavaVoAPI.Encrypt(Join(PostData), EncryptionKey));
                return form;
            }

            foreach (string key in SortedKeys(PostData))
                form.AddField(key, Text(PostData[key]));
            return form;
        }

        static List<string> SortedKeys(Hashtable table)
        {
            List<string> keys = new List<string>();
            foreach (object key in table.Keys)
                if (table[key] != null)
                    keys.Add(key.ToString());
            keys.Sort(StringComparer.Ordinal);
            return keys;
        }

        static string Join(Hashtable table)
        {
            if (table == null)
                return string.Empty;
            StringBuilder text = new StringBuilder();
            foreach (string key in SortedKeys(table))
            {
                if (text.Length > 0)
                    text.Append('&');
                text.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(Text(table[key])));
            }
            return text.ToString();
        }

        static string Text(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The cache entry's name: a hash of the function and, with withQuery, the query string.
        /// </summary>
        string MakeCacheID(bool withQuery)
        {
            string key = Function + (withQuery ? GetQueryString() : string.Empty);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                return "req_" + BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public bool IsCached(bool withQuery)
        {
            m_CacheID = MakeCacheID(withQuery);
            return CacheSeconds > 0f && QuavaVoAPICache.IsCached(m_CacheID);
        }

        public void LoadFromCache()
        {
            byte[] data;
            if (QuavaVoAPICache.TryGetFromCache(m_CacheID ?? MakeCacheID(true), out data) && data != null && data.Length > 0)
            {
                m_Response = data;
                Success = true;
                Message = null;
            }
        }

        public bool HasResponse()
        {
            return m_Response != null && m_Response.Length > 0;
        }

        public void ClearResponse()
        {
            m_Response = null;
            Success = false;
            Message = null;
        }

        public void SetResponse(WWW www)
        {
            SetResponse(www.bytes);
        }

        public void SetResponse(HTTP.Response response)
        {
            SetResponse(response.bytes);
        }

        /// <summary>
        /// A reply made on the client; it stands for the server's and carries its success.
        /// </summary>
        public void SetResponse(EndApiResponse response)
        {
            m_Response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
            Success = response.success;
            Message = response.error_description;
        }

        /// <summary>
        /// Keeps the server's reply and caches it when the request asks for caching and the reply is no failure.
        /// </summary>
        void SetResponse(byte[] data)
        {
            m_Response = data;
            if (CacheSeconds > 0f && HasResponse() && !IsFailure())
                QuavaVoAPICache.Cache(m_CacheID ?? MakeCacheID(true), data, CacheSeconds);
        }

        bool IsFailure()
        {
            try
            {
                JObject reply = JToken.Parse(GetResponseText()) as JObject;
                return reply != null && reply["success"] != null && !(bool)reply["success"];
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// The reply as text: unpacked when gzip-compressed, decrypted when the request was encrypted and the
        /// reply is not plain JSON.
        /// </summary>
        string GetResponseText()
        {
            if (!HasResponse())
                return null;

            byte[] data = m_Response;
            if (data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b)
            {
                using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (MemoryStream unpacked = new MemoryStream())
                {
                    zip.CopyTo(unpacked);
                    data = unpacked.ToArray();
                }
            }

            string text = Encoding.UTF8.GetString(data).Trim().TrimStart('\uFEFF');
            if (Encrypt && !string.IsNullOrEmpty(EncryptionKey) && !text.StartsWith("{") && !text.StartsWith("["))
                text = QuavaVoAPI.Decrypt(text, EncryptionKey);
            return text;
        }

        /// <summary>
        /// The reply read as T (JSON); default(T) when there is none.
        /// </summary>
        public T Deserialize<T>()
        {
            if (Format != QuavaVoAPI.ResponseFormat.JSON)
                throw new NotSupportedException("EndApiRequest: response format " + Format + " is not read");

            string text = GetResponseText();
            if (string.IsNullOrEmpty(text))
                return default(T);
            return JsonConvert.DeserializeObject<T>(text, s_JsonSettings);
        }

        /// <summary>
        /// Reads the reply as T and hands it to Callback.
        /// </summary>
        public void DoCallback<T>()
        {
            T response = Deserialize<T>();
            if (Callback != null)
                Callback(response);
        }

        public void DoCallback(EndApiRequest request)
        {
            if (Callback != null)
                Callback(request);
        }
    }
}
