// Stand-in for the uLink networking library: BitStream, a byte stream that writes and reads values back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace uLink
{
    public class BitStream
    {
        private readonly MemoryStream _buffer;
        private readonly byte[] _source;
        private readonly int _end;
        private int _pos;
        private readonly bool _typeSafe;
        public readonly bool isWriting;

        /// <summary>Over raw bytes: offset and length are in bits; a writing stream starts empty.</summary>
        public BitStream(byte[] data, int bitOffset, int bitCount, bool isWriting, bool isTypeSafe)
        {
            this.isWriting = isWriting;
            _typeSafe = isTypeSafe;
            if (isWriting) { _buffer = new MemoryStream(); return; }
            _source = data ?? new byte[0];
            // Bit offsets are cut to whole bytes in this stub, so a stream that starts or ends
            // inside a byte reads from the byte boundary. uLink's BitStream, going by these
            // bit-counted arguments, works at the bit level.
            _pos = Math.Min(bitOffset / 8, _source.Length);
            _end = Math.Min((bitOffset + bitCount + 7) / 8, _source.Length);
        }

        public bool isReading { get { return !isWriting; } }
        public bool isEOF { get { return isWriting || _pos >= _end; } }
        internal void Rewind() { if (!isWriting) _pos = 0; }

        /// <summary>The bytes written (null while empty), or the bytes a reading stream was made over.</summary>
        public byte[] _data
        {
            get
            {
                if (!isWriting) return _source;
                return _buffer.Length == 0 ? null : _buffer.ToArray();
            }
        }

        public void Serialize<T>(ref T value)
        {
            if (isWriting) Write<T>(value);
            else value = Read<T>();
        }

        public void Write<T>(T value) { WriteTagged(typeof(T), value); }
        public void WriteObject(object value) { WriteTagged(value == null ? typeof(object) : value.GetType(), value); }
        public void WriteString(string value) { WriteTagged(typeof(string), value); }

        public T Read<T>() { return (T)ReadTagged(typeof(T)); }

        public bool TryRead<T>(out T value)
        {
            int start = _pos;
            try { value = Read<T>(); return true; }
            catch (Exception) { _pos = start; value = default(T); return false; }
        }

        private void WriteTagged(Type t, object value)
        {
            if (!isWriting) throw new InvalidOperationException("BitStream is not writing");
            if (_typeSafe) _buffer.WriteByte(TypeCodeOf(t));
            WriteValue(t, value);
        }

        private object ReadTagged(Type t)
        {
            if (isWriting) throw new InvalidOperationException("BitStream is not reading");
            if (_typeSafe && Take(1)[0] != TypeCodeOf(t)) throw new InvalidCastException("BitStream holds another type than " + t.Name);
            return ReadValue(t);
        }

        /// <summary>One byte naming a type, the same in every process; an enum counts as its underlying type.</summary>
        internal static byte TypeCodeOf(Type t)
        {
            if (t.IsEnum) t = Enum.GetUnderlyingType(t);
            int simple = Array.IndexOf(Simple, t);
            if (simple >= 0) return (byte)(simple + 1);
            uint h = 2166136261;
            foreach (char c in t.FullName ?? t.Name) h = (h ^ c) * 16777619;
            return (byte)(32 + (h ^ (h >> 16)) % 224);
        }

        internal static readonly Type[] Simple = { typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int),
            typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(char), typeof(string) };

        // ---- writing -------------------------------------------------------------------------

        private void Put(byte[] bytes) { _buffer.Write(bytes, 0, bytes.Length); }

        internal void WriteValue(Type t, object v)
        {
            if (t.IsEnum) { t = Enum.GetUnderlyingType(t); v = Convert.ChangeType(v, t); }
            if (t == typeof(bool)) _buffer.WriteByte((bool)v ? (byte)1 : (byte)0);
            else if (t == typeof(byte)) _buffer.WriteByte((byte)v);
            else if (t == typeof(sbyte)) _buffer.WriteByte((byte)(sbyte)v);
            else if (t == typeof(short)) Put(BitConverter.GetBytes((short)v));
            else if (t == typeof(ushort)) Put(BitConverter.GetBytes((ushort)v));
            else if (t == typeof(int)) Put(BitConverter.GetBytes((int)v));
            else if (t == typeof(uint)) Put(BitConverter.GetBytes((uint)v));
            else if (t == typeof(long)) Put(BitConverter.GetBytes((long)v));
            else if (t == typeof(ulong)) Put(BitConverter.GetBytes((ulong)v));
            else if (t == typeof(float)) Put(BitConverter.GetBytes((float)v));
            else if (t == typeof(double)) Put(BitConverter.GetBytes((double)v));
            else if (t == typeof(char)) Put(BitConverter.GetBytes((char)v));
            else if (t == typeof(string))
            {
                if (v == null) { Put(BitConverter.GetBytes(-1)); return; }
                byte[] s = Encoding.UTF8.GetBytes((string)v);
                Put(BitConverter.GetBytes(s.Length)); Put(s);
            }
            else if (t == typeof(NetworkPlayer)) Put(BitConverter.GetBytes(((NetworkPlayer)v).id));
            else if (t == typeof(NetworkViewID)) { NetworkViewID id = (NetworkViewID)v; Put(BitConverter.GetBytes(id.id)); Put(BitConverter.GetBytes(id.owner.id)); }
            else if (t == typeof(NetworkPeer))
            {
                System.Net.IPEndPoint ep = ((NetworkPeer)v).endpoint;
                WriteValue(typeof(string), ep.Address.ToString()); Put(BitConverter.GetBytes(ep.Port));
            }
            else if (t == typeof(NetworkGroup)) Put(BitConverter.GetBytes(((NetworkGroup)v).id));
            else if (t == typeof(BitStream))
            {
                BitStream b = (BitStream)v;
                WriteValue(typeof(byte[]), b == null ? null : b._data);
                _buffer.WriteByte(b != null && b._typeSafe ? (byte)1 : (byte)0);
            }
            else if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = (IList)v;
                Put(BitConverter.GetBytes(list == null ? -1 : list.Count));
                if (list == null) return;
                if (e == typeof(byte)) { Put(list as byte[] ?? new List<byte>((IEnumerable<byte>)list).ToArray()); return; }
                foreach (object item in list) WriteValue(e, item);
            }
            else if (t == typeof(object))
            {
                if (v == null) throw new ArgumentNullException("value", "BitStream cannot write a null of unknown type");
                WriteValue(v.GetType(), v);
            }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(t))
                throw new NotSupportedException("BitStream cannot write the engine object type " + t.Name);
            else
            {
                // Any other class or struct: a presence byte for classes, then its fields in order.
                if (!t.IsValueType) { _buffer.WriteByte(v == null ? (byte)0 : (byte)1); if (v == null) return; }
                foreach (FieldInfo f in FieldsOf(t)) WriteValue(f.FieldType, f.GetValue(v));
            }
        }

        // ---- reading -------------------------------------------------------------------------

        private byte[] Take(int n)
        {
            if (n < 0 || _pos + n > _end) throw new EndOfStreamException("BitStream has no more data");
            byte[] r = new byte[n];
            Array.Copy(_source, _pos, r, 0, n);
            _pos += n;
            return r;
        }

        internal object ReadValue(Type t)
        {
            if (t.IsEnum) return Enum.ToObject(t, ReadValue(Enum.GetUnderlyingType(t)));
            if (t == typeof(bool)) return Take(1)[0] != 0;
            if (t == typeof(byte)) return Take(1)[0];
            if (t == typeof(sbyte)) return (sbyte)Take(1)[0];
            if (t == typeof(short)) return BitConverter.ToInt16(Take(2), 0);
            if (t == typeof(ushort)) return BitConverter.ToUInt16(Take(2), 0);
            if (t == typeof(int)) return BitConverter.ToInt32(Take(4), 0);
            if (t == typeof(uint)) return BitConverter.ToUInt32(Take(4), 0);
            if (t == typeof(long)) return BitConverter.ToInt64(Take(8), 0);
            if (t == typeof(ulong)) return BitConverter.ToUInt64(Take(8), 0);
            if (t == typeof(float)) return BitConverter.ToSingle(Take(4), 0);
            if (t == typeof(double)) return BitConverter.ToDouble(Take(8), 0);
            if (t == typeof(char)) return BitConverter.ToChar(Take(2), 0);
            if (t == typeof(string))
            {
                int n = (int)ReadValue(typeof(int));
                return n < 0 ? null : Encoding.UTF8.GetString(Take(n));
            }
            if (t == typeof(NetworkPlayer)) return new NetworkPlayer((int)ReadValue(typeof(int)));
            if (t == typeof(NetworkViewID))
            {
                int id = (int)ReadValue(typeof(int));
                return new NetworkViewID(id, new NetworkPlayer((int)ReadValue(typeof(int))));
            }
            if (t == typeof(NetworkPeer))
            {
                string host = (string)ReadValue(typeof(string));
                return new NetworkPeer(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(host), (int)ReadValue(typeof(int))));
            }
            if (t == typeof(NetworkGroup)) return new NetworkGroup((int)ReadValue(typeof(int)));
            if (t == typeof(BitStream))
            {
                byte[] d = (byte[])ReadValue(typeof(byte[]));
                bool safe = Take(1)[0] != 0;
                return d == null ? null : new BitStream(d, 0, d.Length * 8, false, safe);
            }
            if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                int n = (int)ReadValue(typeof(int));
                if (n < 0) return null;
                if (n > _end - _pos) throw new EndOfStreamException("BitStream has no more data");
                IList list = t.IsArray ? (IList)Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(t);
                if (e == typeof(byte) && t.IsArray) { Array.Copy(Take(n), (byte[])list, n); return list; }
                for (int i = 0; i < n; i++)
                {
                    object item = ReadValue(e);
                    if (t.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            if (t == typeof(object) || typeof(UnityEngine.Object).IsAssignableFrom(t))
                throw new NotSupportedException("BitStream cannot read the type " + t.Name);
            if (!t.IsValueType && Take(1)[0] == 0) return null;
            object o = t.GetConstructor(Type.EmptyTypes) != null || t.IsValueType
                ? Activator.CreateInstance(t)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in FieldsOf(t)) f.SetValue(o, ReadValue(f.FieldType));
            return o;
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] FieldsOf(Type t)
        {
            lock (s_Fields)
            {
                FieldInfo[] fields;
                if (!s_Fields.TryGetValue(t, out fields))
                {
                    // A struct is all its data; a class is what it shows (its public fields).
                    fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | (t.IsValueType ? BindingFlags.NonPublic : 0));
                    Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                    s_Fields[t] = fields;
                }
                return fields;
            }
        }
    }
}
