/*
 * Level data for CircleInfoGenerator: the color and speciality palettes, plus per-step counts that
 * weight each palette entry by its index.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "CircleInfoStepList", menuName = "ZumZum/CircleInfoStepList")]
public class CircleInfoStepList : ScriptableObject
{
    public CircleColor[] allColors;
    public CircleSpeciality[] allSpecialities;
    public CircleInfoStep[] circleInfoSteps;
    public int NumberOfSteps => circleInfoSteps.Length;
}

[Serializable]
public class CircleInfoStep
{
    /// <summary>
    /// colorNumbers[j] is how many copies of allColors[j] the step contains. specialityNumbers
    /// works the same way against allSpecialities.
    /// </summary>
    public int[] colorNumbers;
    public int[] specialityNumbers;
}
