using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What one scene hands to the next. Created on the first read of Instance (GameLogin reads it once
/// the local server has loaded the game data) and kept across scene loads.
/// </summary>
public class GlobalManager : MonoBehaviour
{
    [Serializable]
    public class LevelLoadData
    {
        /// <summary>
        /// Name of the level map in Resources/LevelConfig.
        /// </summary>
        public string levelConfigID;
        /// <summary>
        /// Level-test sequence: -1 until MapManager loads its first test level.
        /// </summary>
        public int lastLevelID = -1;
    }

    private static GlobalManager instance;

    public static GlobalManager Instance
    {
        get
        {
            if (!instance)
            {
                new GameObject("GlobalManager").AddComponent<GlobalManager>();
            }
            return instance;
        }
    }

    public string nextSceneName;
    public LevelLoadData levelData = new LevelLoadData();
    /// <summary>
    /// Menus to enter again when the main menu loads, bottom first; ScreenManager enters them.
    /// </summary>
    public List<string> panelNames;
    /// <summary>
    /// Asks the shop to open on its ad tab; the shop clears it.
    /// </summary>
    public bool enterAdShop;
    public GameDataSourceModel dataSource = new GameDataSourceModel();

    /// <summary>
    /// The player and the game state models are set up here and nowhere else, so GameDataSet must
    /// already be loaded.
    /// </summary>
    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        PlayerCharacter.Instance.InitInstance();
        GameStateManager.Instance.CreateInstance();
    }
}
