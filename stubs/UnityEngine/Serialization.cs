// Stand-in for Unity's serialization rules, used by Instantiate, Resources and JsonUtility. A
// script's field is serialized when it is public or [SerializeField], not static, readonly or
// [NonSerialized], and of a serializable type: a primitive, enum or string, a UnityEngine.Object
// reference, a [Serializable] class or struct, or an array or List<T> of those. The engine's own
// types (this assembly) keep all their instance fields, as their native state is serialized.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Serialization
    {
        internal const int MaxDepth = 10;
        const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type t) { return t.Assembly == engineAssembly; }

        static bool IsCore(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
        }

        /// <summary>The fields Instantiate copies for an object of this type.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            lock (fields)
            {
                if (fields.TryGetValue(type, out result)) return result;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (IsEngineType(t) ? IsEngineField(f) : IsSerialized(f)) list.Add(f);
                }
            }
            result = list.ToArray();
            lock (fields)
            {
                fields[type] = result;
            }
            return result;
        }

        static bool IsEngineField(FieldInfo f)
        {
            return !f.IsStatic && !f.IsLiteral && !IsDelegate(f.FieldType);
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsDelegate(Type t) { return typeof(Delegate).IsAssignableFrom(t); }

        internal static bool IsSystemType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal);
        }

        internal static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static Type ElementType(Type t)
        {
            return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (IsDelegate(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray || IsList(t))
            {
                if (t.IsArray && t.GetArrayRank() != 1) return false;
                Type element = ElementType(t);
                return !element.IsArray && !IsList(element) && IsSerializableType(element);
            }
            bool serializable = t.IsDefined(typeof(SerializableAttribute), false);
            if (IsEngineType(t)) return t.IsValueType || serializable;
            return serializable && !IsSystemType(t) && !t.IsGenericTypeDefinition;
        }

        /// <summary>A new instance through its parameterless constructor, or an uninitialized one.</summary>
        internal static object New(Type type)
        {
            object result;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null || type.IsValueType) result = Activator.CreateInstance(type, true);
            else result = RuntimeHelpers.GetUninitializedObject(type);
            Object obj = result as Object;
            if ((object)obj != null && obj.m_InstanceID == 0) obj.m_InstanceID = Object.NewInstanceId();
            return result;
        }
    }
}
