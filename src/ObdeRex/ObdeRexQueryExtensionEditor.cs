/*
 * Answers every device query with a fixed string, and the generation with -1, so the request code
 * runs without native calls; ObdeRexQueryExtensions chooses it outside Android device builds.
 */
using UnityEngine;

namespace ObdeRex
{
  public class ObdeRexQueryExtensionEditor : IObdeRexQueryExtension
  {

    public int GetDeviceGeneration()
    {
      return -1;
    }

    public string GetDeviceType()
    {
      return "unity-editor-device-type";
    }

    public string GetOsVersion()
    {
      return "unity-editor-os-version";
    }

    public string GetVendorId()
    {
      return "unity-editor-vendor-id";
    }
  }
}
