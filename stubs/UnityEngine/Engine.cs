// Stand-in for Unity's engine API: input, time, paths, logging and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Return, Escape, Space, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, LeftControl, LeftAlt,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, A, D, E, H, Q, R, S, W, Z
    }

    // The host sets what is held and pressed, and the mouse, for each frame.
    public static class Input
    {
        public static HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        public static Vector2 mouseDelta;
        public static Vector2 mouseScrollDelta;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }

        public static float GetAxisRaw(string axis)
        {
            // Any axis other than the two mouse axes gives 0 here, while Unity reads the axes set
            // up in its input settings, such as keyboard-driven ones.
            return axis == "Mouse X" ? mouseDelta.x : axis == "Mouse Y" ? mouseDelta.y : 0f;
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityPlayer");

        // A per-user folder, made when it is read; the host or a test may point it elsewhere.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            // Unity's persistentDataPath is read-only; this stub lets it be set.
            set { dataPath = value; }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    // Unity's rules: fields only (public or [SerializeField], never [NonSerialized]), a [Serializable] class
    // as an object even where it is enumerable, no constructor run where there is no parameterless one.
    public static class JsonUtility
    {
        class UnityRules : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type type)
            {
                if (type.Assembly != typeof(object).Assembly && type.IsDefined(typeof(SerializableAttribute), false))
                {
                    JsonObjectContract contract = CreateObjectContract(type);
                    ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    contract.DefaultCreator = () => ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
                    contract.DefaultCreatorNonPublic = false;
                    return contract;
                }
                return base.CreateContract(type);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
