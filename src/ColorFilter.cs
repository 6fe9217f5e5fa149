/*
 * Remaps circle colors so that banned colors are replaced by still-available ones. It starts as
 * the identity mapping over every CircleColorEnum value. BanColor and UnBanColor only edit the
 * available list, and mappings change only when UpdateColorMappings runs. Apply then translates
 * any enum color through the current map.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorFilter
{
    private readonly Dictionary<CircleColor, CircleColor> colorMappings = new Dictionary<CircleColor, CircleColor>();
    private readonly List<CircleColor> availableColors = new List<CircleColor>();

    public ColorFilter()
    {
        for (int i = 0; i < CircleColorEnum.Values.Length; i++)
        {
            var circleColor = CircleColorEnum.Values[i];
            colorMappings.Add(circleColor, circleColor);
            availableColors.Add(circleColor);
        }
    }

    public void BanColor(CircleColor color)
    {
        // Does not touch colorMappings, so Apply still returns the banned color until
        // UpdateColorMappings is called.
        availableColors.Remove(color);
    }

    public void UnBanColor(CircleColor color)
    {
        // The Contains check keeps the list free of duplicates.
        if (!availableColors.Contains(color))
        {
            availableColors.Add(color);
        }
    }

    public void UpdateColorMappings()
    {
        // With nothing available, the previous mappings are kept rather than mapping to nothing.
        if (availableColors.Count == 0)
        {
            return;
        }

        for (int i = 0; i < CircleColorEnum.Values.Length; i++)
        {
            var circleColor = CircleColorEnum.Values[i];
            if (availableColors.Contains(circleColor))
            {
                colorMappings[circleColor] = circleColor;
                continue;
            }

            // A banned color keeps its earlier replacement while that replacement is still
            // available, so mappings stay stable across updates.
            if (availableColors.Contains(colorMappings[circleColor]))
            {
                continue;
            }

            var randomIndex = Random.Range(0, availableColors.Count);
            // Stone is only avoided when there is an alternative. If stone is the sole available
            // color, banned colors map to it.
            if (availableColors.Count > 1 &&
                availableColors[randomIndex] == CircleColorEnum.CircleColorStone)
            {
                // Example: available [C1, Stone, C3] with randomIndex 1 gives newIndex 1 or 2. If
                // it is 1, the fallback below picks index 0 (C1).
                var newIndex = Random.Range(randomIndex, availableColors.Count);
                if (newIndex == randomIndex)
                {
                    // Both ranges exclude stone's own index; stone at 0 has no lower ones.
                    newIndex = randomIndex > 0
                        ? Random.Range(0, randomIndex)
                        : Random.Range(1, availableColors.Count);
                }

                randomIndex = newIndex;
            }

            colorMappings[circleColor] = availableColors[randomIndex];
        }
    }

    public CircleColor Apply(CircleColor c)
    {
        // Colors outside CircleColorEnum.Values have no entry and throw KeyNotFoundException.
        return colorMappings[c];
    }
}
