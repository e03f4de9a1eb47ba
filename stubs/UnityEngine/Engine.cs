// Stand-in for the engine's (Unity's) player loop and its static services: the host calls
// Engine.Frame once a frame; Time, Input, Screen, Application, SystemInfo, Debug, Resources,
// LayerMask and SceneManager hold what the host sets. Nothing is rendered, nothing falls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<Routine> routines = new List<Routine>();
        internal static List<Timer> timers = new List<Timer>();
        static int loading;
        static float fixedAccumulator;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal class Routine { public MonoBehaviour owner; public IEnumerator body; public float until; public WWW www; public int frame; }
        internal class Timer { public MonoBehaviour owner; public string method; public float due, rate; }

        // Objects made between BeginLoad and EndLoad wake together at EndLoad, as a loaded scene does.
        public static void BeginLoad() { loading++; }
        public static void EndLoad() {
            if (--loading > 0) return;
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) Activate(go);
        }

        // Empties the world and resets time and input (for tests).
        public static void Reset() {
            foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear(); toDestroy.Clear(); routines.Clear(); timers.Clear();
            loading = 0; fixedAccumulator = 0; SceneManager.pending = null;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1; Time.fixedDeltaTime = 0.02f; Time.frameCount = 0;
            Input.mouseHeld = Input.wasHeld = Input.down = Input.up = false;
            AudioListener.volume = 1;
        }

        // Awake and OnEnable for the behaviours of an active hierarchy that have not had them.
        internal static void Activate(GameObject go) {
            if (loading > 0 || go.isAsset || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && !c.destroyed) b.SetRunning(true);
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        // The behaviours of a hierarchy that have had OnEnable and not yet OnDisable.
        internal static List<MonoBehaviour> Running(GameObject go, List<MonoBehaviour> list = null) {
            list = list ?? new List<MonoBehaviour>();
            if (!go.activeInHierarchy) return list;
            foreach (Component c in go.components) if (c is MonoBehaviour b && b.onEnableSent) list.Add(b);
            foreach (Transform child in go.transform.children) Running(child.gameObject, list);
            return list;
        }

        static MethodInfo Find(Type type, string name) {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name) { m = mi; break; }
            return methods[(type, name)] = m;
        }

        internal static bool Has(MonoBehaviour b, string name) => Find(b.GetType(), name) != null;

        // Calls a message by name; an exception is logged and the frame goes on, as in the engine.
        internal static object Call(MonoBehaviour b, string name, object arg = null, bool catchAll = true) {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++) args[i] = i == 0 && arg != null ? arg : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
            if (ps.Length == 2 && arg is object[] pair) args = pair;
            try {
                return m.Invoke(b, args);
            } catch (TargetInvocationException e) when (catchAll) {
                LogException(e.InnerException);
                return null;
            }
        }

        internal static void LogException(Exception e) => Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

        static List<MonoBehaviour> Live() {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components) if (c is MonoBehaviour b && b.enabled && b.awoken && !b.destroyed) list.Add(b);
            return list;
        }

        static void Broadcast(string message) {
            foreach (MonoBehaviour b in Live())
                if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && Has(b, message)) Call(b, message);
        }

        static void StartPending() {
            foreach (MonoBehaviour b in Live())
                if (!b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
        }

        // One frame of the engine's loop; dt is the real time since the last frame.
        public static void Frame(float dt) {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.down = Input.mouseHeld && !Input.wasHeld;
            Input.up = !Input.mouseHeld && Input.wasHeld;

            StartPending();
            fixedAccumulator = Math.Min(fixedAccumulator + Time.deltaTime, 0.3333f);
            float frameDelta = Time.deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime) {
                fixedAccumulator -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            StartPending();
            Broadcast("Update");
            RunRoutines();
            RunTimers();
            Broadcast("LateUpdate");
            // OnRenderImage gets two fresh blank RenderTextures each frame in this stub, unlike
            // Unity, which hands over the camera's rendered image as the source.
            foreach (MonoBehaviour b in Live())
                if (b.GetComponent<Camera>() is Camera cam && cam.enabled && Has(b, "OnRenderImage"))
                    Call(b, "OnRenderImage", new object[] { new RenderTexture(Screen.width, Screen.height, 24), new RenderTexture(Screen.width, Screen.height, 24) });
            Input.wasHeld = Input.mouseHeld;
            DestroyPending();
            if (SceneManager.pending != null) LoadScene();
        }

        internal static bool Step(Routine r) {
            bool more;
            try { more = r.body.MoveNext(); } catch (Exception e) { LogException(e); return false; }
            if (!more) return false;
            r.frame = Time.frameCount;
            // Any yielded value other than WaitForSeconds or WWW, a nested Coroutine or
            // WaitForEndOfFrame among them, makes the routine resume only on the next frame here.
            // Unity instead waits for that coroutine to finish or for the end of the same frame.
            r.until = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            r.www = r.body.Current as WWW;
            return true;
        }

        static void RunRoutines() {
            foreach (Routine r in routines.ToArray()) {
                if (!routines.Contains(r)) continue;
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) { routines.Remove(r); continue; }
                if (r.frame >= Time.frameCount || Time.time < r.until || r.www != null && !r.www.isDone) continue;
                if (!Step(r)) routines.Remove(r);
            }
        }

        static void RunTimers() {
            foreach (Timer t in timers.ToArray()) {
                if (!timers.Contains(t) || Time.time < t.due) continue;
                if (!t.owner) { timers.Remove(t); continue; }
                if (t.rate > 0) t.due += t.rate; else timers.Remove(t);
                Call(t.owner, t.method);
            }
        }

        static void DestroyPending() {
            while (toDestroy.Count > 0) {
                Object[] batch = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o) {
            if (o.destroyed) return;
            if (o is GameObject go) {
                foreach (MonoBehaviour b in Running(go)) b.SetRunning(false);
                DestroyTree(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            } else if (o is Component c) {
                if (c is MonoBehaviour b) { b.SetRunning(false); if (b.awoken) Call(b, "OnDestroy"); }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            } else o.destroyed = true;
        }

        static void DestroyTree(GameObject go) {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray()) {
                if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        static void LoadScene() {
            string scene = SceneManager.pending;
            SceneManager.pending = null;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.keep) DestroyNow(go);
            routines.RemoveAll(r => !r.owner);
            timers.RemoveAll(t => !t.owner);
            BeginLoad();
            // A scene name never passed to Register throws KeyNotFoundException here, at the end
            // of the frame. Unity instead logs an error at the LoadScene call and loads nothing.
            try { SceneManager.builders[scene](); } finally { EndLoad(); }
        }
    }

    public static class Time {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime;
        public static float timeScale = 1, fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public static class Input {
        // The host sets mouseHeld and mousePosition; down and up last exactly one frame.
        public static bool mouseHeld;
        internal static bool wasHeld, down, up;
        public static Vector3 mousePosition;
        public static int touchCount;
        /// <summary>
        /// Only button 0 is handled, so buttons 1 and 2 always read false here, unlike Unity, which
        /// reports the right and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }

    public static class Screen {
        public static int width, height;
        public static Rect safeArea;
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application {
        public static int targetFrameRate;
        /// <summary>
        /// This is a fixed value unless the host sets it, unlike Unity, which reports the platform
        /// the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    }

    public static class SystemInfo {
        public static string operatingSystem = Environment.OSVersion.ToString();
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Resources {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        // The host's part: an asset under its path; a GameObject becomes a prefab that gets no messages.
        public static void Register(string path, Object asset) {
            if (asset is GameObject go) MarkAsset(go);
            assets[path] = asset;
        }
        static void MarkAsset(GameObject go) {
            go.isAsset = true;
            Engine.objects.Remove(go);
            foreach (Transform child in go.transform.children) MarkAsset(child.gameObject);
        }
        public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;
        public static Object Load(string path, Type type) {
            Object o = Load(path);
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(o) ? o : null;
        }
    }

    public struct LayerMask {
        /// <summary>
        /// Only Default is known until the host calls Add, unlike Unity, whose built-in layers such
        /// as UI always have names. Any other name gives -1 and adds nothing to a mask.
        /// </summary>
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };
        public static void Add(int layer, string name) { layers[name] = layer; }
        public static int NameToLayer(string name) => layers.TryGetValue(name, out int l) ? l : -1;
        public static int GetMask(params string[] names) {
            int mask = 0;
            foreach (string n in names) if (layers.TryGetValue(n, out int l)) mask |= 1 << l;
            return mask;
        }
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static string pending;
        // The host's part: what builds the scene of that name.
        public static void Register(string name, Action builder) { builders[name] = builder; }
        // Takes effect at the end of the frame.
        public static void LoadScene(string name) { pending = name; }
    }
}
