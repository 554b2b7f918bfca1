/*
 * Holds the in-level task (KPI) state and exposes it to the UI through the bindable source
 * "TaskViewModel". Awake builds one catalog model per configured KPI, plus up to three star models
 * whose targets come from the selected level's star or best-step values. Gameplay reports values
 * through UpdateData, UpdateDataWithMax and AddData. These pass the value to every active model
 * registered under that KPI type and, for step counting, keep the remaining-steps label and
 * RemainSteps current. The static Instance gives other code access to the live object.
 */
using Gravity.DataBinding;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Gravity.DOB;
using System.Text;

public class TaskViewModel : BindableMonoBehaviour {
    public readonly string ViewModelBindName = "TaskViewModel";
    public float successViewDuration = 2;

    public KPIType[] taskID = { KPIType.CollectCount };
    public int[] taskValueData = { 1, 2, 3 };
    public float[] taskValue = { 1, 10, 20 };

    private ObservableList<GameTaskModel> taskList;
    public List<GameTaskModel> taskModelList;
    /// <summary>
    /// One model per KPI config, built in LoadTaskData. Gameplay calls reach these models only when
    /// enableDebug is set, and ResetAllTaskData resets them.
    /// </summary>
    internal Dictionary<KPIType, GameTaskModel> taskModelDictionary;
    /// <summary>
    /// Written through Instance during loading and then set to the signed remainder by UpdateData,
    /// so it can go negative.
    /// </summary>
    internal int RemainSteps;
    private static TaskViewModel instance;
    /// <summary>
    /// Active models for the current level, keyed by KPI type. Models added in LoadTaskData appear
    /// in star order, so index 0 is the first-star model.
    /// </summary>
    private Dictionary<KPIType, List<GameTaskModel>> currentTaskModelContainer;
    private bool disableTaskView;
    public bool enableDebug;
    private BooleanEvent panelOpenEvent = new BooleanEvent();
    private bool panelOpened;
    private int targetValue;
    private bool enableStarView;
    private BooleanEvent stepChangedEvent = new BooleanEvent();
    private string targetValueRemain;


    public string TargetValueRemain {
        get { return targetValueRemain; }
        set { SetProperty(ref targetValueRemain, value); }
    }

    public bool EnableStarView {
        get { return enableStarView; }
        set { SetProperty(ref enableStarView, value); }
    }

    public int TargetValue {
        get { return targetValue; }
        set {
            // TargetValueDesc is computed from targetValue, so a change has to raise that
            // property's notification separately.
            if (SetProperty(ref targetValue, value)) {
                NotifyPropertyChanged("TargetValueDesc");
            }
        }
    }

