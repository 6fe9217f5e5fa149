/// <summary>
/// Layer indices; ShootingCircle marks a circle shot and still in flight.
/// </summary>
public static class LayerNames
{
    public const int PlatformCircle = 8;
    public const int ShootingCircle = 9;
}
