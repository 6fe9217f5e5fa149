// Part of the start program, doing what Unity's asset database and scene files do: it turns
// data/levels.json into the game's assets, builds the prefabs and Resources entries as templates
// in code, and builds the Game scene wired as the editor would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Pelnelin;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds the prefab templates that BuildPrefabs makes once, inside the callback given to
/// EngineLoop.Assets, and that BuildGameScene hands to each new Game scene, so BuildGameScene
/// depends on that callback having run first.
/// </summary>
public static class GameAssets
{
    /// <summary>
    /// Assets keyed by (declared type, asset name); Named fills it and Value reads it when the JSON
    /// gives a string for an asset-typed field. A later asset with the same type and name replaces
    /// the earlier one.
    /// </summary>
    private static readonly Dictionary<(Type, string), object> named = new Dictionary<(Type, string), object>();
    private static GameObject circlePrefab, rocketPrefab, matchEffectPrefab, explosionEffectPrefab;
    private static GameObject gameOverPopupPrefab, levelCompletePopupPrefab;

    public static void Load()
    {
        // Resolved against the program's base directory, not the working directory, so the data
        // folder must sit beside the program.
        var path = Path.Combine(AppContext.BaseDirectory, "data", "levels.json");
        var data = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
        EngineLoop.Assets(() =>
        {
            // Colours are registered first, then specialities, then levels, because Value can only
            // resolve a name that Named has already stored.
            var colors = data.GetProperty("colors").EnumerateArray()
                .Select(c => Named((CircleColor) Value(typeof(CircleColor), c))).ToArray();
            // Each speciality's class comes from its "type" property. That property is then only
            // copied if the class has a public field of that name, because Value skips JSON
            // properties with no matching field.
            var specialities = data.GetProperty("specialities").EnumerateArray()
                .Select(s => Named((CircleSpeciality) Value(Type.GetType(s.GetProperty("type").GetString()), s)))
                .ToArray();
            // Both enum holders become Resources entries, and their arrays keep the JSON order.
            Resource("CircleColorEnum").AddComponent<CircleColorEnum>().values = colors;
            Resource("CircleSpecialityEnum").AddComponent<CircleSpecialityEnum>().values = specialities;
            var levelList = new LevelList
                {levelConfigs = (LevelConfig[]) Value(typeof(LevelConfig[]), data.GetProperty("levels"))};
            // Wire is used because it also reaches a private serialized field, which a plain
            // assignment could not.
            Wire(Resource("LevelManager").AddComponent<LevelManager>(), "levelList", levelList);

            var sceneManager = Resource("CustomSceneManager");
            sceneManager.AddComponent<Canvas>();
            // The loading canvas is a child of the CustomSceneManager resource and starts hidden.
            var loading = Child(sceneManager, "Loading");
            loading.AddComponent<Canvas>();
            loading.SetActive(false);
            sceneManager.AddComponent<CustomSceneManager>().loadingCanvas = loading;

            BuildPrefabs();
        });
        // Only registers BuildGameScene as the Game scene's builder; it does not build the scene
        // here.
        SceneManager.Register(CustomSceneManager.Game, BuildGameScene);
    }

    /// <summary>
    /// Creates the object and registers it under the same name that Resources.Load is later given.
    /// </summary>
    private static GameObject Resource(string name)
    {
        var go = new GameObject(name);
        Resources.Register(name, go);
        return go;
    }

    /// <summary>
    /// The key uses T, the declared type, not the runtime type, so every speciality is stored under
    /// CircleSpeciality. A field typed as a subclass would therefore not find it.
    /// </summary>
    private static T Named<T>(T asset) where T : UnityEngine.Object
    {
        named[(typeof(T), asset.name)] = asset;
        return asset;
    }

