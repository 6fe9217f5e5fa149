using System.Collections.Generic;
using UnityEngine;

public class TutorialFinger : MonoBehaviour
{
    public GameObject finger;

    /// <summary>
    /// Points at the first ring circle of the next shot's colour; hidden when there is none or no
    /// shot is left.
    /// </summary>
    public void UpdateTarget(List<Circle> circles, Player player)
    {
        var target = player.numberOfCircles > 0
            ? circles.Find(c => c.color == player.circleInfoGenerator.PeekColor(0))
            : null;
        finger.SetActive(target != null);
        if (target != null)
        {
            transform.position = target.transform.position;
        }
    }
}
