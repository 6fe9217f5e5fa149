/// <summary>
/// Spawns circles from its generator, one every LevelConfig.MonsterGenerationInterval seconds,
/// while any are left to generate.
/// </summary>
public class Monster
{
    private readonly CircleInfoGenerator circleInfoGenerator;
    private int remaining;
    private float timeSinceLast;

    public Monster(CircleInfoGenerator circleInfoGenerator)
    {
        this.circleInfoGenerator = circleInfoGenerator;
    }

    public float NormalizedGenerationTime => timeSinceLast / LevelConfig.MonsterGenerationInterval;

    public void StartGeneration(int number)
    {
        // The timer restarts only when no generation is running, so adding circles to a running
        // batch keeps its rhythm: 2 left plus 3 gives 5, and the timer is unchanged.
        if (remaining == 0)
        {
            timeSinceLast = 0;
        }

        remaining += number;
    }

    public bool GenerationComplete()
    {
        return remaining == 0;
    }

    public CircleInfo GenerateUpdate(float deltaTime)
    {
        // The timer also advances while idle, but StartGeneration resets it before a new batch
        // starts.
        timeSinceLast += deltaTime;
        if (remaining == 0 || timeSinceLast < LevelConfig.MonsterGenerationInterval)
        {
            return null;
        }

        // The interval is subtracted rather than the timer zeroed, so the leftover time carries
        // over. With an interval of 0.5 and a time of 1.2, one circle comes now and 0.7 remains,
        // so the next call gives another.
        timeSinceLast -= LevelConfig.MonsterGenerationInterval;
        remaining--;
        return circleInfoGenerator.Generate();
    }

    public void StopGeneration()
    {
        remaining = 0;
        timeSinceLast = 0;
    }
}
