// Stands in for the Java class com.unity3d.player.UnityPlayerActivity, the activity the game runs in: runOnUiThread
// runs the runnable (the game has one thread here).
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayerActivity
    {
        public void runOnUiThread(AndroidJavaRunnable runnable)
        {
            runnable();
        }
    }
}
