/*
 * An asset that builds a Player from one step list and a circle count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerConfig", menuName = "ZumZum/PlayerConfig")]
public class PlayerConfig : ScriptableObject
{
    public CircleInfoStepList circleInfoStepList;
    public int numberOfCircles = 20;

    public Player CreatePlayer()
    {
        var player = new Player();
        player.circleInfoGenerator = new CircleInfoGenerator(circleInfoStepList);
        // A new identity ColorFilter is created per player, so bans on one player's filter do not
        // affect another's.
        player.circleInfoGenerator.colorFilter = new ColorFilter();
        player.numberOfCircles = numberOfCircles;
        return player;
    }
}
