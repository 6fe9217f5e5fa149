/*
 * Exposes the popup's continue button, which the start program clicks by name.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelCompletePopup : MonoBehaviour
{
    public Button continueButton;
}
