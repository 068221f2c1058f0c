// Stand-in for the uLink networking library: its hidden machinery (TCP links, the main-thread queue, message calls).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace uLink
{
    /// <summary>One TCP connection carrying length-prefixed frames; a thread reads, the main thread handles.</summary>
    internal sealed class PeerLink
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        internal readonly IPEndPoint Remote;
        internal volatile bool Closed;
        internal int PlayerId;
        internal NetworkPeer Peer;

        internal PeerLink(TcpClient client)
        {
            _client = client;
            _client.NoDelay = true;
            _stream = client.GetStream();
            Remote = (IPEndPoint)client.Client.RemoteEndPoint;
        }

        internal void Send(byte[] payload)
        {
            if (Closed) return;
            try
            {
                lock (_sendLock)
                {
                    _stream.Write(BitConverter.GetBytes(payload.Length), 0, 4);
                    _stream.Write(payload, 0, payload.Length);
                }
            }
            catch (Exception) { Close(); }
        }

        /// <summary>Each frame and the end of the link are handed to the main-thread queue.</summary>
        internal void Start(Action<PeerLink, byte[]> onFrame, Action<PeerLink> onClosed, bool gated)
        {
            Thread t = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        byte[] frame = ReadExactly(BitConverter.ToInt32(ReadExactly(4), 0));
                        NetQueue.Post(() => onFrame(this, frame), gated);
                    }
                }
                catch (Exception) { }
                Close();
                NetQueue.Post(() => onClosed(this), gated);
            });
            t.IsBackground = true;
            t.Start();
        }

        private byte[] ReadExactly(int n)
        {
            if (n < 0) throw new System.IO.InvalidDataException();
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = _stream.Read(buf, got, n - got);
                if (r <= 0) throw new System.IO.EndOfStreamException();
                got += r;
            }
            return buf;
        }

        internal void Close()
        {
            Closed = true;
            try { _client.Close(); } catch (Exception) { }
        }

        /// <summary>Connects on a worker thread and posts the link (or null on failure) to the main thread.</summary>
        internal static void ConnectAsync(string host, int port, Action<PeerLink> done)
        {
            Thread t = new Thread(() =>
            {
                PeerLink link = null;
                try
                {
                    TcpClient c = new TcpClient(AddressFamily.InterNetwork);
                    c.Connect(NetworkUtility.ResolveAddress(host), port);
                    link = new PeerLink(c);
                }
                catch (Exception) { }
                NetQueue.Post(() => done(link), false);
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>Binds the first free port of the range on the loopback address and accepts on a worker thread.</summary>
        internal static TcpListener Listen(int firstPort, int lastPort, Action<TcpClient> accepted)
        {
            for (int port = firstPort; port <= Math.Max(firstPort, lastPort); port++)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, port);
                try { l.Start(); }
                catch (SocketException) { continue; }
                Thread t = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient c = l.AcceptTcpClient();
                            NetQueue.Post(() => accepted(c), false);
                        }
                    }
                    catch (Exception) { }
                });
                t.IsBackground = true;
                t.Start();
                return l;
            }
            return null;
        }
    }

    /// <summary>Work posted by socket threads, run on the main thread during frames. Gated work (RPCs, instantiation)
    /// waits while Network.isMessageQueueRunning is false.</summary>
    internal static class NetQueue
    {
        private static readonly ConcurrentQueue<KeyValuePair<Action, bool>> s_Queue = new ConcurrentQueue<KeyValuePair<Action, bool>>();
        private static readonly List<Action> s_Held = new List<Action>();
        private static UnityEngine.GameObject s_Host;

        internal static void Post(Action work, bool gated) { s_Queue.Enqueue(new KeyValuePair<Action, bool>(work, gated)); }

        internal static void EnsureRunning()
        {
            if (s_Host != null) return;
            s_Host = new UnityEngine.GameObject("uLink");
            s_Host.AddComponent<NetworkPump>();
            UnityEngine.Object.DontDestroyOnLoad(s_Host);
        }

        internal static void Run()
        {
            if (Network.isMessageQueueRunning && s_Held.Count > 0)
            {
                List<Action> held = new List<Action>(s_Held);
                s_Held.Clear();
                foreach (Action a in held) Safe(a);
            }
            KeyValuePair<Action, bool> item;
            while (s_Queue.TryDequeue(out item))
            {
                if (item.Value && (!Network.isMessageQueueRunning || s_Held.Count > 0)) s_Held.Add(item.Key);
                else Safe(item.Key);
            }
        }

        private static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { UnityEngine.Debug.LogError("uLink: " + e); }
        }
    }

    internal sealed class NetworkPump : UnityEngine.MonoBehaviour
    {
        private void Update() { NetQueue.Run(); }
    }

    /// <summary>Calls script methods by name the way the engine's messages do: the most derived declaration wins.</summary>
    internal static class NetCalls
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static MethodInfo Find(Type t, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(t, name);
            MethodInfo m;
            if (s_Methods.TryGetValue(key, out m)) return m;
            for (Type c = t; c != null && m == null; c = c.BaseType)
                foreach (MethodInfo candidate in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name) { m = candidate; break; }
            s_Methods[key] = m;
            return m;
        }

        private static void Invoke(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { UnityEngine.Debug.LogError(e.InnerException.ToString()); }
        }

        /// <summary>An event callback: the argument is passed when the method takes one.</summary>
        internal static void Call(UnityEngine.MonoBehaviour target, string name, object arg, bool hasArg)
        {
            if (target == null) return;
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return;
            int n = m.GetParameters().Length;
            Invoke(m, target, n == 0 ? new object[0] : new object[] { hasArg ? arg : null });
        }

        internal static void ToObject(UnityEngine.GameObject go, string name, object arg, bool hasArg)
        {
            if (go == null) return;
            foreach (UnityEngine.MonoBehaviour c in go.GetComponents<UnityEngine.MonoBehaviour>()) Call(c, name, arg, hasArg);
        }

        internal static void ToAll(string name)
        {
            ToAll(name, null, false);
        }

        internal static void ToAll(string name, object arg, bool hasArg = true)
        {
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
                Call(o as UnityEngine.MonoBehaviour, name, arg, hasArg);
        }

        /// <summary>An RPC: every script on the object with a method of that name gets the typed arguments, plus the
        /// message info when its last parameter asks for it.</summary>
        internal static void Rpc(UnityEngine.GameObject go, string name, byte[] args, object info)
        {
            bool found = false;
            foreach (UnityEngine.MonoBehaviour c in go.GetComponents<UnityEngine.MonoBehaviour>())
            {
                MethodInfo m = c == null ? null : Find(c.GetType(), name);
                if (m == null) continue;
                found = true;
                ParameterInfo[] ps = m.GetParameters();
                int n = ps.Length;
                bool wantsInfo = n > 0 && ps[n - 1].ParameterType == info.GetType();
                if (wantsInfo) n--;
                object[] values;
                try { values = NetArgs.Read(args, ps, n); }
                catch (Exception e) { UnityEngine.Debug.LogError("uLink: RPC " + name + " arguments do not fit " + c.GetType().Name + ": " + e.Message); continue; }
                if (wantsInfo) values[n] = info;
                Invoke(m, c, values);
            }
            if (!found) UnityEngine.Debug.LogError("uLink: no RPC method " + name + " on " + go.name);
        }
    }

    /// <summary>RPC arguments on the wire: a count, then per argument a type byte (0 for null) and its value.</summary>
    internal static class NetArgs
    {
        internal static byte[] Write(object[] args)
        {
            BitStream s = new BitStream(null, 0, 0, true, false);
            if (args == null) args = new object[] { null };
            s.WriteValue(typeof(int), args.Length);
            foreach (object a in args)
            {
                if (a == null) { s.WriteValue(typeof(byte), (byte)0); continue; }
                s.WriteValue(typeof(byte), BitStream.TypeCodeOf(a.GetType()));
                s.WriteValue(a.GetType(), a);
            }
            return s._data ?? new byte[0];
        }

        internal static object[] Read(byte[] data, ParameterInfo[] ps, int n)
        {
            BitStream s = new BitStream(data, 0, data.Length * 8, false, false);
            int count = (int)s.ReadValue(typeof(int));
            if (count != n) throw new ArgumentException(count + " arguments sent, " + n + " taken");
            object[] values = new object[ps.Length];
            for (int i = 0; i < n; i++)
            {
                Type p = ps[i].ParameterType;
                byte code = (byte)s.ReadValue(typeof(byte));
                if (code == 0) { values[i] = p.IsValueType ? Activator.CreateInstance(p) : null; continue; }
                if (code == BitStream.TypeCodeOf(p)) { values[i] = s.ReadValue(p); continue; }
                if (code > BitStream.Simple.Length) throw new InvalidCastException("argument " + i + " is not a " + p.Name);
                object v = s.ReadValue(BitStream.Simple[code - 1]);
                if (p.IsEnum) values[i] = Enum.ToObject(p, Convert.ChangeType(v, Enum.GetUnderlyingType(p)));
                else if (p == typeof(object)) values[i] = v;
                else values[i] = Convert.ChangeType(v, p);
            }
            return values;
        }
    }
}
