// Unity stand-in: Screen (size set by the host, default 1280x720) and Resolution.
namespace UnityEngine
{
	public struct Resolution
	{
		internal int w, h, hz;

		public override string ToString() => w + " x " + h + " @ " + hz + "Hz";
	}

	public static class Screen
	{
		static int w = 1280, h = 720;

		public static int width => w;
		public static int height => h;
		public static float dpi => 96f;
		public static int sleepTimeout { get; set; } = -2;
		public static Resolution currentResolution => new Resolution { w = w, h = h, hz = 60 };

		internal static void SetSize(int width, int height) { w = width; h = height; }
	}
}
