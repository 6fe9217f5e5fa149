/*
 * Per-level asset that builds the level's Player and Monster. Each call creates a new
 * CircleInfoGenerator, so generators never share step position or peek queues.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ZumZum/LevelConfig", fileName = "LevelConfig")]
public class LevelConfig : ScriptableObject
{
    public const float MonsterGenerationInterval = 0.5f;
    public CircleInfoStepList monsterStartCircleInfoStepList;
    public CircleInfoStepList monsterGameCircleInfoStepList;
    public CircleInfoStepList playerCircleInfoStepList;
    public int numberOfCircles = 20;

    public Player CreatePlayer()
    {
        var player = new Player();
        player.circleInfoGenerator = new CircleInfoGenerator(playerCircleInfoStepList);
        // A fresh filter starts as the identity mapping, so player colors are unchanged until
        // colors are banned.
        player.circleInfoGenerator.colorFilter = new ColorFilter();
        player.numberOfCircles = numberOfCircles;
        return player;
    }

    public Monster CreateMonster()
    {
        // The monster generator uses monsterGameCircleInfoStepList and has no color filter.
        return new Monster(new CircleInfoGenerator(monsterGameCircleInfoStepList));
    }
}
