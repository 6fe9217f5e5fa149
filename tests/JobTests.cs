/*
 * Drives the game end to end through Program. Each test seeds and starts a level, rewrites circles
 * or level data directly, then moves time on with Program.Execute("wait …") or Program.Frames. It
 * then checks the live Platform, PlayerViewController and popups. Ring and View find the scene
 * objects again on every access, so they follow reloads and restarts. The assembly attribute turns
 * off xUnit's parallel runs because every test shares one static game state and scene. The one
 * test that changes level data restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job, played through the start program's assets, Game scene and frame loop.
public class JobTests
{
    /// <summary>
    /// Looked up in the scene on each access, so after a reload or restart it returns the new
    /// Platform rather than a destroyed one.
    /// </summary>
    private static Platform Ring => Object.FindObjectOfType<Platform>();
    private static PlayerViewController View => Object.FindObjectOfType<PlayerViewController>();
    /// <summary>
    /// First colour asset with that name; First throws if none matches, so a misspelt colour fails
    /// the test at once.
    /// </summary>
    internal static CircleColor Named(string name) => CircleColorEnum.Values.First(c => c.name == name);

    internal static void StartLevel(int level)
    {
        // Both the seed and the unlocked level are set before Program.Start, so the start runs
        // with them and a level's random choices repeat from run to run.
        Random.InitState(level);
        LevelManager.LastUnlockedLevel = level;
        Program.Start();
    }

    // Paints the ring Red and Green in turn, so no run of three stands, then sets the given circles.
    private static void Paint(params (int index, string color, CircleSpeciality speciality)[] circles)
    {
        // With 12 circles the Red/Green pattern also holds across the seam from the last circle to
        // the first; with an odd count two Reds would touch there, still short of three.
        for (var i = 0; i < Ring.circles.Count; i++)
        {
            Ring.circles[i].SetColorAndSpeciality(Named(i % 2 == 0 ? "Red" : "Green"), CircleSpecialityEnum.NoneSpeciality);
        }

        foreach (var (index, color, speciality) in circles)
        {
            // Applied after the pattern, so for example Blue at 3, 4 and 5 forms the ring's only
            // run of three.
            Ring.circles[index].SetColorAndSpeciality(Named(color), speciality);
        }
    }

    private static void TouchAt(Vector3 world)
    {
        // The touch command takes screen pixels, so the world point is projected through the main
        // camera first.
        var screen = Camera.main.WorldToScreenPoint(world);
        Program.Execute($"touch {screen.x} {screen.y}");
    }

    private static void ShootOutOfView()
    {
        // A fixed screen point. The asserts show its shot leaves without joining the ring, and the
        // short wait lets it launch into newCircles.
        Program.Execute("touch 1080 150");
        Program.Execute("wait 0.05");
    }

    /// <summary>
    /// The circle with the smallest world y, at the bottom of the ring.
    /// </summary>
    private static Circle Lowest => Ring.circles.OrderBy(c => c.transform.position.y).First();

    [Fact]
    public void LevelStartsWithItsRingAndShots()
    {
        StartLevel(1);
        var start = LevelManager.GetLevelInfo(1).monsterStartCircleInfoStepList;
        Assert.Equal(start.NumberOfSteps, Ring.circles.Count);
        for (var i = 0; i < start.NumberOfSteps; i++)
        {
            // Takes the colour whose weight is 1 in each start step, so the test assumes each
            // start step gives one colour that weight.
            Assert.Equal(start.allColors[Array.IndexOf(start.circleInfoSteps[i].colorNumbers, 1)], Ring.circles[i].color);
        }

        Assert.Contains("Shots left: 20", Program.ScreenText());
    }

    [Fact]
    public void ShotLeavesTowardTheTouchAndJoinsTheRingWhereItHits()
    {
        StartLevel(1);
        Paint();
        Program.Execute("wait 0.1");
        var next = View.nextColor.color;
        var target = Lowest.transform.position;
        TouchAt(target);
        var gun = View.gunTransform;
        // The gun must face the touched point to within one degree, measured as a signed angle in
        // the plane.
        Assert.True(Math.Abs(Vector2.SignedAngle(gun.up, target - gun.position)) < 1);
        Program.Execute("wait 0.05");
        var shot = Assert.Single(Ring.newCircles);
        Assert.Equal(next, shot.color.color);
        Assert.Equal("19", View.remainingText.text);
        // Gives the shot up to 60 frames to land; if it never joins, IndexOf gives -1 and the
        // neighbour check below fails.
        for (var i = 0; i < 60 && !Ring.circles.Contains(shot); i++) Program.Frames(1);
        var index = Ring.circles.IndexOf(shot);
        // The circle nearest by angle must sit next to the shot in list order, which shows the
        // shot was inserted where it hit; this assumes the hit is not at the seam between the last
        // and first entries.
        var nearest = Ring.circles.Where(c => c != shot)
            .OrderBy(c => LoopMath.MinDistance(c.anglePos, shot.anglePos)).First();
        Assert.Equal(1, Math.Abs(Ring.circles.IndexOf(nearest) - index));

        ShootOutOfView();
        Program.Execute("wait 1");
        Assert.Empty(Ring.newCircles);
        // 12 start circles plus the first shot. The out-of-view shot does not join the ring, yet
        // it still uses up a shot, so 18 remain.
        Assert.Equal(13, Ring.circles.Count);
        Assert.Equal("18", View.remainingText.text);
    }

    [Fact]
    public void ThreeTouchingCirclesVanishAndACounterLosesOne()
    {
        StartLevel(1);
        Paint((3, "Blue", CircleSpecialityEnum.NoneSpeciality), (4, "Blue", CircleSpecialityEnum.MultipleMatchSpeciality2),
            (5, "Blue", CircleSpecialityEnum.NoneSpeciality));
        // Held before the wait because the other circles vanish and the indices shift.
        var counted = Ring.circles[4];
        Program.Execute("wait 0.5");
        // Two of the three Blues vanish (12 to 10). The counted one stays with its counter down to
        // 1, and two MatchEffect objects remain in the scene.
        Assert.Equal(10, Ring.circles.Count);
        Assert.Contains(counted, Ring.circles);
        Assert.Equal(1, counted.remainingMatchCounter);
        Assert.Equal(2, Object.FindObjectsOfType<MatchEffect>().Length);
    }

    [Fact]
    public void GenerateMoreMakesTheMonsterAddCirclesOneEachInterval()
    {
        StartLevel(1);
        Paint((3, "Blue", CircleSpecialityEnum.NoneSpeciality), (4, "Blue", CircleSpecialityEnum.GenerateMoreSpeciality3),
            (5, "Blue", CircleSpecialityEnum.NoneSpeciality));
        // Snapshot of the starting circles; anything outside it was spawned.
        var before = Ring.circles.ToList();
        var added = new HashSet<Circle>();
        // Each pair is more seconds to run and the total expected so far. After 0.25, 0.75, 1.25,
        // 1.75 and 3.25 seconds the counts are 0, 1, 2, 3 and 3, so spawning stops at three.
        foreach (var (seconds, expected) in new[] {(.25f, 0), (.5f, 1), (.5f, 2), (.5f, 3), (1.5f, 3)})
        {
            // Seconds become frames at 60 a second, so 0.25 s gives 15 frames.
            for (var i = 0; i < Math.Round(seconds * 60); i++)
            {
                Program.Frames(1);
                // Checked every frame across both lists, so a circle still in flight is counted;
                // the set keeps each circle once.
                added.UnionWith(Ring.circles.Concat(Ring.newCircles).Except(before));
            }

            Assert.Equal(expected, added.Count);
        }

        // By the end every spawned circle has joined the ring.
        Assert.All(added, c => Assert.Contains(c, Ring.circles));
    }

    [Fact]
    public void RocketCircleFiresTwoRocketsThatExplodeWhatTheyReach()
    {
        StartLevel(1);
        Paint((3, "Blue", CircleSpecialityEnum.NoneSpeciality), (4, "Blue", CircleSpecialityEnum.RocketSpeciality),
            (5, "Blue", CircleSpecialityEnum.NoneSpeciality));
        Program.Frames(1);
        Assert.Equal(2, Ring.rockets.Count);

        // A rocket already over a circle when it takes that circle as its target explodes it and is gone.
        var rocket = Ring.rockets[0];
        // The rocket is first parked on circles[0] for two frames while aiming at circles[1], with
        // no velocity so it stays put. It is then already overlapping when circles[0] becomes its
        // target.
        var target = Ring.circles[0];
        (rocket.targetCircle, rocket.transform.position, rocket.Velocity) = (Ring.circles[1], target.transform.position, Vector2.zero);
        Program.Frames(2);
        (rocket.targetCircle, rocket.transform.position, rocket.Velocity) = (target, target.transform.position, Vector2.zero);
        Program.Frames(2);
        Assert.DoesNotContain(rocket, Ring.rockets);
        Assert.DoesNotContain(target, Ring.circles);
        // Gives the second rocket time to finish; afterwards 7 circles remain and no Rocket object
        // is left in the scene.
        Program.Execute("wait 3");
        Assert.Empty(Ring.rockets);
        Assert.Equal(7, Ring.circles.Count);
        Assert.Empty(Object.FindObjectsOfType<Rocket>());
    }

    [Fact]
    public void NextShotsComeOnlyInColoursStillInTheRing()
    {
        StartLevel(1);
        Paint();
        // After Paint these are the only two colours in the ring.
        var inRing = new[] {Named("Red").color, Named("Green").color};
        for (var i = 0; i < 4; i++)
        {
            Program.Execute("wait 0.1");
            Assert.Contains(View.nextColor.color, inRing);
            Assert.Contains(View.afterNextColor.color, inRing);
            ShootOutOfView();
            // The shot just fired, the last entry in newCircles, is also in a ring colour.
            Assert.Contains(Ring.newCircles.Last().color.color, inRing);
        }
    }

    [Fact]
    public void EmptiedRingCompletesTheLevelAndContinueStartsTheNext()
    {
        StartLevel(1);
        // With every circle the same colour, the whole ring matches and empties.
        foreach (var circle in Ring.circles) circle.SetColorAndSpeciality(Named("Red"), CircleSpecialityEnum.NoneSpeciality);
        Program.Execute("wait 0.5");
        Assert.NotNull(Object.FindObjectOfType<LevelCompletePopup>());
        Assert.Equal(2, LevelManager.LastUnlockedLevel);
        // Progress is also written to data.txt in the persistent data folder.
        Assert.Contains("last_unlocked_level=2", File.ReadAllText(Path.Combine(Application.persistentDataPath, "data.txt")));
        // The command's own reply is checked here, not the screen text; level 2 then starts with
        // its own start-step count of circles.
        Assert.Contains("Level: 2 of 3", Program.Execute("click continue"));
        Assert.Equal(LevelManager.GetLevelInfo(2).monsterStartCircleInfoStepList.NumberOfSteps, Ring.circles.Count);

        // After the last level, continue leads to the main menu.
        StartLevel(3);
        // A counter of 1 makes each circle vanish on its next match, as the counter test shows
        // with 2 dropping to 1, so the whole last level empties.
        foreach (var circle in Ring.circles)
        {
            circle.remainingMatchCounter = 1;
            circle.SetColorAndSpeciality(Named("Red"), CircleSpecialityEnum.NoneSpeciality);
        }

        Program.Execute("wait 0.5");
        Assert.Contains("Scene: MainMenu", Program.Execute("click continue"));
    }

    [Fact]
    public void NoShotsAndNoMatchIsGameOverWithOneContinue()
    {
        // Level info is shared data that outlives the test; the finally block puts numberOfCircles
        // back to 20 for later tests.
        var config = LevelManager.GetLevelInfo(1);
        try
        {
            // With no shots and no match possible, the game is over right at the start.
            config.numberOfCircles = 0;
            StartLevel(1);
            Assert.Contains("Popup: Game over", Program.ScreenText());
            Program.Execute("click continue");
            Assert.Null(Object.FindObjectOfType<GameOverPopup>());
            // Continue grants 5 shots.
            Assert.Equal("5", View.remainingText.text);
            for (var i = 0; i < 5; i++) ShootOutOfView();
            Program.Execute("wait 1");
            // The second game over hides the rewarded continue. Clicking continue then gets a
            // reply starting with the command list instead of resuming play.
            Assert.False(Object.FindObjectOfType<GameOverPopup>().rewardedContainer.activeSelf);
            Assert.StartsWith("commands:", Program.Execute("click continue"));

            // Set before the restart so the reloaded level reads 20 shots.
            config.numberOfCircles = 20;
            Program.Execute("click restart");
            Assert.Null(Object.FindObjectOfType<GameOverPopup>());
            Assert.Equal("20", View.remainingText.text);
        }
        finally
        {
            config.numberOfCircles = 20;
        }
    }

    [Fact]
    public void RestartButtonReloadsTheLevelBehindTheLoadingCanvas()
    {
        StartLevel(1);
        var controller = Object.FindObjectOfType<GameController>();
        // Invoked directly on the button's event rather than through a touch.
        Object.FindObjectOfType<GameUIController>().restartButton.onClick.Invoke();
        // The loading canvas is up at once and gone after one frame, by which time the old
        // GameController has been destroyed.
        Assert.True(CustomSceneManager.Instance.loadingCanvas.activeSelf);
        Program.Frames(1);
        Assert.False(CustomSceneManager.Instance.loadingCanvas.activeSelf);
        // Unity's == reports a destroyed object as null; Assert.Null checks only for a null
        // reference and would fail here.
        Assert.True(controller == null);
        Assert.Equal(12, Ring.circles.Count);
    }

    [Fact]
    public void FullRingGrowsItsCapacityAndTheCameraFollows()
    {
        StartLevel(3);
        Paint();
        // Level 3 starts with a capacity of 20.
        Assert.Equal(20, Ring.circleCapacity);
        TouchAt(Lowest.transform.position);
        Program.Execute("wait 2");
        Assert.Equal(20, Ring.circles.Count);
        // A shot into the full ring raises its capacity by one.
        Assert.Equal(21, Ring.circleCapacity);
        // The radius is capacity / 2π, giving one unit of circumference per slot: 21 / 6.283 ≈
        // 3.342. The camera's orthographic size is kept at three times that, about 10.03.
        Assert.Equal(21 / (2 * Math.PI), Ring.PlatformRadius, 4);
        Assert.Equal(Ring.PlatformRadius * 3, Camera.main.orthographicSize, 2);
    }

    [Fact]
    public void TutorialFingerPointsAtACircleOfTheNextColour()
    {
        StartLevel(1);
        Program.Execute("wait 0.1");
        var finger = Object.FindObjectOfType<TutorialFinger>();
        Assert.True(finger.finger.activeSelf);
        // The finger must sit within 0.01 of the first circle in the next shot's colour.
        var target = Ring.circles.First(c => c.color.color.Equals(View.nextColor.color));
        Assert.True(Vector2.Distance(target.transform.position, finger.transform.position) < .01f);
    }
}
