// Unity stand-in: the object model (Object with Unity's fake null, Component, Behaviour, MonoBehaviour, GameObject), attributes and small enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public enum Space { World, Self }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public class Object
	{
		internal string mName = "";
		internal bool mDestroyed;
		internal bool mDestroyPending;

		public string name
		{
			get { Component c = this as Component; return c is null ? mName : c.mGameObject is null ? "" : c.mGameObject.mName; }
			set { Component c = this as Component; if (c is null) mName = value; else if (c.mGameObject is not null) c.mGameObject.mName = value; }
		}

		// Unity's fake null: a destroyed object equals null and is false.
		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) { return other is Object o ? this == o : other is null && mDestroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Takes effect at the end of the current frame phase, as in Unity.
		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		public static void DestroyObject(Object obj) { Engine.Destroy(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsNull(go)) return;
			if (go.mTransform.mParent is not null) {
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.mScene = Engine.DontDestroyScene;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Instantiate(original, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.Instantiate(original, position, rotation);
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject is null ? null : mGameObject.mTransform; } }
		public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }

		public bool CompareTag(string tag) { return mGameObject.CompareTag(tag); }
		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(false); }

		// Calls the method (any visibility, no parameter or one) on every MonoBehaviour of this object and its ancestors.
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = transform; t is not null; t = t.mParent) {
				foreach (Component c in t.mGameObject.mComponents.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (IsNull(mb) || !mb.enabled) continue;
					MethodInfo m = Engine.FindMethod(mb.GetType(), methodName, true);
					if (m is null) continue;
					received = true;
					Engine.Call(mb, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb is not null) Engine.Refresh(mb);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted, mOn;
		internal List<Coroutine> mCoroutines;
		internal List<Engine.InvokeEntry> mInvokes;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		public void StopAllCoroutines()
		{
			if (mCoroutines is null) return;
			foreach (Coroutine c in mCoroutines) c.mDone = true;
			mCoroutines.Clear();
		}

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { mInvokes?.Clear(); }
		public void CancelInvoke(string methodName) { mInvokes?.RemoveAll(e => e.Method == methodName); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal Transform mTransform;
		internal bool mActiveSelf = true;
		internal bool mAsset;
		internal bool mStatic;
		internal int mLayer;
		internal int mScene;
		internal string mTag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		// An asset object (a loaded prefab) belongs to no scene and gets no messages.
		internal GameObject(string name, bool asset)
		{
			mName = name;
			mAsset = asset;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (!asset) Engine.Register(this);
		}

		public Transform transform { get { return mTransform; } }
		/// <summary>
		/// Any int is stored in this stub, whereas Unity accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get { return mLayer; } set { mLayer = value; } }
		/// <summary>
		/// Any string is stored here, with null turning into "Untagged", whereas Unity throws when
		/// the tag is not defined.
		/// </summary>
		public string tag { get { return mTag; } set { mTag = value ?? "Untagged"; } }
		public bool isStatic { get { return mStatic; } set { mStatic = value; } }
		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t is not null; t = t.mParent)
					if (!t.mGameObject.mActiveSelf) return false;
				return true;
			}
		}

		/// <summary>
		/// A tag that is not defined simply gives false here, whereas Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string tag) { return mTag == tag; }

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			Engine.ChangeHierarchy(this, () => mActiveSelf = value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = this;
			mComponents.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb is not null) Engine.Added(mb);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in mComponents)
				if (c is T t && !c.mDestroyed) return t;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in mComponents)
				if (c is T t && !c.mDestroyed) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		// Depth first from this object; inactive objects only when asked.
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(mTransform, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			GameObject go = t.mGameObject;
			if (!includeInactive && !go.mActiveSelf) return;
			foreach (Component c in go.mComponents)
				if (c is T x && !c.mDestroyed) list.Add(x);
			foreach (Transform child in t.mChildren) Collect(child, includeInactive, list);
		}

		// An active object by name, or by path from a root ("Map/terrain").
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.AllGameObjects()) {
				if (go.mName != parts[0] || !go.activeInHierarchy) continue;
				if (parts.Length == 1) return go;
				if (go.mTransform.mParent is not null) continue;
				Transform t = go.mTransform.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (t is not null && t.mGameObject.activeInHierarchy) return t.mGameObject;
			}
			return null;
		}

		/// <summary>
		/// Every primitive gets a BoxCollider and a MeshFilter, and no mesh is assigned to the
		/// filter; Unity gives each primitive its built-in mesh and a collider that matches the
		/// type.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}
	}
}
