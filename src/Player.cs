public class Player
{
    public CircleInfoGenerator circleInfoGenerator;
    public int numberOfCircles;
    /// <summary>
    /// Set on a finger release; the next physics step fires the shot.
    /// </summary>
    public bool shoot;
}
