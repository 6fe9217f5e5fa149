using UnityEngine;
using UnityEngine.UI;

public class GameOverPopup : MonoBehaviour
{
    public Button restartButton;
    public Button continueButton;
    /// <summary>
    /// Holds the continue offer; hidden once it was used in this level.
    /// </summary>
    public GameObject rewardedContainer;
}
