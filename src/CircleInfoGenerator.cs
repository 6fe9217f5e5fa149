/*
 * Produces a color and speciality for each new circle from weighted, per-step lists built out of a
 * CircleInfoStepList. It cycles through the steps one per Generate call. Peek methods pre-draw
 * random values into queues that Generate later consumes, so a peeked result matches what Generate
 * returns when the step and filter are unchanged. An optional ColorFilter remaps colors at the
 * time each call is made.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleInfo
{
    public CircleColor color;
    public CircleSpeciality speciality;
}

public class CircleInfoGenerator
{
    private readonly List<int> generatedRandomValuesColor = new List<int>();
    private readonly List<int> generatedRandomValuesSpeciality = new List<int>();
    private readonly List<CircleColor>[] colorSteps;
    private readonly List<CircleSpeciality>[] specialitySteps;
    public ColorFilter colorFilter;
    private int currentStep = 0;

    public CircleInfoGenerator(CircleInfoStepList circleInfoStepList)
    {
        // One list per step. For example, allColors [A,B] with colorNumbers [2,1] becomes [A,A,B],
        // so A is picked about twice as often.
        colorSteps = new List<CircleColor>[circleInfoStepList.circleInfoSteps.Length];
        specialitySteps = new List<CircleSpeciality>[circleInfoStepList.circleInfoSteps.Length];

        var circleInfoSteps = circleInfoStepList.circleInfoSteps;
        for (int i = 0; i < circleInfoSteps.Length; i++)
        {
            colorSteps[i] = new List<CircleColor>();
            specialitySteps[i] = new List<CircleSpeciality>();
            var circleInfoStep = circleInfoSteps[i];
            for (int j = 0; j < circleInfoStep.colorNumbers.Length; j++)
            {
                // colorNumbers[j] pairs with allColors[j], so a counts array longer than allColors
                // throws here.
                var circleColor = circleInfoStepList.allColors[j];
                for (int k = 0; k < circleInfoStep.colorNumbers[j]; k++)
                {
                    colorSteps[i].Add(circleColor);
                }
            }

            for (int j = 0; j < circleInfoStep.specialityNumbers.Length; j++)
            {
                var circleSpeciality = circleInfoStepList.allSpecialities[j];
                for (int k = 0; k < circleInfoStep.specialityNumbers[j]; k++)
                {
                    specialitySteps[i].Add(circleSpeciality);
                }
            }
        }
    }

    public CircleInfo Generate()
    {
        // A fresh value is drawn even when a peeked one is used, and the peeked value then
        // replaces it.
        var rndColorIndex = RandomInt();
        if (generatedRandomValuesColor.Count != 0)
        {
            rndColorIndex = generatedRandomValuesColor[0];
            generatedRandomValuesColor.RemoveAt(0);
        }

        var rndSpecialityIndex = RandomInt();
        if (generatedRandomValuesSpeciality.Count != 0)
        {
            rndSpecialityIndex = generatedRandomValuesSpeciality[0];
            generatedRandomValuesSpeciality.RemoveAt(0);
        }

        var colors = colorSteps[currentStep];
        var specialities = specialitySteps[currentStep];
        // Mod picks from the weighted list. A step whose counts sum to 0 has an empty list and
        // throws DivideByZeroException.
        var resColor = colors[rndColorIndex % colors.Count];
        if (colorFilter != null)
        {
            resColor = colorFilter.Apply(resColor);
        }

        var resSpeciality = specialities[rndSpecialityIndex % specialities.Count];
        // Wraps around: with 3 steps, step 2 is followed by step 0.
        currentStep = (currentStep + 1) % colorSteps.Length;
        return new CircleInfo {color = resColor, speciality = resSpeciality};
    }

    private static int RandomInt()
    {
        // Returns 0 to 998, since the upper bound is exclusive for ints.
        return Random.Range(0, 999);
    }

    /// <summary>
    /// Does not advance currentStep. The n-th future circle uses step (currentStep + n) mod the
    /// step count, and the queue is filled up to index n so later Generate calls reuse these draws
    /// in order.
    /// </summary>
    public CircleColor PeekColor(int n)
    {
        for (var i = generatedRandomValuesColor.Count; i < n + 1; i++)
        {
            generatedRandomValuesColor.Add(RandomInt());
        }

        var index = (currentStep + n) % colorSteps.Length;
        var colors = colorSteps[index];
        var resColor = colors[generatedRandomValuesColor[n] % colors.Count];
        if (colorFilter == null)
        {
            return resColor;
        }

        return colorFilter.Apply(resColor);
    }

    /// <summary>
    /// Uses a separate queue from PeekColor, so peeking only colors leaves Generate drawing fresh
    /// speciality values.
    /// </summary>
    public CircleSpeciality PeekSpeciality(int n)
    {
        for (var i = generatedRandomValuesSpeciality.Count; i < n + 1; i++)
        {
            generatedRandomValuesSpeciality.Add(RandomInt());
        }

        var index = (currentStep + n) % specialitySteps.Length;
        var specialities = specialitySteps[index];
        return specialities[generatedRandomValuesSpeciality[n] % specialities.Count];
    }
}
