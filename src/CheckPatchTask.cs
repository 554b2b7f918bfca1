/*
 * Initializes the AssetBundle manager as a loading task. It uses the server URL when the device
 * has network access and the StreamingAssets copy when it has none, and a failed server attempt
 * resets the manager and retries locally. InitializeManager reports through the shared
 * successFlag, which Initialize reads after each attempt. Success marks the task done, while a
 * local failure opens an error message box and leaves the task unfinished.
 */
using UnityEngine;
using System.Collections;
using AssetBundles;

public class CheckPatchTask : MonoBehaviour, ITask {

	public string serverUrl;
	public string messageBoxName;

	public bool enableDebug;
	
	#region ITask implementation
	
	private float progress;
	private bool isDone;

	private bool successFlag;
	
	public float Progress {
		get { return progress; }
	}
	
	public bool IsDone {
		get { return isDone; }
	}
	
	public void StartTask() {
		StartCoroutine (Initialize ());
	}
	
	#endregion

	private IEnumerator Initialize() {
		AssetBundleManager.logMode = AssetBundleManager.LogMode.JustErrors;
		var localPath = string.Format("{0}/AssetBundles/", Application.streamingAssetsPath);

		var useLocal = false;
		useLocal = Application.internetReachability == NetworkReachability.NotReachable;

		if (useLocal) {
			yield return StartCoroutine(InitializeManager(localPath));
		} else {
			yield return StartCoroutine(InitializeManager(serverUrl));
		}

		if (successFlag) {
			OnAssetBundleSuccess();
		} else {
			if (useLocal) {
				OnLocalAssetBundleFailed();
			} else {

				if (enableDebug) {
					Debug.Log("Failed to download server AssetBundles, use local instead.");
				}

				// try local.
				AssetBundleManager.Reset();
				// Reset clears the failed server attempt before the local retry.
				yield return StartCoroutine(InitializeManager(localPath));

				if (successFlag) {
					OnAssetBundleSuccess();
				} else {
					OnLocalAssetBundleFailed();
				}
			}
		}
	}

	void OnLocalAssetBundleFailed() {
		if (enableDebug) {
			Debug.LogFormat("Failed to load local AssetBundle.");
		}

		var args = new MessageBoxManager.MessageBoxArgs();
		args.titleText = "数据错误";
		args.messageText = "游戏资源错误\n请重新安装游戏！";
		args.yesText = "确定";
		args.resultCallback = OnMessageBox;
		MessageBoxManager.Instance.Open(messageBoxName, args);
	}

	void OnAssetBundleSuccess() {
		if (enableDebug) {
			Debug.LogFormat("AssetBundle initialized.");
		}
		
		isDone = true;
		progress = 1f;
	}

	private void OnMessageBox(MessageBoxResult result) {
		// Confirming quits the application; the box is closed whatever the answer.
		if (result == MessageBoxResult.Yes) {
			Application.Quit();
		}
		MessageBoxManager.Instance.Close(messageBoxName, true);
	}

	/// <summary>
	/// Points the manager at url, or at the development server when url is null, runs the
	/// initialization coroutine if one is returned, and sets successFlag by whether a manifest
	/// object was loaded.
	/// </summary>
	IEnumerator InitializeManager(string url) {
		// Initialize AssetBundleManifest which loads the AssetBundleManifest object.
		// AssetBundle URL Override.
		if (url == null) {
			if (enableDebug) {
				Debug.LogFormat("Initialize Manager with development mode.");
			}
			AssetBundleManager.SetDevelopmentAssetBundleServer();
		} else {
			if (enableDebug) {
				Debug.LogFormat("Initialize Manager. url={0}", url);
			}
			AssetBundleManager.SetSourceAssetBundleURL(url);
		}
		var request = AssetBundleManager.Initialize();
		if (request != null) {
			yield return StartCoroutine(request);
		}

		successFlag = AssetBundleManager.AssetBundleManifestObject != null;
	}
}
