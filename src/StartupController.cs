/*
 * Runs a configured list of startup tasks one after another and exposes the overall progress as
 * the bindable source "Startup". Awake drops two specific worker entries, turns the remaining
 * weights into shares and queues each worker's ITask, and Start launches the first task. Update
 * polls the current task every frame, adding that task's own progress, scaled by its share, to the
 * shares already finished. StartNextTask advances the queue until it is empty, when progress
 * becomes 1.
 */
using Gravity.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartupController : BindableMonoBehaviour {
    private float progress;
    private ITask currentTask;
    private Queue<ITask> pendingList;
    /// <summary>
    /// Maps each queued task back to its config, so its share can be read while it runs and added
    /// once it finishes.
    /// </summary>
    private Dictionary<ITask, TaskConfig> configDictionary;
    public List<TaskConfig> configs;
    public GameObject flexibleWorker;
    public GameObject cnVersionWorker;
    public bool enableDebug = true;

    public float Progress {
        get {
            return progress;
        }
        set {
            SetProperty(ref progress, value);
        }
    }

    private void Awake() {
        configDictionary = new Dictionary<ITask, TaskConfig>();
        pendingList = new Queue<ITask>();

        // 如果是海外细分，则没有进度条，需要忽略进度条Worker
        TaskConfig flexibleConfig = configs.Find(x => x.worker == flexibleWorker);
        // Both entries are removed and their workers deactivated unconditionally, so neither takes
        // part in the sequence or in the weight total.
        configs.Remove(flexibleConfig);
        flexibleWorker.SetActive(false);

        // 如果是中国细分，则没有真实加载场景，需要移除对应的Worker
        TaskConfig cnVersionConfig = configs.Find(x => x.worker == cnVersionWorker);
        configs.Remove(cnVersionConfig);
        cnVersionWorker.SetActive(false);
        
        float sumWeight = 0;
        foreach (TaskConfig config in configs) {
            sumWeight += config.weight;
        }

        foreach (TaskConfig config in configs) {
            // The shares of all listed configs sum to 1, e.g. weights 1, 1, 2 give 0.25, 0.25 and
            // 0.5. A worker without an ITask is skipped after its share is set, so its weight
            // still counts in sumWeight.
            config.percentage = config.weight / sumWeight;
            var task = config.worker.GetComponent<ITask>();
            if (task == null) {
                Debug.LogWarningFormat("Invalid worker {0}", config.worker.name);
                continue;
            }

            pendingList.Enqueue(task);
            // Dictionary.Add throws if the same ITask appears twice, e.g. when one worker is
            // listed in two configs.
            configDictionary.Add(task, config);
        }
    }
    
    private void Start() {
        StartNextTask();
        BindingManager manager = BindingManager.Instance;
        manager.AddSource(this, "Startup");
    }

    private void OnDestroy() {
        BindingManager manager = BindingManager.Instance;
        if (manager != null) {
            manager.RemoveSource(this);
        }
    }
    
    private float doneProgress;
    private bool done;

    private void Update() {
        if (currentTask != null) {
            if (currentTask.IsDone) {
                // A task that completes inside its own StartTask is only noticed here, on the next
                // frame.
                StartNextTask();
            } else {
                var config = configDictionary[currentTask];
                Progress = doneProgress + currentTask.Progress * config.percentage;
            }
        }
    }

    private void StartNextTask() {
        if (pendingList.Count == 0) {
            // All done
            if (enableDebug) {
                Debug.Log("All done");
            }
            currentTask = null;
            Progress = 1;
            done = true;
            return;
        }

        if (currentTask != null) {
            TaskConfig config = configDictionary[currentTask];
            // The finished task's share is added before the next task is dequeued, so the bar
            // holds at the accumulated value between tasks; e.g. after a 0.25 task, doneProgress
            // is 0.25.
            doneProgress += config.percentage;
            Progress = doneProgress;
        }

        currentTask = pendingList.Dequeue();
        if (enableDebug) {
            var config = configDictionary[currentTask];
            Debug.LogFormat("Start next task {0}", config.worker.name);
        }
        currentTask.StartTask();
    }

    [Serializable]
    public class TaskConfig {
        public float weight = 1;
        public GameObject worker;
        internal float percentage;
    }
}