    // Reads a JSON value into a field's type: assets are named, other objects are filled field by field.
    private static object Value(Type type, JsonElement json)
    {
        if (type == typeof(int)) return json.GetInt32();
        if (type == typeof(string)) return json.GetString();
        // Takes [r, g, b] with alpha left at 1 by Unity's three-argument constructor; fewer than
        // three numbers throws.
        if (type == typeof(Color))
        {
            var c = json.EnumerateArray().Select(e => e.GetSingle()).ToArray();
            return new Color(c[0], c[1], c[2]);
        }

        // A new Sprite with only its name is made for each mention, so two uses of one name give
        // two objects.
        if (type == typeof(Sprite)) return new Sprite {name = json.GetString()};
        // This check comes after the string and Sprite checks, so only asset-typed fields are
        // looked up by name; an unknown name throws KeyNotFoundException.
        if (json.ValueKind == JsonValueKind.String) return named[(type, json.GetString())];
        if (type.IsArray)
        {
            var items = json.EnumerateArray().Select(e => Value(type.GetElementType(), e)).ToArray();
            var array = Array.CreateInstance(type.GetElementType(), items.Length);
            // Array.Copy casts each element into the typed array, so two level objects become a
            // LevelConfig[2] rather than an object[].
            Array.Copy(items, array, items.Length);
            return array;
        }

        // Needs a parameterless constructor. Fields not named in the JSON keep their default
        // values.
        var target = Activator.CreateInstance(type);
        foreach (var property in json.EnumerateObject())
        {
            // The default GetField lookup finds only public fields, and the ?. silently skips JSON
            // properties that have no such field.
            var field = type.GetField(property.Name);
            field?.SetValue(target, Value(field.FieldType, property.Value));
        }

        return target;
    }

    // Sets fields as Unity's serializer would, private [SerializeField] ones included.
    private static void Wire(object target, params object[] namesAndValues)
    {
        // The arguments are read as name/value pairs. An odd count throws at i + 1, and a misspelt
        // name makes GetField return null, which then throws.
        for (var i = 0; i < namesAndValues.Length; i += 2)
        {
            target.GetType().GetField((string) namesAndValues[i], BindingFlags.Instance | BindingFlags.Public |
                                                                 BindingFlags.NonPublic)
                .SetValue(target, namesAndValues[i + 1]);
        }
    }

    private static GameObject Child(GameObject parent, string name, float x = 0, float y = 0)
    {
        var child = new GameObject(name);
        // Passing false keeps local values, so the x and y given below are offsets from the
        // parent.
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = new Vector3(x, y);
        return child;
    }

    private static void BuildPrefabs()
    {
        circlePrefab = new GameObject("Circle");
        var circleCollider = circlePrefab.AddComponent<CircleCollider2D>();
        // The collider is added before the Circle component so that Wire can hand it to the
        // Circle.
        circleCollider.radius = Circle.CircleInitRadius;
        Wire(circlePrefab.AddComponent<Circle>(),
            "counterText", Child(circlePrefab, "Counter").AddComponent<TextMeshPro>(),
            "specialityIcon", Child(circlePrefab, "Icon").AddComponent<SpriteRenderer>(),
            "lineRenderer", circlePrefab.AddComponent<LineRenderer>(),
            "circleCollider2D", circleCollider,
            "circleRigidBody", circlePrefab.AddComponent<Rigidbody2D>());

        rocketPrefab = new GameObject("Rocket");
        Wire(rocketPrefab.AddComponent<Rocket>(), "rocketRigidBody", rocketPrefab.AddComponent<Rigidbody2D>(),
            "targetSprite", Child(rocketPrefab, "Target").AddComponent<SpriteRenderer>());
        var rocketCollider = rocketPrefab.AddComponent<CircleCollider2D>();
        (rocketCollider.radius, rocketCollider.isTrigger) = (.2f, true);

        matchEffectPrefab = new GameObject("MatchEffect");
        matchEffectPrefab.AddComponent<MatchEffect>().pSystem = matchEffectPrefab.AddComponent<ParticleSystem>();
        explosionEffectPrefab = new GameObject("ExplosionEffect");
        explosionEffectPrefab.AddComponent<ExplosionEffect>();

        gameOverPopupPrefab = new GameObject("GameOverPopup");
        gameOverPopupPrefab.AddComponent<Canvas>();
        gameOverPopupPrefab.AddComponent<DalPopup>();
        var rewarded = Child(gameOverPopupPrefab, "Rewarded");
        // The continue button is a child of Rewarded, so hiding rewardedContainer also hides it.
        // The start program's click command finds buttons by these object names.
        Wire(gameOverPopupPrefab.AddComponent<GameOverPopup>(),
            "restartButton", Child(gameOverPopupPrefab, "restart").AddComponent<Button>(),
            "continueButton", Child(rewarded, "continue").AddComponent<Button>(),
            "rewardedContainer", rewarded);

        levelCompletePopupPrefab = new GameObject("LevelCompletePopup");
        levelCompletePopupPrefab.AddComponent<Canvas>();
        levelCompletePopupPrefab.AddComponent<LevelCompletePopup>().continueButton =
            Child(levelCompletePopupPrefab, "continue").AddComponent<Button>();
    }

