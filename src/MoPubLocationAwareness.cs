/// <summary>
/// Three location-awareness levels, with explicit integer values from zero to two.
/// </summary>
public enum MoPubLocationAwareness
{
    TRUNCATED = 0,
    DISABLED = 1,
    NORMAL = 2,
}
