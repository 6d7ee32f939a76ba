namespace PlatformInfo
{
    using UnityEngine;

    #region Interfaces

    public interface IPlatformInfoProvider
    {
        string GetVendorId();
    }

    #endregion


    #region Static methods

    /// <summary>
    /// The Android provider on an Android device; elsewhere (the editor, iOS) the Unity provider,
    /// which needs no Java side.
    /// </summary>
    public class PlatformInfoProviders
    {
        public static IPlatformInfoProvider CreatePlatformInfoProvider()
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            return new PlatformInfoProviderAndroid();
#else
            return new PlatformInfoProviderUnity();
#endif
        }
    }

    #endregion


    #region Platform classes

    /// <summary>
    /// JNI wrapper around Android API.
    /// </summary>
    class PlatformInfoProviderAndroid : IPlatformInfoProvider
    {
        readonly AndroidJavaClass _javaQueryExtension;

        public PlatformInfoProviderAndroid()
        {
            // The Java class must exist in the Android build with this exact name, or JNI lookup
            // fails.
            _javaQueryExtension = new AndroidJavaClass("com.brarotia.platform.PlatformInfoProvider");
        }

        public string GetVendorId()
        {
            return _javaQueryExtension.CallStatic<string>("getDeviceBrand");
        }
    }

    /// <summary>
    /// Fixed value that needs no native code.
    /// </summary>
    class PlatformInfoProviderUnity : IPlatformInfoProvider
    {
        public string GetVendorId()
        {
            return "unity-vendor-id";
        }
    }

    #endregion
}
