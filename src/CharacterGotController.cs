/*
 * Shows a character-obtained panel driven by a small state machine built in Start, so GotCharacter
 * only works after Start has run. GotCharacter stores the name key, shows the localized name,
 * opens the panel, plays the background effect and coin sound, and enters CharacterScaleInState.
 * That state moves the current character model under characterParent, puts its first renderer on
 * the UI layer, and eases it from the configured start pose to the identity pose while fading in
 * the mask. The scale and alpha-fade configs then play their animator triggers and move on to the
 * state each config names. OnExitPanel enters FadeOutState, which reverses the pose, fades the
 * mask, and then restores the model's parent, layer and pose. Both directions share characterModel
 * and originalParent, and only CharacterScaleInState sets them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterGotController : MonoBehaviour
{
    /// <summary>
    /// Supplies the animator, in and out triggers, duration and next state name that ScaleState and
    /// FadeOutState use.
    /// </summary>
    public InGameCardController.ScaleConfig currentScaleConfig;

    public InGameCardController.AlphaFadeConfig alphaFadeConfig;
    public GameObject panelRoot;

    public ParticleSystem bgFx;
    private HierarchicalStateMachine hsm; 

    public Text characterNameText;
    public Image mask;

    /// <summary>
    /// Given in 0 to 255 and divided by 255 for Color alpha; for example, 204 gives a peak alpha of
    /// 0.8.
    /// </summary>
    [Range(0, 255)]
    public float maskAlpha;

    public Transform characterParent;
    /// <summary>
    /// Set when CharacterScaleInState starts and used by FadeOutState to put the model back under
    /// its earlier parent.
    /// </summary>
    Transform characterModel;
    Transform originalParent;

    public float fadeOutDuration;

    public AnimationCurve rotateCurve;
    public AnimationCurve maskAlphaCurve;

    /// <summary>
    /// These are the model's local pose under characterParent when scale-in starts and the pose
    /// FadeOutState eases back toward.
    /// </summary>
    public Vector3 startPosition;
    public Vector3 startScale;

    [Rotation]
    public Quaternion startRotation;
    string characterNameKey;
    public bool enableDebug;

    public string uiLayerName = "UI";
    public string playerLayerName = "Player";
    public float characterScaleInDuration = 0.75f;

    /// <summary>
    /// Awake sets this and OnDisable clears it, so after a disable the getter searches the scene
    /// again with FindObjectOfType.
    /// </summary>
    static CharacterGotController instance;
    public static CharacterGotController Instance
    {
        get
        {
            if(instance == null)
            {
                instance = FindObjectOfType<CharacterGotController>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDisable()
    {
        instance = null;
    }

    void Start()
    {
        // The states are referred to elsewhere by the strings IdleState, ScaleState,
        // AlphaFadeState, FadeOutState and CharacterScaleInState, and the machine starts idle.
        hsm = new HierarchicalStateMachine(enableDebug, gameObject);
        List<IState> states = new List<IState>();
        states.Add(new IdleState(this, hsm));
        states.Add(new ScaleState(this, hsm));
        states.Add(new AlphaFadeState(this, hsm));
        states.Add(new FadeOutState(this, hsm));
        states.Add(new CharacterScaleInState(this, hsm));
        hsm.Init(states, "IdleState");
        // Subscribing here means a language switch while the panel is open rewrites the name text;
        // OnDestroy removes the handler.
        Localization.Instance.LanguageChanged += UpdateCharacterName;
    }

    void OnDestroy()
    {
        Localization.Instance.LanguageChanged -= UpdateCharacterName;
    }
    void Update()
    {
        hsm.Update();
    }

    void UpdateCharacterName()
    {
        // Reads the text again for the stored key, so this is all a language change has to call.
        characterNameText.text = Localization.Instance.Get(characterNameKey);
    }

    public void GotCharacter(string characterName)
    {
        characterNameKey = characterName;
        UpdateCharacterName();
        hsm.ChangeState("CharacterScaleInState", true);
        panelRoot.SetActive(true);
        ParticleSystemPlayHelper.PlayFx(bgFx,true);

        PlayAddCoinAudio();
    }

    void PlayAddCoinAudio()
    {
        if (GameAudioManager.GetInstance())
        {
            GameAudioManager.GetInstance().PlaySingleAudio(AudioName.CoinAdd);
        }      
    }

    public void OnExitPanel()
    {
        hsm.ChangeState("FadeOutState", true);
    }

    #region state

    class IdleState : State<CharacterGotController>
    {
        public IdleState(CharacterGotController owner, HierarchicalStateMachine hsm) : base(owner, hsm) 
        { 
        }
    }

    class CharacterScaleInState : State<CharacterGotController>
    {
        Timer timer;

        Vector3 startPosition;
        Vector3 startScale;
        Quaternion startRotation;

        public CharacterScaleInState(CharacterGotController owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
            // The duration is read once here, so a later change to characterScaleInDuration has no
            // effect on this timer.
            timer = new Timer(owner.characterScaleInDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            // The mask is shown at alpha 0 so that the fade below starts from invisible.
            owner.mask.gameObject.SetActive(true);
            Color color = owner.mask.color;
            color.a = 0;
            owner.mask.color = color;
            // Change character.
            GameObject character = InstanceManager.Instance.customizationController.CurrentCharacter;
            owner.characterModel = character.transform;
            // The earlier parent is kept so that FadeOutState.OnExit can put the model back.
            owner.originalParent = owner.characterModel.parent;
            owner.characterModel.SetParent(owner.characterParent);

            owner.characterModel.localPosition = owner.startPosition;
            owner.characterModel.localRotation = owner.startRotation;
            owner.characterModel.localScale = owner.startScale;
            // Change layer.
            Renderer renderer = owner.characterModel.GetComponentInChildren<Renderer>();
            // Only the first Renderer that GetComponentInChildren finds changes layer; any other
            // renderers keep theirs.
            renderer.gameObject.layer = LayerMask.NameToLayer(owner.uiLayerName);

            startPosition = owner.characterModel.localPosition;
            startScale = owner.characterModel.localScale;
            startRotation = owner.characterModel.localRotation;

        }

        public override void Update()
        {
            timer.Update();
            // ChangeState does not return here, so the pose and mask are still written for this
            // frame.
            if(timer.IsEnd)
            {
                hsm.ChangeState("ScaleState", true);
            }

            float rate = timer.NormalizedTime;
            owner.characterModel.localPosition = Vector3.Lerp(startPosition, Vector3.zero, rate);
            // Rotation follows rotateCurve, while position and scale ease linearly with rate.
            owner.characterModel.localRotation = Quaternion.Lerp(startRotation, Quaternion.identity, owner.rotateCurve.Evaluate(rate));
            owner.characterModel.localScale = Vector3.Lerp(startScale, Vector3.one, rate);

            Color color = owner.mask.color;
            // Example: with maskAlpha 204 and a curve value of 0.5, alpha becomes Lerp(0, 0.8,
            // 0.5) = 0.4.
            color.a = Mathf.Lerp(0, owner.maskAlpha / 255, owner.maskAlphaCurve.Evaluate(rate));
            owner.mask.color = color;
        }
    }

    class ScaleState : State<CharacterGotController>
    {
        Timer timer;

        public ScaleState(CharacterGotController owner, HierarchicalStateMachine hsm) : base(owner, hsm) 
        { 
        }

        public override void OnEnter()
        {
            // The timer is rebuilt on every entry, so the config's current duration applies each
            // time.
            timer = new Timer(owner.currentScaleConfig.duration, false);

            InGameCardController.ScaleConfig scaleDownConfig = owner.currentScaleConfig;
            scaleDownConfig.animator.gameObject.SetActive(true);
            scaleDownConfig.animator.SetTrigger(scaleDownConfig.triggerName);
        }

        public override void Update()
        {
            InGameCardController.ScaleConfig scaleConfig = owner.currentScaleConfig;
            timer.Update();
            if(timer.IsEnd)
            {
                // The next state comes from the config, so the order of the sequence is set by
                // data and not by code.
                hsm.ChangeState(scaleConfig.nextStateName, true);
            }
        }
    }
    
    class AlphaFadeState : State<CharacterGotController>
    {
        Timer timer;

        public AlphaFadeState(CharacterGotController owner, HierarchicalStateMachine hsm) : base(owner, hsm) 
        { 
        }

        public override void OnEnter()
        {
            // As in ScaleState, the duration is read again from the config on every entry.
            timer = new Timer(owner.alphaFadeConfig.duration, false);

            InGameCardController.AlphaFadeConfig alphaFade = owner.alphaFadeConfig;
            alphaFade.animator.gameObject.SetActive(true);
            alphaFade.animator.SetTrigger(alphaFade.triggerName);
        }

        public override void Update()
        {
            InGameCardController.AlphaFadeConfig alphaFade = owner.alphaFadeConfig;
            timer.Update();
            if(timer.IsEnd)
            {
                hsm.ChangeState(alphaFade.nextStateName, true);
            }
        }
    }

    class FadeOutState : State<CharacterGotController>
    {
        Timer timer;
        float maskAlpha; 

        public FadeOutState(CharacterGotController owner, HierarchicalStateMachine hsm) : base(owner, hsm) 
        {
            // Built once, like the scale-in timer, with the fadeOutDuration present at Start.
            timer = new Timer(owner.fadeOutDuration, false);
        }

        public override void OnEnter()
        {
            timer.Reset();
            // The out trigger is sent to both animators even though OnExit later deactivates their
            // objects.
            owner.alphaFadeConfig.animator.SetTrigger(owner.alphaFadeConfig.outTriggerName);
            owner.currentScaleConfig.animator.SetTrigger(owner.currentScaleConfig.outTriggerName);
            Color color = owner.mask.color;
            // Keeping the current alpha lets the fade start from wherever scale-in left the mask,
            // even if the panel is closed partway through.
            maskAlpha = color.a; 
            // Stop fx
            {
                ParticleSystemPlayHelper.PlayFx(owner.bgFx, false); 
            }
        }

        public override void Update()
        {
            timer.Update();
            if(timer.IsEnd)
            {
                hsm.ChangeState("IdleState", true);
                return;
            }
                        
            float rate = timer.NormalizedTime;
            Color color = owner.mask.color;
            // Example: with a starting alpha of 0.8 and a rate of 0.25, alpha becomes 0.6.
            color.a = Mathf.Lerp(maskAlpha, 0.0f, rate);
            owner.mask.color = color;

            // This mirrors scale-in, easing from the identity pose back to the configured start
            // pose.
            owner.characterModel.localPosition = Vector3.Lerp(Vector3.zero, owner.startPosition, rate);
            owner.characterModel.localRotation = Quaternion.Lerp(Quaternion.identity, owner.startRotation, rate);
            owner.characterModel.localScale = Vector3.Lerp(Vector3.one, owner.startScale, rate);
        }

        public override void OnExit()
        {
            owner.alphaFadeConfig.animator.gameObject.SetActive(false);
            owner.currentScaleConfig.animator.gameObject.SetActive(false);
            owner.mask.gameObject.SetActive(false);
            owner.panelRoot.SetActive(false);

            // The model goes back to its earlier parent and the player layer before its local pose
            // is reset to identity there.
            SetCharacterModel();
            owner.characterModel.localPosition = Vector3.zero;
            owner.characterModel.localRotation = Quaternion.identity;
            owner.characterModel.localScale = Vector3.one;
        }

        void SetCharacterModel()
        {     
            // The same first Renderer that scale-in moved to the UI layer is returned to the
            // player layer.
            owner.characterModel.SetParent(owner.originalParent);
            Renderer renderer = owner.characterModel.GetComponentInChildren<Renderer>();
            renderer.gameObject.layer = LayerMask.NameToLayer(owner.playerLayerName); 
        }
    }
    #endregion
}
