// Stand-in for what the Unity player does around the game's scripts: the frame loop, coroutines,
// scene loading (UnityEngine.SceneManagement) from builders that the host registers by name,
// and "the renderer": Render() prints what the screen shows, in hierarchy order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 1f / 30f;
        internal const string DontDestroyScene = "DontDestroyOnLoad";

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<string> loadedScenes = new List<string>();
        static string buildingScene, activeScene;

        /// <summary>Errors and exceptions that the scripts logged (Unity logs them and goes on).</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>The project's script execution order: a type with a larger number runs after the others.</summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();
        /// <summary>Where Debug.Log, OpenURL and the other prints go.</summary>
        public static Action<string> Output = Console.WriteLine;

        internal static void Print(string line) { Output(line); }
        internal static string NewObjectScene { get { return buildingScene ?? activeScene; } }

        /// <summary>Registers the code that builds a scene, as the scene file would.</summary>
        public static void RegisterScene(string name, Action build) { builders[name] = build; }

        /// <summary>Destroys every object and scene and sets the clock back to zero.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyTree();
            GameObject.all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            loadedScenes.Clear();
            builders.Clear();
            Errors.Clear();
            activeScene = buildingScene = null;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
        }

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            var live = behaviours.OrderBy(m => ExecutionOrder.TryGetValue(m.GetType(), out var order) ? order : 0).ToArray();
            foreach (var m in live)
            {
                if (!m || m.started || !m.awoken || !m.isActiveAndEnabled) continue;
                m.started = true;
                if (Call(m, "Start") is IEnumerator e) StartCoroutine(m, e);
            }
            foreach (var m in live) if (m && m.started && m.isActiveAndEnabled) Call(m, "Update");
            foreach (var c in coroutines.ToArray()) if (!c.done && IsReady(c)) Resume(c);
            foreach (var m in live) if (m && m.started && m.isActiveAndEnabled) Call(m, "LateUpdate");
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(m => !m);
        }

        /// <summary>Runs frames for that many seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            // Every frame here advances exactly FrameTime of unscaled time, so Run(1) gives
            // CeilToInt(30 - 0.001) = 30 frames; Unity's frames follow the real clock.
            for (int i = 0, n = Mathf.CeilToInt(seconds / FrameTime - 0.001f); i < n; i++) Step();
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static object Call(MonoBehaviour m, string method)
        {
            var key = (m.GetType(), method);
            if (!messages.TryGetValue(key, out var mi))
            {
                for (var t = key.Item1; mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = mi;
            }
            if (mi == null) return null;
            try { return mi.Invoke(m, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void Awaken(GameObject go)
        {
            foreach (var m in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (m.awoken) continue;
                m.awoken = true;
                Call(m, "Awake");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Resume(c);
            return c.done ? null : c;   // as Unity: a coroutine that ends before its first yield gives no Coroutine
        }

        internal static void StopCoroutines(Object o)
        {
            foreach (var c in coroutines)
                if (c.owner == o || (o is GameObject go && (c.owner.gameObject == go || !c.owner.gameObject.activeInHierarchy))) c.stopped = true;
        }

        static bool IsReady(Coroutine c)
        {
            switch (c.waitFor)
            {
                case WaitForSeconds _: return Time.time >= c.until;
                case Coroutine other: return other.done || other.stopped;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value, null and WaitForEndOfFrame among them, is ready at
                // once, so the coroutine resumes at the next pass of Step's coroutine loop; Unity
                // holds WaitForEndOfFrame until the end of the frame.
                default: return true;
            }
        }

        static void Resume(Coroutine c)
        {
            while (true)
            {
                if (c.stopped || !c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitFor = y;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        // Scenes

        internal static void LoadScene(string name, bool additive)
        {
            if (!additive) foreach (var s in loadedScenes.ToArray()) UnloadScene(s);
            loadedScenes.Add(name);
            if (activeScene == null || !additive) activeScene = name;
            buildingScene = name;
            try { builders[name](); }
            finally { buildingScene = null; }
        }

        internal static bool UnloadScene(string name)
        {
            if (!loadedScenes.Remove(name)) return false;
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null && g.scene == name).ToArray()) go.DestroyTree();
            if (activeScene == name) activeScene = loadedScenes.FirstOrDefault();
            return true;
        }

        internal static void SetActiveScene(string name) { activeScene = name; }

        // The screen

        /// <summary>Prints what the screen shows: visible texts, images, sprites and the sounds playing.</summary>
        public static string Render()
        {
            var sb = new StringBuilder();
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null).ToArray()) Render(go, 1f, sb);
            return sb.ToString();
        }

        static void Render(GameObject go, float alpha, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            foreach (var g in go.GetComponents<CanvasGroup>()) alpha *= g.alpha;
            if (alpha <= 0.001f || Clipped(go)) return;
            foreach (var c in go.components)
            {
                string line = null;
                if (c is Behaviour b && !b.enabled) continue;
                if (c is Text text)
                {
                    var visible = text.VisibleText();
                    float a = alpha * text.color.a * text.canvasRenderer.GetAlpha();
                    if (visible.Length > 0 && a > 0.001f) line = "Text " + go.name + ": " + visible.Replace("\n", "⏎") + ColorNote(text.color, a);
                }
                else if (c is Graphic graphic)
                {
                    float a = alpha * graphic.color.a * graphic.canvasRenderer.GetAlpha();
                    var t = graphic is RawImage raw ? raw.texture : (graphic as Image)?.sprite?.texture;
                    var tex = t == null ? null : t.name.Length > 0 ? t.name : t.width + "x" + t.height;
                    if (a > 0.001f) line = (graphic is RawImage ? "RawImage " : "Image ") + go.name + " " + (tex ?? "-") + " at " + Pos(go.transform.position) + ColorNote(graphic.color, a);
                }
                else if (c is SpriteRenderer sr && sr.enabled && sr.sprite != null && sr.color.a * alpha > 0.001f)
                {
                    var decal = sr.block?.GetTexture("_DecalTex");
                    line = "Sprite " + go.name + " " + sr.sprite.name + (decal != null && decal != Texture2D.whiteTexture ? "+" + decal.name : "") + " at " + Pos(go.transform.position) + ColorNote(sr.color, sr.color.a * alpha);
                }
                else if (c is AudioSource au && au.enabled && au.IsAudible)
                    line = "Sound " + go.name + " " + au.clip.name + " volume " + Number(au.volume);
                if (line != null) sb.AppendLine(line);
            }
            foreach (var child in go.transform.children.ToArray()) Render(child.gameObject, alpha, sb);
        }

        // A page of a horizontal ScrollRect shows only while it overlaps the viewport
        static bool Clipped(GameObject go)
        {
            var parent = go.transform.parent;
            var scroll = parent == null ? null : parent.gameObject.GetComponentInParent<ScrollRect>();
            if (scroll == null || scroll.content != parent || scroll.viewport == null) return false;
            var rt = go.transform as RectTransform;
            if (rt == null) return false;
            Vector3 p = rt.localPosition + parent.localPosition;
            return Mathf.Abs(p.x) >= (rt.sizeDelta.x + scroll.viewport.sizeDelta.x) / 2f - 0.5f;
        }

        static string Number(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
        static string Pos(Vector3 p) { return "(" + Number(p.x) + "," + Number(p.y) + ")"; }
        static string ColorNote(Color c, float a)
        {
            var rgb = c.r == 1 && c.g == 1 && c.b == 1 ? "" : " rgb(" + Number(c.r) + "," + Number(c.g) + "," + Number(c.b) + ")";
            return rgb + (a < 0.999f ? " alpha " + Number(a) : "");
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get { return Host.loadedScenes.Contains(name); } }
    }

    public static class SceneManager
    {
        /// <summary>
        /// The old scenes are unloaded and the new one is built inside this call; Unity finishes a
        /// LoadScene only in the next frame.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) { Host.LoadScene(name, mode == LoadSceneMode.Additive); }
        /// <summary>
        /// Also builds the whole scene before returning, where Unity loads asynchronously over
        /// later frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(name, mode); return new AsyncOperation(); }
        public static bool UnloadScene(string name) { return Host.UnloadScene(name); }
        public static AsyncOperation UnloadSceneAsync(string name) { Host.UnloadScene(name); return new AsyncOperation(); }
        /// <summary>
        /// Always gives a Scene with that name, loaded or not; Unity gives an invalid Scene for a
        /// name that isn't loaded.
        /// </summary>
        public static Scene GetSceneByName(string name) { return new Scene { name = name }; }
        /// <summary>
        /// The name becomes active even when that scene isn't loaded, and false is then returned;
        /// Unity returns false without changing the active scene.
        /// </summary>
        public static bool SetActiveScene(Scene scene) { Host.SetActiveScene(scene.name); return scene.isLoaded; }
    }
}
