/*
 * An asset for a speciality that carries an integer number.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GenerateMoreSpeciality", menuName = "ZumZum/GenerateMoreSpeciality")]
public class GenerateMoreSpeciality : CircleSpeciality
{
    public int number;
}
