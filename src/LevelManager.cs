/*
 * A Resources-loaded singleton that exposes the level list and a persisted last-unlocked level
 * number.
 */
using Pelnelin;

[UnitySingleton(UnitySingletonAttribute.Type.LoadedFromResources, false, nameof(LevelManager))]
public class LevelManager : UnitySingleton<LevelManager>
{
    [UnityEngine.SerializeField]
    private LevelList levelList;

    public static int LastUnlockedLevel
    {
        // Stored under "last_unlocked_level", with 1 as the second argument to GetInt.
        get => DalDataManager.GetInt("last_unlocked_level", 1);
        set => DalDataManager.SetInt("last_unlocked_level", value);
    }

    public static LevelConfig LastUnlockedLevelConfig => GetLevelInfo(LastUnlockedLevel);

    public static int NumberOfLevels => Instance.levelList.levelConfigs.Length;


    /// <summary>
    /// Uses the same 1-based indexing as LevelList.GetLevelConfig, but reads the array directly.
    /// </summary>
    public static LevelConfig GetLevelInfo(int levelNo)
    {
        return Instance.levelList.levelConfigs[levelNo - 1];
    }
}
