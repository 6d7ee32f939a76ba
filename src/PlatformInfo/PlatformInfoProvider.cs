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
    /// Always returns the Android provider. The Unity provider is never chosen here.
    /// </summary>
    public class PlatformInfoProviders
    {
        public static IPlatformInfoProvider CreatePlatformInfoProvider()
        {
            return new PlatformInfoProviderAndroid();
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
