/*
 * Drives a page-turn effect in four stages. The current screen is captured into one render
 * texture, and listeners are told to prepare the neighbouring page. The screen is then captured
 * into a second texture, and both textures are mapped onto the 3D page meshes while the book
 * animation plays. Next and Previous start a coroutine only while the state is Idle; it sets
 * Turning, hides the UI pages, polls the animator through the state controller, then restores
 * blank materials, shows the UI again and raises the matching end event. A static Instance is set
 * in Awake and cleared on disable.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BookController : MonoBehaviour
{
    /// <summary>
    /// Turning makes Next and Previous return at once until the running coroutine sets Idle again.
    /// </summary>
    public enum State
    {
        Idle,
        Turning,
    }

    /// <summary>
    /// Screen-sized capture of the page as it was before the turn; BookControllerDebug reads it
    /// directly.
    /// </summary>
    internal RenderTexture renderTextureA;
    /// <summary>
    /// Screen-sized capture taken after the PrepareNextPage or PreparePreviousPage listeners have
    /// run.
    /// </summary>
    internal RenderTexture renderTextureB;

    public RectTransform pageUI;
    public RectTransform endlessPageUI;

    public Canvas pageCanvas;

    public Camera meshCamera;

    /// <summary>
    /// World-space corners of the page mesh area; UpdateMaterials projects them through meshCamera
    /// to find which part of the screen-sized captures each page shows.
    /// </summary>
    public Transform meshMinNode;
    public Transform meshMaxNode;

    public Texture blankTexture;

    public Page pageA;
    public Page pageB;

    public Animator bookAnimator;
    public AnimatorStateController bookAnimatorStateController;

    public bool enableDebug;

    private SnapShotEffect snapShotEffect;

    private State currentState;

    private static BookController instance;
    
    /// <summary>
    /// The Next hash is polled with CheckAnimatorStateTime and the Previous hash with IsExit; all
    /// three are bound to layer 0 in Start.
    /// </summary>
    private static readonly int PreviousStateHash = Animator.StringToHash("Previous");
    private static readonly int NextStateHash = Animator.StringToHash("Next");
    private static readonly int IdleStateHash = Animator.StringToHash("Idle");

    public event Action TurningNextEnd;
    public event Action TurningPreviousEnd;

    public event Action PrepareNextPage;
    public event Action PreparePreviousPage;

    /// <summary>
    /// The Unity bool test also treats a destroyed controller as missing, so the scene is searched
    /// again; if none is found, this logs and returns null.
    /// </summary>
    public static BookController Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(BookController)) as BookController;
                if (!instance)
                {
                    Debug.Log("Can not find BookController instance");
                }
            }

            return instance;
        }
    }

    private void Awake()
    {
        // Assigned unconditionally, so the most recently awakened controller replaces any earlier
        // one.
        instance = this;
        this.CreateRenderTextures();
        this.snapShotEffect = GetComponent<SnapShotEffect>();
        // Animation events from the book animator are not fired; turn completion is found by
        // polling instead.
        this.bookAnimator.fireEvents = false;
    }

    private void Start()
    {
        this.bookAnimatorStateController.BindTagLayer(PreviousStateHash, 0);
        this.bookAnimatorStateController.BindTagLayer(NextStateHash, 0);
        this.bookAnimatorStateController.BindTagLayer(IdleStateHash, 0);
    }

    /// <summary>
    /// Textures take the screen size at Awake and are not resized later; they have no depth buffer.
    /// </summary>
    private void CreateRenderTextures()
    {
        int width = Screen.width;
        int height = Screen.height;

        this.renderTextureA = new RenderTexture(width, height, 0);
        this.renderTextureA.filterMode = FilterMode.Bilinear;
        this.renderTextureA.Create();

        this.renderTextureB = new RenderTexture(width, height, 0);
        this.renderTextureB.filterMode = FilterMode.Bilinear;
        this.renderTextureB.Create();
    }

    private void OnDisable()
    {
        instance = null;
    }

    /// <summary>
    /// Projects both mesh corners to viewport space (0..1), using the min corner as texture offset
    /// and the corner difference as scale, so each material samples only the screen region under
    /// the mesh. Example: min (0.1, 0.2) and max (0.9, 0.8) give offset (0.1, 0.2) and scale (0.8,
    /// 0.6); z is dropped by the Vector2 conversion. `from` shows capture A, `to` shows capture B.
    /// </summary>
    private void UpdateMaterials(Page from, Page to)
    {
        if (this.enableDebug)
        {
            Debug.Log("UpdateMaterial");
        }

        Vector3 pointMin = this.meshMinNode.position;
        Vector3 pointMax = this.meshMaxNode.position;

        Vector3 minUV = this.meshCamera.WorldToViewportPoint(pointMin);
        Vector3 maxUV = this.meshCamera.WorldToViewportPoint(pointMax);

        Vector3 scale = maxUV - minUV;
        Vector3 offset = minUV;

        Material mat_from = from.renderer.materials[from.materialIndex];
        mat_from.mainTexture = this.renderTextureA;
        mat_from.SetTextureOffset("_MainTex", offset);
        mat_from.SetTextureScale("_MainTex", scale);

        Material mat_to = to.renderer.materials[to.materialIndex];
        mat_to.mainTexture = this.renderTextureB;
        mat_to.SetTextureOffset("_MainTex", offset);
        mat_to.SetTextureScale("_MainTex", scale);
    }

    /// <summary>
    /// Undoes UpdateMaterials: both pages get blankTexture with zero offset and unit scale.
    /// </summary>
    private void ResetMaterials()
    {
        if (this.enableDebug)
        {
            Debug.Log("ResetMaterials");
        }

        Material mat_blank_A = this.pageA.renderer.materials[this.pageA.materialIndex];
        mat_blank_A.mainTexture = this.blankTexture;
        mat_blank_A.SetTextureOffset("_MainTex", Vector2.zero);
        mat_blank_A.SetTextureScale("_MainTex", Vector2.one);

        Material mat_blank_B = this.pageB.renderer.materials[this.pageB.materialIndex];
        mat_blank_B.mainTexture = this.blankTexture;
        mat_blank_B.SetTextureOffset("_MainTex", Vector2.zero);
        mat_blank_B.SetTextureScale("_MainTex", Vector2.one);
    }

    /// <summary>
    /// A call made during a turn is dropped, not queued.
    /// </summary>
    public void Next()
    {
        if (this.currentState == State.Turning)
        {
            return;
        }

        this.StartCoroutine(this.TurningNextAsync());
    }

    public void Previous()
    {
        if (this.currentState == State.Turning)
        {
            return;
        }

        this.StartCoroutine(this.TurningPreviousAsync());
    }
    private IEnumerator TurningNextAsync()
    {
        if (this.enableDebug)
        {
            Debug.Log("TurningNextAsync");
        }

        // Set before the first yield, so StartCoroutine has already marked Turning when Next
        // returns and a second call in the same frame is rejected.
        this.currentState = State.Turning;

        // Captures the old page before any listener changes the UI.
        this.snapShotEffect.TakeSnapShot(this.renderTextureA);

        yield return null;

        if (this.PrepareNextPage != null)
        {
            this.PrepareNextPage();
        }

        // This extra frame between the prepare event and the second capture exists only in the
        // next direction; the previous direction captures in the same frame as its event.
        yield return null;

        this.snapShotEffect.TakeSnapShotWithReplacement(this.renderTextureB, this.renderTextureA);

        this.bookAnimator.Play("OpenPage");

        yield return null;

        // UI pages are hidden only after the animation has started and a frame has passed; from
        // here the meshes show the captures, pageA the old page and pageB the new one.
        this.pageUI.gameObject.SetActive(false);
        this.endlessPageUI.gameObject.SetActive(false);

        this.UpdateMaterials(this.pageA, this.pageB);

        // No timeout: if CheckAnimatorStateTime never reports the Next state at 0.9, the
        // controller stays in Turning.
        while (true)
        {
            if (this.bookAnimatorStateController.CheckAnimatorStateTime(NextStateHash, 0.9f))
            {
                break;
            }

            yield return null;
        }

        this.bookAnimator.Play("KeepOpen");

        if (this.enableDebug)
        {
            Debug.Log("Next animation end");
        }

        // Idle is set before TurningNextEnd is raised, so a handler may start another turn.
        this.currentState = State.Idle;

        this.ResetMaterials();

        this.pageUI.gameObject.SetActive(true);
        this.endlessPageUI.gameObject.SetActive(true);

        if (this.TurningNextEnd != null)
        {
            this.TurningNextEnd();
        }
    }

    /// <summary>
    /// Mirrors the next turn with ClosePage and the mesh roles swapped (pageB old, pageA new); it
    /// waits for the Previous state to exit instead of a time threshold.
    /// </summary>
    private IEnumerator TurningPreviousAsync()
    {
        if (this.enableDebug)
        {
            Debug.Log("TurningPreviousAsync");
        }

        this.currentState = State.Turning;

        this.snapShotEffect.TakeSnapShot(this.renderTextureA);

        yield return null;

        if (this.PreparePreviousPage != null)
        {
            this.PreparePreviousPage();
        }

        this.snapShotEffect.TakeSnapShotWithReplacement(this.renderTextureB, this.renderTextureA);

        this.bookAnimator.Play("ClosePage");

        yield return null;

        this.pageUI.gameObject.SetActive(false);
        this.endlessPageUI.gameObject.SetActive(false);

        this.UpdateMaterials(this.pageB, this.pageA);

        while (!this.bookAnimatorStateController.IsExit(PreviousStateHash))
        {
            yield return null;
        }

        this.bookAnimator.Play("KeepOpen");

        if (this.enableDebug)
        {
            Debug.Log("Previous animation end");
        }

        this.currentState = State.Idle;

        this.ResetMaterials();

        this.pageUI.gameObject.SetActive(true);
        this.endlessPageUI.gameObject.SetActive(true);

        if (this.TurningPreviousEnd != null)
        {
            this.TurningPreviousEnd();
        }
    }

    /// <summary>
    /// Chooses which material slot of a renderer receives the page capture.
    /// </summary>
    [Serializable]
    public class Page
    {
        public Renderer renderer;
        public int materialIndex;
    }
}
