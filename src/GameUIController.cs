/*
 * Exposes the Game scene's restart button for the controller to use.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUIController : MonoBehaviour
{
    public Button restartButton;
}
