/*
 * An asset holding one Color, which Circle copies to both ends of its line.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ZumZum/CircleColor")]
public class CircleColor : ScriptableObject
{
    public Color color;
}
