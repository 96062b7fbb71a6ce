// Unity stand-in: SceneManager, Scene, LoadSceneMode, AsyncOperation, UnityAction. Scenes are built by builders the host registers (UnityStandIn.Engine.RegisterScene).
using UnityEngine.Events;
using UnityStandIn;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool mDone;
		internal float mProgress;

		internal AsyncOperation() { }

		public bool isDone { get { return mDone; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal string mName;
		internal int mHandle;

		internal Scene(string name, int handle) { mName = name; mHandle = handle; }

		public string name { get { return mName; } }

		public static bool operator ==(Scene a, Scene b) { return a.mHandle == b.mHandle; }
		public static bool operator !=(Scene a, Scene b) { return a.mHandle != b.mHandle; }
		public override bool Equals(object o) { return o is Scene s && s.mHandle == mHandle; }
		public override int GetHashCode() { return mHandle; }
	}

	public static class SceneManager
	{
		// Handlers run in subscription order, after the new scene's Awake/OnEnable and before its Start.
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return Engine.ActiveScene; }

		// Loads at the end of the current frame, as Unity does.
		public static void LoadScene(string sceneName) { Engine.RequestLoad(sceneName, null); }

		// Completes at the end of the next frame; null (and an error logged) for an unknown scene.
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			return Engine.RequestLoad(sceneName, op) ? op : null;
		}

		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
		{
			try {
				sceneLoaded?.Invoke(scene, mode);
			} catch (System.Exception e) {
				Debug.LogException(e);
			}
		}

		internal static void ClearHandlers() { sceneLoaded = null; }
	}
}
