/*
 * Gives typed static access to speciality assets by fixed index in the "CircleSpecialityEnum"
 * prefab's values list. Indices 0–5 are GenerateMoreSpeciality, 6–8 are MultipleMatchSpeciality, 9
 * is RocketSpeciality and 10 is NoneSpeciality. Each getter reloads the prefab. An asset of the
 * wrong type at an index makes the cast throw InvalidCastException.
 */
using UnityEngine;

public class CircleSpecialityEnum : DalScriptableEnumList<CircleSpeciality>
{
    private static CircleSpecialityEnum Instance =>
        (Resources.Load("CircleSpecialityEnum") as GameObject).GetComponent<CircleSpecialityEnum>();

    public static GenerateMoreSpeciality GenerateMoreSpeciality1 =>
        (GenerateMoreSpeciality) Instance.values[0];

    public static GenerateMoreSpeciality GenerateMoreSpeciality2 =>
        (GenerateMoreSpeciality) Instance.values[1];

    public static GenerateMoreSpeciality GenerateMoreSpeciality3 =>
        (GenerateMoreSpeciality) Instance.values[2];

    public static GenerateMoreSpeciality GenerateMoreSpeciality4 =>
        (GenerateMoreSpeciality) Instance.values[3];
  
    public static GenerateMoreSpeciality GenerateMoreSpeciality5 =>
        (GenerateMoreSpeciality) Instance.values[4];   

    public static GenerateMoreSpeciality GenerateMoreSpeciality6 =>
        (GenerateMoreSpeciality) Instance.values[5];    
    public static MultipleMatchSpeciality MultipleMatchSpeciality2 =>
        (MultipleMatchSpeciality) Instance.values[6];
    public static MultipleMatchSpeciality MultipleMatchSpeciality3 =>
        (MultipleMatchSpeciality) Instance.values[7];
    public static MultipleMatchSpeciality MultipleMatchSpeciality4 =>
        (MultipleMatchSpeciality) Instance.values[8];

    public static RocketSpeciality RocketSpeciality =>
        (RocketSpeciality) Instance.values[9];
    /// <summary>
    /// Circle.SetPivot uses this to clear a circle's speciality.
    /// </summary>
    public static NoneSpeciality NoneSpeciality =>
        (NoneSpeciality) Instance.values[10];
    public static CircleSpeciality[] Values => Instance.values;
}
