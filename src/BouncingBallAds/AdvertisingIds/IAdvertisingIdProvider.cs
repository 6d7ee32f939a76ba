namespace BouncingBallAds.AdvertisingIds
{
    /// <summary>
    /// Gives the device's advertising id (null while not known yet).
    /// </summary>
    public interface IAdvertisingIdProvider
    {
        string GetAdvertisingId();
    }
}
