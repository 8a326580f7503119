// Stands in for the Unity engine: EngineHost, the hooks by which the host drives the engine stand-in
// (scene loading, the frame loop, input, the GUI record), and the engine's own bookkeeping behind them:
// objects, messages found by reflection, coroutines, Invoke, destruction at the end of the frame, cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// One thing OnGUI drew this frame: kind "texture", "label" or "button", its text (or texture name),
	// and its rectangle in GUI coordinates (origin top-left).
	public class Drawn
	{
		public string Kind, Text;
		public Rect Rect;
		public override string ToString() { return Kind + " \"" + Text + "\" " + Rect; }
	}

	public static class EngineHost
	{
		// ---- the contract ----
		// Builds a scene by name (LoadScene calls it).
		public static Action<string> BuildScene;
		// Answers a WWW request: (url, form or null) -> response text, or null for no answer (WWW.error is set).
		public static Func<string, WWWForm, string> Web;
		// Every printed line: "url ...", "log ...", and the host's and plugins' own.
		public static Action<string> Print = Console.WriteLine;
		// Unity's Assets/Resources folder, for Resources.Load.
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");
		// The PlayerPrefs file that PlayerPrefs.Save writes.
		public static string PrefsPath;
		// Set by Application.Quit, after OnApplicationQuit ran.
		public static bool QuitRequested;
		// The loaded scene's name.
		public static string SceneName;
		// Last frame's GUI record, in OnGUI order (front-most screen first).
		public static List<Drawn> Drawn = new List<Drawn>();

		// Sets PrefsPath, clears PlayerPrefs and reads the file if it exists.
		public static void LoadPrefs(string path) { PrefsPath = path; PlayerPrefs.Load(path); }

		// Makes the object a prefab asset that Resources.Load(path) returns.
		public static void RegisterPrefab(string path, GameObject prefab)
		{
			MakeAsset(prefab);
			Resources.prefabs[path] = prefab;
		}

		// Takes an object and its children out of the scene: no messages, not found by Find or tags, kept
		// across scene loads. Instantiate copies it into the scene, active, and runs Awake at once.
		public static void MakeAsset(GameObject prefab) { prefab.asset = true; }

		// At once: destroys every scene object not kept by DontDestroyOnLoad, builds the scene (no Awake while
		// BuildScene runs, so the builder can set fields), then runs Awake on the new objects in creation order.
		public static void LoadScene(string name)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.InScene && go.transform.parent == null && !go.kept) DestroyNow(go);
			SceneName = name;
			building = true;
			try { if (BuildScene != null) BuildScene(name); }
			finally { building = false; }
			foreach (GameObject go in objects.ToArray())
				if (go.InScene && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour && c.Alive) Awake((MonoBehaviour)c);
		}

		// One frame of 1/30 s (times Time.timeScale): input, Start, Update, coroutines, InvokeRepeating,
		// LateUpdate, OnGUI by GUI.depth, the frame's Destroys, then a scene change asked by LoadLevel.
		public static void Frame()
		{
			// Every frame takes exactly 1/30 s of game time, times timeScale, unlike Unity, where
			// Time.deltaTime follows the real frame time.
			frameTime = 1.0 / 30.0 * Time.timeScale;
			now += frameTime;
			Time.frameCount++;
			Input.NextFrame();

			// Start, before each behaviour's first Update (also for behaviours made by a Start).
			for (bool any = true; any; )
			{
				any = false;
				foreach (MonoBehaviour b in behaviours.ToArray())
					if (!b.started && b.awoken && Runs(b)) { b.started = true; any = true; Send(b, "Start"); }
			}
			foreach (MonoBehaviour b in behaviours.ToArray()) if (b.started && Runs(b)) Send(b, "Update");
			StepRoutines();
			StepInvokes();
			foreach (MonoBehaviour b in behaviours.ToArray()) if (b.started && Runs(b)) Send(b, "LateUpdate");

			// OnGUI, front-most screen (lowest GUI.depth) first, so its buttons get the tap first.
			List<MonoBehaviour> gui = behaviours.FindAll(b => b.started && Runs(b) && Method(b.GetType(), "OnGUI") != null);
			Drawn = new List<Drawn>();
			GUI.BeginFrame(Input.mouseUpThisFrame, Input.guiMouse);
			foreach (MonoBehaviour b in gui.OrderBy(b => b.guiDepth).ToList())
				if (Runs(b)) { GUI.BeginBehaviour(b); Send(b, "OnGUI"); }
			GUI.BeginBehaviour(null);

			EndOfFrameDestroys();
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
		}

		// The mouse for the next frames, in GUI coordinates (origin top-left); button down/up and the axes follow.
		public static void SetMouse(float guiX, float guiY, bool down) { Input.Set(guiX, guiY, down); }
		// The key is down (GetKeyDown and GetKey) during the next frame only.
		public static void PressKey(KeyCode key) { Input.Press(key); }

		// Active scene objects, in creation order.
		public static List<GameObject> SceneObjects()
		{
			return objects.FindAll(go => go.InScene && go.activeInHierarchy);
		}

		// The GUI-coordinate rectangle of an active object with an enabled Renderer (position +- world scale / 2,
		// through Camera.main); false when there is none.
		public static bool ScreenRect(GameObject go, out Rect rect)
		{
			rect = new Rect();
			Camera cam = Camera.main;
			if (!go || !go.InScene || !go.activeInHierarchy || cam == null) return false;
			Renderer r = go.renderer;
			if (r == null || !r.enabled) return false;
			Vector3 p = go.transform.position, s = go.transform.lossyScale;
			Vector3 a = cam.WorldToScreenPoint(p - s / 2f), b = cam.WorldToScreenPoint(p + s / 2f);
			float x0 = Math.Min(a.x, b.x), x1 = Math.Max(a.x, b.x), y0 = Math.Min(a.y, b.y), y1 = Math.Max(a.y, b.y);
			rect = new Rect(x0, Screen.height - y1, x1 - x0, y1 - y0);
			return true;
		}

		// For tests: every object goes (kept ones and assets too), with prefabs, PlayerPrefs, the GUI record,
		// time and input; the handlers stay.
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			routines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			pendingLevel = null;
			building = false;
			Resources.prefabs.Clear();
			Resources.cache.Clear();
			PlayerPrefs.DeleteAll();
			Drawn = new List<Drawn>();
			now = 0;
			frameTime = 1.0 / 30.0;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Input.Reset();
			GUI.BeginBehaviour(null);
			SceneName = null;
			QuitRequested = false;
		}

		// ---- engine bookkeeping ----
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static double now, frameTime = 1.0 / 30.0;
		internal static string pendingLevel;
		static bool building;

		internal static void Register(GameObject go) { objects.Add(go); }

		// A script that gets messages and runs coroutines: alive, on an active object in the scene.
		static bool Live(MonoBehaviour b) { return b.Alive && b.go.InScene && b.go.activeInHierarchy; }
		static bool Runs(MonoBehaviour b) { return b.enabled && Live(b); }

		// A component was added by AddComponent: Awake at once on an active scene object, except while
		// a scene is being built (LoadScene runs Awake when the builder is done).
		internal static void Added(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) return;
			behaviours.Add(b);
			if (!building && c.go.InScene && c.go.activeInHierarchy) Awake(b);
		}

		static void Awake(MonoBehaviour b)
		{
			if (b.awoken) return;
			b.awoken = true;
			Send(b, "Awake");
		}

		static void AwakeTree(GameObject go)
		{
			if (!go.activeInHierarchy || !go.InScene) return;
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && c.Alive) Awake((MonoBehaviour)c);
			foreach (Transform child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
		}

		internal static void Activated(GameObject go) { if (!building) AwakeTree(go); }

		internal static void Deactivated(GameObject go)
		{
			routines.RemoveAll(r => { if (!Live(r.owner)) { r.done = true; return true; } return false; });
		}

		// ---- messages by reflection ----
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo Method(Type type, string name)
		{
			Dictionary<string, MethodInfo> table;
			if (!methods.TryGetValue(type, out table)) methods[type] = table = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (!table.TryGetValue(name, out m))
			{
				for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && mi.GetParameters().Length == 0) { m = mi; break; }
				table[name] = m;
			}
			return m;
		}

		// Calls a message method if the script has one; an exception is logged and the frame goes on, as in Unity.
		static void Send(MonoBehaviour b, string name)
		{
			MethodInfo m = Method(b.GetType(), name);
			if (m == null) return;
			try
			{
				object r = m.Invoke(b, null);
				if (r is IEnumerator && b.Alive) StartRoutine(b, (IEnumerator)r);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException); }
		}

		internal static void LogException(Exception e)
		{
			// Where the game's code was: the first frame outside the engine stand-in and the framework.
			string at = "";
			foreach (string line in (e.StackTrace ?? "").Split('\n'))
			{
				string l = line.Trim();
				if (l.StartsWith("at UnityEngine.") || l.StartsWith("at System.")) continue;
				if (l.Length > 0) { at = " (" + l + ")"; break; }
			}
			Print("log " + e.GetType().Name + ": " + e.Message + at);
		}

		// ---- coroutines ----
		static readonly List<Coroutine> routines = new List<Coroutine>();

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, stepFrame = Time.frameCount };
			if (routine == null || !Live(owner))
			{
				if (routine != null && owner.Alive) Print("log Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			routines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			c.stepFrame = Time.frameCount;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { LogException(e); more = false; }
			if (!more) { c.done = true; routines.Remove(c); return; }
			object y = c.routine.Current;
			if (y is WaitForSeconds) c.waitFor = now + ((WaitForSeconds)y).seconds - 1e-6;
			else if (y is Coroutine || y is WWW) c.waitFor = y;
			else c.waitFor = null;
		}

		static void StepRoutines()
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done) continue;
				if (!Live(c.owner)) { c.done = true; routines.Remove(c); continue; }
				if (c.stepFrame == Time.frameCount) continue;
				object w = c.waitFor;
				if (w is double && now < (double)w) continue;
				if (w is Coroutine && !((Coroutine)w).done) continue;
				if (w is WWW && !((WWW)w).isDone) continue;
				Step(c);
			}
		}

		internal static void StopRoutines(MonoBehaviour owner)
		{
			routines.RemoveAll(c => { if (ReferenceEquals(c.owner, owner)) c.done = true; return c.done; });
		}

		// ---- InvokeRepeating ----
		class Invocation { public MonoBehaviour owner; public string name; public double at; public float rate; }
		static readonly List<Invocation> invokes = new List<Invocation>();

		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
		{
			invokes.Add(new Invocation { owner = owner, name = name, at = now + time - 1e-6, rate = rate });
		}

		static void StepInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (!i.owner.Alive) { invokes.Remove(i); continue; }
				if (now < i.at) continue;
				if (i.rate > 0f) i.at += i.rate; else invokes.Remove(i);
				if (Live(i.owner)) Send(i.owner, i.name);
			}
		}

		// ---- destruction ----
		static readonly List<Object> pendingDestroy = new List<Object>();

		internal static void QueueDestroy(Object obj)
		{
			if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		static void EndOfFrameDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				Object o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) DestroyComponent(c);
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
				if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
				objects.Remove(go);
				return;
			}
			Component comp = obj as Component;
			// A Transform is left in place without a word here, unlike Unity, which also refuses
			// to destroy it but logs an error.
			if (comp is Transform) return;
			if (comp != null && comp.go != null) { DestroyComponent(comp); comp.go.components.Remove(comp); return; }
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.awoken && !b.destroyed) Send(b, "OnDestroy");
			c.destroyed = true;
			if (b != null) behaviours.Remove(b);
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Live(b)) Send(b, "OnApplicationQuit");
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			Component comp = original as Component;
			GameObject source = original as GameObject ?? (comp != null ? comp.gameObject : null);
			if (source == null)
			{
				Object copy = original.CopyAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(source, null, map);
			clone.name = source.name + "(Clone)";
			// The clone is always made active here, unlike Unity's Instantiate, which keeps the
			// original's active state, so an inactive original gives an inactive clone.
			clone.active = true;
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			foreach (Object o in map.Values)
			{
				MonoBehaviour b = o as MonoBehaviour;
				if (b == null) continue;
				for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialized(f)) f.SetValue(b, Remap(f.GetValue(b), map));
			}
			AwakeTree(clone);
			return comp != null ? map[comp] : clone;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.active = source.active;
			map[source] = go;
			foreach (Component c in source.components)
			{
				if (c.destroyed) continue;
				Component copy = c.CloneTo(go);
				map[c] = copy;
				if (copy is MonoBehaviour) behaviours.Add((MonoBehaviour)copy);
			}
			if (parent != null) { go.transform.parentTransform = parent; parent.children.Add(go.transform); }
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		// The fields Unity serialises: public or [SerializeField], not static, not [NonSerialized], of a serialisable type.
		internal static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
		}

		internal static object CopyValue(object v)
		{
			if (v is Array) return ((Array)v).Clone();
			if (v is IList && v.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object o in (IList)v) copy.Add(o);
				return copy;
			}
			return v;
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : v; }
			IList list = v as IList;
			if (list != null)
				for (int i = 0; i < list.Count; i++)
				{
					Object e = list[i] as Object, m;
					if ((object)e != null && map.TryGetValue(e, out m)) list[i] = m;
				}
			return v;
		}
	}
}
