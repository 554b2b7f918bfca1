// Stands in for the Unity engine: SceneManager. The load happens at the end of the frame: every root object not
// kept with DontDestroyOnLoad is destroyed, then the builder the host registered for the name runs.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            EngineHost.pendingScene = operation;
            EngineHost.pendingSceneName = sceneName;
            return operation;
        }
    }
}
