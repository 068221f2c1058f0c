// Stand-in for Boo.Lang / Boo.Lang.Runtime (the Boo runtime UnityScript code calls into).
using System;
using System.Reflection;

namespace Boo.Lang
{
    public interface ICallable
    {
        object Call(object[] args);
    }
}

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static float UnboxSingle(object value) => Convert.ToSingle(value);

        public static object Coerce(object value, Type toType)
        {
            if (value == null || toType.IsInstanceOfType(value)) return value;
            MethodInfo m = FindConversion(toType, value.GetType(), toType) ?? FindConversion(value.GetType(), value.GetType(), toType);
            if (m != null) return m.Invoke(null, new[] { value });
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(toType)) return Convert.ChangeType(value, toType);
            throw new InvalidCastException(value.GetType() + " to " + toType);
        }

        static MethodInfo FindConversion(Type owner, Type from, Type to)
        {
            foreach (MethodInfo m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
                if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to
                    && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                    return m;
            return null;
        }

        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            object probe = lhs ?? rhs;
            MethodInfo eq = probe.GetType().GetMethod("op_Equality", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (eq != null)
            {
                ParameterInfo[] ps = eq.GetParameters();
                if ((lhs == null || ps[0].ParameterType.IsInstanceOfType(lhs)) && (rhs == null || ps[1].ParameterType.IsInstanceOfType(rhs)))
                    return (bool)eq.Invoke(null, new[] { lhs, rhs });
            }
            if (lhs == null || rhs == null) return false;
            if (lhs is IConvertible && rhs is IConvertible && !(lhs is string) && !(rhs is string))
                return Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
            return lhs.Equals(rhs);
        }
    }
}
