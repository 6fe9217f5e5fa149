/*
 * A Resources-loaded singleton that switches scenes asynchronously. It shows loadingCanvas and
 * raises TransitionFlag for the whole load. The static LoadGame and LoadMainMenu run the coroutine
 * on the singleton instance.
 */
using System.Collections;
using Pelnelin;
using UnityEngine;
using UnityEngine.SceneManagement;

[UnitySingleton(UnitySingletonAttribute.Type.LoadedFromResources, false, nameof(CustomSceneManager))]
public class CustomSceneManager : UnitySingleton<CustomSceneManager>
{
    /// <summary>
    /// True from the start of a load until LoadSceneAsync completes.
    /// </summary>
    public static bool TransitionFlag { get; private set; }
    public const string MainMenu = "MainMenu";
    public const string Preload = "Preload";
    public const string Game = "Game";

    public GameObject loadingCanvas;

    public static void LoadGame()
    {
        Instance.LoadScene(Game);
    }

    public static void LoadMainMenu()
    {
        Instance.LoadScene(MainMenu);
    }

    protected override void OnAwake()
    {
        // Sorting order 5 draws this canvas above canvases with a lower order.
        GetComponent<Canvas>().sortingOrder = 5;
    }

    private void LoadScene(string sceneName)
    {
        StartCoroutine(CLoadScene(sceneName));
    }

    private IEnumerator CLoadScene(string sceneName)
    {
        TransitionFlag = true;
        loadingCanvas.SetActive(true);
        // Waits for the load to finish before hiding the canvas and clearing the flag.
        yield return SceneManager.LoadSceneAsync(sceneName);
        loadingCanvas.SetActive(false);
        TransitionFlag = false;
    }
}
