/*
 * Checks LoopMath, MatchDetection, a level's monster, CircleInfoGenerator and ColorFilter inside a
 * started level, so the assets and Platform circles exist. The match tests borrow and rearrange
 * the Platform's own Circle objects rather than building new ones. Random is seeded wherever
 * results depend on it, so the generator and filter checks repeat.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// The rules the jobs rest on, on assets loaded by the start program.
public class RuleTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts level 1 afresh.
    /// </summary>
    public RuleTests() => JobTests.StartLevel(1);

    [Fact]
    public void LoopMathAnglesAndDistances()
    {
        // Angles run clockwise from +y in degrees: up is 0, right 90, down 180, left 270.
        Assert.Equal(0, LoopMath.AnglePos(new Vector2(0, 2)), 3);
        Assert.Equal(90, LoopMath.AnglePos(new Vector2(2, 0)), 3);
        Assert.Equal(180, LoopMath.AnglePos(new Vector2(0, -2)), 3);
        Assert.Equal(270, LoopMath.AnglePos(new Vector2(-2, 0)), 3);
        // Angles outside 0–360 wrap: 380 comes back as 20 and -10 as 350. The local position keeps
        // the given radius of 3.
        Assert.Equal(20, LoopMath.AnglePos(LoopMath.AngleToLocalPos(380, 3)), 3);
        Assert.Equal(350, LoopMath.AnglePos(LoopMath.AngleToLocalPos(-10, 3)), 3);
        Assert.Equal(3, LoopMath.AngleToLocalPos(123, 3).magnitude, 4);

        // MinDistance takes the shorter way round in either order. Clockwise from 350 to 10 is 20
        // and counterclockwise is 340, so 10 lies in front of 350 clockwise and not the reverse.
        Assert.Equal(20, LoopMath.MinDistance(350, 10), 3);
        Assert.Equal(20, LoopMath.MinDistance(10, 350), 3);
        Assert.Equal(20, LoopMath.ClockwiseDistance(350, 10), 3);
        Assert.Equal(340, LoopMath.CounterclockwiseDistance(350, 10), 3);
        Assert.True(LoopMath.IsFrontClockwise(350, 10));
        Assert.False(LoopMath.IsFrontClockwise(10, 350));
    }

    // The first circles of the level's ring, coloured and spaced one slot apart on a ring of the
    // given capacity, so that neighbours touch.
    private static List<Circle> Circles(int capacity, params string[] colors)
    {
        // Reuses the Platform's live circles; the rest of the ring is left as it is.
        var circles = Object.FindObjectOfType<Platform>().circles.Take(colors.Length).ToList();
        for (var i = 0; i < colors.Length; i++)
        {
            circles[i].SetColorAndSpeciality(JobTests.Named(colors[i]), CircleSpecialityEnum.NoneSpeciality);
            // Circle i sits i slots back; with capacity 20 the angles are 0, 342, 324 and so on.
            // Repeat keeps them within 0–360.
            circles[i].anglePos = Mathf.Repeat(-i * 360f / capacity, 360);
            circles[i].Radius = .5f;
        }

        return circles;
    }

    /// <summary>
    /// Each circle's match number, negated when its result has the wait flag, so one array shows
    /// both.
    /// </summary>
    private static int[] Matches(MatchDetection detection, int count) =>
        detection.results.Take(count).Select(r => r.waitFlag ? -r.matchNumber : r.matchNumber).ToArray();

    [Fact]
    public void MatchDetectionRuns()
    {
        var detection = new MatchDetection();
        var circles = Circles(20, "Red", "Blue", "Blue", "Blue", "Green");
        detection.DetectMatches(circles, 20);
        // The three Blues each report a run of 3; the single circles report 1.
        Assert.Equal(new[] {1, 3, 3, 3, 1}, Matches(detection, 5));
        Assert.True(detection.MightHaveMatch);

        // A gap or a growing circle makes the run wait.
        circles[3].anglePos -= 5;
        // Moving circles[3] back by 5 degrees opens a gap; the run still counts 3 but waits.
        detection.DetectMatches(circles, 20);
        Assert.Equal(new[] {1, -3, -3, -3, 1}, Matches(detection, 5));
        Assert.True(detection.MightHaveMatch);
        circles[3].anglePos += 5;
        // The smaller radius stands for a circle not yet grown to full size.
        circles[2].Radius = .3f;
        detection.DetectMatches(circles, 20);
        Assert.Equal(new[] {1, -3, -3, -3, 1}, Matches(detection, 5));

        // The tail closes onto the pivot.
        detection.DetectMatches(Circles(4, "Red", "Green", "Red", "Red"), 4);
        // With capacity 4 the slots are 90 degrees apart. Circles 2, 3 and 0 sit at 180, 90 and 0,
        // so the Red run crosses the wrap and circle 1 alone stays at 1.
        Assert.Equal(new[] {3, 1, 3, 3}, Matches(detection, 4));

        // Stone never matches.
        detection.DetectMatches(Circles(20, "Red", "Stone", "Stone", "Stone", "Red"), 20);
        // No count reaches 3 and MightHaveMatch is false.
        Assert.All(Matches(detection, 5), n => Assert.True(n < 3));
        Assert.False(detection.MightHaveMatch);
    }

    [Fact]
    public void MonsterSpawnsOneCircleEachIntervalUntilStopped()
    {
        var monster = LevelManager.GetLevelInfo(1).CreateMonster();
        // A new monster reports generation as complete before any generation starts.
        Assert.True(monster.GenerationComplete());
        monster.StartGeneration(2);
        Assert.Null(monster.GenerateUpdate(.3f));
        // 0.3 s gives 0.6 of an interval, so one interval here is 0.5 s; the next 0.3 s passes it
        // and returns a circle.
        Assert.Equal(.6f, monster.NormalizedGenerationTime, 3);
        Assert.NotNull(monster.GenerateUpdate(.3f));
        Assert.Null(monster.GenerateUpdate(.3f));
        Assert.NotNull(monster.GenerateUpdate(.3f));
        // Two circles were asked for and two returned, so generation is complete.
        Assert.True(monster.GenerationComplete());

        monster.StartGeneration(3);
        Assert.NotNull(monster.GenerateUpdate(.5f));
        // Stopping ends generation after one of the three circles.
        monster.StopGeneration();
        Assert.True(monster.GenerationComplete());
    }

    /// <summary>
    /// Builds a step list over the first three colours with a single speciality; each int array is
    /// one step's colour weights.
    /// </summary>
    private static CircleInfoGenerator Generator(params int[][] colorSteps) => new CircleInfoGenerator(new CircleInfoStepList
    {
        allColors = CircleColorEnum.Values.Take(3).ToArray(),
        allSpecialities = new CircleSpeciality[] {CircleSpecialityEnum.NoneSpeciality},
        circleInfoSteps = colorSteps.Select(c => new CircleInfoStep {colorNumbers = c, specialityNumbers = new[] {1}}).ToArray()
    });

    [Fact]
    public void CircleInfoGeneratorDealsWhatItPeeksByWeightAndStep()
    {
        Random.InitState(7);
        var generator = Generator(new[] {1, 1, 1}, new[] {2, 0, 1});
        // Peeking positions 0–4 must name the same colours the next five Generate calls deal, in
        // order.
        var peeked = Enumerable.Range(0, 5).Select(generator.PeekColor).ToArray();
        Assert.Equal(peeked, Enumerable.Range(0, 5).Select(_ => generator.Generate().color));

        // A zero weight leaves a colour out; the steps wrap.
        var stepped = Generator(new[] {1, 0, 0}, new[] {0, 0, 5});
        // Step 0 allows only colour 0 and step 1 only colour 2; the third deal shows the steps
        // wrap back to the first.
        Assert.Equal(new[] {0, 2, 0, 2}, Enumerable.Range(0, 4)
            .Select(_ => System.Array.IndexOf(CircleColorEnum.Values, stepped.Generate().color)));
    }

    [Fact]
    public void ColorFilterMapsBannedColoursToAvailableOnes()
    {
        var colors = CircleColorEnum.Values;
        // Twenty seeds, because the mappings are drawn at random.
        for (var seed = 0; seed < 20; seed++)
        {
            Random.InitState(seed);
            var filter = new ColorFilter();
            // Leaves only colours 0 and 1 available.
            foreach (var color in colors.Where(c => c != colors[0] && c != colors[1])) filter.BanColor(color);
            filter.UpdateColorMappings();
            var mapped = filter.Apply(colors[2]);
            Assert.Contains(mapped, new[] {colors[0], colors[1]});
            // An available colour maps to itself.
            Assert.Equal(colors[0], filter.Apply(colors[0]));

            // The mapping holds while its colour stays available.
            filter.UpdateColorMappings();
            Assert.Equal(mapped, filter.Apply(colors[2]));

            // Stone is avoided while another colour is available.
            filter.UnBanColor(CircleColorEnum.CircleColorStone);
            // Colour 0 and stone are now the available colours, and banned colour 3 must go to
            // colour 0.
            filter.BanColor(colors[1]);
            filter.UpdateColorMappings();
            Assert.Equal(colors[0], filter.Apply(colors[3]));

            // Also when stone comes first among the available colours.
            var stoneFirst = new ColorFilter();
            // Every colour but stone is banned and then colour 0 is freed.
            foreach (var color in colors.Where(c => c != CircleColorEnum.CircleColorStone)) stoneFirst.BanColor(color);
            stoneFirst.UnBanColor(colors[0]);
            stoneFirst.UpdateColorMappings();
            Assert.Equal(colors[0], stoneFirst.Apply(colors[3]));
        }
    }
}
