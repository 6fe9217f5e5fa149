public class LevelState
{
    public bool gameOver;
    public bool levelComplete;
    public bool rewardedConsumed;
    public bool monsterGenerating;
    /// <summary>
    /// A level start shows an interstitial when one is ready.
    /// </summary>
    public bool showInter = true;

    public bool Paused => gameOver || levelComplete;
}
