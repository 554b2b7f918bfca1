/*
 * Plays an intro sequence once. Awake splits a localized text into phrases at punctuation and
 * builds a state machine that waits in IdleState. StartCartoon or StartTask asks the server for
 * the trigger tutorial state. The reply either finishes at once when the bit 16384u is already
 * set, or sets and saves that bit and starts playback. Playback fades in the background, shows
 * phrases two at a time (A, B, hold, fade out) inside the ContentFadeInState composite until the
 * list runs out, then fades out the background. It ends in EndState, which hides rootNode, sets
 * isDone and calls the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Gravity.DOB;

public class IntroCartoonController : MonoBehaviour, ITask
{
    public GameObject rootNode;
    public Text content;
    public Text contentB;
    public Outline outline;
    public Animator bgAnimator;
    public float bgFadeInDuration;
    public float bgFadeOutDuration;
    public float textFadeInDuration;
    public float textViewTime;
    public float viewDuration;
    public AnimationCurve colorFadeCurve;
    public string contentString;
    public Color startColor;
    public Color endColor;
    public bool enableDebug;

    HierarchicalStateMachine hsm;

    /// <summary>
    /// Punctuation marks that end a phrase; they are dropped from the output.
    /// </summary>
    static string flagList = ",.:;，。：；";
    /// <summary>
    /// Phrases in order, read by ContentAColorInState and ContentBColorInState through
    /// currentTextIndex.
    /// </summary>
    List<string> devidedContent;

    /// <summary>
    /// Completion callback given to StartCartoon. It is called from EndState, or from the tutorial
    /// reply when the intro is skipped.
    /// </summary>
    System.Action EndCartoon;

    uint tutorialState;
    bool isDone;

    /// <summary>
    /// Index of the next phrase to show. The A and B states advance it on exit, and ContentOutState
    /// compares it with the phrase count.
    /// </summary>
    int currentTextIndex;

    void Awake()
    {
        contentString = Localization.Instance.Get(1050);

        devidedContent = new List<string>();

        var beginString = string.Empty;
        int count = 0;

        // Example: "ab,cd" gives "ab" at the comma and "cd" when the last character is reached, so
        // trailing text without a closing mark is still kept. A text that ends with a mark adds
        // nothing after it.
        foreach (var c in contentString)
        {
            count += 1;
            if (flagList.IndexOf(c) == -1)
            {
                beginString += c;
            }

            if (flagList.IndexOf(c) != -1)
            {
                var content = beginString;
                devidedContent.Add(content);
                beginString = null;
            }
            else if (count == contentString.Length)
            {
                devidedContent.Add(beginString);
            }
        }

        if (enableDebug)
        {
            foreach (var content in devidedContent)
            {
                Debug.Log(content);
            }
        }

        // Only the A text is cleared here; contentB keeps its scene text until
        // ContentBColorInState writes it.
        content.text = string.Empty;

        // List order does not choose the start state. Init starts in "IdleState", which has no
        // transitions of its own, so nothing plays until the tutorial reply arrives.
        hsm = new HierarchicalStateMachine(enableDebug, gameObject);

        var stateList = new List<IState>();
        stateList.Add(new IdleState(this, hsm));
        stateList.Add(new BackgroundFadeInState(this, hsm));
        stateList.Add(new ContentFadeInState(this, hsm));
        stateList.Add(new ViewContentState(this, hsm));
        stateList.Add(new EndState(this, hsm));
        stateList.Add(new BackgroundFadeOutState(this, hsm));

        hsm.Init(stateList, "IdleState");

        // Subscribed in Awake and removed in OnDestroy; both replies update tutorialState.
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent += Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent += Instance_ReplySetTutorialFlagEvent;
    }

    /// <summary>
    /// The stored state changes only on success, so a failed save leaves the value read earlier.
    /// </summary>
    void Instance_ReplySetTutorialFlagEvent(TutorialResult result, uint state)
    {
        if (result == TutorialResult.Success)
        {
            tutorialState = state;
        }
    }

    /// <summary>
    /// Example: a state of 16384u skips straight to completion, while 0 becomes 16384u, is sent
    /// back to the server, and playback begins. Other bits are kept because the flag is added with
    /// OR.
    /// </summary>
    void Instance_ReplyGetTutorialFlagEvent(uint state)
    {
        tutorialState = state;

        if ((tutorialState & 16384u) != 0)
        {
            isDone = true;

            if (EndCartoon != null)
            {
                EndCartoon();
            }
        }
        else
        {
            tutorialState |= 16384u;
            Gravity.DOB.LocalServerService.Instance.SetTriggerTutorialState(tutorialState);
            hsm.ChangeState("BackgroundFadeInState", true);
        }
    }

    #region CompositeState
    class IdleState : State<IntroCartoonController>
    {
        public IdleState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {

        }
    }

    /// <summary>
    /// Timer durations are read from the owner's fields in the constructor, that is during Awake,
    /// so later changes to those fields do not reach these states.
    /// </summary>
    class BackgroundFadeInState : State<IntroCartoonController>
    {
        public Timer timer;

        public BackgroundFadeInState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.bgFadeInDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            // rootNode is shown on entry and hidden again only by EndState.
            owner.rootNode.SetActive(true);
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                // The screen switches to "InfoPanel" on the same frame that phrase display begins.
                ScreenManager.Instance.ChangeState("InfoPanel");
                hsm.ChangeState("ContentFadeInState", true);
            }
        }
    }

    class ViewContentState : State<IntroCartoonController>
    {
        Timer timer;
        public ViewContentState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.viewDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("BackgroundFadeOutState", true);
            }
        }
    }

    class BackgroundFadeOutState : State<IntroCartoonController>
    {
        public Timer timer;

        public BackgroundFadeOutState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.bgFadeOutDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            // The animator's "FadeOut" trigger runs the visual fade; the timer alone decides when
            // EndState follows, independent of the clip length.
            owner.bgAnimator.SetTrigger("FadeOut");
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("EndState", true);
            }
        }
    }

    class EndState : State<IntroCartoonController>
    {
        public EndState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {

        }

        /// <summary>
        /// isDone is set before the callback runs, so a callback that checks IsDone or Progress
        /// sees the intro as finished.
        /// </summary>
        public override void OnEnter()
        {
            owner.rootNode.SetActive(false);
            owner.isDone = true;

            if (owner.EndCartoon != null)
                owner.EndCartoon();
        }
    }

    class ContentAColorInState : State<IntroCartoonController>
    {
        Timer timer;
        string colorContent;

        public ContentAColorInState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.textFadeInDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            // currentTextIndex rises on each phrase state's exit. A and B therefore take
            // consecutive phrases, and a list with an odd count leaves B blank for the last pair.
            owner.content.text = owner.devidedContent[owner.currentTextIndex];
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("ContentFadeInState::ContentBColorInState", true);
            }

            // The curve maps the timer's normalized time to a blend between startColor and
            // endColor; the color is still applied on the frame the state changes.
            float value = owner.colorFadeCurve.Evaluate(timer.NormalizedTime);
            var gradientColor = Color.Lerp(owner.startColor, owner.endColor, value);
            owner.content.color = gradientColor;
        }

        public override void OnExit()
        {
            owner.currentTextIndex++;
        }
    }

    class ContentBColorInState : State<IntroCartoonController>
    {
        Timer timer;
        public ContentBColorInState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.textFadeInDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            // Guarded because after A has taken the last phrase, the index equals the count.
            // Example with 3 phrases: on the second pass A shows index 2, and B reads index 3 and
            // falls back to the empty string.
            owner.contentB.text = owner.currentTextIndex < owner.devidedContent.Count
                ? owner.devidedContent[owner.currentTextIndex]
                : string.Empty;
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("ContentFadeInState::ContentHoldState", true);
            }

            float value = owner.colorFadeCurve.Evaluate(timer.NormalizedTime);
            var gradientColor = Color.Lerp(owner.startColor, owner.endColor, value);
            owner.contentB.color = gradientColor;
        }

        public override void OnExit()
        {
            owner.currentTextIndex++;
        }
    }

    class ContentHoldState : State<IntroCartoonController>
    {
        Timer timer;
        public ContentHoldState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.textViewTime, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                hsm.ChangeState("ContentFadeInState::ContentOutState", true);
            }
        }
    }

    class ContentOutState : State<IntroCartoonController>
    {
        Timer timer;

        public ContentOutState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            timer = new Timer(owner.textFadeInDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
        }

        public override void Update()
        {
            timer.Update();
            if (timer.IsEnd)
            {
                // Both A and B have raised the index by now. With 4 phrases the second pass ends
                // at index 4 and leads to the background fade-out; with 3 it ends at 5.
                if (owner.currentTextIndex >= owner.devidedContent.Count)
                {
                    hsm.ChangeState("BackgroundFadeOutState", true);
                }
                else
                {
                    hsm.ChangeState("ContentFadeInState::ContentAColorInState", true);
                }
            }

            float value = owner.colorFadeCurve.Evaluate(timer.NormalizedTime);
            // Both texts fade from opaque white to transparent, whatever color the A and B states
            // reached.
            var color = Color.white;
            color.a = Mathf.Lerp(1f, 0f, value);
            owner.contentB.color = color;
            owner.content.color = color;
        }

        public override void OnExit()
        {
            // Texts are cleared on exit so the next pass starts blank; the A state rewrites its
            // own text on entry.
            owner.content.text = string.Empty;
            owner.contentB.text = string.Empty;
        }
    }
    #endregion

    /// <summary>
    /// Groups the four phrase states; its children address each other as "ContentFadeInState::"
    /// plus the child name, and Init makes ContentAColorInState the first child.
    /// </summary>
    class ContentFadeInState : CompositeState<IntroCartoonController>
    {
        public ContentFadeInState(IntroCartoonController owner, HierarchicalStateMachine hsm)
            : base(owner, hsm)
        {
            var stateList = new List<IState>();
            stateList.Add(new ContentAColorInState(owner, hsm));
            stateList.Add(new ContentBColorInState(owner, hsm));
            stateList.Add(new ContentHoldState(owner, hsm));
            stateList.Add(new ContentOutState(owner, hsm));

            Init(stateList, "ContentAColorInState");
        }

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplyGetTriggerTutorialStateEvent -= Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ReplySetTriggerTutorialStateEvent -= Instance_ReplySetTutorialFlagEvent;
    }

    void Update()
    {
        hsm.Update();
    }

    /// <summary>
    /// Resumes audio, keeps endTask for completion and asks the server for the tutorial state.
    /// Playback or the skip follows in Instance_ReplyGetTutorialFlagEvent.
    /// </summary>
    public void StartCartoon(System.Action endTask)
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().ResumeAllAudio();
        }

        EndCartoon = endTask;
        LocalServerService.Instance.GetTriggerTutorialState();
    }

    /// <summary>
    /// Same as StartCartoon but sets no callback, so completion is observed through IsDone and
    /// Progress.
    /// </summary>
    public void StartTask()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().ResumeAllAudio();
        }

        LocalServerService.Instance.GetTriggerTutorialState();
    }


    /// <summary>
    /// Progress is either 0 or 1, with no steps between.
    /// </summary>
    public float Progress
    {
        get { return IsDone ? 1 : 0; }
    }

    public bool IsDone
    {
        get { return isDone; }
    }
}
