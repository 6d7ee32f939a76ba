namespace BouncingBallAds.AdvertisingIds
{
    /// <summary>
    /// Gives the device's advertising id (null while not known yet) and whether tracking is on.
    /// </summary>
    public interface IAdvertisingIdProvider
    {
        string GetAdvertisingId();

        bool IsTrackingEnabled();
    }
}
