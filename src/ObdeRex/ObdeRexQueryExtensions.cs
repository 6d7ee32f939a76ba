using UnityEngine;

namespace ObdeRex
{
  public static class ObdeRexQueryExtensions
  {
    /// <summary>
    /// The Android extension on an Android device; elsewhere (the editor, iOS) the placeholder
    /// values, since there is no Java side to reach.
    /// </summary>
    public static IObdeRexQueryExtension CreateExtension()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
      return new ObdeRexQueryExtensionAndroid();
#else
      return new ObdeRexQueryExtensionEditor();
#endif
    }
  }
}
