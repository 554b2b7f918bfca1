/*
 * Builds and runs a grid puzzle board. It loads a level's JSON config, creates terrain blocks,
 * collectibles, background tiles and characters, and keeps blocks in a row/column array. Each
 * character keeps a queue of connected blocks, and that queue drives movement and the hint
 * markers. Swipes move a block into an empty neighbouring cell and push a step record; rotations
 * push a rotate record, and undo replays these records in reverse. Start must run LoadMapConfig
 * before paths, hints or CharacterList are used, because map, characterList and the per-character
 * queues are created there. ResetMapData puts every block and character back on its first cell and
 * then calls PrepareGame.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Gravity;
using Gravity.DOB;

public class MapManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake and cleared by OnDisable; while it is null, Instance searches the scene for a
    /// MapManager.
    /// </summary>
    private static MapManager instance;
    public int levelID;
    public string levelName;
    /// <summary>
    /// Default grid size; LoadMapConfig and CreateMapView overwrite both from the level config, and
    /// they bound every grid scan and CalculatePosition.
    /// </summary>
    public int mapRowCount = 6;
    public int mapColumnCount = 6;
    /// <summary>
    /// Highest scaleInPriority that UpdateBlockInitDuration visits; blocks with a larger priority
    /// get no extra start delay.
    /// </summary>
    public int maxPriority = 3;
    /// <summary>
    /// Upper and lower multipliers of the random extra start delay that UpdateBlockInitDuration
    /// gives each priority rank.
    /// </summary>
    public float durationScale = 0.5f; 
    public float durationScaleMin = 0.25f; 

    /// <summary>
    /// Distance between cell centres in mapRoot's local space; HalfBlockWidth is half of it and
    /// centres grids with an even cell count.
    /// </summary>
    public static float BlockWidth = 2.1f;
    public static float HalfBlockWidth = 1.05f;

    /// <summary>
    /// Z layer for DragNone blocks, with one offset step added per row: row 0 sits at -1.1 + -0.01
    /// * 1 = -1.11 and row 5 at -1.16.
    /// </summary>
    public static float LayerDragNone = -1.1f;
    public static float LayerDragNoneOffset = -0.01f;
    /// <summary>
    /// Local z of collect and pitfall items under their block; LayerHint is the z added to hint
    /// markers in map space.
    /// </summary>
    public static float LayerCollect = -1;
    public static float LayerHint = -2.5f;

    public GameObject mapRoot;
    public GameObject playerPrefab;
    public GameObject bgPrefab;
    public GameObject collectPrefab;
    public GameObject hintPrefab;
    public GameObject pitfallPrefab;
    public GameObject tutorialHand;
    public ParticleSystem dragTrail;
    public Camera sceneCamera;
    public RippleEffect rippleEffect;

    /// <summary>
    /// Root scales chosen by SetMapScale: 5 gives 0.9, 6 gives 0.8, and any other size gives 1.
    /// </summary>
    private static readonly Vector3 Scale5th = Vector3.one * 0.9f;
    private static readonly Vector3 Scale6th = Vector3.one * 0.8f;
    private static readonly Vector3 Scale4th = Vector3.one * 1f;
    /// <summary>
    /// Offsets that CalculatePosition adds for 4, 5 or 6 columns, outside design mode only.
    /// </summary>
    private static readonly Vector3 Offset4th = Vector3.zero;
    private static readonly Vector3 Offset5th = new Vector3(0, 0, 0);
    private static readonly Vector3 Offset6th = Vector3.zero;
    

    /// <summary>
    /// Serializable so the inspector can fill the configs array, which pairs a terrain type with
    /// the prefab that CreateTerrianBlock spawns for it.
    /// </summary>
    [Serializable]
    public class TerrianPrefabConfig
    {
        public MapTerrainType type;
        public GameObject prefab;
    }

    /// <summary>
    /// Scanned in order by CreateTerrianBlock; the first entry whose type matches wins.
    /// </summary>
    public TerrianPrefabConfig[] configs;
    
    public bool enableLevelTest;
    public bool enableDebug;

    /// <summary>
    /// Indexed [row, column], with null for empty cells; every move keeps a block's rowIndex and
    /// columnIndex equal to its slot here.
    /// </summary>
    internal BlockItem[,] map;
    /// <summary>
    /// Receives the block's previous row and column and the block itself, after the map has been
    /// updated but before the drag animation starts.
    /// </summary>
    internal Action<int, int, BlockItem> OnBlockMoved;
    /// <summary>
    /// Invoked by PushRotateRecord with the cell of the rotated block.
    /// </summary>
    internal Action<int, int> OnRotateBlock;
    /// <summary>
    /// The GoalZone block found while LoadMapConfig walks the config; if there are several, the
    /// last one wins.
    /// </summary>
    internal StartGoalBlock goalZone;
    /// <summary>
    /// Per character, a queue whose head is the block the character stands on, followed by the
    /// blocks a path search found. RegisterCharacter creates it lazily.
    /// </summary>
    private Dictionary<MainCharacter, Queue<BlockItem>> characterPathDictionary;
    private List<MainCharacter> characterList;
    /// <summary>
    /// Spawned objects that LoadMapConfig and CreateMapView destroy before building a new board,
    /// and that ResetMapData walks to restore blocks.
    /// </summary>
    private List<GameObject> instanceContainer = new List<GameObject>();
    /// <summary>
    /// Undo history; UndoCommand peeks the top record and pops it only when Undo succeeds.
    /// </summary>
    private Stack<StepRecord> stepsRecords;
    /// <summary>
    /// Cached level config; LoadMapConfig reads Resources only while this is null, and HintCommand
    /// reads its pathNodes.
    /// </summary>
    private MapConfigItemJson configData;
    /// <summary>
    /// Pool of inactive hint objects; DisableHint and DisableHintCommand return markers here, and
    /// both SetEnableHint overloads take from it before instantiating.
    /// </summary>
    private Queue<GameObject> hintInstanceContainer;
    /// <summary>
    /// Hint objects currently shown, kept so that DisableHintCommand can return all of them to the
    /// pool in one pass.
    /// </summary>
    private List<GameObject> pathHintTargetList;
    private Dictionary<MapTerrainType, GameObject> terrainPrefabDictionary;

    /// <summary>
    /// Blocks grouped by scaleInPriority; LoadMapConfig fills it and UpdateBlockInitDuration reads
    /// it.
    /// </summary>
    private Dictionary<int, List<BlockItem>> scaleInContainer;
    /// <summary>
    /// Solution hint markers keyed "row_column", so that two path nodes on the same cell share one
    /// marker.
    /// </summary>
    private Dictionary<string, GameObject> hintItemDictionary;


    public List<MainCharacter> CharacterList
    {
        get
        {
            return characterList;
        }
    }


    public static MapManager Instance
    {
        get
        {
            // Returns the cached reference when set; otherwise searches the scene and logs an
            // error each time that search runs.
            if (!instance)
            {
                instance = FindObjectOfType<MapManager>();
                Debug.LogError("Get Instance");
            }

            return instance;
        }
    }

    void Awake()
    {
        // A second MapManager only logs; it still takes the static reference, so the last Awake
        // wins.
        if (instance != null) {
            Debug.LogError("Instance not null");
        }
        instance = this;
        stepsRecords = new Stack<StepRecord>();
        hintInstanceContainer = new Queue<GameObject>();
        pathHintTargetList = new List<GameObject>();

        scaleInContainer = new Dictionary<int, List<BlockItem>>();
        hintItemDictionary = new Dictionary<string, GameObject>();
    }

    void OnDisable()
    {
        // Clearing the reference makes the next Instance access search the scene again.
        instance = null;
    }

    void Start()
    {
        // Design mode loads nothing here; the board is built through CreateMapView instead.
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
        {
            return;
        }
        
        // The grid and characters are built before the background; CreateBgView(false) keeps
        // background tiles out of instanceContainer, so a later LoadMapConfig or ResetMapData
        // leaves them alone.
        LoadMapConfig();

        CreateBgView(false);

        TutorialManager.Instance.LoadCurrentLevelConfig();
    }

    /// <summary>
    /// Chooses the level name, loads its config once, rebuilds the grid, and groups blocks by
    /// scale-in priority. It then creates the characters and staggers the blocks' start timers.
    /// </summary>
    private void LoadMapConfig()
    {
        // External data supplies the config name directly. The level test branch instead appends
        // the test level number: with levelName "Level" and lastLevelID -1, levelID 3 is stored
        // and "Level3" is loaded.
        if (InGameGameData.Instance.UseExternal)
        {
            levelName = GlobalManager.Instance.levelData.levelConfigID;
        }
        else if (enableLevelTest)
        {
            if (GlobalManager.Instance.levelData.lastLevelID == -1)
            {
                GlobalManager.Instance.levelData.lastLevelID = levelID;
                GlobalManager.Instance.levelData.levelConfigID = levelName;
            }
            else
            {
                GlobalManager.Instance.levelData.lastLevelID++;
            }
            levelName += GlobalManager.Instance.levelData.lastLevelID.ToString();
            TaskViewModel.Instance.LoadLevelTestData(levelName);
        }

        // SetMapScale runs only on a fresh load and is passed rowCount alone.
        if (configData == null)
        {
            // An unknown level name leaves Resources.Load returning null, which leaves configData
            // null for the check below.
            var textAsset = Resources.Load<TextAsset>(string.Format("LevelConfig/{0}", levelName));
            configData = textAsset != null ? textAsset.text.FromJson<MapConfigItemJson>() : null;
            if (configData == null)
            {
                // Returning here leaves map, characterList and the character queues unset, so
                // later calls that use them cannot run.
                Debug.LogErrorFormat("Invalid Level ID:{0}", levelID);
                return;
            }
            SetMapScale(configData.rowCount);
        }
        mapRowCount = configData.rowCount;
        mapColumnCount = configData.columnCount;
        // A fresh array; the blocks of any previous board are destroyed just below.
        map = new BlockItem[mapRowCount, mapColumnCount];
        int rowStartIndex = mapRowCount /2;
        int columnStartIndex = mapColumnCount / 2;
        
        if (instanceContainer == null)
        {
            instanceContainer = new List<GameObject>();
        }
        else
        {
            foreach (var item in instanceContainer)
            {
                Destroy(item);
            }
            instanceContainer.Clear();
        }

        scaleInContainer.Clear();
        float scaleInDuration = 0;
        float initDuration = 0;

        for (int i = 0; i < configData.mapConfig.Length; i++)
        {
            // mapConfig is row-major: with 6 columns, i = 13 gives row 2, column 1.
            int rowIndex = i / mapColumnCount;
            int columnIndex = i % mapColumnCount;
            // CreateTerrianBlock also stores the new block in map, which CreateCollectItem below
            // needs in order to find the cell.
            var terrainObject = CreateTerrianBlock(configData.mapConfig[i].layerTerrian, rowIndex, columnIndex);
            if (terrainObject) {
                instanceContainer.Add(terrainObject);
            }

            // Endless levels never get collectibles from the config.
            if (configData.mapConfig[i].containsCollect && EndlessLevelDataContainer.Instance.levelType != Gravity.DOB.LevelType.EndlessLevel)
            {
                CreateCollectItem(rowIndex, columnIndex);
            }
            var item = terrainObject ? terrainObject.GetComponent<BlockItem>() : null;

            // A StartPoint faces the first player's preferDirection and a GoalZone faces its
            // goalDirection, so playerConfig needs at least one entry when either block exists.
            StartGoalBlock startGoalBlock = terrainObject ? terrainObject.GetComponent<StartGoalBlock>() : null;
            if (startGoalBlock && startGoalBlock.terrainType == TerrainType.StartPoint)
            {
                startGoalBlock.InitDirection(configData.playerConfig[0].preferDirection);
            }
            else if (startGoalBlock && startGoalBlock.terrainType == TerrainType.GoalZone)
            {
                startGoalBlock.InitDirection(configData.playerConfig[0].goalDirection);
            }

            if (terrainObject == null)
                continue;
            
            if (item == null)
                continue;

            // Overwritten for each block, so the durations passed on to UpdateBlockInitDuration
            // come from the last block that has a BlockItem.
            scaleInDuration = item.scaleInDuration;
            initDuration = item.initDuration;

            // Groups the block under its priority, creating the list the first time that priority
            // appears.
            if (scaleInContainer.ContainsKey(item.scaleInPriority))
            {
                scaleInContainer[item.scaleInPriority].Add(item);
            }
            else
            {
                scaleInContainer.Add(item.scaleInPriority, new List<BlockItem> { item });
            }
            
            // The authored rotation is applied before originalDirection is recorded below, so
            // ResetRotate returns to the rotated layout.
            if (configData.mapConfig[i].rotateCount > 0) 
                item.DoRotate(configData.mapConfig[i].rotateCount);
            
            StartGoalBlock gzBlockItem = item as StartGoalBlock;
            if (gzBlockItem && gzBlockItem.terrainType == TerrainType.GoalZone)
            {
                goalZone = gzBlockItem;
            }

            if (item.enableRotate)
            {
                item.originalDirection = item.terrainDirection;
            }
        }

        // A new list per load; each CreatePlayer call adds its character here and registers the
        // character's starting block.
        characterList = new List<MainCharacter>();
        foreach (var character in configData.playerConfig)
        {
            CreatePlayer(character.rowIndex, character.columnIndex, character.preferDirection, character.priority != 0);
        }

        UpdateBlockInitDuration(scaleInDuration, initDuration);
    }

    /// <summary>
    /// Staggers the block intro by priority. The lowest priority present gets no extra delay, and
    /// the nth present priority after it gets a random extra delay between
    /// durationScaleMin*scaleIn*n and durationScale*scaleIn*n. With scaleIn 0.4 and priorities 0, 1
    /// and 3 present, priority 0 gets nothing, priority 1 gets 0.1 to 0.2, and priority 3 gets 0.2
    /// to 0.4.
    /// </summary>
    private void UpdateBlockInitDuration(float scaleInDuration, float initDuration)
    {
        int normalCounter = 0;
        float maxDuration = 0;
        for (int i = 0; i <= maxPriority; i++)
        {
            // Absent priorities are skipped without advancing the counter, so gaps in priority
            // numbers do not add delay.
            if (!scaleInContainer.ContainsKey(i))
                continue;

            if (normalCounter == 0)
            {
                normalCounter++;
                continue;
            }

            float currentMaxDuration = 0;
            foreach (var item in scaleInContainer[i])
            {
                float timeMax = durationScale * scaleInDuration * normalCounter;
                float timeMin = durationScaleMin * scaleInDuration * normalCounter;
                float totalDuration = UnityEngine.Random.Range(timeMin, timeMax);
                // Each block draws its own delay, adds it to its own initDuration, and restarts
                // its init timer when one exists.
                item.initDuration += totalDuration;
                currentMaxDuration = Mathf.Max(currentMaxDuration, totalDuration);
                if (item.initState != null)
                {
                    item.initState.ResetTimerDuration(item.initDuration);
                }
            }
            maxDuration = Mathf.Max(currentMaxDuration, maxDuration);
            normalCounter++;
        }
        // The prepare phase covers the base delay, the largest extra delay and one scale-in; for
        // example 0.5 + 0.35 + 0.4 = 1.25. The prepare timer is reset to the same sum without the
        // scale-in, 0.85.
        GamePlayStateController.Instance.prepareDuration = initDuration + maxDuration + scaleInDuration;
        if (GamePlayStateController.Instance.prepareState != null)
        {
            GamePlayStateController.Instance.prepareState.ResetTimerDuration(initDuration + maxDuration);
        }
    }

    /// <summary>
    /// Cuts the character's queue back to its head block and searches again from there. It expects
    /// a non-empty queue, because the search peeks at the head.
    /// </summary>
    private void ForceSearchConnectedBlock(Queue<BlockItem> pendingBlocks, MainCharacter character)
    {
        if (pendingBlocks.Count > 0)
        {
            var currentBlock = pendingBlocks.Dequeue();
            pendingBlocks.Clear();
            pendingBlocks.Enqueue(currentBlock);
        }

        // pendingTargetPosition is passed as the owner transform, so its right axis sets the
        // starting direction of the walk.
        SearchConnectedBlocks(character, character.pendingTargetPosition, pendingBlocks);

        // The head block is excluded from the count of blocks left.
        character.remainBlockCount = pendingBlocks.Count - 1;
    }

    /// <summary>
    /// Walks from the queue head in a fixed starting direction, appending each connected block, and
    /// counts crossings. A crossing is a block with Direction.Both that is Connected once entered.
    /// The walk stops at a goal, a spike or another start point.
    /// </summary>
    private void SearchConnectedBlocks(Direction startDirection, Queue<BlockItem> blockQueue, ref int crossCount)
    {
        // Clears every cell's connection flags so that a previous search does not affect this one.
        for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
            {
                if (map[rowIndex, columnIndex])
                {
                    map[rowIndex, columnIndex].lastConnectDirection = Direction.None;
                    map[rowIndex, columnIndex].connectState = BlockItem.ConnectState.None;
                }
            }
        }

        // The queue is appended to, not cleared, so the caller's existing contents stay at the
        // front.
        BlockItem currentBlock = blockQueue.Peek();
        Direction queryResult = startDirection;
        BlockItem nextConnectedBlock = null;
        while (true)
        {
            BlockItem connectTargetPather = null;
            bool conflicted = false;
            if (currentBlock.terrainType == TerrainType.GoalZone)
                break;

            // The entry direction is passed by reference; the next block's exit direction then
            // becomes the query for the following step.
            nextConnectedBlock = currentBlock.GetNextConnectedBlock(ref queryResult, this, ref connectTargetPather, ref conflicted);
            if (nextConnectedBlock == null)
                break;
            if (conflicted)
                break;
            queryResult = nextConnectedBlock.GetExitDirection(queryResult);
            blockQueue.Enqueue(nextConnectedBlock);
            currentBlock = nextConnectedBlock;

            // The crossing is counted only after the move, once the block reports Connected.
            if (currentBlock.terrainDirection == Direction.Both && currentBlock.connectState == BlockItem.ConnectState.Connected)
            {
                crossCount++;
            }

            if (currentBlock.terrainType == TerrainType.GoalZone)
                break;
            if (currentBlock.terrainType == TerrainType.SpikeWeed)
                break;
            if (currentBlock.terrainType == TerrainType.StartPoint)
                break;
        }
    }

    /// <summary>
    /// Walks a character's path from its queue head, starting in the direction given by the owner's
    /// right axis. When the walk reaches a goal, it flags the connection, reveals hidden blocks and
    /// fades off-path blocks. It also refreshes hint markers for the whole grid.
    /// </summary>
    private void SearchConnectedBlocks(MainCharacter character, Transform owner, Queue<BlockItem> blockQueue)
    {
        for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
            {
                if (map[rowIndex, columnIndex])
                {
                    map[rowIndex, columnIndex].lastConnectDirection = Direction.None;
                    map[rowIndex, columnIndex].connectState = BlockItem.ConnectState.None;
                }
            }
        }

        BlockItem currentBlock = blockQueue.Peek();
        // A null owner starts the walk with Direction.None and a zero source vector.
        Direction queryResult = owner ? TransformForwardToDirection(owner.transform.right) : Direction.None;
        Vector3 sourceDir = owner ? owner.transform.right : Vector3.zero;
        BlockItem nextConnectedBlock = null;

        while (true)
        {
            BlockItem connectTargetPather = null;
            bool conflicted = false;
            if (currentBlock.terrainType == TerrainType.GoalZone)
                break;

            nextConnectedBlock = currentBlock.GetNextConnectedBlock(character, ref queryResult, this, ref sourceDir, ref connectTargetPather, ref conflicted);
            
            if (nextConnectedBlock == null)
                break;

            if (conflicted)
                break;

            queryResult = nextConnectedBlock.GetExitDirection(queryResult);
            blockQueue.Enqueue(nextConnectedBlock);
            currentBlock = nextConnectedBlock;

            if (currentBlock.terrainType == TerrainType.GoalZone)
                break;
            
            if (currentBlock.terrainType == TerrainType.StartPoint)
                break;
        }
        
        // Reaching a goal marks this character Done, hands the path to GamePlayStateController,
        // enables pre-goal movement on every character, and uncovers the hidden blocks on the
        // path.
        bool goalZoneConnected = false;
        if (currentBlock && currentBlock.terrainType == TerrainType.GoalZone)
        {
            character.pendingGoalZoneConnected = MainCharacter.GoalZoneConnectState.Done;
            goalZoneConnected = true;
        }

        if (goalZoneConnected)
        {
            GamePlayStateController.Instance.ConnectGoalZone(blockQueue);
            foreach (var characterItem in characterList)
            {
                characterItem.accelerationState.EnablePreGoalZoneMove(true);
            }

            foreach (var block in blockQueue)
            {
                if (!block.hiddenBlock)
                    continue;

                block.AddHiddenFlag(false);
            }
        }

        // Always true, because the walk starts from a peeked head block. Cells off the path, and
        // hidden cells still covered, lose their hints before path cells get theirs.
        if (blockQueue.Count > 0)
        {
            for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
                {
                    var tempBlock = map[rowIndex, columnIndex];
                    if (tempBlock == null)
                        continue;

                    // A hidden block whose hiddenView is active is still covered.
                    if (!blockQueue.Contains(tempBlock) || (tempBlock.hiddenBlock && tempBlock.hiddenView.gameObject.activeSelf))
                    {
                        DisableHint(tempBlock);
                    }

                }
            }
            foreach (var blockItem in blockQueue)
            {
                // On an unfinished path, hints stop at the first covered hidden block, and the
                // blocks after it get none.
                if (!goalZoneConnected && blockItem.hiddenBlock && blockItem.hiddenView.gameObject.activeSelf)
                    break;
                SetEnableHint(blockItem);
            }
        }
        // Once the goal is connected, every block not on this path fades out.
        if (goalZoneConnected)
        {
            for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
                {
                    var tempBlock = map[rowIndex, columnIndex];
                    if (tempBlock == null)
                        continue;

                    if (blockQueue.Contains(tempBlock))
                        continue;

                    tempBlock.FadeOut();
                }
            }
        }
    }

    /// <summary>
    /// Moves the index one cell in the swipe direction, clamped to the grid; Up lowers the row. It
    /// returns true when clamping leaves the index unchanged, for example row 0 swiped Up. An
    /// unknown direction leaves both indices as they were and returns false.
    /// </summary>
    private bool CalculateIndex(InputUtility.SwipeDirection direction, ref int row, ref int column)
    {
        int rowIndex = row;
        int columnIndex = column;
        bool invalidSwipe = false;
        switch (direction)
        {
            case InputUtility.SwipeDirection.Up:
                rowIndex = Math.Max(0, rowIndex -1);
                if (rowIndex == row)
                    invalidSwipe = true;
                break;
            case InputUtility.SwipeDirection.Down:
                rowIndex = Math.Min(mapRowCount -1, rowIndex + 1);
                if (rowIndex == row)
                    invalidSwipe = true;
                break;
            case InputUtility.SwipeDirection.Left:
                columnIndex = Math.Max(0, columnIndex -1);
                if (columnIndex == column)
                    invalidSwipe = true;
                break;
            case InputUtility.SwipeDirection.Right:
                columnIndex = Math.Min(mapColumnCount -1, columnIndex + 1);
                if (columnIndex == column)
                    invalidSwipe = true;
                break;
            default:
                break;
        }

        row = rowIndex;
        column = columnIndex;
        return invalidSwipe;
    }

    /// <summary>
    /// Appends the block at the cell to the character's queue, creating the dictionary and queue on
    /// first use. It does nothing when no map exists and logs when the cell is empty.
    /// </summary>
    private void RegisterCharacter(MainCharacter owner, int rowIndex, int columnIndex)
    {
        if (map == null)
            return;
        BlockItem block = map[rowIndex, columnIndex];
        if (block == null)
        {
            Debug.LogError("Block is NULL");
            return;
        }
        if (characterPathDictionary == null) {
            characterPathDictionary = new Dictionary<MainCharacter, Queue<BlockItem>>();
        }
        if (!characterPathDictionary.ContainsKey(owner))
        {
            characterPathDictionary.Add(owner, new Queue<BlockItem>());
        }

        characterPathDictionary[owner].Enqueue(block);
    }

    /// <summary>
    /// Uses Add, so the dictionary must already exist and must not yet hold this character, or Add
    /// throws.
    /// </summary>
    private void ResetPlayer(MainCharacter owner, int rowIndex, int columnIndex)
    {
        if (map == null) return;
        BlockItem block = map[rowIndex, columnIndex];
        if (block == null)
        {
            Debug.LogError("Block is NULL");
            return;
        }
        characterPathDictionary.Add(owner, new Queue<BlockItem>());
        characterPathDictionary[owner].Enqueue(block);
    }

    /// <summary>
    /// Removes the hint from every occupied cell of the grid.
    /// </summary>
    private void ResetHintState()
    {
        for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
            {
                BlockItem item = map[rowIndex, columnIndex];
                if (item == null)
                    continue;
                DisableHint(item);
            }
        }
    }

    /// <summary>
    /// Shows a path hint on a block, reusing the block's own marker when it has one and otherwise
    /// taking one from the pool or instantiating one. HalfConnect blocks show their last connection
    /// direction; others show their terrain direction. Start and goal blocks never get a hint.
    /// </summary>
    private void SetEnableHint(BlockItem item)
    {
        if (item.terrainType == TerrainType.StartPoint || item.terrainType == TerrainType.GoalZone)
            return;

        if (item.hintItem != null)
        {
            if (!item.hintItem.activeSelf)
            {
                item.hintItem.SetActive(true);
            }

            HintItem hint = item.hintItem.GetComponent<HintItem>();
            if (hint)
            {
                if (item.connectState == BlockItem.ConnectState.HalfConnect)
                {
                    hint.SetDirection(item.lastConnectDirection, true);
                }
                else
                {
                    hint.SetDirection(item.terrainDirection, true);
                }
            }

            // A reused marker keeps its position and is already listed in pathHintTargetList, so
            // only its direction is refreshed.
            return;
        }

        GameObject hintObj = null;
        if (hintInstanceContainer.Count > 0)
        {
            hintObj = hintInstanceContainer.Dequeue();
            hintObj.SetActive(true);
        }
        else
        {
            hintObj = Instantiate(hintPrefab);
        }

        // Pooled markers were detached by DisableHint, so the parent is set before the local
        // position to place the marker in map space.
        hintObj.transform.SetParent(mapRoot.transform);
        Vector3 originalPosition = CalculatePosition(item.rowIndex, item.columnIndex) + new Vector3(0, 0, LayerHint);
        hintObj.transform.localPosition = originalPosition;
        hintObj.transform.localScale = Vector3.one;
        hintObj.transform.localRotation = Quaternion.identity;
        item.hintItem = hintObj;

        HintItem hintItem = hintObj.GetComponent<HintItem>();
        if (hintItem)
        {
            if (item.connectState == BlockItem.ConnectState.HalfConnect)
            {
                hintItem.SetDirection(item.lastConnectDirection, true);
            }
            else
            {
                hintItem.SetDirection(item.terrainDirection, true);
            }
        }

        pathHintTargetList.Add(hintObj);
    }

    /// <summary>
    /// Shows one solution hint per cell, independent of any block. A cell already in the dictionary
    /// reuses its marker and shows Direction.Both, because a path that passes a cell twice crosses
    /// there.
    /// </summary>
    private void SetEnableHint(int rowIndex, int columnIndex, Direction direction)
    {
        GameObject hintObj = null;
        string key = string.Format("{0}_{1}", rowIndex, columnIndex);
        if (hintItemDictionary.ContainsKey(key))
        {
            hintObj = hintItemDictionary[key];
            direction = Direction.Both;
        }
        else if (hintInstanceContainer.Count > 0)
        {
            hintObj = hintInstanceContainer.Dequeue();
            hintItemDictionary.Add(key, hintObj);
            pathHintTargetList.Add(hintObj);
        }
        else
        {
            hintObj = Instantiate(hintPrefab);
            hintItemDictionary.Add(key, hintObj);
            pathHintTargetList.Add(hintObj);
        }

        hintObj.SetActive(true);
        hintObj.transform.SetParent(mapRoot.transform);
        Vector3 originalPosition = CalculatePosition(rowIndex, columnIndex) + new Vector3(0, 0, LayerHint);
        hintObj.transform.localPosition = originalPosition;
        hintObj.transform.localRotation = Quaternion.identity;
        hintObj.transform.localScale = Vector3.one;
        HintItem hintItem = hintObj.GetComponent<HintItem>();
        if (hintItem)
        {
            hintItem.SetDirection(direction, false);
        }
    }

    /// <summary>
    /// Centres the grid on mapRoot's origin, with row 0 at the top and column 0 at the left. With 6
    /// rows, halfRow is 3, so row 0 gets y = 3*2.1 - 1.05 = 5.25 and row 5 gets -5.25. With 5 rows,
    /// row 0 gets 4.2 and row 2 gets 0.
    /// </summary>
    private Vector3 CalculatePosition(int rowIndex, int columnIndex)
    {
        int halfRow = mapRowCount / 2;
        int halfColumn = mapColumnCount / 2;

        // Holds the remainder, so 0 means an even count, which needs the half-cell shift.
        int rowEven = mapRowCount % 2;
        int columnEven = mapColumnCount % 2;

        Vector3 position = Vector3.zero;
        if (rowEven == 0)
        {
            position.y = (halfRow - rowIndex) * BlockWidth - HalfBlockWidth;
        }
        else
        {
            position.y = (halfRow - rowIndex) * BlockWidth;
        }

        if (columnEven == 0)
        {
            position.x = -(halfColumn - columnIndex) * BlockWidth + HalfBlockWidth;
        }
        else
        {
            position.x = -(halfColumn - columnIndex) * BlockWidth;
        }

        // Design mode returns the centred position without the per-size offset.
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
            return position;

        if (mapColumnCount == 4)
        {
            position += Offset4th;
        }
        else if (mapColumnCount == 5)
        {
            position += Offset5th;
        }
        else if (mapColumnCount == 6)
        {
            position += Offset6th;
        }

        return position;
    }

    /// <summary>
    /// Detaches the block's marker, clears the marker's last direction, hides it, and returns it to
    /// the pool without adding duplicates. It also drops the marker from the active list. A block
    /// without a marker is left alone.
    /// </summary>
    public void DisableHint(BlockItem item)
    {
        if (item.hintItem == null)
            return;

        GameObject itemObject = item.hintItem;
        item.hintItem = null;
        itemObject.GetComponent<HintItem>().lastSetDirection = Direction.None;
        itemObject.SetActive(false);
        itemObject.transform.SetParent(null);
        if (!hintInstanceContainer.Contains(itemObject))
            hintInstanceContainer.Enqueue(itemObject);
        pathHintTargetList.Remove(itemObject);
    }

    /// <summary>
    /// The z of 1 puts blocks between hints (LayerHint) and background tiles, which CreateBgView
    /// places at 2.
    /// </summary>
    public Vector3 GetBlockPositionByIndex(int indexRow, int indexColumn)
    {
        return CalculatePosition(indexRow, indexColumn) + new Vector3(0, 0, 1);
    }

    /// <summary>
    /// Shows the authored solution from configData.pathNodes. Both end nodes are skipped, and each
    /// inner node gets the combined directions toward its previous and next node, so a bend shows
    /// both arms. With two or fewer nodes, the old hints are still cleared and EnableHint stays
    /// set, but nothing new is shown.
    /// </summary>
    public void HintCommand()
    {
        GamePlayStateController.Instance.EnableHint = true;
        ResetHintState();
        PathNode[] pathNodes = configData.pathNodes;
        if (pathNodes.Length <= 2)
            return;

        hintItemDictionary.Clear();
        for (int index = 1; index < pathNodes.Length - 1; index++)
        {
            PathNode prev = pathNodes[index - 1];
            PathNode current = pathNodes[index];
            PathNode next = pathNodes[index + 1];

            Direction targetFormPrev = DirectionUtility.GetDirection(current.rowIndex, prev.rowIndex, current.columIndex, prev.columIndex);
            Direction targetFormNext = DirectionUtility.GetDirection(current.rowIndex, next.rowIndex, current.columIndex, next.columIndex);
            Direction dir = (targetFormPrev | targetFormNext);
            SetEnableHint(current.rowIndex, current.columIndex, dir);
        }
    }

    /// <summary>
    /// Returns every active marker to the pool and then restores the per-block hints for blocks on
    /// any character's path. It does nothing in design mode or while no hint is enabled.
    /// </summary>
    public void DisableHintCommand()
    {
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
            return;

        if (!GamePlayStateController.Instance.EnableHint)
            return;

        GamePlayStateController.Instance.EnableHint = false;

        foreach (var item in pathHintTargetList)
        {
            item.GetComponent<HintItem>().lastSetDirection = Direction.None;
            item.SetActive(false);
            item.transform.SetParent(null);
            if (!hintInstanceContainer.Contains(item))
                hintInstanceContainer.Enqueue(item);
        }
        pathHintTargetList.Clear();

        // Each character's pass enables hints on its own path and removes them only from cells on
        // no character's path, so one character's pass does not undo another's.
        foreach (var path in characterPathDictionary)
        {
            Queue<BlockItem> container = path.Value;
            if (container.Count < 0)
                continue;

            for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
                {
                    BlockItem item = map[rowIndex, columnIndex];
                    if (item == null)
                        continue;
                    if (container.Contains(item))
                    {
                        SetEnableHint(item);
                    }
                    else if (!IsOnAnyCharacterPath(item))
                    {
                        DisableHint(item);
                    }
                }
            }
        }
    }

    

    /// <summary>
    /// Linear search through every character's queue.
    /// </summary>
    private bool IsOnAnyCharacterPath(BlockItem item)
    {
        foreach (var path in characterPathDictionary)
        {
            if (path.Value.Contains(item))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Spawns a character at a cell, makes that cell's block the head of its queue, and turns it to
    /// face preferDirection. characterList must already exist. The guider's Z rotation makes its
    /// right axis match TransformForwardToDirection: 90 degrees gives (0,1,0), which reads back as
    /// Forward.
    /// </summary>
    public GameObject CreatePlayer(int row, int column, Direction preferDirection, bool isElf)
    {
        GameObject playerObject = null;
        playerObject = Instantiate(playerPrefab);
        playerObject.transform.SetParent(mapRoot.transform);
        playerObject.transform.localScale = Vector3.one;
        Vector3 position = CalculatePosition(row, column);
        playerObject.transform.localPosition = position;
        MainCharacter character = playerObject.GetComponent<MainCharacter>();
        
        RegisterCharacter(character, row, column);
        characterList.Add(character);
        character.preferDirection = preferDirection;
        character.originalIndex = new IntIndexVector2 { rowIndex = row, columnIndex = column};

        switch (preferDirection)
        {
            case Direction.Right:
                character.characterModel.localRotation = Quaternion.identity;
                character.moveGuider.rotation = Quaternion.identity;
                break;
            case Direction.Left:
                character.characterModel.localRotation = Quaternion.Euler(0, 180f, 0);
                character.moveGuider.rotation = Quaternion.Euler(0, 0, 180f);
                break;
            case Direction.Forward:
                character.characterModel.localRotation = Quaternion.Euler(0, -90f, 0);
                character.moveGuider.rotation = Quaternion.Euler(0, 0, 90f);
                break;
            case Direction.Back:
                character.characterModel.localRotation = Quaternion.Euler(0, 90f, 0);
                character.moveGuider.rotation = Quaternion.Euler(0, 0, -90f);
                break;
        }
        
        return playerObject;
    }

    /// <summary>
    /// Places a collectible under the block at the cell at LayerCollect, stores the cell on its
    /// selector, and links it as the block's ownedCollect so that ResetMapData can reset it. It
    /// returns null when the cell has no block.
    /// </summary>
    public GameObject CreateCollectItem(int row, int column)
    {
        GameObject collectObject = null;

        if (map[row, column] == null)
            return null;

        var prefabToUse = collectPrefab;
        collectObject = Instantiate(prefabToUse);
        collectObject.transform.SetParent(map[row, column].transform);
        collectObject.transform.localPosition = new Vector3(0, 0, LayerCollect);
        collectObject.transform.localRotation = Quaternion.identity;
        collectObject.transform.localScale = Vector3.one;
        CollectItemSelector selector = collectObject.GetComponent<CollectItemSelector>();
        if (selector)
        {
            selector.rowIndex = row;
            selector.columnIndex = column;
        }

        if (map[row, column] != null)
            map[row, column].ownedCollect = collectObject.GetComponent<CollectItem>();

        return collectObject;
    }

    /// <summary>
    /// Same placement as CreateCollectItem, but the pitfall is not linked to the block's
    /// ownedCollect.
    /// </summary>
    public GameObject CreatePitfallItem(int row, int column)
    {
        GameObject collectObject = null;

        if (map[row, column] == null)
            return null;

        var prefabToUse = pitfallPrefab;
        collectObject = Instantiate(prefabToUse);
        collectObject.transform.SetParent(map[row, column].transform);
        collectObject.transform.localPosition = new Vector3(0, 0, LayerCollect);
        collectObject.transform.localRotation = Quaternion.identity;
        collectObject.transform.localScale = Vector3.one;
        CollectItemSelector selector = collectObject.GetComponent<CollectItemSelector>();
        if (selector)
        {
            selector.rowIndex = row;
            selector.columnIndex = column;
        }

        return collectObject;
    }

    /// <summary>
    /// Turns a config terrain type into a block. Rotate, Hidden and Pitfall variants are renamed to
    /// their Drag form and flagged, and any DragNone variant uses the DragNone prefab. The original
    /// type is kept for the sprite choice: DragNoneC uses the DragNone prefab with sprite 2.
    /// Enum.Parse throws if a renamed name is not a member.
    /// </summary>
    public GameObject CreateTerrianBlock(MapTerrainType type, int row, int column)
    {
        GameObject terrainObject = null;
        MapTerrainType originalType = type;
        bool enableRotate = false;
        bool hiddenBlock = false;
        bool pitfall = false;
        if (type.ToString().Contains("Rotate"))
        {
            enableRotate = true;
            type = (MapTerrainType)Enum.Parse(typeof(MapTerrainType), type.ToString().Replace("Rotate", "Drag"));
            
        }
        if (type.ToString().Contains("Hidden"))
        {
            hiddenBlock = true;
            type = (MapTerrainType)Enum.Parse(typeof(MapTerrainType), type.ToString().Replace("Hidden", "Drag"));
        }
        if (type.ToString().Contains("Pitfall"))
        {
            pitfall = true;
            type = (MapTerrainType)Enum.Parse(typeof(MapTerrainType), type.ToString().Replace("Pitfall", "Drag"));
        }
        if (type.ToString().StartsWith("DragNone"))
        {
            type = MapTerrainType.DragNone;
        }

        // When no type dictionary exists, the configs array is scanned; no matching entry leaves
        // terrainObject null, and the method returns null.
        if (terrainPrefabDictionary == null)
        {
            foreach (var config in configs)
            {
                if (config.type == type)
                {
                    terrainObject = config.prefab;
                    break;
                }
            }
        }
        else if (!terrainPrefabDictionary.TryGetValue(type, out terrainObject))
        {
            return null;
        }

        if (terrainObject == null)
        {
            return null;
        }

        // Create non-empty Terrian
        var prefabToUse = terrainObject;
        terrainObject = Instantiate(prefabToUse);
        terrainObject.transform.SetParent(mapRoot.transform);
        Vector3 position = CalculatePosition(row, column);
        // DragNone blocks use the row-layered z instead of CalculatePosition's 0, so lower rows
        // sit further toward negative z.
        if (type == MapTerrainType.DragNone)
        {
            position.z = LayerDragNone + LayerDragNoneOffset * (row + 1);
        }
        terrainObject.transform.localPosition = position;
        terrainObject.transform.localRotation = Quaternion.identity;
        terrainObject.transform.localScale = Vector3.one;
        BlockItem blockItem = terrainObject.GetComponent<BlockItem>();
        if (blockItem)
        {
            blockItem.rowIndex = row;
            blockItem.columnIndex = column;
            blockItem.mapTerrainType = originalType;
            blockItem.enableRotate = enableRotate;
            if (blockItem.rotateFlag)
            {
                blockItem.rotateFlag.SetActive(enableRotate);
            }
            // The hidden cover is applied from the local flag before the block's own hiddenBlock
            // field is set.
            blockItem.AddHiddenFlag(hiddenBlock);
            blockItem.hiddenBlock = hiddenBlock;
            blockItem.originalIndex = new IntIndexVector2 { rowIndex = row, columnIndex = column };
            switch (originalType)
            {
                case MapTerrainType.DragNone:
                    blockItem.InitSprite(0);
                    break;
                case MapTerrainType.DragNoneB:
                    blockItem.InitSprite(1);
                    break;
                case MapTerrainType.DragNoneC:
                    blockItem.InitSprite(2);
                    break;
                case MapTerrainType.DragNoneD:
                    blockItem.InitSprite(3);
                    break;
                case MapTerrainType.DragNoneE:
                    blockItem.InitSprite(4);
                    break;
            }
        }

        // Without a map, the block is placed in the scene but not registered in the grid.
        if (map != null)
        {
            map[row, column] = blockItem;
        }

        // A pitfall adds a spike item and turns the block into SpikeWeed, which ends the
        // fixed-direction path walk.
        if (pitfall)
        {
            CreatePitfallItem(row, column);
            blockItem.terrainType = TerrainType.SpikeWeed;
        }

        return terrainObject;
    }

    /// <summary>
    /// Advances a character one block along its queue, searching first when only the head is left.
    /// It returns Direction.None when there is nowhere to go. Otherwise it dequeues the current
    /// block, fills the pending positions from the guider's facing, and returns the turn made on
    /// the next block.
    /// </summary>
    public Direction CheckCharacterMoveDirection(MainCharacter character, ref int remainBlockCount)
    {
        Queue<BlockItem> path = characterPathDictionary[character];
        if (path.Count == 1)
        {
            SearchConnectedBlocks(character, character.moveGuider.transform, path);
        }
        // Taken before the dequeue: the blocks left after the next one. For a queue of [A, B, C]
        // it is 1, and a single block gives -1.
        remainBlockCount = path.Count - 2;

        if (path.Count <= 1)
        {
            character.nextBlock = path.Count == 1 ? path.Peek() : null;
            return Direction.None;
        }

        var moveTarget = character.moveGuider.transform;
        var currentBlock = path.Dequeue();
        character.nextBlock = path.Peek();
        character.pendingCurrentPosition = currentBlock.GetPositionByGlobalDirection(TransformForwardToDirection(moveTarget.right));
        Direction dir = TransformForwardToDirection(moveTarget.right);
        character.pendingTargetPosition = character.nextBlock.GetPositionByGlobalDirection(dir);
        character.pendingStartPosition = character.nextBlock.GetStartPosition(dir);
        if (character.nextBlock.endPoint == null)
            return Direction.Forward;

        // The next block's end point is compared with the guider's down axis: a positive dot
        // product turns Right, and zero or negative turns Left; a block with no end point goes
        // Forward.
        if (Vector3.Dot(character.nextBlock.endPoint.right, -moveTarget.up) > 0)
        {
            return Direction.Right;
        }
        else
        {
            return Direction.Left;
        }
    }

    /// <summary>
    /// Moves a block one cell for a swipe, refusing moves off the grid, onto an occupied cell, or
    /// to a cell the tutorial does not expect. On success it updates the grid and the block's
    /// indices and calls OnBlockMoved with the old cell. It then animates the drag, records the
    /// step, counts a move outside design mode, and clears hints.
    /// </summary>
    public bool MoveBlockItem(InputUtility.SwipeDirection direction, BlockItem moveTarget)
    {
        if (enableDebug)
        {
            Debug.Log("Move item to direction: " + direction);
        }

        int rowIndex = moveTarget.rowIndex;
        int columnIndex = moveTarget.columnIndex;

        // These hold the block's starting cell, which is used for OnBlockMoved and the record's
        // start.
        int targetRow = rowIndex;
        int targetColumn = columnIndex;
        bool invalidSwipe = CalculateIndex(direction, ref rowIndex, ref columnIndex);

        if (invalidSwipe)
            return false;

        if (map[rowIndex, columnIndex] != null)
            return false;

        // A tutorial block may only go to the cell TutorialManager expects, until the tutorial is
        // complete.
        if (moveTarget.tutorialMode && !TutorialManager.Instance.CheckTargetMatch(rowIndex, columnIndex, moveTarget) && !TutorialManager.Instance.CheckTutorialHadCompleted())
        {
            return false;
        }
        if (moveTarget.hintItem && moveTarget.hintItem.activeSelf)
        {
            moveTarget.hintItem.SetActive(false);
        }
        // The old slot is cleared through the block's old indices before they are overwritten.
        map[moveTarget.rowIndex, moveTarget.columnIndex] = null;
        map[rowIndex, columnIndex] = moveTarget;
        moveTarget.rowIndex = rowIndex;
        moveTarget.columnIndex = columnIndex;

        // A single shared trail is reparented onto whichever block moved last.
        if (dragTrail)
        {
            moveTarget.dragTrail = dragTrail;
            dragTrail.transform.SetParent(moveTarget.transform);
            moveTarget.dragTrail.transform.localPosition = new Vector3(0, 0, 0.1f);
            var dragTrailController = dragTrail.GetComponent<BlockMoveParticleController>();
            ParticleSystemPlayHelper.PlayFx(dragTrail, true);
            if (dragTrailController)
            {
                dragTrailController.Init();
            }
        }

        if (OnBlockMoved != null)
        {
            OnBlockMoved(targetRow, targetColumn, moveTarget);
        }
        moveTarget.DoBlockDrag(GetBlockPositionByIndex(rowIndex, columnIndex));

        var record = new StepRecord();
        record.start = new IntIndexVector2{ rowIndex = targetRow, columnIndex = targetColumn};
        record.target = new IntIndexVector2{rowIndex = moveTarget.rowIndex, columnIndex = moveTarget.columnIndex};
        stepsRecords.Push(record);
        if (GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.DesignMode)
            InGameGameData.Instance.MoveStepForward();
        GamePlayStateController.Instance.DisableHint.Execute();
        DisableHint(moveTarget);
        return true;
    }

    /// <summary>
    /// Moves a block without checks, recording or step counting; it replaces whatever reference the
    /// target cell held.
    /// </summary>
    public void DirectMoveBlock(int row, int column, BlockItem moveTarget)
    {
        int targetRow = moveTarget.rowIndex;
        int targetColumn = moveTarget.columnIndex;
        map[moveTarget.rowIndex, moveTarget.columnIndex] = null;
        map[row, column] = moveTarget;
        moveTarget.rowIndex = row;
        moveTarget.columnIndex = column;
        if (OnBlockMoved != null)
        {
            OnBlockMoved(targetRow, targetColumn, moveTarget);
        }

        moveTarget.DoBlockDrag(GetBlockPositionByIndex(row, column));
    }

    /// <summary>
    /// A rotation is stored with start and target on the same cell and isRotate set; unlike a move,
    /// it does not count a step here.
    /// </summary>
    public void PushRotateRecord(int row, int column)
    {
        if (OnRotateBlock != null)
        {
            OnRotateBlock(row, column);
        }
        var record = new StepRecord();
        record.start = new IntIndexVector2 { rowIndex = row, columnIndex = column };
        record.target = new IntIndexVector2 { rowIndex = row, columnIndex = column };
        record.isRotate = true;
        stepsRecords.Push(record);
    }

    /// <summary>
    /// Peek throws on an empty stack, so callers need CanUndo first; the record is popped only when
    /// Undo succeeds, so a refused undo can be retried.
    /// </summary>
    public void UndoCommand()
    {
        if(GameAudioManager.GetInstance())
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        StepRecord record = stepsRecords.Peek();
        if (Undo(record))
        {
            stepsRecords.Pop();
        }
    }

    public bool CanUndo()
    {
        var gamePlayController = GamePlayStateController.Instance;
        return stepsRecords.Count > 0 && gamePlayController.CheckIsNormalState() && !gamePlayController.isUsingStepItem;
    }

    /// <summary>
    /// Reverses one record, using the block now in the target cell, which must exist. It returns
    /// false and changes nothing when the block refuses undo. Otherwise it takes back a step
    /// outside design mode, then either reverse-rotates the block or moves it back to the start
    /// cell, and clears hints.
    /// </summary>
    public bool Undo(StepRecord record)
    {
        BlockItem targetItem = map[record.target.rowIndex, record.target.columnIndex];
        if (!targetItem.CanUndo())
            return false;
        if (GamePlayStateController.Instance.gameMode != GamePlayStateController.GameMode.DesignMode)
            InGameGameData.Instance.UndoStep();

        if (record.isRotate)
        {
            var rotateTarget =  map[record.target.rowIndex, record.target.columnIndex];
            rotateTarget.DoReverseRotate();
            GamePlayStateController.Instance.DisableHint.Execute();
            DisableHint(rotateTarget);
            return true;
        }

        BlockItem moveTarget = map[record.target.rowIndex, record.target.columnIndex];
        // The block's own indices equal the record's target cell here, so this clears the target
        // slot.
        map[moveTarget.rowIndex, moveTarget.columnIndex] = null;
        map[record.start.rowIndex, record.start.columnIndex] = moveTarget;
        moveTarget.rowIndex = record.start.rowIndex;
        moveTarget.columnIndex = record.start.columnIndex;
        moveTarget.DoBlockDrag(GetBlockPositionByIndex(record.start.rowIndex, record.start.columnIndex));
        GamePlayStateController.Instance.DisableHint.Execute();
        DisableHint(moveTarget);
        return true;
    }

    /// <summary>
    /// Puts every character into idle on its head block first; only then is each path searched, so
    /// no search runs before every character is idle.
    /// </summary>
    public void StartPathFinding()
    {
        foreach (var character in characterPathDictionary)
        {
            character.Key.ChangeToIdleState(character.Value.Peek());
        }
        
        foreach (var character in characterList)
        {
            var path = characterPathDictionary[character];
            SearchConnectedBlocks(character, character.moveGuider.transform, path);
            // The head block is excluded from the count of blocks left.
            character.remainBlockCount = path.Count - 1;
        }
    }

    /// <summary>
    /// Safe before any level loads, because it returns while characterList is unset.
    /// </summary>
    public void UpdateCharacterBezier()
    {
        if (characterList == null)
            return;
        foreach (var character in characterList)
        {
            character.UpdateBezierHandles();
        }
    }

    /// <summary>
    /// LoadMapConfig passes the row count and CreateMapView passes the larger dimension; 5 and 6
    /// shrink the root, and other sizes keep scale 1.
    /// </summary>
    public void SetMapScale(int index)
    {
        Camera cam = GetComponentInChildren<Camera>();
        if (index == 5)
        {
            mapRoot.transform.localScale = Scale5th;
        }
        else if (index == 6)
        {
            mapRoot.transform.localScale = Scale6th;
        }
        else
        {
            mapRoot.transform.localScale = Scale4th;
        }
    }

    /// <summary>
    /// Clears undo history and paths, empties the grid, and returns every spawned block to its
    /// original cell with its collectible, state and rotation reset and its hint removed. It then
    /// puts each character back on its start cell with its first facing, registers its start block
    /// again, resets it, and restarts the prepare phase.
    /// </summary>
    public void ResetMapData()
    {
        stepsRecords.Clear();
        characterPathDictionary.Clear();

        for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
            {
                map[rowIndex, columnIndex] = null;
            }
        }

        foreach (var blockObject in instanceContainer)
        {
            if (blockObject == null)
                continue;
            var item = blockObject.GetComponent<BlockItem>();
            if (item == null) continue;
            int columnIndex = item.originalIndex.columnIndex;
            int rowIndex = item.originalIndex.rowIndex;
            // Blocks return at z 1, as in GetBlockPositionByIndex, except that DragNone variants
            // get their row-layered z again.
            Vector3 position = CalculatePosition(rowIndex, columnIndex) + new Vector3(0, 0, 1);
            if (item.mapTerrainType.ToString().StartsWith("DragNone"))
            {
                position.z = LayerDragNone + LayerDragNoneOffset * (rowIndex + 1);
            }
            blockObject.transform.localPosition = position;
            blockObject.transform.localRotation = Quaternion.identity;
            blockObject.transform.localScale = Vector3.one;
            item.rowIndex = rowIndex;
            item.columnIndex = columnIndex;
            if (map != null)
            {
                map[rowIndex, columnIndex] = item;
            }
            if (item.ownedCollect)
            {
                item.ownedCollect.ResetItem();
            }
            if (item != null)
            {
                item.ResetItem();
                if (item.enableRotate)
                {
                    item.ResetRotate();
                }
            }
            DisableHint(item);
        }

        foreach (var character in characterList)
        {
            character.transform.localPosition = CalculatePosition(character.originalIndex.rowIndex, character.originalIndex.columnIndex);
            RegisterCharacter(character, character.originalIndex.rowIndex, character.originalIndex.columnIndex);
            switch (character.preferDirection)
            {
                case Direction.Right:
                    character.characterModel.localRotation = Quaternion.identity;
                    character.moveGuider.rotation = Quaternion.identity;
                    break;
                case Direction.Left:
                    character.characterModel.localRotation = Quaternion.Euler(0, 180f, 0);
                    character.moveGuider.rotation = Quaternion.Euler(0, 0, 180f);
                    break;
                case Direction.Forward:
                    character.characterModel.localRotation = Quaternion.Euler(0, -90f, 0);
                    character.moveGuider.rotation = Quaternion.Euler(0, 0, 90f);
                    break;
                case Direction.Back:
                    character.characterModel.localRotation = Quaternion.Euler(0, 90f, 0);
                    character.moveGuider.rotation = Quaternion.Euler(0, 0, -90f);
                    break;
            }
            
            // Character Reset case
            character.ResetCharacter();
        }
        GamePlayStateController.Instance.PrepareGame();
    }

    /// <summary>
    /// Finds a path for the editor. Every start point is queued and the last goal found is
    /// remembered. The four directions are tried in order, and the first walk that adds a block is
    /// used; the goal is appended if the walk stopped elsewhere. The nodes are written goal end
    /// first, and crossCount is set only when a walk succeeds.
    /// </summary>
    public void CalculatePath(List<PathNode> pathContainer, ref int crossCount)
    {
        var directions = new List<Direction> {
            Direction.Left, Direction.Forward, Direction.Right, Direction.Back
        };

        var queue = new Queue<BlockItem>();

        BlockItem startPointBlockItem = null;
        BlockItem goalZoneItem = null;
        for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
            {
                if (map[rowIndex, columnIndex] != null && map[rowIndex, columnIndex].terrainType == TerrainType.StartPoint)
                {
                    queue.Enqueue(map[rowIndex, columnIndex]);
                }
                else if (map[rowIndex, columnIndex] != null && map[rowIndex, columnIndex].terrainType == TerrainType.GoalZone)
                {
                    goalZoneItem = map[rowIndex, columnIndex];
                }
            }
        }

        foreach (var direction in directions)
        {
            int totalCross = 0;
            SearchConnectedBlocks(direction, queue, ref totalCross);
            BlockItem[] list = queue.ToArray();
            // A walk that added nothing resets the queue to its first block, the first start point
            // found, before the next direction is tried; at least one start point is needed.
            if (queue.Count < 2)
            {
                queue.Clear();
                queue.Enqueue(list[0]);
            }
            else
            {
                // If no direction adds a block, the queue ends with only the start and a single
                // node is written.
                BlockItem endBlock = list[list.Length - 1];
                if (endBlock.terrainType != TerrainType.GoalZone)
                {
                    queue.Enqueue(goalZoneItem);
                }
                crossCount = totalCross;
                break;
            }
        }

        BlockItem[] result = queue.ToArray();
        // Written in reverse: a queue of [S, B1, B2, G] becomes nodes G, B2, B1, S.
        for (int index = result.Length - 1; index >= 0; index--)
        {
            BlockItem item = result[index];
            PathNode node = new PathNode();
            node.rowIndex = item.rowIndex;
            node.columIndex = item.columnIndex;
            pathContainer.Add(node);
        }
    }

    /// <summary>
    /// Builds the board for design mode from a given config, after destroying the tracked objects
    /// of any previous build. It creates background tiles, which are tracked, and scales by the
    /// larger dimension. Each configured cell gets a block whose start and goal facings come from
    /// the arguments, plus optional tracked collectibles. Characters are not created.
    /// </summary>
    public void CreateMapView(MapConfigItemJson configData, Direction startPoint, Direction goalZone, bool enableCollect = true)
    {
        foreach (var instance in instanceContainer)
        {
            Destroy(instance);
        }
        
        mapRowCount = configData.rowCount;
        mapColumnCount = configData.columnCount;
        map = new BlockItem[mapRowCount, mapColumnCount];
        int rowStartIndex = mapRowCount / 2;
        int columnStartIndex = mapColumnCount / 2;
        CreateBgView();

        SetMapScale(Math.Max(mapRowCount, mapColumnCount));
        for (int i = 0; i < configData.mapConfig.Length; i++)
        {
            int rowIndex = i / mapColumnCount;
            int columnIndex = i % mapColumnCount;
            // A None cell is skipped unless it holds a collectible.
            if (configData.mapConfig[i].layerTerrian == MapTerrainType.None && !configData.mapConfig[i].containsCollect)
                continue;
            var terrainObject = CreateTerrianBlock(configData.mapConfig[i].layerTerrian, rowIndex, columnIndex);
            StartGoalBlock startGoalBlock = terrainObject ? terrainObject.GetComponent<StartGoalBlock>() : null;
            if (startGoalBlock && startGoalBlock.terrainType == TerrainType.StartPoint)
            {
                startGoalBlock.InitDirection(startPoint);
            }
            else if (startGoalBlock && startGoalBlock.terrainType == TerrainType.GoalZone)
            {
                startGoalBlock.InitDirection(goalZone);
            }
            var item = terrainObject ? terrainObject.GetComponent<BlockItem>() : null;
            if (item && configData.mapConfig[i].rotateCount > 0) 
                item.DoRotate(configData.mapConfig[i].rotateCount);
            if (terrainObject)
            {
                instanceContainer.Add(terrainObject);
            }
            
            if (enableCollect && configData.mapConfig[i].containsCollect)
            {
                var collect = CreateCollectItem(rowIndex, columnIndex);
                instanceContainer.Add(collect);
            }
        }
    }

    /// <summary>
    /// Places one background tile per cell at z 2 and stores the cell on its BlockSelector, which
    /// the prefab must have. The tiles are tracked only when pushIntoContainer is true.
    /// </summary>
    private void CreateBgView(bool pushIntoContainer = true)
    {
        int rowStartIndex = mapRowCount / 2;
        int columnStartIndex = mapColumnCount / 2;

        for (int rowIndex = 0; rowIndex < mapRowCount; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < mapColumnCount; columnIndex++)
            {
                GameObject bgItem = Instantiate(bgPrefab);
                bgItem.transform.SetParent(mapRoot.transform);
                Vector3 position = CalculatePosition(rowIndex, columnIndex) + new Vector3(0, 0, 2);
                bgItem.transform.localPosition = position;
                bgItem.transform.localRotation = Quaternion.identity;
                bgItem.transform.localScale = Vector3.one;
                BlockSelector selector = bgItem.GetComponent<BlockSelector>();
                selector.rowIndex = rowIndex;
                selector.columnIndex = columnIndex;
                if (pushIntoContainer)
                {
                    instanceContainer.Add(bgItem);
                }
            }
        }
    }

    /// <summary>
    /// Clears every character's goal state before re-searching any path, so a Done flag set by one
    /// search is not reset by a later character's turn. Design mode skips this.
    /// </summary>
    public void ForceUpdateAllPath()
    {
        if (GamePlayStateController.Instance.gameMode == GamePlayStateController.GameMode.DesignMode)
            return;

        foreach (var path in characterPathDictionary)
        {
            path.Key.pendingGoalZoneConnected = MainCharacter.GoalZoneConnectState.None;
        }
        foreach (var path in characterPathDictionary)
        {
            ForceSearchConnectedBlock(path.Value, path.Key);
        }
    }

    /// <summary>
    /// Maps an axis to a grid direction, checking x before y, each against ±1 with a 0.1 tolerance.
    /// A diagonal such as (0.7, 0.7, 0) fits none, so the vector is logged and None is returned.
    /// </summary>
    public static Direction TransformForwardToDirection(Vector3 forward)
    {
        if (MathUtility.Approximately(forward.x, 1f, 0.1f))
        {
            return Direction.Right;
        }
        else if (MathUtility.Approximately(forward.x, -1f, 0.1f))
        {
            return Direction.Left;
        }
        else if (MathUtility.Approximately(forward.y, -1f, 0.1f))
        {
            return Direction.Back;
        }
        else if (MathUtility.Approximately(forward.y, 1f, 0.1f))
        {
            return Direction.Forward;
        }
        Debug.Log(forward);
        return Direction.None;
    }
}
