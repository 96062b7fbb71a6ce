// Unity stand-in: the frame loop and host API (UnityStandIn.Engine): message dispatch, lifecycle, destruction, Instantiate, coroutines, Invoke; plus Debug and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Object = UnityEngine.Object;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		static string Text(object message) { return message is null ? "Null" : message.ToString(); }

		public static void Log(object message) { Engine.AddLog(LogType.Log, Text(message)); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Engine.AddLog(LogType.Warning, Text(message)); }
		public static void LogError(object message) { Engine.AddLog(LogType.Error, Text(message)); }
		public static void LogException(Exception exception) { Engine.AddLog(LogType.Exception, exception.ToString()); }

		// Nothing is drawn.
		public static void DrawLine(Vector3 start, Vector3 end) { }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;

		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	// A coroutine waits while keepWaiting is true (WWW derives from this).
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal object mWait;
		internal double mWaitUntil;
		internal int mFrame;
		internal bool mDone;

		internal Coroutine() { }
	}
}

namespace UnityStandIn
{
	public sealed class LogEntry
	{
		public LogType Level { get; }
		public string Text { get; }

		internal LogEntry(LogType level, string text) { Level = level; Text = text; }

		public override string ToString() { return Level + ": " + Text; }
	}

	// The host side: steps frames, loads scenes the host builds, and keeps the log.
	public static class Engine
	{
		internal const int DontDestroyScene = 0;

		public static float FrameDelta { get; set; } = 1f / 30f;
		public static string AssetsPath { get; set; } = Path.Combine("Assets", "Resources");
		public static string StreamingAssetsPath { get; set; } = Path.Combine("Assets", "StreamingAssets");
		public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
		// Also write every log line to stderr.
		public static bool Verbose { get; set; }
		// Set by Application.Quit.
		public static bool QuitRequested { get; set; }
		// Every Debug.Log* line since the last Reset (lock it to read while other threads log).
		public static readonly List<LogEntry> Logs = new List<LogEntry>();

		static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
		static readonly List<GameObject> sObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<Object> sPending = new List<Object>();
		static readonly List<(string name, AsyncOperation op, int frame)> sLoads = new List<(string, AsyncOperation, int)>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> sMethods = new Dictionary<(Type, string, bool), MethodInfo>();
		static readonly MethodInfo sMemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static Scene sActive = new Scene("", 1);
		static int sSceneCount = 1;

		internal static Scene ActiveScene { get { return sActive; } }

		// ---- host API

		public static void RegisterScene(string name, Action build) { sScenes[name] = build; }

		// Loads a registered scene now (SceneManager.LoadScene waits for the end of the frame).
		public static void LoadScene(string name)
		{
			Flush();
			DoLoad(name);
		}

