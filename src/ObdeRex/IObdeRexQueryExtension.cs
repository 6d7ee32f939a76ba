namespace ObdeRex
{
    /// <summary>
    /// Device facts that ObdeRexQuery puts in its mediation requests.
    /// </summary>
    public interface IObdeRexQueryExtension
    {
        int GetDeviceGeneration();

        string GetDeviceType();

        string GetOsVersion();

        string GetVendorId();
    }
}