    private static void BuildGameScene()
    {
        var cameraObject = new GameObject("Main Camera");
        // At z -10 the camera sits in front of the scene objects, which are placed at z 0.
        cameraObject.transform.position = new Vector3(0, 0, -10);
        var gameCamera = cameraObject.AddComponent<GameCamera>();
        gameCamera.gameCamera = cameraObject.AddComponent<Camera>();

        var platform = new GameObject("Platform").AddComponent<Platform>();
        platform.monsterHead = Child(platform.gameObject, "MonsterHead").AddComponent<MonsterHead>();

        var view = new GameObject("Player").AddComponent<PlayerViewController>();
        view.gameCamera = gameCamera;
        view.gunTransform = Child(view.gameObject, "Gun").transform;
        // Parented to the gun one unit up, so the muzzle turns with the gun.
        view.shootingPosTransform = Child(view.gunTransform.gameObject, "Muzzle", 0, 1).transform;
        view.remainingText = Child(view.gameObject, "Remaining", 0, -.8f).AddComponent<TextMeshPro>();
        // Next and NextSpeciality share the offset (0, 0.3), so the speciality icon sits over the
        // next colour.
        view.nextColor = Child(view.gameObject, "Next", 0, .3f).AddComponent<SpriteRenderer>();
        view.afterNextColor = Child(view.gameObject, "AfterNext", -1, 0).AddComponent<SpriteRenderer>();
        view.nextSpecialityIcon = Child(view.gameObject, "NextSpeciality", 0, .3f).AddComponent<SpriteRenderer>();

        var tutorialFinger = new GameObject("TutorialFinger").AddComponent<TutorialFinger>();
        tutorialFinger.finger = Child(tutorialFinger.gameObject, "Finger");
        tutorialFinger.finger.AddComponent<SpriteRenderer>();

        var ui = new GameObject("GameUI");
        ui.AddComponent<Canvas>();
        var gameUi = ui.AddComponent<GameUIController>();
        gameUi.restartButton = Child(ui, "restart").AddComponent<Button>();

        // All scene references are set here by assignment, the way the editor would fill them in,
        // before the objects' own code uses them.
        var controller = new GameObject("GameController").AddComponent<GameController>();
        controller.matchEffectPrefab = matchEffectPrefab;
        controller.explosionEffectPrefab = explosionEffectPrefab;
        controller.rocketPrefab = rocketPrefab;
        controller.circlePrefab = circlePrefab;
        controller.levelCompletePopupPrefab = levelCompletePopupPrefab;
        controller.gameOverPopupPrefab = gameOverPopupPrefab;
        controller.platform = platform;
        controller.playerViewController = view;
        controller.tutorialFinger = tutorialFinger;
        controller.gameUiController = gameUi;
        controller.gameCamera = gameCamera;
    }
}
