/*
 * Records the target scene in GlobalManager.nextSceneName, loads it directly, then unloads unused
 * assets and forces a GC; an empty name or a missing GlobalManager skips all of it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoaderManager
{
    public static bool isUseAsyn = true;

    public static void LoadScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName) || GlobalManager.Instance == null)
        {
            return;
        }
        GlobalManager.Instance.nextSceneName = sceneName;

        SceneManager.LoadScene(sceneName);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}
