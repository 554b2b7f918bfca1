/*
 * Bindable model of an in-game task with current progress, a target (MaxProgress) and a comparison
 * rule (completeFunction), from which it derives completion and rich-text progress strings.
 * DataUpdateNotify and DataAddNotify both write through the CurrentDoneProgress setter. That
 * setter recomputes IsDone, possibly also requiring dependencyTarget's rule to hold, and rebuilds
 * the progress text when TaskViewModel includes this task type. Description and ProgressDesc are
 * formatted on each read from localized strings looked up by key, and OnLocalize re-raises both
 * notifications.
 */
using System;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;

[Serializable]
public class GameTaskModel : BindableObject
{
    [SerializeField]
    private float currentDoneProgress;  //当前局内的进度

    private BooleanEvent animationEvent = new BooleanEvent();
    private BooleanEvent flyEvent = new BooleanEvent();
    private float doneRatio;
    private const string HasDoneDesc = "<color=#00FF36FF>已完成</color>";

    private string description;//目标描述
    private string descKey;
    public string descFormater;
    private string formater;
    private bool hasDone;  //是否完成
    [SerializeField]
    private string iconName; //图标名字
    private float maxProgress; //目标最大进度值
    private string progressDesc;
    private string progressDescKey;
    private int rewardCount;//奖励的道具数量
    private string rewardIconName;
    [SerializeField]
    private string taskName;//目标名字
    private bool isDone;

    private bool flyDone;

    private bool shouldDisplay;

    private bool viewDone;

    /// <summary>
    /// Second task that must also meet its own rule before this one becomes done; when both hold,
    /// both are marked done.
    /// </summary>
    internal GameTaskModel dependencyTarget;
    
    internal Action FlyDoneAction;

    /// <summary>
    /// DOB表
    /// </summary>
    public KPIType dataType;

    public KPICompleteFunction completeFunction;

    public GameTaskModel()
    {
    }

    /// <summary>
    /// A null config leaves every default. MaxProgress goes through its setter so both texts are
    /// built. IsDone is checked at once, so a task can start done: LessEqual with target 5 and
    /// progress 0 gives true.
    /// </summary>
    public GameTaskModel(KPIConfig config, float targetValue)
    {
        if (config == null)
        {
            return;
        }

        this.currentDoneProgress = 0;
        this.dataType = config.Type;
        this.completeFunction = config.Function;
        this.MaxProgress = targetValue;
        this.IsDone = this.CheckDone();
    }

    /// <summary>
    /// FlyDoneAction runs only on a false-to-true change; no property notification is raised.
    /// </summary>
    public bool FlyDone
    {
        get { return this.flyDone; }
        set
        {
            if (this.flyDone == value)
                return;

            this.flyDone = value;

            if (this.flyDone && this.FlyDoneAction != null)
            {
                this.FlyDoneAction();
            }
        }
    }

    /// <summary>
    /// Looks up the format by ProgressDescKey on each read and inserts the cached progressDesc as
    /// {0}; formater is overwritten by this getter and by Description.
    /// </summary>
    public string ProgressDesc
    {
        get
        {
			this.formater = Localization.Instance.Get(this.ProgressDescKey);
            string desc = String.Format(this.formater, this.progressDesc);
            return desc;
        }
    }

    public string ProgressDescKey
    {
        get
        {
            return this.progressDescKey;
        }
        set
        {
            // The key change is announced as ProgressDesc because that is the text bound views
            // display.
            this.SetProperty(ref this.progressDescKey, value, "ProgressDesc");
        }
    }

    public float MaxProgress
    {
        get
        {
            return this.maxProgress;
        }
        set
        {
            // Runs only on a real change. Progress and max are truncated to int here: progress 2.7
            // with max 10 gives "<color=yellow>2</color>/10".
            if (this.SetProperty(ref this.maxProgress, value, "MaxProgress"))
            {
                this.description = string.Format("{0}", this.maxProgress);
                this.NotifyPropertyChanged("Description");

                string progressFormat = "<color=yellow>{0}</color>/{1}";
                this.progressDesc = string.Format(progressFormat, (int)this.currentDoneProgress, (int)this.maxProgress);
                this.NotifyPropertyChanged("ProgressDesc");
            }
        }
    }

