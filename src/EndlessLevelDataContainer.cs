using System;
using System.Collections.Generic;
using Gravity.DOB;

/// <summary>
/// Carries the kind of level being played from the menus into the level scene, and an endless run
/// from one level to the next.
/// </summary>
public class EndlessLevelDataContainer
{
    private static EndlessLevelDataContainer instance;

    public static EndlessLevelDataContainer Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new EndlessLevelDataContainer();
            }
            return instance;
        }
    }

    public LevelType levelType;
    /// <summary>
    /// EndlessLevelData.ItemID of the run.
    /// </summary>
    public string currentLevelID;
    public EndlessDifficulty currentDifficulty;
    /// <summary>
    /// Best run before this one, for the result screen.
    /// </summary>
    public int oldRecordLevel;

    private int remainSteps;

    /// <summary>
    /// Levels passed in this run; the title shows CurrentLevel + 1.
    /// </summary>
    public int CurrentLevel { get; private set; }

    /// <summary>
    /// Moves left over from the previous level of the run, added to this level's targets. Always 0
    /// outside endless levels, since starting a story or daily level only sets levelType.
    /// </summary>
    public int RemainSteps
    {
        get { return levelType == LevelType.EndlessLevel ? remainSteps : 0; }
    }

    /// <summary>
    /// Title of the daily level.
    /// </summary>
    public string LevelName { get; set; }

    public LevelNodeInfo StartEndlessLevel()
    {
        CurrentLevel = 0;
        remainSteps = 0;
        return PickLevel();
    }

    public LevelNodeInfo MoveNextEndlessLevel(int remainSteps)
    {
        CurrentLevel++;
        this.remainSteps = remainSteps;
        return PickLevel();
    }

    /// <summary>
    /// A run that ends after passing at least one level is a success worth that many levels;
    /// otherwise it is over with nothing.
    /// </summary>
    public bool CheckSuccess()
    {
        return CurrentLevel > 0;
    }

    /// <summary>
    /// Row n of the endless level config holds the level ids for the n-th level of a run (the last
    /// row serves every later level); one id of the run's difficulty is drawn at random.
    /// </summary>
    private LevelNodeInfo PickLevel()
    {
        List<EndlessLevelConfigData> configs = GameDataSet.Instance.endlessLevelConfigData;
        EndlessLevelConfigData config = configs[Math.Min(CurrentLevel, configs.Count - 1)];
        List<int> levelIDs;
        switch (currentDifficulty)
        {
            case EndlessDifficulty.Easy:
                levelIDs = config.EasyLevelIDs;
                break;
            case EndlessDifficulty.Normal:
                levelIDs = config.NormalLevelIDs;
                break;
            default:
                levelIDs = config.HardLevelIDs;
                break;
        }
        int levelID = levelIDs[UnityEngine.Random.Range(0, levelIDs.Count)];
        return GameStateManager.Instance.LevelNodeDic[levelID];
    }
}
