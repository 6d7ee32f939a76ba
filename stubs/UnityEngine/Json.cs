// Stand-in for Unity's JsonUtility, handing on to Newtonsoft.Json with Unity's field rules: public and
// [SerializeField] instance fields (not static, const, readonly or [NonSerialized]) of serializable
// types: primitives, enums, strings, [Serializable] classes and structs, the engine's own structs,
// arrays and lists of them. Properties are ignored. Null strings are written as "" and null arrays
// and lists as [], as Unity does. Bad JSON throws ArgumentException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Both calls share one settings object. Its resolver gathers fields from the topmost base
    /// class down, and wraps string, array and list fields so that null is written as empty. Its
    /// Replace setting makes reading build new lists and objects rather than adding to ones a
    /// constructor already filled.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Settings);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly
                            && !f.IsDefined(typeof(NonSerializedAttribute)) && IsSerializable(f.FieldType)));
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                var type = ((FieldInfo)member).FieldType;
                // Only strings, arrays and lists are given an empty value. A null [Serializable]
                // class field is written as null here, unlike Unity, which writes a default
                // instance of that class.
                if (type == typeof(string)) property.ValueProvider = new NotNull(property.ValueProvider, () => "");
                else if (type.IsArray) property.ValueProvider = new NotNull(property.ValueProvider, () => Array.CreateInstance(type.GetElementType(), 0));
                else if (IsList(type)) property.ValueProvider = new NotNull(property.ValueProvider, () => Activator.CreateInstance(type));
                return property;
            }

            static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

            static bool IsSerializable(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
                if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
                if (IsList(type)) return IsSerializable(type.GetGenericArguments()[0]);
                if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsGenericType) return false;
                return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Assembly == typeof(Object).Assembly);
            }
        }

        /// <summary>Writes an empty value in place of null, as Unity's serializer does.</summary>
        sealed class NotNull : IValueProvider
        {
            readonly IValueProvider _inner;
            readonly Func<object> _empty;

            public NotNull(IValueProvider inner, Func<object> empty)
            {
                _inner = inner;
                _empty = empty;
            }

            public object GetValue(object target) => _inner.GetValue(target) ?? _empty();
            public void SetValue(object target, object value) => _inner.SetValue(target, value);
        }
    }
}
