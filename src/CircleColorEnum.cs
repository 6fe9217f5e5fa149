/*
 * Gives named static access to a fixed set of CircleColor assets, reading the values list of a
 * component on the "CircleColorEnum" prefab in Resources. The result depends on the order of that
 * list.
 */
using UnityEngine;

public class CircleColorEnum : DalScriptableEnumList<CircleColor>
{
    /// <summary>
    /// Loads the prefab again on every access. If the prefab is not found, the cast yields null and
    /// the call throws.
    /// </summary>
    private static CircleColorEnum Instance =>
        (Resources.Load("CircleColorEnum") as GameObject).GetComponent<CircleColorEnum>();

    public static CircleColor CircleColor1 => Instance.values[0];
    public static CircleColor CircleColor2 => Instance.values[1];
    public static CircleColor CircleColor3 => Instance.values[2];
    public static CircleColor CircleColor4 => Instance.values[3];
    public static CircleColor CircleColor5 => Instance.values[4];
    public static CircleColor CircleColor6 => Instance.values[5];
    /// <summary>
    /// Index 6 is the stone color, which ColorFilter avoids choosing as a replacement.
    /// </summary>
    public static CircleColor CircleColorStone => Instance.values[6];
    public static CircleColor CircleColorNone => Instance.values[7];
    public static CircleColor[] Values => Instance.values;
}
