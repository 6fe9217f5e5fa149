/*
 * A speciality with no fields, used by Circle.SetPivot to clear a circle's speciality.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NoneSpeciality", menuName = "ZumZum/NoneSpeciality")]
public class NoneSpeciality : CircleSpeciality
{
}
