// Stand-in for UnityScript.Lang.Array (UnityScript runtime): a growable untyped list.
using System;
using System.Collections;

namespace UnityScript.Lang
{
    public class Array : CollectionBase
    {
        public Array() { }
        public Array(IEnumerable items) { foreach (object o in items) InnerList.Add(o); }

        public static implicit operator Array(System.Array a) => new Array((IEnumerable)a);

        public int length => InnerList.Count;

        public object this[int index]
        {
            get => InnerList[index];
            set
            {
                while (InnerList.Count <= index) InnerList.Add(null);
                InnerList[index] = value;
            }
        }

        public void Add(object value) => InnerList.Add(value);
        public int Push(object value) { InnerList.Add(value); return InnerList.Count; }

        public System.Array ToBuiltin(Type type)
        {
            System.Array a = System.Array.CreateInstance(type, InnerList.Count);
            for (int i = 0; i < InnerList.Count; i++) a.SetValue(Boo.Lang.Runtime.RuntimeServices.Coerce(InnerList[i], type), i);
            return a;
        }

        public string Join(string sep)
        {
            var parts = new string[InnerList.Count];
            for (int i = 0; i < parts.Length; i++) parts[i] = InnerList[i] == null ? "" : Convert.ToString(InnerList[i], System.Globalization.CultureInfo.InvariantCulture);
            return string.Join(sep, parts);
        }

        public override string ToString() => Join(",");
    }

    public static class UnityRuntimeServices
    {
        public static IEnumerator GetEnumerator(object obj)
        {
            if (obj is IEnumerable e) return e.GetEnumerator();
            if (obj is IEnumerator en) return en;
            return new object[] { obj }.GetEnumerator();
        }
    }
}
