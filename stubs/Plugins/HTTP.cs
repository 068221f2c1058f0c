// Stand-in for UniWeb (HTTP.Request/HTTP.Response): real HTTP over HttpClient, polled through isDone.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace HTTP
{
    public class Request
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly string m_Method;
        readonly string m_Uri;
        readonly byte[] m_Bytes;
        readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        volatile bool m_Done;

        public int maximumRetryCount = 8;
        public Response response;
        public Exception exception;
        public bool isDone { get { return m_Done; } }

        public Request(string method, string uri) : this(method, uri, null) { }

        public Request(string method, string uri, byte[] bytes)
        {
            m_Method = method.ToUpperInvariant();
            m_Uri = uri;
            m_Bytes = bytes;
        }

        public void AddHeader(string name, string value)
        {
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Starts the request in the background; a failed connection is retried up to maximumRetryCount times.</summary>
        public void Send()
        {
            m_Done = false;
            Task.Run(async () =>
            {
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        response = await Execute();
                        exception = null;
                        break;
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        if (attempt >= maximumRetryCount) break;
                    }
                }
                m_Done = true;
            });
        }

        async Task<Response> Execute()
        {
            HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(m_Method), m_Uri);
            if (m_Bytes != null) msg.Content = new ByteArrayContent(m_Bytes);
            foreach (KeyValuePair<string, string> h in m_Headers)
            {
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                {
                    if (msg.Content == null) msg.Content = new ByteArrayContent(new byte[0]);
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            using (HttpResponseMessage r = await s_Client.SendAsync(msg))
            {
                Response resp = new Response();
                resp.status = (int)r.StatusCode;
                resp.message = r.ReasonPhrase;
                resp.bytes = await r.Content.ReadAsByteArrayAsync();
                foreach (var h in r.Headers) resp.headers[h.Key] = string.Join(",", h.Value);
                foreach (var h in r.Content.Headers) resp.headers[h.Key] = string.Join(",", h.Value);
                return resp;
            }
        }
    }

    public class Response
    {
        public int status;
        public string message;
        public byte[] bytes = new byte[0];
        public readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Text { get { return Encoding.UTF8.GetString(bytes); } }
    }
}
