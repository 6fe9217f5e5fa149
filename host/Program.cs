// The start program, doing Unity's part: it loads the assets (GameAssets), starts the Game scene
// through CustomSceneManager, runs frames at 60 a second, passes typed touches and clicks, and
// prints the screen as text after each command.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The fixed step for every frame, so wait 0.5 runs Math.Round(0.5 × 60) = 30 frames, and wait
    /// 0.01 rounds 0.6 up to one frame.
    /// </summary>
    public const float FrameTime = 1f / 60;
    private const string Usage = "commands: touch X Y | wait SECONDS | click NAME | quit";
    /// <summary>
    /// Set after the first load, so a later Start does not create the Resources entries and prefabs
    /// a second time.
    /// </summary>
    private static bool assetsLoaded;
    /// <summary>
    /// Read only after a load finishes, so the screen keeps showing the level that was loaded, not
    /// later changes.
    /// </summary>
    private static int level;

    public static void Main()
    {
        Console.WriteLine(Start());
        Console.WriteLine(Usage);
        string line;
        // Stops at end of input or on a line that reads quit once trimmed.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine(Execute(line));
        }
    }

    /// <summary>
    /// Loads the assets on first use, then starts the game at the last unlocked level, or the main
    /// menu once every level is complete, as the game itself does.
    /// </summary>
    public static string Start()
    {
        if (!assetsLoaded)
        {
            GameAssets.Load();
            assetsLoaded = true;
        }

        // A last unlocked level beyond the level count means every level is complete.
        if (LevelManager.LastUnlockedLevel > LevelManager.NumberOfLevels)
        {
            CustomSceneManager.LoadMainMenu();
        }
        else
        {
            CustomSceneManager.LoadGame();
        }

        FinishLoading();
        return ScreenText();
    }

    public static void Frames(int count)
    {
        for (var i = 0; i < count; i++) EngineLoop.Frame(FrameTime);
    }

    // Runs frames until a scene that is loading is up and has had a physics step; notes its level.
    private static void FinishLoading()
    {
        // The do loop always runs at least one frame, then keeps going while a transition is under
        // way.
        do Frames(1);
        while (CustomSceneManager.TransitionFlag);
        level = LevelManager.LastUnlockedLevel;
        // One more frame gives the new scene its physics step.
        Frames(1);
    }

    public static string Execute(string command)
    {
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The press and the release fall in separate frames, so the game sees a finger down and
        // then a finger up; the release is what sets Player.shoot.
        if (words.Length == 3 && words[0] == "touch" && Number(words[1], out var x) && Number(words[2], out var y))
        {
            Input.SetMouseButton(true, new Vector3(x, y));
            Frames(1);
            Input.SetMouseButton(false, new Vector3(x, y));
            Frames(1);
        }
        else if (words.Length == 2 && words[0] == "wait" && Number(words[1], out var seconds) && seconds >= 0)
        {
            Frames((int) Math.Round(seconds / FrameTime));
        }
        else if (words.Length == 2 && words[0] == "click" &&
                 Buttons().FirstOrDefault(b => b.gameObject.name == words[1]) is Button button)
        {
            button.onClick.Invoke();
            // A click may start a scene load, so the program waits for it to finish before
            // printing.
            FinishLoading();
        }
        else
        {
            // A bad command runs no frames and leaves the game unchanged.
            return Usage;
        }

        return ScreenText();
    }

    private static bool Number(string word, out float value) =>
        float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    // The buttons on the screen, the topmost (made last) first.
    private static Button[] Buttons() => UnityEngine.Object.FindObjectsOfType<Button>().Reverse().ToArray();

    public static string ScreenText()
    {
        var s = new StringBuilder();
        s.Append($"Scene: {SceneManager.activeSceneName}   ");
        var platform = UnityEngine.Object.FindObjectOfType<Platform>();
        // Any scene without a Platform, such as the main menu, gets only the scene line.
        if (platform == null)
        {
            return s.Append("This scene has no script here: nothing to play.").ToString();
        }

        s.AppendLine($"Level: {level} of {LevelManager.NumberOfLevels}   Screen: {Screen.width} x " +
                     $"{Screen.height}, origin bottom left");

        var view = UnityEngine.Object.FindObjectOfType<PlayerViewController>();
        var icon = view.nextSpecialityIcon;
        s.AppendLine($"Shots left: {view.remainingText.text}   Next: {ColorName(view.nextColor.color)}, then " +
                     $"{ColorName(view.afterNextColor.color)}   Next speciality: " +
                     (icon.gameObject.activeSelf && icon.sprite != null ? icon.sprite.name : "none"));
        s.AppendLine($"Gun at {Pos(view.gunTransform.position)}, turned " +
                     $"{Vector2.SignedAngle(Vector2.up, view.gunTransform.up):0} degrees (+ is left)   " +
                     $"Ring: capacity {platform.circleCapacity}, radius {platform.PlatformRadius:0.00}");
        s.AppendLine($"Ring, pivot first, {platform.circles.Count} circles:");
        for (var i = 0; i < platform.circles.Count; i++)
        {
            var c = platform.circles[i];
            var speciality = c.speciality is NoneSpeciality ? "" : c.speciality.name;
            // The match counter is shown only above 1, for example " x3".
            var counter = c.remainingMatchCounter > 1 ? " x" + c.remainingMatchCounter : "";
            s.AppendLine($"  {i,2} {c.color.name,-7}{speciality + counter,-16} angle {c.anglePos,5:0.0}" +
                         $"  at {Pos(c.transform.position)}");
        }

        foreach (var c in platform.newCircles)
        {
            // A new circle on the ShootingCircle layer is a shot; every other new circle is listed
            // as coming from the monster.
            s.AppendLine((c.gameObject.layer == LayerNames.ShootingCircle ? "Shot in flight: " : "From the monster: ") +
                         $"{c.color.name} at {Pos(c.transform.position)}");
        }

        foreach (var rocket in platform.rockets)
        {
            s.AppendLine($"Rocket at {Pos(rocket.transform.position)}, target circle " +
                         platform.circles.IndexOf(rocket.targetCircle));
        }

        var finger = UnityEngine.Object.FindObjectOfType<TutorialFinger>();
        if (finger != null && finger.finger.activeSelf)
        {
            s.AppendLine($"Tutorial finger at {Pos(finger.transform.position)}");
        }

        if (UnityEngine.Object.FindObjectOfType<GameOverPopup>() != null) s.AppendLine("Popup: Game over");
        if (UnityEngine.Object.FindObjectOfType<LevelCompletePopup>() != null) s.AppendLine("Popup: Level complete");
        return s.Append("Buttons: " + string.Join(", ", Buttons().Select(b => b.gameObject.name))).ToString();
    }

    private static string ColorName(Color color) =>
        CircleColorEnum.Values.FirstOrDefault(c => c.color.Equals(color))?.name ?? "-";

    private static string Pos(Vector3 world)
    {
        // Screen pixels from Camera.main, rounded to whole numbers.
        var p = Camera.main.WorldToScreenPoint(world);
        return $"({p.x:0}, {p.y:0})";
    }
}
