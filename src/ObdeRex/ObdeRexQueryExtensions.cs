using UnityEngine;

namespace ObdeRex
{
  public static class ObdeRexQueryExtensions
  {
    /// <summary>
    /// Always returns the Android extension, so in the editor the Java calls have nothing to reach.
    /// </summary>
    public static IObdeRexQueryExtension CreateExtension()
    {
      return new ObdeRexQueryExtensionAndroid();
    }
  }
}
