using System.Collections.Generic;

public class MatchDetection
{
    /// <summary>
    /// Degrees allowed beyond the spacing that FixPositionsAndCollisions keeps between neighbours.
    /// </summary>
    private const float TouchTolerance = 0.5f;

    public struct MatchInfo
    {
        public int matchNumber;
        public bool waitFlag;
    }

    public MatchInfo[] results = new MatchInfo[0];

    public bool MightHaveMatch { get; private set; }

    /// <summary>
    /// A run is a longest stretch of list neighbours of one colour; the tail and the pivot are
    /// neighbours too unless the whole list is one run. Each circle gets its run's length; a run
    /// waits while one of its circles grows or two of its neighbours do not touch yet. Stone never
    /// matches.
    /// </summary>
    public void DetectMatches(List<Circle> circles, int circleCapacity)
    {
        var count = circles.Count;
        if (results.Length < count)
        {
            results = new MatchInfo[count];
        }

        MightHaveMatch = false;
        // Starts at a circle whose colour differs from the one before it, so that no run is split
        // across the end of the list.
        var start = 0;
        while (start < count && circles[start].color == circles[(start + count - 1) % count].color)
        {
            start++;
        }

        if (start == count)
        {
            start = 0;
        }

        for (var i = 0; i < count;)
        {
            var first = circles[(start + i) % count];
            var length = 1;
            var wait = first.IsExpanding;
            while (i + length < count && circles[(start + i + length) % count].color == first.color)
            {
                var previous = circles[(start + i + length - 1) % count];
                var circle = circles[(start + i + length) % count];
                wait = wait || circle.IsExpanding || !Touching(previous, circle, circleCapacity);
                length++;
            }

            var stone = first.color == CircleColorEnum.CircleColorStone;
            MightHaveMatch = MightHaveMatch || (!stone && length >= 3);
            for (var k = 0; k < length; k++)
            {
                results[(start + i + k) % count] = new MatchInfo {matchNumber = stone ? 1 : length, waitFlag = wait};
            }

            i += length;
        }
    }

    private static bool Touching(Circle a, Circle b, int circleCapacity)
    {
        var spacing = (a.Radius + b.Radius) * 360 / circleCapacity;
        return LoopMath.MinDistance(a.anglePos, b.anglePos) <= spacing + TouchTolerance;
    }
}
