/// <summary>
/// Receiver contract for mediation events, each passed as four strings: advertiser, type, value and
/// placement.
/// </summary>
public interface BRAROTIAAdvertiserManagerEventDelegate
{
    void sendMediationEvent(string advertiserId, string type, string value, string mediationPlacementId);
}
