/*
 * A loading-screen component that on Start loads the scene named in GlobalManager.nextSceneName
 * asynchronously, with activation held back. It publishes Progress, a random tip picture index and
 * tip text to the data-binding system under the name SceneLoader. Update advances the shown
 * progress each frame. Once loading reaches 0.9 it releases activation if sceneActivation is set;
 * otherwise ActivateScene does so.
 */
using Gravity.DataBinding;

using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : BindableMonoBehaviour
{
    AsyncOperation async;

    bool almostDone;
    float progress;
    string tipsText;
    int tipsPictureIndex;

    public int tipsPictureCount = 4;
    public float offset = 0.1f;
    public bool sceneActivation = true;

    public int TipsPictureIndex
    {
        get { return tipsPictureIndex; }
        set { this.SetProperty(ref tipsPictureIndex, value); }
    }

    public string TipsText
    {
        get { return tipsText; }
        set { this.SetProperty(ref tipsText, value); }
    }

    public float Progress
    {
        get { return progress; }
        set { this.SetProperty(ref progress, value); }
    }

    public bool AlmostDone { get { return almostDone; } }

    void Awake()
    {

        progress = 0.01f;

        // Resets the time scale to 1, then unloads unused assets and forces a GC before the new
        // load begins.
        Time.timeScale = 1;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    // Use this for initialization
    void Start ()
    {
        GlobalManager instance = GlobalManager.Instance;

        if (instance && !string.IsNullOrEmpty(instance.nextSceneName))
        {
            LoadScene(instance.nextSceneName);
        }

        TipsPictureIndex = Random.Range(0, tipsPictureCount);

        BindingManager.Instance.AddSource(this, "SceneLoader");
    }

    void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    // Update is called once per frame
    void Update() 
    {
        if (async == null)
        {
            return;
        }

        // Clamping against the current Progress keeps the bar from moving backwards, and offset
        // pushes it ahead: async.progress 0.5 with offset 0.1 shows 0.6, capped at 1.
        Progress = Mathf.Clamp(async.progress + offset, Progress, 1);
        // Unity holds async progress at 0.9 while allowSceneActivation is false, so 0.9 marks a
        // scene that is loaded and waiting to activate.
        almostDone = async.progress >= 0.9f;

        if (almostDone && sceneActivation)
        {
            async.allowSceneActivation = true;
            Progress = 1;
        }

        if (async.isDone)
        {
            async = null;
        }
    }

    IEnumerator DoLoadScene(string sceneName)
    {
        Progress = 0;

        yield return new WaitForEndOfFrame();

        Application.backgroundLoadingPriority = ThreadPriority.High;
        async = SceneManager.LoadSceneAsync(sceneName);
        async.allowSceneActivation = false;

        yield return async;
    }

    void LoadScene(string sceneName)
    {
        StartCoroutine(DoLoadScene(sceneName));
    }

    public void ActivateScene()
    {
        if (async == null)
        {
            Debug.Log("Null async object");
            return;
        }

        async.allowSceneActivation = true;
    }
}
