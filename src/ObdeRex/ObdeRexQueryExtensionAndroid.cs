/*
 * Supplies device details for mediation requests on Android: the device type is a fixed string and
 * the generation is -1, while the OS version and the vendor id come from static Java methods, the
 * vendor id being whatever getDeviceBrand returns.
 */
using UnityEngine;

namespace ObdeRex
{
  public class ObdeRexQueryExtensionAndroid : IObdeRexQueryExtension
  {
    public int GetDeviceGeneration()
    {
      return -1;
    }

    public string GetDeviceType()
    {
      return "android";
    }

    public string GetOsVersion()
    {
      AndroidJavaClass QueryExtension = new AndroidJavaClass("com.brarotia.mediation.QueryExtension");

      return QueryExtension.CallStatic<string>("getOsVersion");
    }

    public string GetVendorId()
    {
      AndroidJavaClass QueryExtension = new AndroidJavaClass("com.brarotia.mediation.QueryExtension");

      return QueryExtension.CallStatic<string>("getDeviceBrand");
    }
  }
}
