/*
 * Holds the live in-level counters for stars, steps and collected fragments, plus the
 * GameDataSourceModel bound as "GameDataSource". Awake fills the data source from the global one
 * outside tutorial mode and saves a clone as the baseline. Each Refresh restores that baseline and
 * reapplies the registered IDataModifier list in order, so modifiers never stack on
 * already-modified data. Collecting, stepping forward and undoing update the counters and push
 * them to TaskViewModel, and ResetData zeroes them and reloads the collect item controller.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using Gravity.Platform;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InGameGameData : BindableMonoBehaviour
{
    private const string BindName = "GameData";
    private const string DataSourceBindName = "GameDataSource";

    public static readonly int MaxStarCount = 3;
    public bool tutorialMode;
    public GameDataSourceModel dataSource;

    int starCount;
    int stepCount;

    private static InGameGameData instance;

    internal int fragmentItemCount = 0;

    /// <summary>
    /// Every real change, including an undo or a reset from a nonzero value, adds one to the
    /// gameplay OperationCount.
    /// </summary>
    public int StepCount
    {
        get { return stepCount; }
        set
        {
            if (SetProperty(ref stepCount, value))
            {
                GamePlayStateController.Instance.OperationCount++;
            }
        }
    }
    /// <summary>
    /// Values above MaxStarCount are dropped silently, so StarCount++ at 3 leaves 3. Lower values
    /// are not checked.
    /// </summary>
    public int StarCount
    {
        get { return starCount; }
        set
        {
            if (value > MaxStarCount)
                return;

            SetProperty(ref starCount, value);
        }
    }

    public bool UseExternal
    {
        get { return !tutorialMode; }
    }

    public static InGameGameData Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<InGameGameData>();
            }

            return instance;
        }
    }

    private List<IDataModifier> modifierList;
    
    /// <summary>
    /// The data is loaded before SaveData, so the baseline clone is the copied global data. In
    /// tutorial mode it is the data source as it stood before Awake.
    /// </summary>
    void Awake()
    {
        BindingManager manager = BindingManager.Instance;
        if (manager != null)
        {
            manager.AddSource(this, BindName);
            manager.AddSource(dataSource, DataSourceBindName);
        }

        modifierList = new List<IDataModifier>();

        LoadExternalData();
        SaveData();
    }
    void OnDestroy()
    {
        BindingManager manager = BindingManager.Instance;
        if (manager != null)
        {
            manager.RemoveSource(this);
            manager.RemoveSource(dataSource);
        }
    }
    void OnDisable()
    {
        instance = null;
    }

    void LoadExternalData()
    {
        if (!UseExternal)
            return;
        dataSource.inGamePlay = true;
        dataSource.CopyClone(GlobalManager.Instance.dataSource);
    }
    /// <summary>
    /// Restores the baseline saved by SaveData, unlike LoadExternalData, which copies from the
    /// global source.
    /// </summary>
    void LoadData()
    {
        dataSource.inGamePlay = true;
        dataSource.CopyClone(clonedDataSource);
    }
    void SaveData()
    {
        clonedDataSource = dataSource.Clone();
    }

    private GameDataSourceModel clonedDataSource;

    /// <summary>
    /// A duplicate modifier is not added twice, but Refresh still runs, rebuilding the data from
    /// the baseline.
    /// </summary>
    public void AddModifier(IDataModifier modifier)
    {
        if (!modifierList.Contains(modifier))
        {
            modifierList.Add(modifier);
        }
        Refresh();
    }
    public void RemoveModifier(IDataModifier modifier)
    {
        if (modifierList.Contains(modifier))
        {
            modifierList.Remove(modifier);
        }
        Refresh();
    }

    public void Refresh()
    {
        LoadData();
        foreach (IDataModifier item in modifierList)
        {
            item.Modify(dataSource);
        }
    }

    /// <summary>
    /// The online-refresh flag is true only when this play's fragment count beats the level's best
    /// recorded count; with a best of 2, the third item gives 3 &gt; 2, so it is true. Outside
    /// tutorial mode, levels whose task is not CollectCount only notify the star fly controller and
    /// leave StarCount alone. Otherwise a star is added and reported.
    /// </summary>
    public void OnCollectItem()
    { 
        fragmentItemCount++;

        bool checkIsRefreshOnLine = true;
        if (Instance.UseExternal)
        {
            KPIType type = GameStateManager.Instance.SelectedLevelNode.NestLevelData.TaskType;
            int prevCount = GameStateManager.Instance.SelectedLevelNode.NestLevelStateMsg.BestCollectItemCount;
            if (prevCount < fragmentItemCount)
            {
                checkIsRefreshOnLine = true;
            }
            else
            {
                checkIsRefreshOnLine = false;
            }

            if (type != KPIType.CollectCount)
            {

                if (StarFlyController.Instance != null && checkIsRefreshOnLine)
                {
                    StarFlyController.Instance.OnCollectItemInStepLevel();
                }
                return;
            }
        }

        StarCount++;
        TaskViewModel.Instance.UpdateData(StarCount, KPIType.CollectCount);
        if (StarFlyController.Instance != null)
        {
            StarFlyController.Instance.OnCollectItem(StarCount, checkIsRefreshOnLine);
        }
    }

    public void MoveStepForward()
    {
        StepCount++;
        TaskViewModel.Instance.UpdateData(StepCount, KPIType.StepCount);
    }
    public void UndoStep()
    {
        StepCount--;
        TaskViewModel.Instance.UpdateData(StepCount, KPIType.StepCount);
    }

    /// <summary>
    /// Zeroing StepCount from a nonzero value also counts as an operation through its setter.
    /// </summary>
    public void ResetData()
    {
        StarCount = 0;
        StepCount = 0;
        fragmentItemCount = 0;

        TaskViewModel.Instance.UpdateData(0, KPIType.StepCount);
        TaskViewModel.Instance.UpdateData(0, KPIType.CollectCount);

        InGameCollectItemController.Instance.LoadData();
    }
}
