/*
 * Asset for a speciality needing several matches. Circle copies numberOfMatchNeeded into
 * remainingMatchCounter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MultipleMatchSpeciality", menuName = "ZumZum/MultipleMatchSpeciality")]
public class MultipleMatchSpeciality : CircleSpeciality
{
    public int numberOfMatchNeeded;
}