    /// <summary>
    /// Inserts MaxProgress as {0} in the localized text for DescKey.
    /// </summary>
    public string Description
    {
        get
        {
			this.formater = Localization.Instance.Get(this.DescKey);
            string desc = String.Format(this.formater, this.MaxProgress);
            return desc;
        }
    }

    public string DescKey
    {
        get
        {
            return this.descKey;
        }
        set
        {
            this.SetProperty(ref this.descKey, value, "Description");
        }
    }

    public string IconName
    {
        get { return this.iconName; }
        set
        {
            this.SetProperty(ref this.iconName, value, "IconName");
        }
    }

    public string TaskName
    {
        get { return this.taskName; }
        set
        {
            this.SetProperty(ref this.taskName, value, "TaskName");
        }
    }

    public bool IsDone
    {
        get { return this.isDone; }
        set
        {
            this.SetProperty(ref this.isDone, value, "IsDone");
        }
    }

    public bool HasDone
    {
        get { return this.hasDone; }
        set
        {
            this.SetProperty(ref this.hasDone, value, "HasDone");
        }
    }

    public float DoneRatio
    {
        get { return this.doneRatio; }
        set { this.SetProperty(ref this.doneRatio, value, "DoneRatio"); }
    }

    public float CurrentDoneProgress
    {
        get { return this.currentDoneProgress; }
        set
        {
            // The same value returns early, so completion and text are not recomputed.
            if (!this.SetProperty(ref this.currentDoneProgress, value, "CurrentDoneProgress"))
                return;

            // If this rule holds but the dependency's does not, IsDone keeps its previous value
            // rather than being cleared.
            if (this.CheckDone())
            {
                if (this.dependencyTarget == null)
                {
                    this.IsDone = true;
                }
                else if (this.dependencyTarget.CheckDone())
                {
                    this.IsDone = true;
                    dependencyTarget.IsDone = true;
                }
            }
            else
            {
                this.IsDone = false;
            }

            // Without a TaskViewModel instance the text is rebuilt; with one, only for task types
            // it contains.
            bool contains = TaskViewModel.Instance ? TaskViewModel.Instance.CheckContainsTask(this.dataType) : true;
            if (!contains)
                return;

            bool isDone = CheckDone();
            // Only the current value is red while not done; the whole pair is coloured when done.
            // GreaterEqual with progress 7.6 and max 10 shows a red 7/10, since Greater rules
            // floor the value.
            string formatter = !isDone ? "<color=red>{0:}</color>/{1}" : "<color=#00ff36ff>{0:}/{1}</color>";
            progressDesc = string.Format(formatter, GetIntegerProgress(), Mathf.RoundToInt(this.maxProgress));
            NotifyPropertyChanged("ProgressDesc");
        }
    }

    public BooleanEvent FlyEvent
    {
        get { return this.flyEvent; }
        set
        {
            this.SetProperty(ref this.flyEvent, value, "FlyEvent");
        }
    }

    public BooleanEvent AnimationEvent
    {
        get { return this.animationEvent; }
        set
        {
            this.SetProperty(ref this.animationEvent, value, "AnimationEvent");
        }
    }

    public bool ViewDone
    {
        get { return this.viewDone; }
        set
        {
            this.SetProperty(ref this.viewDone, value, "ViewDone");
        }
    }

    public bool ShouldDisplay
    {
        get { return this.shouldDisplay; }
        set
        {
            this.SetProperty(ref this.shouldDisplay, value, "ShouldDisplay");
        }
    }

    public string RewardIconName
    {
        get { return this.rewardIconName; }
        set
        {
            this.SetProperty(ref this.rewardIconName, value, "RewardIconName");
        }
    }

    public int RewardCount
    {
        get { return this.rewardCount; }
        set
        {
            this.SetProperty(ref this.rewardCount, value, "RewardCount");
        }
    }

    /// <summary>
    /// Less and LessEqual round up (4.2 becomes 5); Greater and GreaterEqual round down (9.8
    /// becomes 9); every other rule, Never included, falls through to nearest rounding (2.6 becomes
    /// 3).
    /// </summary>
    private int GetIntegerProgress()
    {
        switch (completeFunction)
        {
            case KPICompleteFunction.Less:
                return Mathf.CeilToInt(currentDoneProgress);
            case KPICompleteFunction.LessEqual:
                return Mathf.CeilToInt(currentDoneProgress);
            case KPICompleteFunction.Greater:
                return Mathf.FloorToInt(currentDoneProgress);
            case KPICompleteFunction.GreaterEqual:
                return Mathf.FloorToInt(currentDoneProgress);
            case KPICompleteFunction.Equal:
                break;
            case KPICompleteFunction.NotEqual:
                break;
            case KPICompleteFunction.Always:
                break;
        }
        return Mathf.RoundToInt(currentDoneProgress);
    }

