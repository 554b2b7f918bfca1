/*
 * Wraps a scene change as an ITask for the startup sequence. StartTask marks the task done at once
 * and hands the named scene to SceneChangeController. The coroutine and Update path instead load
 * the scene with activation held, then release it once loading reaches 0.9.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class SceneLoadingTask : MonoBehaviour, ITask {
    private bool done;
    private AsyncOperation async;
    public string sceneName;
    public bool enableDebug;

    public float Progress {
        get {
            if (done) {
                return 1;
            }

            // +0.1f because 0.9 is the maximal progress value of AsyncOperation
            float progress = Mathf.Clamp01(async.progress + 0.1f);
            return progress;
        }
    }
    
    public bool IsDone {
        get {
            return done;
        }
    }

    private void Update() {
        if (async != null) {
            bool isDone = async.progress >= 0.9f;
            if (isDone && !done) {
                if (enableDebug) {
                    Debug.LogFormat("Activate scene {0}", sceneName);
                }
                async.allowSceneActivation = true;
                done = true;
            }
        }
    }

    public void StartTask() {
        done = true;
        SceneChangeController.Instance.OpenLevel(sceneName);
    }

    private IEnumerator LoadScene() {
        Application.backgroundLoadingPriority = ThreadPriority.High;
        async = SceneManager.LoadSceneAsync(sceneName);
        // 需要切换到主菜单界面再激活场景切换
        async.allowSceneActivation = false;
        yield return async;
    }
}
