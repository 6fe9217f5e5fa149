using System.Collections.Generic;
using UnityEngine;

public class Platform : MonoBehaviour
{
    public List<Circle> circles = new List<Circle>();
    public List<Circle> newCircles = new List<Circle>();
    public List<Rocket> rockets = new List<Rocket>();
    public int circleCapacity;
    public MonsterHead monsterHead;

    /// <summary>
    /// Capacity circles of radius 0.5 just fill the ring: 20 gives 3.18.
    /// </summary>
    public float PlatformRadius => circleCapacity / (2 * Mathf.PI);
}
