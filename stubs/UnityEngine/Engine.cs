// Stand-in for the Unity engine: the player's part for the host (scenes, resources, frame loop, output).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Hosting
{
    public static class Engine
    {
        public const int ScreenWidth = 1024, ScreenHeight = 768;
        public static float FrameTime = 1f / 30f;
        public static string PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static bool QuitRequested;
        public static event Action<string> Output;
        public static List<string> OpenedUrls = new List<string>(), ExternalCalls = new List<string>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>();
        internal static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Func<string, Object>> resourceFolders = new Dictionary<string, Func<string, Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly List<(int index, AsyncOperation op)> loadRequests = new List<(int, AsyncOperation)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static double time, levelLoadTime;
        internal static int frameCount, loadedLevel;
        internal static string loadedLevelName = "";
        internal static bool building, inFixed;
        static double fixedAccumulator;

        public static void RegisterScene(int index, string name, Action build)
        {
            scenes[index] = (name, build);
        }

        // Templates live outside the scene: no Awake/Update, not found, not destroyed by scene loads.
        public static void RegisterResource(string path, Object obj)
        {
            resources[path] = obj;
            if (obj is GameObject go)
                go.root.asset = true;
        }

        // Every path under folder/ that is not registered is made by make(name) when first loaded, then kept.
        public static void RegisterResourceFolder(string folder, Func<string, Object> make)
        {
            resourceFolders[folder + "/"] = make;
        }

        // A template GameObject (prefab) to fill and reference from scene objects; build children under it.
        public static GameObject Prefab(string name)
        {
            return new GameObject(name) { asset = true };
        }

        public static void LoadScene(int index)
        {
            LoadNow(index);
        }

        internal static AsyncOperation RequestLoad(int index)
        {
            if (!scenes.ContainsKey(index))
            {
                Debug.LogError("Scene " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            loadRequests.Add((index, op));
            return op;
        }

        internal static int SceneIndex(string name)
        {
            foreach (var s in scenes)
                if (s.Value.name == name)
                    return s.Key;
            return -1;
        }

        public static void Step()
        {
            Input.BeginFrame();
            fixedAccumulator += FrameTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                inFixed = true;
                foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                    if (mb.started && IsLive(mb))
                        Call(mb, "FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                inFixed = false;
            }
            // Start runs after this frame's FixedUpdate steps, so a new behaviour gets its first
            // FixedUpdate one frame later; in Unity, Start comes before the object's first
            // FixedUpdate.
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                if (!mb.started && IsLive(mb))
                {
                    mb.started = true;
                    if (Call(mb, "Start") is System.Collections.IEnumerator routine)
                        mb.StartCoroutine(routine);
                }
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                if (mb.started && IsLive(mb))
                    Call(mb, "Update");
            Coroutine.Tick();
            Invocation.Tick();
            // The object is destroyed as soon as its emitter stops emitting, or if it has no
            // emitter, without waiting for live particles; Unity's autodestruct waits until all
            // particles have disappeared.
            foreach (ParticleAnimator pa in Live<ParticleAnimator>())
                if (pa.autodestruct && !(pa.go.GetComponent<ParticleEmitter>()?.emit ?? false))
                    Object.Destroy(pa.go);
            ProcessDestroys();
            if (loadRequests.Count > 0)
            {
                var last = loadRequests[loadRequests.Count - 1];
                LoadNow(last.index);
                foreach (var r in loadRequests)
                    r.op.isDone = true;
                loadRequests.Clear();
            }
            GuiPass();
            time += FrameTime;
            frameCount++;
        }

        static void GuiPass()
        {
            GUI.BeginFrame();
            var withGui = Live<MonoBehaviour>().Where(mb => FindMethod(mb.GetType(), "OnGUI") != null).OrderBy(mb => mb.guiDepth).ToList();
            foreach (MonoBehaviour mb in withGui)
                if (mb.started && IsLive(mb))
                {
                    GUI.BeginBehaviour();
                    Call(mb, "OnGUI");
                    mb.guiDepth = GUI.CurrentDepth;
                }
            GUI.EndFrame();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++)
                Step();
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
        }

        public static void Print(string line)
        {
            Output?.Invoke(line);
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            objects.Clear();
            comps.Clear();
            pendingDestroys.Clear();
            resources.Clear();
            resourceFolders.Clear();
            scenes.Clear();
            loadRequests.Clear();
            Coroutine.running.Clear();
            Invocation.all.Clear();
            Resources.cache.Clear();
            time = levelLoadTime = fixedAccumulator = 0;
            frameCount = loadedLevel = 0;
            loadedLevelName = "";
            building = inFixed = QuitRequested = false;
            OpenedUrls.Clear();
            ExternalCalls.Clear();
            Application.Reset();
            PlayerPrefs.Reset();
            Input.Reset();
            Physics.Reset();
            LayerMask.Reset();
            GUI.Reset();
        }

        // Destroys everything but DontDestroyOnLoad objects, builds the scene, wakes it, then OnLevelWasLoaded;
        // objects destroyed meanwhile (e.g. in Awake) go at once, so they never Start.
        static void LoadNow(int index)
        {
            if (!scenes.TryGetValue(index, out var scene))
            {
                Debug.LogError("Scene " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.asset && !go.dontDestroy)
                    DestroyNow(go);
            loadedLevel = index;
            loadedLevelName = scene.name;
            levelLoadTime = time;
            building = true;
            try
            {
                scene.build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null)
                    go.Sync();
            Broadcast("OnLevelWasLoaded", index);
            ProcessDestroys();
        }

        static void ProcessDestroys()
        {
            foreach (var d in pendingDestroys.ToArray())
                if (d.at <= time)
                {
                    pendingDestroys.Remove(d);
                    DestroyNow(d.obj);
                }
            objects.RemoveAll(go => go.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
                return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.go);
                foreach (Component c in go.components.ToArray())
                    if (!(c is Transform))
                        DestroyNow(c);
                go.transform.destroyed = true;
                go.transform.Link(null);
            }
            else if (obj is Component comp && comp.go != null)
            {
                comp.go.components.Remove(comp);
                (comp as MonoBehaviour)?.SyncEnabled(false);
            }
            obj.destroyed = true;
        }

        // Enabled components on active scene GameObjects, in creation order (a snapshot).
        internal static IEnumerable<T> Live<T>() where T : Component
        {
            return comps.OfType<T>().Where(IsLive).ToList();
        }

        static bool IsLive(Component c)
        {
            return !c.destroyed && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabledFlag) && (!(c is Renderer r) || r.enabled) && (!(c is Collider col) || col.enabled);
        }

        internal static void Broadcast(string method, object arg)
        {
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                Message(mb, method, arg);
        }

        // A message (SendMessage, Invoke, broadcast) whose method is a coroutine runs as one, as in Unity.
        internal static void Message(MonoBehaviour mb, string method, object arg = null)
        {
            if (Call(mb, method, arg) is System.Collections.IEnumerator routine)
                mb.StartCoroutine(routine);
        }

        internal static void SendMessageTo(GameObject go, string method, object arg)
        {
            // Deliver's result is dropped, so a message with no receiver logs nothing on this
            // path; Unity's SendMessage, with its default RequireReceiver option, logs an error in
            // that case.
            Deliver(go, method, arg);
        }

        // To every MonoBehaviour of the object, enabled or not; true if one had the method.
        internal static bool Deliver(GameObject go, string method, object arg)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && FindMethod(mb.GetType(), method) != null)
                {
                    received = true;
                    Message(mb, method, arg);
                }
            return received;
        }

        // Calls a script method (any access, declared anywhere up the hierarchy) with 0 or 1 argument;
        // an exception is logged as Unity logs it and the loop goes on.
        internal static object Call(MonoBehaviour mb, string method, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), method);
            if (m == null || mb.destroyed)
                return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null
                : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
            return methods[(type, name)] = found;
        }
    }
}
