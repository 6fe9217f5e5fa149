/*
 * An asset listing level configs in order.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LevelList", menuName = "ZumZum/LevelList")]
public class LevelList : ScriptableObject
{
    public LevelConfig[] levelConfigs;

    public LevelConfig GetLevelConfig(int levelNo)
    {
        // Levels are 1-based: level 1 is index 0, and 0 or a number above the count throws.
        return levelConfigs[levelNo - 1];
    }
}
