/*
 * Starts loading the MainMenu scene as soon as this object starts and publishes the load progress
 * as the bindable source "StartLogin". The value starts at 0.1 and is refreshed every frame.
 */
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Gravity.DOB {
    public class StartLogin : BindableMonoBehaviour {
        private float progress;
        private AsyncOperation async;

        private const string BindName = "StartLogin";
        
        public float Progress {
            get {
                return progress;
            }
            set {
                SetProperty(ref progress, value);
            }
        }

        private void Start() {
            Progress = 0.1f;
            async = SceneManager.LoadSceneAsync("MainMenu");
            InitializeCommand();
            BindUtility.AddSource(this, BindName);
        }

        private void OnDestroy() {
            BindUtility.RemoveSource(this);
        }

        private void Update() {
            // Clamp01 caps the shifted value at 1, e.g. a raw 0.45 shows as 0.55, and 0 is shown
            // while no operation exists.
            Progress = async != null ? Mathf.Clamp01(async.progress + 0.1f) : 0;
        }

        private void InitializeCommand() {
        }
    } 
}