		// Destroys every object (OnDisable/OnDestroy run), clears time, log, loaded assets, sceneLoaded
		// handlers and the input, GUI and physics state. Scene builders, paths and FrameDelta are kept.
		public static void Reset()
		{
			foreach (GameObject go in sObjects.ToArray())
				if (go.mTransform.mParent is null) Destroy(go);
			Flush();
			sObjects.Clear();
			sBehaviours.Clear();
			sPending.Clear();
			sLoads.Clear();
			SceneManager.ClearHandlers();
			sActive = new Scene("", 1);
			sSceneCount = 1;
			Time.Reset();
			// Seeding with 0 on every Reset makes Random give the same sequence each run, whereas
			// Unity starts from a seed that varies between runs.
			UnityEngine.Random.InitState(0);
			Resources.ClearCache();
			lock (Logs) Logs.Clear();
			QuitRequested = false;
			InputState.Reset();
			GuiPass.Reset();
			PhysicsWorld.Reset();
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void StepSeconds(float seconds)
		{
			Step(Math.Max(1, (int)Math.Ceiling(seconds / FrameDelta - 1e-4)));
		}

		// ---- for the other parts of the stand-in

		// Live objects of the loaded scenes and DontDestroyOnLoad, inactive ones too, in creation order.
		internal static IEnumerable<GameObject> AllGameObjects()
		{
			for (int i = 0; i < sObjects.Count; i++)
				if (!sObjects[i].mDestroyed) yield return sObjects[i];
		}

		internal static IEnumerable<T> AllComponents<T>()
		{
			for (int i = 0; i < sObjects.Count; i++) {
				GameObject go = sObjects[i];
				if (go.mDestroyed) continue;
				for (int j = 0; j < go.mComponents.Count; j++)
					if (go.mComponents[j] is T t && !go.mComponents[j].mDestroyed) yield return t;
			}
		}

		internal static void AddLog(LogType level, string text)
		{
			lock (Logs) Logs.Add(new LogEntry(level, text));
			if (Verbose) Console.Error.WriteLine("[" + level + "] " + text);
		}

		// ---- the frame

		static void Frame()
		{
			Flush();
			Time.BeginFrame(FrameDelta);
			InputState.BeginFrame();
			while (Time.sFixedTime + Time.sFixedDelta <= Time.sTime + 1e-6) {
				Time.sFixedTime += Time.sFixedDelta;
				Time.sInFixed = true;
				StartPending();
				Each("FixedUpdate");
				PhysicsWorld.Step();
				Time.sInFixed = false;
				Flush();
			}
			StartPending();
			Each("Update");
			Flush();
			RunInvokes();
			RunCoroutines();
			Flush();
			Each("LateUpdate");
			Flush();
			foreach (UnityEngine.Event e in GuiPass.FrameEvents()) {
				GuiPass.Begin(e);
				Each("OnGUI");
				GuiPass.End(e);
			}
			Flush();
			RunSceneLoads();
			InputState.EndFrame();
		}

		static void StartPending()
		{
			for (bool again = true; again;) {
				again = false;
				foreach (MonoBehaviour mb in sBehaviours.ToArray()) {
					if (!mb.mOn || mb.mStarted || mb.mDestroyed) continue;
					mb.mStarted = true;
					again = true;
					Message(mb, "Start");
				}
			}
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
				if (mb.mOn && mb.mStarted && !mb.mDestroyed) Message(mb, message);
		}

		// ---- messages

		// An instance method of that name (any visibility, on the type or a base), with no parameter or, when allowed, one.
		internal static MethodInfo FindMethod(Type type, string name, bool oneParameter)
		{
			MethodInfo found;
			if (sMethods.TryGetValue((type, name, oneParameter), out found)) return found;
			for (Type t = type; t is not null && t != typeof(MonoBehaviour) && found is null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					int n = m.GetParameters().Length;
					if (m.Name == name && (n == 0 || (oneParameter && n == 1))) { found = m; break; }
				}
			}
			sMethods[(type, name, oneParameter)] = found;
			return found;
		}

		// An exception thrown by the method is logged and the caller goes on, as in Unity.
		internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try {
				// Any message that returns an IEnumerator is started as a coroutine here, Update
				// included. Unity runs only Start and some event messages this way, and reports an
				// Update written as a coroutine as a script error.
				if (m.Invoke(mb, args) is IEnumerator routine && !mb.mDestroyed) StartCoroutine(mb, routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
		}

		static void Message(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, false);
			if (m is not null) Call(mb, m, null);
		}

		// ---- lifecycle

		internal static void Register(GameObject go)
		{
			go.mScene = sActive.mHandle;
			sObjects.Add(go);
		}

		internal static void Added(MonoBehaviour mb)
		{
			if (mb.mGameObject.mAsset) return;
			sBehaviours.Add(mb);
			if (sBuilt is not null) sBuilt.Add(mb); else Refresh(mb);
		}

		// Brings a script in line with its object's state: Awake once when first active, then OnEnable/OnDisable.
		internal static void Refresh(MonoBehaviour mb)
		{
			GameObject go = mb.mGameObject;
			if (mb.mDestroyed || go is null || go.mAsset) return;
			bool active = go.activeInHierarchy;
			if (active && !mb.mAwoken) {
				mb.mAwoken = true;
				Message(mb, "Awake");
				active = go.activeInHierarchy;
			}
			if (!active) mb.StopAllCoroutines();
			bool on = active && mb.mEnabled && !mb.mDestroyed;
			if (on == mb.mOn) return;
			mb.mOn = on;
			Message(mb, on ? "OnEnable" : "OnDisable");
		}

