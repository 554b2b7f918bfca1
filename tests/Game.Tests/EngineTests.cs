using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // The engine stand-in is static, so every test that uses it belongs to this collection.
    [Collection("Engine")]
    public class EngineTests
    {
        public EngineTests()
        {
            EngineHost.Reset();
        }

        class Probe : MonoBehaviour
        {
            public List<string> log;

            void Awake() { log.Add("Awake"); }
            void OnEnable() { log.Add("OnEnable"); }
            void OnDisable() { log.Add("OnDisable"); }
            void OnDestroy() { log.Add("OnDestroy"); }

            IEnumerator Start()
            {
                log.Add("Start");
                yield return new WaitForSeconds(0.1f);
                log.Add("Waited");
            }

            void Update()
            {
                if (!log.Contains("Update"))
                {
                    log.Add("Update");
                }
            }
        }

        [Serializable]
        public class Slot
        {
            public GameObject item;
        }

        class Holder : MonoBehaviour
        {
            public GameObject child;
            public Transform outside;
            public List<GameObject> items;
            public Slot slot;
            [SerializeField]
            Holder self;

            public Holder Self
            {
                get { return self; }
                set { self = value; }
            }
        }

        [Fact]
        public void LifeCycleRunsInUnityOrder()
        {
            var log = new List<string>();
            var go = new GameObject("probe");
            go.SetActive(false);
            go.AddComponent<Probe>().log = log;
            Assert.Empty(log);

            go.SetActive(true);
            EngineHost.RunFrame();
            Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update" }, log);
            EngineHost.RunFor(0.05f);
            Assert.DoesNotContain("Waited", log);
            EngineHost.RunFor(0.1f);
            Assert.Equal("Waited", log[^1]);

            go.SetActive(false);
            go.SetActive(true);
            Assert.Equal(new[] { "OnDisable", "OnEnable" }, log.GetRange(5, 2));
        }

        [Fact]
        public void DestroyedObjectsCompareEqualToNull()
        {
            var go = new GameObject("doomed");
            var probe = go.AddComponent<Probe>();
            Object.Destroy(go);
            Assert.True(go != null);

            EngineHost.RunFrame();
            Assert.True(go == null);
            Assert.True(probe == null);
            Assert.False(probe);
            Assert.Equal(new[] { "OnDisable", "OnDestroy" }, probe.log.GetRange(probe.log.Count - 2, 2));
            Assert.Null(GameObject.Find("doomed"));
            Assert.Null(Object.FindObjectOfType<Probe>());
        }

        [Fact]
        public void SceneLoadKeepsDontDestroyOnLoadAndBuildsTheScene()
        {
            var kept = new GameObject("kept");
            Object.DontDestroyOnLoad(kept);
            var dropped = new GameObject("dropped");
            EngineHost.RegisterScene("Next", () => new GameObject("built"));

            AsyncOperation load = SceneManager.LoadSceneAsync("Next");
            Assert.False(load.isDone);
            EngineHost.RunFrame();
            Assert.True(load.isDone);
            Assert.True(kept);
            Assert.False(dropped);
            Assert.NotNull(GameObject.Find("built"));
        }

        [Fact]
        public void InstantiateRemapsReferencesInsideTheCopy()
        {
            GameObject prefab = EngineHost.CreatePrefab("P");
            var child = new GameObject("C");
            child.transform.SetParent(prefab.transform);
            var outside = new GameObject("O");
            var holder = prefab.AddComponent<Holder>();
            holder.child = child;
            holder.outside = outside.transform;
            holder.items.Add(child);
            holder.slot.item = child;
            holder.Self = holder;
            Assert.Null(Object.FindObjectOfType<Holder>());

            Holder copy = Object.Instantiate(holder);
            GameObject copiedChild = copy.transform.GetChild(0).gameObject;
            Assert.Equal("P(Clone)", copy.name);
            Assert.Same(copy, Object.FindObjectOfType<Holder>());
            Assert.Same(copiedChild, copy.child);
            Assert.Same(copiedChild, copy.items[0]);
            Assert.Same(copiedChild, copy.slot.item);
            Assert.Same(copy, copy.Self);
            Assert.Same(outside.transform, copy.outside);
            Assert.Same(child, holder.items[0]);
        }
    }
}
