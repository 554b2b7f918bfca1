// Stands in for the Unity engine: the engine's own part. The host-facing calls (settings, frames, scenes, prefabs,
// queued input) and what the engine does behind the object model: messages found by reflection, the life cycle,
// coroutines, destruction, scene loads and the copy that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string PersistentDataPath = Path.GetFullPath("PlayData");
        public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static float FrameTime = 1 / 30f;

        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static readonly List<string> guiClicks = new List<string>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        // Answers of platform services, which come on a later frame, as the device's do.
        internal static readonly List<Action> nextFrame = new List<Action>();
        internal static AsyncOperation pendingScene;
        internal static string pendingSceneName;
        static readonly List<KeyCode> queuedKeys = new List<KeyCode>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, List<FieldInfo>> serializedFields = new Dictionary<Type, List<FieldInfo>>();
        static double clock, unscaledClock;

        public static IEnumerable<GameObject> AllObjects
        {
            get
            {
                var live = new List<GameObject>();
                foreach (GameObject go in objects)
                {
                    if (!go.destroyed && !go.transform.Root.gameObject.isPrefab)
                    {
                        live.Add(go);
                    }
                }
                return live;
            }
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void RegisterPrefab(string resourcesPath, GameObject prefab)
        {
            prefab.isPrefab = true;
            Refresh(prefab);
            prefabs[resourcesPath] = prefab;
        }

        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name) { isPrefab = true };
        }

        // A click on the IMGUI button with that label in the next frame; false when no button took it, and it is dropped.
        public static bool ClickGui(string label)
        {
            guiClicks.Add(label);
            RunFrame();
            return !guiClicks.Remove(label);
        }

        public static void QueueKeyUp(KeyCode key)
        {
            queuedKeys.Add(key);
        }

        // Starts, Updates, coroutines, LateUpdates, OnGUI, end-of-frame coroutines, destroys, then a scene load.
        public static void RunFrame()
        {
            Time.frame++;
            clock += FrameTime * Time.timeScale;
            unscaledClock += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledDeltaTime = FrameTime;
            Time.time = (float)clock;
            Time.realtimeSinceStartup = (float)unscaledClock;
            keysUp.UnionWith(queuedKeys);
            queuedKeys.Clear();
            Action[] answers = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action answer in answers)
            {
                answer();
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.isEnabled && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            // FixedUpdate is never sent here, while Unity calls it in the frame's fixed-timestep
            // steps before Update.
            SendToStarted("Update");
            RunCoroutines(false);
            SendToStarted("LateUpdate");
            // OnGUI runs once per frame here, while Unity calls it at least twice, for the Layout
            // and Repaint events, and again for each input event.
            SendToStarted("OnGUI");
            RunCoroutines(true);
            while (pendingDestroy.Count > 0)
            {
                Object doomed = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(doomed);
            }
            LoadPendingScene();
            keysUp.Clear();
        }

        public static void RunFor(float seconds)
        {
            double end = unscaledClock + seconds - 1e-6;
            while (unscaledClock < end)
            {
                RunFrame();
            }
        }

        public static void Quit()
        {
            // Only OnApplicationQuit is sent, while a quitting Unity player also destroys its
            // objects and so sends OnDisable and OnDestroy.
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.isEnabled)
                {
                    Call(b, "OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            scenes.Clear();
            prefabs.Clear();
            guiClicks.Clear();
            nextFrame.Clear();
            queuedKeys.Clear();
            keysUp.Clear();
            pendingScene = null;
            clock = unscaledClock = 0;
            Time.frame = 0;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0;
            Time.timeScale = 1;
            PlayerPrefs.Forget();
            QuitRequested = false;
        }

        static void SendToStarted(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.isEnabled && b.started)
                {
                    Call(b, message);
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.WaitsForEndOfFrame == endOfFrame && c.Ready)
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void LoadPendingScene()
        {
            if (pendingScene == null)
            {
                return;
            }
            AsyncOperation operation = pendingScene;
            if (!operation.allowSceneActivation)
            {
                operation.progress = 0.9f;
                return;
            }
            pendingScene = null;
            foreach (GameObject go in AllObjects)
            {
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            if (scenes.TryGetValue(pendingSceneName, out Action build))
            {
                build();
            }
            else
            {
                Debug.LogError("Scene '" + pendingSceneName + "' couldn't be loaded because it has not been added to the build settings");
            }
            operation.progress = 1;
            operation.isDone = true;
        }

        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                (c as MonoBehaviour)?.Refresh();
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        // OnDisable, then OnDestroy on whatever had woken, then the object compares equal to null.
        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored here, while Unity logs an error saying
            // that this is not permitted.
            if (obj.destroyed || obj is Transform)
            {
                return;
            }
            pendingDestroy.Remove(obj);
            if (obj is GameObject go)
            {
                go.dying = true;
                Refresh(go);
                Kill(go);
                go.transform.parentTransform?.children.RemoveAll(t => ReferenceEquals(t, go.transform));
            }
            else if (obj is Component c)
            {
                Kill(c);
                c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Kill(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
            objects.Remove(go);
            go.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour b && !b.dying)
            {
                b.dying = true;
                b.Refresh();
                behaviours.Remove(b);
                if (b.awoken)
                {
                    Call(b, "OnDestroy");
                }
            }
            c.destroyed = true;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in AllObjects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void Call(Object target, string message)
        {
            Invoke(target, FindMessage(target.GetType(), message, 0), null);
        }

        // SendMessage with a value: a method taking one argument, else one taking none.
        internal static void Call(Object target, string message, object value)
        {
            MethodInfo method = FindMessage(target.GetType(), message, 1);
            if (method != null)
            {
                Invoke(target, method, new[] { value });
            }
            else
            {
                Call(target, message);
            }
        }

        static void Invoke(Object target, MethodInfo method, object[] args)
        {
            if (method == null)
            {
                return;
            }
            try
            {
                if (method.Invoke(target, args) is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        // The most-derived declaration of a private, protected or public instance method.
        static MethodInfo FindMessage(Type type, string name, int argumentCount)
        {
            if (messages.TryGetValue((type, name, argumentCount), out MethodInfo method))
            {
                return method;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; method == null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo candidate in t.GetMethods(flags))
                {
                    if (candidate.Name == name && !candidate.IsGenericMethodDefinition && candidate.GetParameters().Length == argumentCount)
                    {
                        method = candidate;
                        break;
                    }
                }
            }
            messages[(type, name, argumentCount)] = method;
            return method;
        }

        // Public or [SerializeField] instance fields, neither readonly nor [NonSerialized], base classes included.
        static List<FieldInfo> SerializedFields(Type type)
        {
            if (!serializedFields.TryGetValue(type, out List<FieldInfo> fields))
            {
                fields = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(flags))
                    {
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        {
                            fields.Add(f);
                        }
                    }
                }
                serializedFields[type] = fields;
            }
            return fields;
        }

        static bool IsSerializableValue(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsEnum && !t.IsPrimitive && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        // Unity's defaults for a new behaviour: "" for a string, an empty array or List, new() for a [Serializable] class.
        internal static void FillDefaults(object obj, int depth)
        {
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(obj) != null || t.IsValueType)
                {
                    continue;
                }
                if (t == typeof(string))
                {
                    f.SetValue(obj, "");
                }
                else if (t.IsArray)
                {
                    f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(obj, Activator.CreateInstance(t));
                }
                else if (IsSerializableValue(t) && !t.IsAbstract && !t.ContainsGenericParameters && depth < 7
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
                {
                    // Nesting stops once depth reaches 7, so deeper [Serializable] fields stay
                    // null here, while Unity's serializer allows a depth of 10.
                    object value = Activator.CreateInstance(t, true);
                    FillDefaults(value, depth + 1);
                    f.SetValue(obj, value);
                }
            }
        }

        // Instantiate: the GameObject with its children and components; references into the copied hierarchy
        // point at the copies.
        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            copy.isPrefab = false;
            Refresh(copy);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { isPrefab = parent == null, layer = source.layer, tag = source.tag };
            copy.active = source.activeSelf;
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            if (source.transform is RectTransform)
            {
                copy.AddComponent(typeof(RectTransform));
            }
            map[source] = copy;
            foreach (Component c in source.components)
            {
                map[c] = c is Transform ? copy.transform : copy.Attach(c.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                }
                return copy;
            }
            Type t = value?.GetType();
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth));
                }
                return copy;
            }
            // Past seven levels of nesting, the [Serializable] value is returned as it is, so the
            // original and the copy share it, while Unity copies such values down to its depth
            // limit of 10.
            if (value != null && IsSerializableValue(t) && depth < 7)
            {
                object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