		static List<GameObject> Subtree(GameObject go)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(go.mTransform, list);
			return list;
		}

		static void AddSubtree(Transform t, List<GameObject> list)
		{
			list.Add(t.mGameObject);
			foreach (Transform c in t.mChildren) AddSubtree(c, list);
		}

		// Runs a change of activity or parent, then the messages of the objects whose activeInHierarchy changed.
		internal static void ChangeHierarchy(GameObject go, Action change)
		{
			if (go.mAsset) { change(); return; }
			List<GameObject> list = Subtree(go);
			bool[] before = list.ConvertAll(g => g.activeInHierarchy).ToArray();
			change();
			for (int i = 0; i < list.Count; i++) {
				if (list[i].mDestroyed || list[i].activeInHierarchy == before[i]) continue;
				foreach (Component c in list[i].mComponents.ToArray())
					if (c is MonoBehaviour mb) Refresh(mb);
			}
		}

		internal static void Destroy(Object o)
		{
			if (Object.IsNull(o) || o.mDestroyPending) return;
			if (o is Transform) {
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			o.mDestroyPending = true;
			sPending.Add(o);
		}

		static void Flush()
		{
			if (sPending.Count == 0) return;
			while (sPending.Count > 0) {
				Object[] list = sPending.ToArray();
				sPending.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
			sObjects.RemoveAll(g => g.mDestroyed);
			sBehaviours.RemoveAll(b => b.mDestroyed);
		}

		static void DestroyNow(Object o)
		{
			if (o.mDestroyed) return;
			GameObject go = o as GameObject;
			Component comp = o as Component;
			if (go is null && comp is null) { o.mDestroyed = true; return; }
			List<Component> comps = new List<Component>();
			if (go is not null) foreach (GameObject g in Subtree(go)) comps.AddRange(g.mComponents);
			else comps.Add(comp);
			foreach (Component c in comps)
				if (c is MonoBehaviour mb && mb.mOn) { mb.mOn = false; Message(mb, "OnDisable"); }
			foreach (Component c in comps)
				if (c is MonoBehaviour mb && mb.mAwoken && !mb.mDestroyed) Message(mb, "OnDestroy");
			foreach (Component c in comps) {
				c.mDestroyed = true;
				if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
				c.mGameObject.mDestroyed |= go is not null;
			}
			if (go is not null) {
				Transform p = go.mTransform.mParent;
				if (p is not null) p.mChildren.Remove(go.mTransform);
			} else comp.mGameObject.mComponents.Remove(comp);
		}

		// ---- Instantiate

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.mGameObject;
			if (src is null) {
				Object copy = (Object)sMemberwiseClone.Invoke(original, null);
				copy.mName = original.mName + "(Clone)";
				copy.mDestroyPending = false;
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(src.mTransform, null, map);
			root.mName = src.mName + "(Clone)";
			if (position.HasValue) root.mTransform.mLocalPosition = position.Value;
			if (rotation.HasValue) root.mTransform.mLocalRotation = rotation.Value.Normalized();
			foreach (object clone in new List<object>(map.Values))
				if (clone is Component c && !(clone is Transform)) Remap(c, map);
			List<GameObject> tree = Subtree(root);
			foreach (GameObject g in tree)
				foreach (Component c in g.mComponents)
					if (c is MonoBehaviour mb) sBehaviours.Add(mb);
			foreach (GameObject g in tree)
				foreach (Component c in g.mComponents.ToArray())
					if (c is MonoBehaviour mb) Refresh(mb);
			return (Object)map[original];
		}

		static GameObject CloneTree(Transform st, Transform parent, Dictionary<object, object> map)
		{
			GameObject s = st.mGameObject;
			GameObject g = new GameObject(s.mName);
			g.mActiveSelf = s.mActiveSelf;
			g.mLayer = s.mLayer;
			g.mTag = s.mTag;
			g.mStatic = s.mStatic;
			Transform t = g.mTransform;
			t.mLocalPosition = st.mLocalPosition;
			t.mLocalRotation = st.mLocalRotation;
			t.mLocalScale = st.mLocalScale;
			if (parent is not null) { t.mParent = parent; parent.mChildren.Add(t); }
			map[s] = g;
			map[st] = t;
			foreach (Component c in s.mComponents) {
				if (c is Transform || c.mDestroyed) continue;
				Component k = CloneComponent(c);
				k.mGameObject = g;
				g.mComponents.Add(k);
				map[c] = k;
			}
			foreach (Transform child in st.mChildren) CloneTree(child, t, map);
			return g;
		}

		// Stand-in components are copied whole (their state lives in fields); game scripts get a new
		// instance with the fields Unity serializes copied over (public or [SerializeField]).
		static Component CloneComponent(Component c)
		{
			Type type = c.GetType();
			Component k;
			if (type.Assembly == typeof(Object).Assembly) {
				k = (Component)sMemberwiseClone.Invoke(c, null);
			} else {
				k = (Component)Activator.CreateInstance(type, true);
				for (Type t = type; t.Assembly != typeof(Object).Assembly; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialized(f)) f.SetValue(k, f.GetValue(c));
			}
			k.mDestroyed = k.mDestroyPending = false;
			if (c is Behaviour b) ((Behaviour)k).mEnabled = b.mEnabled;
			if (k is MonoBehaviour mb) {
				mb.mAwoken = mb.mStarted = mb.mOn = false;
				mb.mCoroutines = null;
				mb.mInvokes = null;
			}
			return k;
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
			// Only nested arrays are refused, so a List of Lists, or an array of Lists, counts as
			// serializable here and such a field is copied into a cloned script. Unity serializes
			// no nested collection, so its clone would keep the field's initial value.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			if (t.Assembly == typeof(Object).Assembly) return !t.IsInterface;
			if (t.Assembly == typeof(object).Assembly || typeof(IDictionary).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		// Points the clone's references into the original hierarchy at their clones; copies arrays, lists and serializable class values.
		static void Remap(Component k, Dictionary<object, object> map)
		{
			for (Type t = k.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.FieldType.IsValueType || f.IsInitOnly) continue;
					object v = f.GetValue(k);
					if (v is null) continue;
					object nv = RemapValue(v, map);
					if (!ReferenceEquals(nv, v)) f.SetValue(k, nv);
				}
			}
		}

		static object RemapValue(object v, Dictionary<object, object> map)
		{
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			if (v is Array a) {
				Array copy = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is Object o && map.TryGetValue(o, out mapped)) copy.SetValue(mapped, i);
				return copy;
			}
			Type type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type, v);
				for (int i = 0; i < list.Count; i++) if (list[i] is Object o && map.TryGetValue(o, out mapped)) list[i] = mapped;
				return list;
			}
			if (type.IsClass && type != typeof(string) && type.Assembly != typeof(object).Assembly && SerializableType(type) && !(v is Delegate))
				return sMemberwiseClone.Invoke(v, null);
			return v;
		}

		// ---- coroutines and Invoke

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine is null) throw new NullReferenceException("routine is null");
			if (!mb.mGameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.mStack.Push(routine);
			if (mb.mCoroutines is null) mb.mCoroutines = new List<Coroutine>();
			mb.mCoroutines.Add(c);
			Advance(c);
			if (c.mDone) mb.mCoroutines.Remove(c);
			return c;
		}

		// Runs the coroutine to its next wait; nested IEnumerators run at once, as Unity does.
		static void Advance(Coroutine c)
		{
			while (c.mStack.Count > 0 && !c.mDone) {
				IEnumerator top = c.mStack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					c.mDone = true;
					return;
				}
				if (c.mDone) return;
				if (!more) { c.mStack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.mStack.Push(nested); continue; }
				c.mWait = y;
				c.mFrame = Time.frameCount;
				if (y is WaitForSeconds w) c.mWaitUntil = Time.Now + w.mSeconds;
				return;
			}
			c.mDone = true;
		}

		static bool Ready(Coroutine c)
		{
			if (c.mFrame >= Time.frameCount) return false;
			switch (c.mWait) {
			case WaitForSeconds _: return Time.Now >= c.mWaitUntil - 1e-6;
			case CustomYieldInstruction y: return !y.keepWaiting;
			case AsyncOperation op: return op.isDone;
			case Coroutine other: return other.mDone;
			// Any other yielded value resumes on the next frame's coroutine pass, after Update and
			// before LateUpdate. Unity instead resumes WaitForFixedUpdate after FixedUpdate and
			// WaitForEndOfFrame at the end of the same frame.
			default: return true;
			}
		}

		static void RunCoroutines()
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray()) {
				if (mb.mCoroutines is null || mb.mCoroutines.Count == 0 || mb.mDestroyed) continue;
				foreach (Coroutine c in mb.mCoroutines.ToArray())
					if (!c.mDone && Ready(c)) Advance(c);
				mb.mCoroutines?.RemoveAll(c => c.mDone);
			}
		}

		internal sealed class InvokeEntry
		{
			internal string Method;
			internal double Due;
			internal float Rate;
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
		{
			if (mb.mInvokes is null) mb.mInvokes = new List<InvokeEntry>();
			mb.mInvokes.Add(new InvokeEntry { Method = method, Due = Time.Now + time, Rate = rate });
		}

		// Due invokes fire after Update, each at most once a frame; disabled scripts still get them, as in Unity.
		static void RunInvokes()
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray()) {
				if (mb.mInvokes is null || mb.mInvokes.Count == 0 || mb.mDestroyed) continue;
				foreach (InvokeEntry e in mb.mInvokes.ToArray()) {
					if (mb.mDestroyed || !mb.mInvokes.Contains(e) || e.Due > Time.Now + 1e-6) continue;
					if (e.Rate > 0f) e.Due += e.Rate; else mb.mInvokes.Remove(e);
					MethodInfo m = FindMethod(mb.GetType(), e.Method, false);
					if (m is null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + e.Method + " couldn't be called.");
					else Call(mb, m, null);
				}
			}
		}

		// ---- scenes

		internal static bool RequestLoad(string name, AsyncOperation op)
		{
			if (!sScenes.ContainsKey(name)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return false;
			}
			sLoads.Add((name, op, Time.frameCount));
			return true;
		}

		// At the end of a frame: LoadScene requests load now; LoadSceneAsync ones one frame later.
		static void RunSceneLoads()
		{
			// Requests made while these load wait for the next frame's end.
			for (int n = sLoads.Count; n > 0 && sLoads.Count > 0; n--) {
				var r = sLoads[0];
				if (r.op is not null && r.frame >= Time.frameCount) { r.op.mProgress = 0.9f; break; }
				sLoads.RemoveAt(0);
				DoLoad(r.name);
				if (r.op is not null) { r.op.mProgress = 1f; r.op.mDone = true; }
			}
		}

		// Single mode: the old scene's objects are destroyed (DontDestroyOnLoad ones stay), the builder
		// makes the new one (its scripts get Awake/OnEnable once the builder has set their inspector values, as
		// a scene file's objects do), then sceneLoaded runs.
		static List<MonoBehaviour> sBuilt;

		static void DoLoad(string name)
		{
			Action build;
			if (!sScenes.TryGetValue(name, out build)) { RequestLoad(name, null); return; }
			foreach (GameObject go in sObjects.ToArray())
				if (go.mTransform.mParent is null && go.mScene != DontDestroyScene) Destroy(go);
			Flush();
			sActive = new Scene(name, ++sSceneCount);
			sBuilt = new List<MonoBehaviour>();
			try {
				build();
			} catch (Exception e) {
				Debug.LogException(e);
			}
			List<MonoBehaviour> built = sBuilt;
			sBuilt = null;
			foreach (MonoBehaviour mb in built) Refresh(mb);
			Flush();
			SceneManager.RaiseLoaded(sActive, LoadSceneMode.Single);
			Flush();
		}
	}
}