    public string TargetValueDesc {
        get
        {
            // taskList[0] is the first model added, i.e. the first-star model. An empty list, or
            // any other KPI outside endless levels, shows "- -".
            if (taskList.Count > 0 && taskList[0].dataType == KPIType.StepCount)
            {
                return targetValue.ToString();
            }
            else if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                return targetValue.ToString(); 
            }
            return "- -";
        }
    }

    public bool DisableTaskView {
        get { return disableTaskView; }
        set { SetProperty(ref disableTaskView, value); }
    }

    public BooleanEvent StepChangedEvent {
        get { return stepChangedEvent; }
        set { SetProperty(ref stepChangedEvent, value); }
    }

    public ObservableList<GameTaskModel> TaskList {
        get { return taskList; }
        set { SetProperty(ref taskList, value); }
    }

    public static TaskViewModel Instance {
        get {
            // Falls back to a scene search when the cached reference is unset, e.g. after
            // OnDisable has cleared it.
            if (!instance) {
                instance = FindObjectOfType<TaskViewModel>();
                if (!instance) {

                }
            }

            return instance;
        }
    }

    private void Awake() {
        // Set before loading because LoadTaskData and LoadTestData write RemainSteps through
        // Instance.
        instance = this;
        taskModelDictionary = new Dictionary<KPIType, GameTaskModel>();
        currentTaskModelContainer = new Dictionary<KPIType, List<GameTaskModel>>();
        TaskList = new ObservableList<GameTaskModel>();

        // LoadTaskData works only with external data, and LoadTestData only without it and outside
        // level test, so at most one of them fills the state.
        LoadTaskData();
        LoadTestData();

        foreach (var item in TaskList) {
            // Subscribed after loading so every model in TaskList follows language changes;
            // OnDestroy removes the same handlers.
            Localization.Instance.LanguageChanged += item.OnLocalize;

        }
    }

    private void OnDisable() {
        instance = null;
    }

    private void Start() {
        BindingManager manager = BindingManager.Instance;
        manager.AddSource(this, ViewModelBindName);
    }

    private void OnDestroy() {
        BindingManager manager = BindingManager.Instance;
        if (manager != null) {
            manager.RemoveSource(this);
        }

        currentTaskModelContainer.Clear();

        foreach (var item in TaskList) {
            Localization.Instance.LanguageChanged -= item.OnLocalize;
        }
    }

    private void LoadTestData() {
        if (InGameGameData.Instance.UseExternal || MapManager.Instance.enableLevelTest) {
            return;
        }

        // Without external data the level starts with empty task state, an unlimited
        // remaining-steps label and zero remaining steps.
        taskModelDictionary = new Dictionary<KPIType, GameTaskModel>();
        currentTaskModelContainer = new Dictionary<KPIType, List<GameTaskModel>>();

        TargetValueRemain = "∞";
        Instance.RemainSteps = 0;
    }

    private void LoadTaskData() {
        if (!InGameGameData.Instance.UseExternal) {
            return;
        }

        GameDataSet dataSet = GameDataSet.Instance;
        taskModelDictionary = new Dictionary<KPIType, GameTaskModel>();
        currentTaskModelContainer = new Dictionary<KPIType, List<GameTaskModel>>();

        foreach (KeyValuePair<KPIType, KPIConfig> pair in dataSet.kpiConfigDictionary) {
            GameTaskModel model = new GameTaskModel(pair.Value, 1);
            taskModelDictionary.Add(pair.Key, model);
            model.dataType = pair.Key;
            // taskModelList is the inspector-assigned list, so it must already exist. Catalog
            // models get 1 as the second constructor argument, where star models get their target.
            taskModelList.Add(model);
        }
        // 需要获取当前关卡配置的KPI类型
        LevelNodeInfo selectNode = GameStateManager.Instance.SelectedLevelNode;
        // With no selected node, no nested level data or no task type, only the catalog models
        // exist and the task view is hidden.
        if (selectNode == null || 
            selectNode.NestLevelData == null || 
            selectNode.NestLevelData.TaskType == KPIType.None) {
            // 关闭显示任务进度条
            DisableTaskView = true;
            return;
        }

        EnableStarView = selectNode.NestLevelData.TaskType == KPIType.CollectCount;

        // 1,2,3为TaskData顺序,1为第一星，以此类推
        // 1
        LevelData ldata = selectNode.NestLevelData;
        // The same KPI config is looked up for each of the three star blocks, so all three star
        // models share one config and differ only in target.
        var kpiConfig = GameDataSet.Instance.GetKPIConfig(ldata?.TaskType??KPIType.None);
        if (kpiConfig != null && ldata != null) {
            GameTaskModel model;
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                // Endless levels use the best-step target for every star; other levels use that
                // star's own target. Both add the carried-over RemainSteps, e.g. a FirstStarTarget
                // of 10 plus 5 gives 15.
                model = new GameTaskModel(kpiConfig, ldata.BestStepTarget + EndlessLevelDataContainer.Instance.RemainSteps);
            }
            else
            {
                model = new GameTaskModel(kpiConfig, ldata.FirstStarTarget + EndlessLevelDataContainer.Instance.RemainSteps);
            }

            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                // In endless levels the model is switched to StepCount with the LessEqual
                // completion check, and it is filed under StepCount whatever the level's task
                // type.
                model.dataType = KPIType.StepCount;
                model.completeFunction = KPICompleteFunction.LessEqual;
                if (currentTaskModelContainer.ContainsKey(KPIType.StepCount))
                {
                    currentTaskModelContainer[KPIType.StepCount].Add(model);
                }
                else
                {
                    currentTaskModelContainer.Add(KPIType.StepCount, new List<GameTaskModel>() { model });
                }
            }
            else
            {
                if (currentTaskModelContainer.ContainsKey(ldata.TaskType))
                {
                    currentTaskModelContainer[ldata.TaskType].Add(model);
                }
                else
                {
                    currentTaskModelContainer.Add(ldata.TaskType, new List<GameTaskModel>() { model });
                }
            }
            model.UpdateDescIconName(ldata.TaskTypeDescription, ldata.TaskTypeIconName);
            // Each star model starts not done and is added to TaskList after being filed in the
            // container, so the UI list follows the container order.
            model.HasDone = false;
            TaskList.Add(model);
        }

        //2
        kpiConfig = GameDataSet.Instance.GetKPIConfig(ldata?.TaskType ?? KPIType.None);
        if (kpiConfig != null && ldata != null) {
            GameTaskModel model;
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                model = new GameTaskModel(kpiConfig, ldata.BestStepTarget + EndlessLevelDataContainer.Instance.RemainSteps);
            }
            else
            {
                model = new GameTaskModel(kpiConfig, ldata.SecondStarTarget + EndlessLevelDataContainer.Instance.RemainSteps);
            }

            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                model.dataType = KPIType.StepCount;
                model.completeFunction = KPICompleteFunction.LessEqual;
                if (currentTaskModelContainer.ContainsKey(KPIType.StepCount))
                {
                    currentTaskModelContainer[KPIType.StepCount].Add(model);
                }
                else
                {
                    currentTaskModelContainer.Add(KPIType.StepCount, new List<GameTaskModel>() { model });
                }
            }
            else
            {
                if (currentTaskModelContainer.ContainsKey(ldata.TaskType))
                {
                    currentTaskModelContainer[ldata.TaskType].Add(model);
                }
                else
                {
                    currentTaskModelContainer.Add(ldata.TaskType, new List<GameTaskModel>() { model });
                }
            }
            model.UpdateDescIconName(ldata.TaskTypeDescription, ldata.TaskTypeIconName);
            model.HasDone = false;
            TaskList.Add(model);
        }

        //3
        kpiConfig = GameDataSet.Instance.GetKPIConfig(ldata?.TaskType ?? KPIType.None);
        if (kpiConfig != null && ldata != null) {
            GameTaskModel model;
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                model = new GameTaskModel(kpiConfig, ldata.BestStepTarget + EndlessLevelDataContainer.Instance.RemainSteps);
            }
            else
            {
                model = new GameTaskModel(kpiConfig, ldata.ThirdStarTarget + EndlessLevelDataContainer.Instance.RemainSteps);
            }

            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                model.dataType = KPIType.StepCount;
                model.completeFunction = KPICompleteFunction.LessEqual;
                if (currentTaskModelContainer.ContainsKey(KPIType.StepCount))
                {
                    currentTaskModelContainer[KPIType.StepCount].Add(model);
                }
                else
                {
                    currentTaskModelContainer.Add(KPIType.StepCount, new List<GameTaskModel>() { model });
                }
            }
            else
            {
                if (currentTaskModelContainer.ContainsKey(ldata.TaskType))
                {
                    currentTaskModelContainer[ldata.TaskType].Add(model);
                }
                else
                {
                    currentTaskModelContainer.Add(ldata.TaskType, new List<GameTaskModel>() { model });
                }
            }
            model.UpdateDescIconName(ldata.TaskTypeDescription, ldata.TaskTypeIconName);
            model.HasDone = false;
            TaskList.Add(model);
        }

        // Sets the header target and label. For non-step tasks the target is the third-star value,
        // or best steps in endless levels, and the label shows ∞ outside endless levels. For step
        // tasks the label shows the target, e.g. a ThirdStarTarget of 20 with 0 carried over gives
        // 20.
        if (ldata.TaskType != KPIType.StepCount)
        {
            // 如果GameTaskModel的值发生了变化，需要同步更新TargetValueDesc 
            if (EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel)
            {
                TargetValue = ldata.BestStepTarget + EndlessLevelDataContainer.Instance.RemainSteps;
                TargetValueRemain = targetValue.ToString();
            }
            else
            {
                TargetValue = ldata.ThirdStarTarget + EndlessLevelDataContainer.Instance.RemainSteps;
                TargetValueRemain = "∞";
            }

            // RemainSteps takes the raw level value, without the carried-over steps that were
            // added to TargetValue.
            Instance.RemainSteps = ldata.BestStepTarget;
        }
        else
        {
            TargetValue = ldata.ThirdStarTarget + EndlessLevelDataContainer.Instance.RemainSteps;

            TargetValueRemain = targetValue.ToString();
            Instance.RemainSteps = ldata.ThirdStarTarget;
        }
    }

    public void LoadLevelTestData(string levelName) {
    }

    public bool CheckContainsTask(KPIType type) {
        return currentTaskModelContainer.ContainsKey(type);
    }

    public void CheckStepEnough() {
        if (!currentTaskModelContainer.ContainsKey(KPIType.StepCount)) {
            return;
        }

        // Reads the first step model, e.g. a TargetValue of 20 and 19.6 steps done rounds to 20,
        // leaving 0, which reports steps not enough.
        float doneSteps = currentTaskModelContainer[KPIType.StepCount][0].CurrentDoneProgress;
        int remainSteps = (int)(TargetValue - Mathf.RoundToInt(doneSteps));
        if (remainSteps <= 0) {
            GamePlayStateController.Instance.OnStepNotEnough();
        } else {
            GamePlayStateController.Instance.OnStepEnough();
        }
    }

    public void UpdateData(float data, KPIType dataType) {
        // The catalog model is only fed while debugging; the active models below are fed
        // regardless.
        if (enableDebug) {
            GameTaskModel model;
            if (taskModelDictionary.TryGetValue(dataType, out model)) {
                model.DataUpdateNotify(data);
            }
        }

        List<GameTaskModel> models;
        if (currentTaskModelContainer.TryGetValue(dataType, out models)) {
            // In endless levels every tracked type updates the remaining-steps display, not only
            // StepCount.
            if (dataType == KPIType.StepCount || EndlessLevelDataContainer.Instance.levelType == LevelType.EndlessLevel) {
                // The remainder is targetValue minus the rounded value. For example, a target of
                // 20 with data 22 gives -2, shown as red rich text without raising
                // StepChangedEvent; a remainder of 0 or more raises the event with true.
                int remainder = targetValue - Mathf.RoundToInt(data);
                if (remainder < 0) {
                    TargetValueRemain = $"<color=red>{remainder}</color>";
                }
                else
                {
                    StepChangedEvent.Invoke(true);
                    TargetValueRemain = remainder.ToString();
                }
                RemainSteps = remainder;
            }

            for (int i = 0; i < models.Count; i++) {
                models[i].DataUpdateNotify(data);
            }
        }
    }

    /// <summary>
    /// Passes the value to the same models as UpdateData, but with true as the second
    /// DataUpdateNotify argument, and leaves the remaining-steps display untouched.
    /// </summary>
    public void UpdateDataWithMax(float data, KPIType dataType) {
        if (enableDebug) {
            GameTaskModel model;
            if (taskModelDictionary.TryGetValue(dataType, out model)) {
                model.DataUpdateNotify(data, true);
            }
        }

        List<GameTaskModel> models;
        if (currentTaskModelContainer.TryGetValue(dataType, out models)) {
            for (int i = 0; i < models.Count; i++) {
                models[i].DataUpdateNotify(data, true);
            }
        }
    }

    /// <summary>
    /// Forwards an increment instead of an absolute value; types with no active models are ignored.
    /// </summary>
    public void AddData(float data, KPIType dataType) {
        if (enableDebug) {
            GameTaskModel model;
            if (taskModelDictionary.TryGetValue(dataType, out model)) {
                model.DataAddNotify(data);
            }
        }

        List<GameTaskModel> models;
        if (currentTaskModelContainer.TryGetValue(dataType, out models)) {
            for (int i = 0; i < models.Count; i++) {
                models[i].DataAddNotify(data);
            }
        }
    }

    /// <summary>
    /// Appends to the list for the model's type, creating the list on first use, so several models
    /// of one type are kept in insertion order.
    /// </summary>
    public void AddModelToDictionary(GameTaskModel model) {
        if (currentTaskModelContainer.ContainsKey(model.dataType)) {
            currentTaskModelContainer[model.dataType].Add(model);
        } else {
            currentTaskModelContainer.Add(model.dataType, new List<GameTaskModel>() { model });
        }
    }

    /// <summary>
    /// Resets only the catalog models; star models in currentTaskModelContainer keep their progress
    /// and done state.
    /// </summary>
    public void ResetAllTaskData() {
        foreach (var item in taskModelDictionary) {
            item.Value.CurrentDoneProgress = 0;
            item.Value.IsDone = false;
        }
    }

    /// <summary>
    /// Prints one Name=index line per KPIType in declaration order. The index is the name's
    /// position in the list, not necessarily the enum's numeric value.
    /// </summary>
    private static void OutputTypeField() {
        var stringBuilder = new StringBuilder();
        int count = 0;
        foreach (var name in System.Enum.GetNames(typeof(KPIType))) {
            stringBuilder.AppendLine($"{name}={count},");
            count++;
        }
        System.Console.Write(stringBuilder.ToString());
    }
}
