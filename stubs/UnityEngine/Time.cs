// Unity stand-in: Time. It advances only when the host steps a frame (UnityStandIn.Engine.Step); realtimeSinceStartup is simulated too.
namespace UnityEngine
{
	public static class Time
	{
		internal static double sTime, sFixedTime, sUnscaledTime;
		internal static float sDelta, sUnscaledDelta, sFixedDelta = 0.02f, sScale = 1f;
		internal static int sFrame;
		internal static bool sInFixed;

		// Inside FixedUpdate, time and deltaTime are the fixed step's, as in Unity.
		internal static double Now { get { return sInFixed ? sFixedTime : sTime; } }

		public static float time { get { return (float)Now; } }
		public static float deltaTime { get { return sInFixed ? sFixedDelta : sDelta; } }
		public static float fixedDeltaTime { get { return sFixedDelta; } set { sFixedDelta = value > 0f ? value : 0.02f; } }
		public static float realtimeSinceStartup { get { return (float)sUnscaledTime; } }
		public static int frameCount { get { return sFrame; } }

		internal static void BeginFrame(float unscaledDelta)
		{
			sFrame++;
			sUnscaledDelta = unscaledDelta;
			sUnscaledTime += unscaledDelta;
			sDelta = unscaledDelta * sScale;
			sTime += sDelta;
		}

		internal static void Reset()
		{
			sTime = sFixedTime = sUnscaledTime = 0;
			sDelta = sUnscaledDelta = 0f;
			sFixedDelta = 0.02f;
			sScale = 1f;
			sFrame = 0;
			sInFixed = false;
		}
	}
}
