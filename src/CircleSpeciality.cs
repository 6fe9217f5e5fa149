/*
 * Abstract asset base for circle specialities. Circle shows its icon only when the sprite is
 * non-null.
 */
using UnityEngine;

public abstract class CircleSpeciality : ScriptableObject
{
    public Sprite icon;
}
