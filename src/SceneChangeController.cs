/*
 * Drives full-screen scene transitions with a persistent singleton hierarchical state machine that
 * is ticked from Update. DoCardFlyIn moves a UI card back to its stored layout while a mask fades
 * in. It then loads the pending scene and waits in WaitOpenPageState until DoCardFlyOut hides the
 * card and the mask. OpenLevel runs the mask-and-particle fade: FadeInState darkens the mask and
 * mutes audio, then loads the scene. FadeOutState then clears the mask and restores audio.
 * CheckLoadDone reports a return to IdleState.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneChangeController : MonoBehaviour
{
    private static SceneChangeController instance;

    public Image maskImage;

    public RectTransform card;

    public float cardFlyDuration;

    public float fadeInDuration;

    public float fadeOutDuration;

    public float disableMaskPoint;

    public float maskFadeOutDuration = 0.25f;

    public float bgmFadeOutTime = 0.75f;

    public AnimationCurve fadeInCurve;

    public ParticleSystem fadeInFx;

    public ParticleSystem fadeOutFx;

    [Header("Test")]

    public float startLifeTime = 0.6f;

    public GameObject fxCamera;

    public bool enableDebug;

    /// <summary>
    /// Card size and position are read at the start of DoCardFlyIn, before the card is moved;
    /// CardFlyInState animates back to them.
    /// </summary>
    private Vector2 cardSizeDelta;

    private Vector3 targetPosition;

    private string pendingLoadScene;
    
    private HierarchicalStateMachine hsm;

    public static SceneChangeController Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        // The last Awake wins the static reference; OnDisable clears it, so Instance is null while
        // the object is disabled.
        instance = this;

        hsm = new HierarchicalStateMachine(enableDebug, this.gameObject);
        List<IState> states = new List<IState>();
        states.Add(new IdleState(this, hsm));
        states.Add(new CardFlyWaitState(this, hsm));
        states.Add(new CardFlyInState(this, hsm));
        states.Add(new WaitOpenPageState(this, hsm));
        states.Add(new FadeInState(this, hsm));
        states.Add(new FadeOutState(this, hsm));

        hsm.Init(states, "IdleState");

        // Keeps the controller alive across the scene loads it triggers, so the state machine can
        // finish the animation in the new scene.
        DontDestroyOnLoad(gameObject);
    }

    void OnDisable()
    {
        instance = null;
    }

    void Update()
    {
        hsm.Update();
    }

    public void DoCardFlyIn(Sprite cardIcon, Vector2 size, Vector3 screenPosition, string sceneName)
    {
        // Captures the card's current layout as the target before overwriting its position and
        // size with the caller's start values.
        cardSizeDelta = card.sizeDelta;
        targetPosition = card.position;

        card.gameObject.SetActive(true);
        card.transform.position = screenPosition;
        Image image = card.GetComponent<Image>();

        if (image)
        {
            image.sprite = cardIcon;
        }
        card.sizeDelta = size;

        pendingLoadScene = sceneName;
        maskImage.gameObject.SetActive(true);
        Color color = maskImage.color;
        // The mask starts transparent; CardFlyInState raises its alpha to 1 over the fly.
        color.a = 0;
        maskImage.color = color;
        hsm.ChangeState("CardFlyInState");
    }

    public bool DoCardFlyOut(out Vector3 startPosition, out Vector3 sizeDelta, Camera uiCamera, float planeDistance)
    {
        // Converts the card's screen position at z 0 into a world point via uiCamera, then sets z
        // to planeDistance so the caller can place a copy there.
        Vector3 position = card.position;
        position.z = 0;
        startPosition = uiCamera.ScreenToWorldPoint(position);
        startPosition.z = planeDistance;
        sizeDelta = (Vector3)card.sizeDelta;

        maskImage.gameObject.SetActive(false);
        card.gameObject.SetActive(false);

        // True only after the fly-in finished and the load was issued; card and mask are hidden in
        // every case, even when this returns false.
        return hsm.In("WaitOpenPageState");
    }

    public void OpenLevel(string levelName)
    {
        pendingLoadScene = levelName;
        //start exit animation
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().StoreBgmState();
        }
        hsm.ChangeState("FadeInState");
    }

    public void ForceExitFadeOut()
    {
        // Stops the fade-out particles and returns to idle at once, which CheckLoadDone then
        // reports as done.
        ParticleSystemPlayHelper.PlayFx(fadeOutFx, false);
        hsm.ChangeState("IdleState");
    }

    [ContextMenu("ApplyStartLifeTime")]
    public void ApplyStartLifeTime()
    {
        ParticleSystem[] particles = fadeInFx.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in particles)
        {
            particle.startLifetime = startLifeTime;
        }
    }
    
    public bool CheckLoadDone()
    {
        return hsm.In("IdleState");
    }

    class IdleState : State<SceneChangeController>
    {
        public IdleState(SceneChangeController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
        }
    }

    class WaitOpenPageState : State<SceneChangeController>
    {
        public WaitOpenPageState(SceneChangeController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
        }
    }

    /// <summary>
    /// Fades the mask alpha from 1 to 0 over maskFadeOutDuration, then hides the mask and the card;
    /// once they are hidden it stops touching the colour.
    /// </summary>
    class CardFlyWaitState : State<SceneChangeController>
    {
        private Timer timer;

        public CardFlyWaitState(SceneChangeController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            timer = new Timer(owner.maskFadeOutDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
        }

        public override void Update()
        {
            timer.Update();

            float t = timer.NormalizedTime;

            if (timer.IsEnd && owner.maskImage.gameObject.activeSelf)
            {
                owner.maskImage.gameObject.SetActive(false);
                owner.card.gameObject.SetActive(false);
            }

            if (owner.maskImage.gameObject.activeSelf)
            {
                Color color = owner.maskImage.color;
                color.a =  Mathf.Lerp(1, 0, t);
                owner.maskImage.color = color;
            }
        }
    }

    class CardFlyInState : State<SceneChangeController>
    {
        private Timer timer;

        private Vector3 startPosition;

        private Vector2 startSize;

        public CardFlyInState(SceneChangeController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            timer = new Timer(owner.cardFlyDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            startPosition = owner.card.position;
            startSize = owner.card.sizeDelta;
        }
        
        public override void Update()
        {
            timer.Update();

            // On the end frame the state switches and the load starts, but the lines below still
            // run this frame and apply the final lerp.
            if(timer.IsEnd)
            {
                hsm.ChangeState("WaitOpenPageState");
                // SceneManager.LoadScene completes on the next frame; the controller survives it
                // and waits in WaitOpenPageState for DoCardFlyOut.
                SceneManager.LoadScene(owner.pendingLoadScene);
            }

            float t = timer.NormalizedTime;

            owner.card.position = Vector3.Lerp(startPosition, owner.targetPosition, t);
            owner.card.sizeDelta = Vector2.Lerp(startSize, owner.cardSizeDelta, t);
            Color color = owner.maskImage.color;
            color.a = Mathf.Lerp(0, 1, t);
            owner.maskImage.color = color;
        }
    }

    class FadeInState : State<SceneChangeController>
    {
        private Timer timer;

        public FadeInState(SceneChangeController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            timer = new Timer(owner.fadeInDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();

            // fxCamera is switched on for the particle effects and is switched off again only in
            // FadeOutState.OnExit.
            owner.fxCamera.SetActive(true);

            ParticleSystemPlayHelper.PlayFx(owner.fadeInFx, true);
            owner.maskImage.gameObject.SetActive(true);

            if (GameAudioManager.GetInstance())
            {
                GameAudioManager.GetInstance().MuteAllAudio();
            }
        }

        public override void Update()
        {
            timer.Update();

            float t = timer.NormalizedTime;

            Color color = owner.maskImage.color;
            // The curve reshapes progress: alpha follows fadeInCurve at t, and Lerp clamps it to
            // 0..1 even if the curve overshoots.
            color.a = Mathf.Lerp(0, 1, owner.fadeInCurve.Evaluate(t));
            owner.maskImage.color = color;

            if (timer.IsEnd)
            {
                hsm.ChangeState("FadeOutState");
                // The load starts after the switch to FadeOutState, so the fade-out plays over the
                // newly loaded scene.
                SceneManager.LoadScene(owner.pendingLoadScene);
            }
		}

        public override void OnExit()
        {
            ParticleSystemPlayHelper.PlayFx(owner.fadeInFx, false);
        }
    }

    class FadeOutState : State<SceneChangeController>
    {
        private Timer timer;

        private bool maskDisabled;

        public FadeOutState(SceneChangeController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            timer = new Timer(owner.fadeOutDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            maskDisabled = false;
            ParticleSystemPlayHelper.PlayFx(owner.fadeOutFx, true);
        }

        public override void Update()
        {
            timer.Update();

            if (timer.IsEnd)
            {
                hsm.ChangeState("IdleState");
            }

            // Once timer.Exceed(disableMaskPoint) is true, the mask alpha drops straight to 0
            // while the fade-out particles keep playing.
            if (timer.Exceed(owner.disableMaskPoint) && !maskDisabled)
            {
                maskDisabled = true;
                Color color = owner.maskImage.color;
                color.a = 0;
                owner.maskImage.color = color;
            }
        }

        public override void OnExit()
        {
            owner.fxCamera.SetActive(false);
            // Restores alpha to 1 and hides the mask, leaving it opaque for whichever transition
            // reactivates it next.
            Color color = owner.maskImage.color;
            color.a = 1;
            owner.maskImage.color = color;
            ParticleSystemPlayHelper.PlayFx(owner.fadeOutFx, false);
            owner.maskImage.gameObject.SetActive(false);

            if (GameAudioManager.GetInstance())
            {
                // Audio resumes only on leaving the fade-out, pairing with the mute in
                // FadeInState.OnEnter.
                GameAudioManager.GetInstance().ResumeAllAudio();
            }
        }
    }
}
