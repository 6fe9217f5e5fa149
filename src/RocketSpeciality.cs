/*
 * A speciality subtype with no fields of its own.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ZumZum/RocketSpeciality", fileName = "RocketSpeciality")]
public class RocketSpeciality : CircleSpeciality
{
}
