// Stand-in for the Unity engine (UnityEngine), which cannot run here: only the members this project
// calls. Objects, components and a transform tree with world positions (no rotation or scale), the
// player loop (Awake, OnEnable, Start, FixedUpdate, Update, coroutines) on a simulated clock that
// EngineLoop advances, Resources read from the build's Resources folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DefaultExecutionOrder : Attribute
	{
		public int order;
		public DefaultExecutionOrder(int order) { this.order = order; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public class Object
	{
		public string name;
		internal bool destroyed;

		static bool Alive(Object o) => !(o is null) && !o.destroyed;
		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);

		internal Object CloneRaw() => (Object)MemberwiseClone();

		/// <summary>
		/// Destruction happens at once here, so the object is gone for the rest of the frame,
		/// whereas Unity delays destruction until after the current Update loop.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (!Alive(o)) return;
			if (o is GameObject go) go.DestroyTree();
			else if (o is Component c) c.gameObject.RemoveComponent(c);
		}

		public static void DontDestroyOnLoad(Object o)
		{
			var go = o as GameObject ?? (o as Component)?.gameObject;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keep = true;
		}

		public static T Instantiate<T>(T original, Transform parent = null) where T : Object
		{
			var srcGo = original as GameObject ?? (original as Component).gameObject;
			EngineLoop.defer++;
			var copy = GameObject.CloneTree(srcGo, parent);
			EngineLoop.defer--;
			EngineLoop.AwakePending();
			if (original is GameObject) return copy as T;
			return copy.components[srcGo.components.IndexOf(original as Component)] as T;
		}

		public static Object FindObjectOfType(Type t) =>
			EngineLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).FirstOrDefault(c => t.IsInstanceOfType(c));

		public static T FindObjectOfType<T>() where T : Object => FindObjectOfType(typeof(T)) as T;
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keep;
		bool active = true;

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			// Every transform here is a RectTransform, so UI and world objects are laid out alike.
			transform = new RectTransform { gameObject = this, name = name };
			components.Add(transform);
			EngineLoop.objects.Add(this);
		}

		public Transform transform { get; private set; }
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));

		public void SetActive(bool value)
		{
			if (active == value) return;
			var tree = Tree().ToList();
			var before = tree.Select(g => g.activeInHierarchy).ToList();
			var wasAwake = tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.awoken).ToList();
			active = value;
			for (int i = 0; i < tree.Count; i++)
			{
				if (!before[i] || tree[i].activeInHierarchy) continue;
				foreach (var mb in tree[i].components.OfType<MonoBehaviour>().ToList()) mb.Disable();
			}
			EngineLoop.AwakePending();
			for (int i = 0; i < tree.Count; i++)
			{
				if (before[i] || !tree[i].activeInHierarchy) continue;
				foreach (var mb in tree[i].components.OfType<MonoBehaviour>().Where(wasAwake.Contains).ToList())
				{
					if (mb.enabled) EngineLoop.Call(mb, "OnEnable");
				}
			}
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this, name = name };
			components.Add(c);
			if (c is MonoBehaviour mb) EngineLoop.Register(mb);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		internal void RemoveComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (activeInHierarchy) mb.Disable();
				if (mb.awoken) EngineLoop.Call(mb, "OnDestroy");
			}
			c.destroyed = true;
			components.Remove(c);
		}

		internal void DestroyTree()
		{
			foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
			foreach (var c in components.ToList()) RemoveComponent(c);
			destroyed = true;
			transform.SetParent(null);
			EngineLoop.objects.Remove(this);
		}

		internal static GameObject CloneTree(GameObject src, Transform parent)
		{
			var go = new GameObject(src.name) { active = src.active };
			var t = (RectTransform)go.transform;
			var s = (RectTransform)src.transform;
			t.localPosition = s.localPosition;
			t.localScale = s.localScale;
			t.sizeDelta = s.sizeDelta;
			t.SetParent(parent, false);
			foreach (var c in src.components.Skip(1))
			{
				var copy = (Component)c.CloneRaw();
				copy.gameObject = go;
				go.components.Add(copy);
				if (copy is MonoBehaviour mb)
				{
					mb.ResetState();
					EngineLoop.Register(mb);
				}
			}
			foreach (var child in src.transform.children) CloneTree(child.gameObject, go.transform);
			return go;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent => parentTransform;

		// A child's world position follows its parent's.
		public Vector3 position
		{
			// A parent's localScale is ignored here, so a child at local (10,0) under a parent
			// scaled by 2 sits 10 units away, where Unity would place it 20 units away.
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			var world = position;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
			if (worldPositionStays) position = world;
		}
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public float xMin => x;
		public float yMin => y;
		public float xMax => x + width;
		public float yMax => y + height;
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		// Anchors and pivot are the centre of the parent, so the anchored position is the local one.
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
					EngineLoop.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public sealed class Coroutine
	{
		internal IEnumerator root;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float resumeAt;
		internal int frame;
		internal bool done;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal float seconds;
		public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> routines = new List<Coroutine>();

		internal void ResetState()
		{
			awoken = started = false;
			routines = new List<Coroutine>();
		}

		internal void Disable()
		{
			if (!awoken) return;
			if (enabled) EngineLoop.Call(this, "OnDisable");
			// As in Unity, a deactivated object's coroutines end.
			foreach (var r in routines) r.done = true;
			routines.Clear();
		}

		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { root = routine };
			co.stack.Push(routine);
			routines.Add(co);
			EngineLoop.Advance(co);
			return co;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var co in routines.Where(r => r.root == routine).ToList()) StopCoroutine(co);
		}

		public void StopCoroutine(Coroutine co)
		{
			if (co == null) return;
			co.done = true;
			routines.Remove(co);
		}
	}

	/// <summary>
	/// The engine's player loop, run by hand: each Step is one frame of simulated time.
	/// </summary>
	public static class EngineLoop
	{
		internal static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static bool sorted;
		internal static int defer;
		static float fixedAccum;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static float frameTime = 1f / 60f;

		internal static void Register(MonoBehaviour mb)
		{
			behaviours.Add(mb);
			sorted = false;
			AwakePending();
		}

		static int Order(MonoBehaviour mb) => mb.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

		static List<MonoBehaviour> Live()
		{
			behaviours.RemoveAll(b => b.destroyed);
			if (!sorted)
			{
				behaviours = behaviours.OrderBy(Order).ToList();
				sorted = true;
			}
			return behaviours.ToList();
		}

		/// <summary>Awake and OnEnable for every active behaviour not yet awake, in execution order.</summary>
		internal static void AwakePending()
		{
			if (defer > 0) return;
			foreach (var mb in Live())
			{
				if (mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
				mb.awoken = true;
				Call(mb, "Awake");
				if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
			}
		}

		internal static void Call(MonoBehaviour mb, string method)
		{
			var key = (mb.GetType(), method);
			if (!methods.TryGetValue(key, out var m))
			{
				for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = m;
			}
			if (m == null) return;
			try { m.Invoke(mb, null); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}

		internal static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch { co.done = true; throw; }
				if (co.done) return;
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				var cur = top.Current;
				if (cur is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.wait = cur;
				co.frame = Time.frameCount;
				if (cur is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
				if (cur is WaitForSecondsRealtime r) co.resumeAt = Time.realtimeSinceStartup + r.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			switch (co.wait)
			{
				case WaitForEndOfFrame _: return endOfFrame;
				case WaitForSeconds _: return !endOfFrame && Time.time >= co.resumeAt;
				case WaitForSecondsRealtime _: return !endOfFrame && Time.realtimeSinceStartup >= co.resumeAt;
				case Coroutine other: return !endOfFrame && other.done;
				default: return !endOfFrame && Time.frameCount > co.frame;
			}
		}

		static bool Running(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;

		static void RunCoroutines(List<MonoBehaviour> live, bool endOfFrame)
		{
			foreach (var mb in live)
			{
				foreach (var co in mb.routines.ToList())
				{
					if (co.done || mb.destroyed || !Ready(co, endOfFrame)) continue;
					Advance(co);
				}
				mb.routines.RemoveAll(c => c.done);
			}
		}

		/// <summary>One frame: Start, FixedUpdate on its fixed step, Update, coroutines, end of frame.</summary>
		public static void Step()
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = frameTime;
			Time.realtimeSinceStartup += frameTime;
			float dt = frameTime * Time.timeScale;
			Time.time += dt;

			foreach (var mb in Live().Where(b => !b.started && Running(b)))
			{
				mb.started = true;
				Call(mb, "Start");
			}

			fixedAccum += dt;
			while (fixedAccum >= Time.fixedDeltaTime)
			{
				fixedAccum -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				foreach (var mb in Live().Where(b => b.started && Running(b))) Call(mb, "FixedUpdate");
			}

			Time.deltaTime = dt;
			foreach (var mb in Live().Where(b => b.started && Running(b))) Call(mb, "Update");
			RunCoroutines(Live(), false);
			RunCoroutines(Live(), true);
			Input.EndFrame();
		}

		/// <summary>Runs frames until the given seconds of simulated time have passed.</summary>
		public static void Run(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end - frameTime / 2) Step();
		}

		/// <summary>Destroys every object, kept or not, so a new layout starts clean.</summary>
		public static void Reset()
		{
			foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) go.DestroyTree();
			behaviours.Clear();
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; } = 1f / 60f;
		public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
		public static float fixedDeltaTime = 0.02f;
		public static float time { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine(message);
	}

	/// <summary>
	/// The pointer: the start program or a test sets where it is and whether it is pressed.
	/// </summary>
	public static class Input
	{
		static bool pressed, wasPressed;
		public static Vector3 mousePosition { get; private set; }

		public static void SetMouse(Vector3 position, bool isPressed)
		{
			mousePosition = position;
			pressed = isPressed;
		}

		/// <summary>
		/// Only button 0 is modelled here, so any other button always reads as up, unlike Unity,
		/// which also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && pressed;
		public static bool GetMouseButtonDown(int button) => button == 0 && pressed && !wasPressed;
		internal static void EndFrame() => wasPressed = pressed;
	}

	public static class Application
	{
		public static string identifier = "com.example.battle";
		/// <summary>
		/// The path comes from PERSISTENT_DATA_PATH, or else a local application data folder named
		/// after identifier, rather than the per-platform folder Unity chooses.
		/// </summary>
		public static string persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), identifier);
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	public static class Resources
	{
		/// <summary>Reads Resources/path.* beside the build: a TextAsset from text, an AudioClip from a WAV file.</summary>
		public static T Load<T>(string path) where T : Object
		{
			var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			var file = Directory.Exists(Path.GetDirectoryName(full))
				? Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			// Any requested type other than AudioClip is read as a TextAsset, so asking for a
			// Sprite gives null here, where Unity would load the sprite.
			Object asset = typeof(T) == typeof(AudioClip) ? AudioClip.FromWav(file) : new TextAsset(File.ReadAllText(file));
			asset.name = Path.GetFileName(path);
			return asset as T;
		}
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		/// <summary>
		/// System.Text.Json also writes public properties, which Unity's JsonUtility skips, and it
		/// needs no [Serializable] on nested classes, which Unity requires before it writes them.
		/// </summary>
		public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
	}

	public class Sprite : Object
	{
		public Sprite(string name) { this.name = name; }
	}

	public class SpriteMask : Behaviour
	{
		public Sprite sprite;
	}

	public enum AnimatorUpdateMode { UnscaledTime }

	public class Animator : Behaviour
	{
		public AnimatorUpdateMode updateMode;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool blocksRaycasts = true;
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		internal static AudioClip FromWav(string file)
		{
			var b = File.ReadAllBytes(file);
			int channels = BitConverter.ToInt16(b, 22), rate = BitConverter.ToInt32(b, 24), bits = BitConverter.ToInt16(b, 34);
			int pos = 12, size = 0;
			while (pos + 8 <= b.Length)
			{
				size = BitConverter.ToInt32(b, pos + 4);
				if (System.Text.Encoding.ASCII.GetString(b, pos, 4) == "data") break;
				pos += 8 + size;
			}
			return new AudioClip { length = (float)size / (rate * channels * bits / 8) };
		}
	}

	/// <summary>Plays nothing aloud: it keeps the state a clip would have on the real-time clock.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public int priority = 128;
		float startedAt = -1, pausedAt = -1;

		public float time => startedAt < 0 ? 0 : (pausedAt >= 0 ? pausedAt : Time.realtimeSinceStartup) - startedAt;
		public bool isPlaying => startedAt >= 0 && pausedAt < 0 && clip != null && (loop || time < clip.length);

		public void Play()
		{
			startedAt = Time.realtimeSinceStartup;
			pausedAt = -1;
		}

		public void Stop() => startedAt = pausedAt = -1;

		public void Pause()
		{
			if (isPlaying) pausedAt = Time.realtimeSinceStartup;
		}
	}

	public static class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180f;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0, 1);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Atan2(float y, float x) => MathF.Atan2(y, x);
		public static float Max(float a, float b) => MathF.Max(a, b);
	}

	public static class Random
	{
		static System.Random rng = new System.Random();
		public static void InitState(int seed) => rng = new System.Random(seed);
		public static float value => (float)rng.NextDouble();
		/// <summary>
		/// value stays below 1, so max itself is never returned here, while Unity's float Range can
		/// return max.
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 up => new Vector2(0, 1);
		public float magnitude => MathF.Sqrt(x * x + y * y);
		public Vector2 normalized => magnitude > 0 ? this / magnitude : zero;
		public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static Color red => new Color(1, 0, 0);
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public enum LoadSceneMode { Single }

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>
		/// Ends every object that DontDestroyOnLoad does not keep, then raises sceneLoaded, where the start
		/// lays the scene out; its objects wake once the handlers return.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			// The new scene is laid out before this method returns, whereas Unity's LoadScene
			// completes during the next frame.
			foreach (var go in EngineLoop.objects.Where(g => g.transform.parent == null && !g.keep).ToList()) Object.Destroy(go);
			EngineLoop.defer++;
			try { sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single); }
			finally { EngineLoop.defer--; }
			EngineLoop.AwakePending();
		}
	}
}

namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		readonly List<Sprite> sprites;
		public SpriteAtlas(IEnumerable<Sprite> sprites) { this.sprites = sprites.ToList(); }

		// Hands back a new copy on every call, as the engine does.
		public Sprite GetSprite(string spriteName) =>
			sprites.Any(s => s.name == spriteName) ? new Sprite(spriteName) : null;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Slider : Behaviour
	{
		public float minValue;
		public float maxValue = 1;
		float current;
		public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
	}

	public class Toggle : Behaviour
	{
		public bool isOn;
	}
}
