/*
 * An asset that builds a Monster from gameCircleInfoStepList.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MonsterConfig", menuName = "ZumZum/MonsterConfig")]
public class MonsterConfig : ScriptableObject
{
    public const float MonsterGenerationInterval = 0.5f;
    public CircleInfoStepList startCircleInfoStepList;
    public CircleInfoStepList gameCircleInfoStepList;

    public Monster CreateMonster()
    {
        // Each call gives the monster its own new generator, with no color filter.
        return new Monster(new CircleInfoGenerator(gameCircleInfoStepList));
    }
}
