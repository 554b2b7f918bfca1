/*
 * Loads each configured data file in turn as a TextAsset from an AssetBundle and hands it to
 * DataManager for preloading, reporting progress between items. A failed item opens an error
 * message box, but the loop moves on, so the task still ends done.
 */
using UnityEngine;
using System.Collections;
using AssetBundles;
using System.Collections.Generic;
using System.IO;
using System;

public class DataPreloadTask : MonoBehaviour, ITask {

	[Serializable]
	public class DataItem {
		public string path;
		public string typeName;
	}

	public string messageBoxName;

	public List<DataItem> dataList;
	private float progress;
	private bool done;
	
	#region ITask implementation
	
	public float Progress {
		get { return progress; }
	}
	
	public bool IsDone {
		get { return done; }
	}
	
	public void StartTask() {
		StartCoroutine (PreLoadData());
	}

	void OnAssetBundleFailed(DataItem item) {
		Debug.LogErrorFormat("Failed to load data {0}", item.path);
		
		var args = new MessageBoxManager.MessageBoxArgs();
		args.titleText = "数据错误";
		args.messageText = "游戏资源读取错误！";
		args.yesText = "确定";
		args.resultCallback = OnMessageBox;
		MessageBoxManager.Instance.Open(messageBoxName, args);
	}
	
	private void OnMessageBox(MessageBoxResult result) {
		if (result == MessageBoxResult.Yes) {
			Application.Quit();
		}
		MessageBoxManager.Instance.Close(messageBoxName, true);
	}

	IEnumerator PreLoadData() {
		for (var i = 0; i < dataList.Count; i++) {
			var item = dataList[i];
			yield return StartCoroutine(LoadFromAssetBundle(item));

			// Progress counts the items started before this one: with 4 items it reads 0, 0.25,
			// 0.5 and 0.75, then 1 after the loop.
			progress = (float)i / dataList.Count;
			yield return null;
		}

		progress = 1;
		done = true;
	}

	IEnumerator LoadFromAssetBundle(DataItem item) {
		// The bundle is the lower-cased directory of Data/path and the asset is its file name;
		// path Map1 gives bundle data and asset Map1.
		var bundlePath = string.Format("{0}/{1}", "Data",  item.path);
		var type = Type.GetType(item.typeName);
		var assetBundleName = Path.GetDirectoryName(bundlePath).ToLower();
		var assetName = Path.GetFileName(bundlePath);

		var request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(TextAsset));
		if (request == null) {
			OnAssetBundleFailed(item);
			yield break;
		}

		yield return StartCoroutine(request);
		var asset = request.GetAsset<TextAsset>();

		if (asset == null) {
			OnAssetBundleFailed(item);
			yield break;
		}

		DataManager.Instance.PreLoad(item.path, type, asset);

	}
	
	#endregion
}
