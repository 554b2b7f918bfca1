using System;
using UnityEngine;
using Gravity.DataBinding;

public class SplashCartoonViewModel : BindableMonoBehaviour, ITask
{
    private const string BindName = "SplashCartoonViewModel";
    public Vector2 ripplePosition;
    private bool playerPopEffect;
    private bool bookIdleEffect;
    private bool isEndSplash = false;
    private bool isHiddenPlayer = false;
    private bool isDone;
    private float progress;
    private bool endFlag;
    private BoolUnityEvent clickStartEvent = new BoolUnityEvent();
    private BoolUnityEvent flipBookEvent = new BoolUnityEvent();
    private BoolUnityEvent showBookEvent = new BoolUnityEvent();
    private Timer timer;
    public float waitTime = 2.0f;

    public bool PlayerPopEffect
    {
        get { return playerPopEffect; }
        set { SetProperty(ref playerPopEffect, value); }
    }

    public bool BookIdleEffect
    {
        get { return bookIdleEffect; }
        set { SetProperty(ref bookIdleEffect, value); }
    }

    public bool IsEndSplash
    {
        get { return isEndSplash; }
        set { SetProperty(ref isEndSplash, value); }
    }

    public bool IsHiddenPlayer
    {
        get { return isHiddenPlayer; }
        set { SetProperty(ref isHiddenPlayer, value); }
    }

    public BoolUnityEvent ClickStartEvent
    {
        get { return clickStartEvent; }
        set { SetProperty(ref clickStartEvent, value); }
    }

    public BoolUnityEvent FlipBookEvent
    {
        get { return flipBookEvent; }
        set { SetProperty(ref flipBookEvent, value); }
    }

    public BoolUnityEvent ShowBookEvent
    {
        get { return showBookEvent; }
        set { SetProperty(ref showBookEvent, value); }
    }

    public string Introduction
    {
        get
        {
            return Localization.Instance.Get((int)LocalizationTextID.SplashSceneText01);
        }
    }

    public string VersionFormat
    {
#if UNITY_EDITOR
        get
        {
            string format = Localization.Instance.Get((int)LocalizationTextID.EditorVersion);
            return string.Format(format, Application.version);

        }
#else
        get
        {
            string format = Localization.Instance.Get((int)LocalizationTextID.Version);
            return string.Format(format, Application.version);
        }
#endif
    }

    public bool IsDone
    {
        get
        {
            return isDone;
        }
    }

    public float Progress
    {
        get
        {
            return progress;
        }
    }

    public event Action TaskStarted;

    public ICommand RotateEndCommand
    {
        get;
        private set;
    }

    public ICommand PlayerPopCommand
    {
        get;
        private set;
    }

    public ICommand ClickStartCommand
    {
        get;
        private set;
    }

    public ICommand ClickStartProcessCommand
    {
        get;
        private set;
    }

    public ICommand ClickStartEndCommand
    {
        get;
        private set;
    }

    public ICommand ShowBookEndCommand
    {
        get;
        private set;
    }

    // Use this for initialization
    void Start()
    {
        IsEndSplash = true;
        RotateEndCommand = new RelayCommand(RotateBookEnd);

        PlayerPopCommand = new RelayCommand(PlayerStartPop);
        ClickStartCommand = new RelayCommand(() =>
        {
            clickStartEvent.Invoke(true);
        }, () =>
        {
            return !isEndSplash;
        });

        ClickStartProcessCommand = new RelayCommand(() =>
        {
            flipBookEvent.Invoke(true);
        });

        ClickStartEndCommand = new RelayCommand(ClickStartEnd);

        ShowBookEndCommand = new RelayCommand(ShowBookEnd);
        BindUtility.AddSource(this, BindName);
    }

    private void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }

    void Update()
    {
        if (endFlag)
        {
            progress = 1.0f;
            isDone = true;
        }
    }

    private void RotateBookEnd()
    {
        BookIdleEffect = true;
    }

    private void PlayerStartPop()
    {
        PlayerPopEffect = true;
    }

    private void ClickStartEnd()
    {
        PlayConfirmAudio();

        showBookEvent.Invoke(true);

        this.IsHiddenPlayer = true;

        RippleEffect.Instance.Play(ripplePosition);
    }

    private void ShowBookEnd()
    {
        endFlag = true;
        timer.Duration = this.waitTime;
        timer.Reset();
    }
    public void StartTask()
    {
        if (TaskStarted != null)
        {
            TaskStarted();
        }
    }

    private void PlayConfirmAudio()
    {
        // Audio
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.Confirm);
        }
    }

    private void PlayStartGameAudio()
    {
        // Audio
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.StartGame);
        }
    }
}
