/*
 * Sets the start colour of the particles this effect emits.
 */
using UnityEngine;

public class MatchEffect : MonoBehaviour
{
    public ParticleSystem pSystem;

    public void SetColor(Color color)
    {
        pSystem.startColor = color;
    }
}
