/// <summary>
/// What the current game did, filled during play and read by AchievementManager.HandleGameReport,
/// which resets it afterwards.
/// </summary>
public class AchievementGameReport
{
    public float score;
    public int nbTilesPassed;
    public int nbPerfect;
    public int nbCheckpointPassed;
    public bool hasResume;
    public string playerSkinId;

    public void Reset()
    {
        score = 0;
        nbTilesPassed = 0;
        nbPerfect = 0;
        nbCheckpointPassed = 0;
        hasResume = false;
        playerSkinId = null;
    }
}
