// Stand-in for the device side of Unity: the system language (from this machine's culture), the
// advertising identifier, Remote Settings (no server here: each key keeps its default) and the Java
// bridge (AndroidJavaClass, AndroidJavaObject, AndroidJNI). The bridge holds C# stand-ins for exactly
// the Java classes the game calls, invoked by their Java method and field names; any other class
// throws, as Java's class loader would. The game maker's own classes are matched by their simple name
// (their package names are the maker's and are not repeated here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SystemLanguage { English, French, Unknown }

    public static partial class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static readonly string AdvertisingId = Guid.NewGuid().ToString();

        /// <summary>The language of the machine's UI culture, Unknown when the enum lacks it.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture)) culture = culture.Parent;
                return Enum.TryParse(culture.EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>The device answers at once with its advertising id (one per run), tracking allowed.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            delegateMethod(AdvertisingId, true, "");
            return true;
        }
    }

    /// <summary>No settings server here: no fetch ever completes (Updated is not raised) and every key reads as its default.</summary>
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        public static float GetFloat(string key, float defaultValue) => defaultValue;
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public static class AndroidJNI
    {
        /// <summary>Attaching and detaching a thread always succeeds (JNI_OK): there is no VM to refuse it.</summary>
        public static int AttachCurrentThread() => 0;
        public static int DetachCurrentThread() => 0;
    }

    /// <summary>A Java object: a C# stand-in whose methods carry the Java names.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly object instance;
        internal readonly Type type;

        internal AndroidJavaObject(object instance, Type type)
        {
            this.instance = instance;
            this.type = type;
        }

        public T Call<T>(string methodName, params object[] args) => Result<T>(Invoke(methodName, false, args));
        public void Call(string methodName, params object[] args) => Invoke(methodName, false, args);
        public T CallStatic<T>(string methodName, params object[] args) => Result<T>(Invoke(methodName, true, args));
        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, true, args);

        public T GetStatic<T>(string fieldName)
        {
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static)
                ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
            return Result<T>(field.GetValue(null));
        }

        public void Dispose() { }

        object Invoke(string methodName, bool isStatic, object[] args)
        {
            args = args.Select(a => a is AndroidJavaObject o ? o.instance : a).ToArray();
            var method = type.GetMethods(BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            try
            {
                return method.Invoke(isStatic ? null : instance, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        static T Result<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)(value == null ? null : new AndroidJavaObject(value, value.GetType()));
            return (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(null, Java.Find(className)) { }
    }

    /// <summary>The Java classes of the device that the game calls.</summary>
    static class Java
    {
        static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type>
        {
            ["com.unity3d.player.UnityPlayer"] = typeof(UnityPlayer),
            ["SynthesizerAppManager"] = typeof(SynthesizerAppManager),
            ["SoundExtractorManager$Instance"] = typeof(SoundExtractorManagerInstance),
            ["SoundSystemLauncherUtils"] = typeof(SoundSystemLauncherUtils),
            ["RatingUtils"] = typeof(RatingUtils),
        };

        internal static Type Find(string className)
        {
            if (Classes.TryGetValue(className, out var type)) return type;
            if (!className.StartsWith("com.unity3d.") && Classes.TryGetValue(className.Substring(className.LastIndexOf('.') + 1), out type)) return type;
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        public class UnityPlayer
        {
            public static readonly Activity currentActivity = new Activity();
        }

        public class Activity
        {
            public JavaFile getFilesDir() => new JavaFile(Application.persistentDataPath);
        }

        public class JavaFile
        {
            readonly string _path;
            public JavaFile(string path) { _path = path; }
            public string getAbsolutePath() => Path.GetFullPath(_path);
        }

        /// <summary>
        /// The sound system's start-up: the launcher starts it, its samples are extracted over one
        /// second of game time, then it is initialized. A start before a clock reset (a new test's
        /// engine) is forgotten.
        /// </summary>
        static float? _launchedAt;

        static float Progress =>
            _launchedAt.HasValue && Time.time >= _launchedAt.Value ? Mathf.Clamp01(Time.time - _launchedAt.Value) : 0f;

        public static class SoundSystemLauncherUtils
        {
            public static void launchSynthesizerInitializer(Activity activity)
            {
                if (_launchedAt.HasValue && Time.time >= _launchedAt.Value) return;
                _launchedAt = Time.time;
                Debug.Log("[Java] SoundSystemLauncherUtils.launchSynthesizerInitializer");
            }
        }

        public class SynthesizerAppManager
        {
            static readonly SynthesizerAppManager Instance = new SynthesizerAppManager();
            public static SynthesizerAppManager getInstance() => Instance;
            public bool isInitialized() => Progress >= 1f;
        }

        public class SoundExtractorManagerInstance
        {
            public static SoundExtractorManager get(Activity activity) => new SoundExtractorManager();
        }

        public class SoundExtractorManager
        {
            public ExtractProgress getExtractFromAssetsProgress() => new ExtractProgress(Progress);
        }

        public class ExtractProgress
        {
            readonly float _fraction;
            public ExtractProgress(float fraction) { _fraction = fraction; }

            /// <summary>Despite its name, a fraction from 0 to 1.</summary>
            public float getProgressPercent() => _fraction;
        }

        public static class RatingUtils
        {
            public static void askReview(Activity activity) => Debug.Log("[Java] RatingUtils.askReview: the store's review dialog is shown");
        }
    }
}
