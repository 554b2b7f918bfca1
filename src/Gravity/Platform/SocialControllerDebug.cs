/*
 * Draws a draggable IMGUI window that shows whether the local social user is authenticated. Its
 * buttons ask SocialController to authenticate or to open the leaderboard and achievement screens.
 */
using UnityEngine;

namespace Gravity.Platform
{
    public class SocialControllerDebug : MonoBehaviour
    {
        public int windowID;
        public Rect windowRect = new Rect(10, 10, 300, 100);

        void OnGUI()
        {
            // The returned rect is stored back so that a drag persists between frames; windowID
            // must differ from the IDs of other open GUILayout windows.
            windowRect = GUILayout.Window(windowID, windowRect, DebugWindow, "SocialController Debug");
        }
        
        void DebugWindow(int id)
        {
            GUILayout.BeginHorizontal();
            {
                GUILayout.Label("State");
                GUILayout.Label($"Authenticated={Social.localUser.authenticated}");
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            {
                GUILayout.Label("Command");
                if (GUILayout.Button("Authenticate"))
                {
                    SocialController.Instance.Authenticate();
                }
                if (GUILayout.Button("Leaderboard UI"))
                {
                    SocialController.Instance.ShowLeaderboardUI();
                }
                if (GUILayout.Button("Achievements UI"))
                {
                    SocialController.Instance.ShowAchievementsUI();
                }
            }
            GUILayout.EndHorizontal();

            // Called last so that the buttons receive their clicks first and the rest of the
            // window acts as the drag handle.
            GUI.DragWindow();
        }
    }
}