    /// <summary>
    /// Uses the red, not-done style whatever IsDone holds.
    /// </summary>
    public void SetRedProgressDescription()
    {
        string format = "<color=red>{0:}</color>/{1}";
        this.progressDesc = string.Format(format, GetIntegerProgress(), Mathf.RoundToInt(this.maxProgress));
        this.NotifyPropertyChanged("ProgressDesc");
    }

    /// <summary>
    /// Same rule as CheckDone() but against a caller-supplied target; Equal and NotEqual compare
    /// floats exactly, and values outside the switch return false.
    /// </summary>
    public bool CheckDone(float overrideTargetValue)
    {
        switch (completeFunction)
        {
            case KPICompleteFunction.Never:
                return false;
            case KPICompleteFunction.Less:
                return currentDoneProgress < overrideTargetValue;
            case KPICompleteFunction.LessEqual:
                return currentDoneProgress <= overrideTargetValue;
            case KPICompleteFunction.Greater:
                return currentDoneProgress > overrideTargetValue;
            case KPICompleteFunction.GreaterEqual:
                return currentDoneProgress >= overrideTargetValue;
            case KPICompleteFunction.Equal:
                return currentDoneProgress == overrideTargetValue;
            case KPICompleteFunction.NotEqual:
                return currentDoneProgress != overrideTargetValue;
            case KPICompleteFunction.Always:
                return true;
        }
        return false;
    }

    public bool CheckDone()
    {
        switch (completeFunction)
        {
            case KPICompleteFunction.Never:
                return false;
            case KPICompleteFunction.Less:
                return currentDoneProgress < MaxProgress;
            case KPICompleteFunction.LessEqual:
                return currentDoneProgress <= MaxProgress;
            case KPICompleteFunction.Greater:
                return currentDoneProgress > MaxProgress;
            case KPICompleteFunction.GreaterEqual:
                return currentDoneProgress >= MaxProgress;
            case KPICompleteFunction.Equal:
                return currentDoneProgress == MaxProgress;
            case KPICompleteFunction.NotEqual:
                return currentDoneProgress != MaxProgress;
            case KPICompleteFunction.Always:
                return true;
        }
        return false;
    }

    /// <summary>
    /// With onlyApplyMax, progress only grows: 5 then 3 keeps 5, and a later 8 moves it to 8.
    /// </summary>
    public void DataUpdateNotify(float data, bool onlyApplyMax=false)
    {
        if (!onlyApplyMax)
        {
            this.CurrentDoneProgress = data;
        }
        else
        {
            this.CurrentDoneProgress = data > CurrentDoneProgress ? data : CurrentDoneProgress;
        }
    }

    /// <summary>
    /// Goes through the setter, so completion and text are recomputed; adding 0 changes nothing.
    /// </summary>
    public void DataAddNotify(float data)
    {
        this.CurrentDoneProgress += data;
    }

    /// <summary>
    /// Formats the raw floats (2.5 stays "2.5") using the stored isDone flag, and colours only the
    /// current value even when done. The key setters then raise Description and ProgressDesc again
    /// if the keys changed.
    /// </summary>
    public void UpdateDescIconName(string desc, string iconName)
    {
        if (!isDone)
        {
            this.progressDesc = string.Format("<color=red>{0:}</color>/{1}", this.currentDoneProgress, this.MaxProgress);
        }
        else
        {
            this.progressDesc = string.Format("<color=#00ff36ff>{0:}</color>/{1}", this.currentDoneProgress, this.MaxProgress);
        }
        this.NotifyPropertyChanged("ProgressDesc");
        this.ProgressDescKey = desc;
        this.DescKey = desc;
        this.IconName = iconName;
    }
    
    /// <summary>
    /// Bound views re-read both localized strings, which are built on each read.
    /// </summary>
    public void OnLocalize()
    {
        NotifyPropertyChanged("Description");
        NotifyPropertyChanged("ProgressDesc");
    }
}
