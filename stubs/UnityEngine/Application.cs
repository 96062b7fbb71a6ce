// Unity stand-in: Application as a desktop that is not a phone (Linux player, LAN network, English); paths come from UnityStandIn.Engine, OpenURL is recorded in UnityStandIn.Platform.OpenedUrls, Quit sets Engine.QuitRequested.
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return true; } }

		public static string persistentDataPath { get { return UnityStandIn.Engine.PersistentDataPath; } }
		public static string streamingAssetsPath { get { return UnityStandIn.Engine.StreamingAssetsPath; } }

		// The folder that holds StreamingAssets, as Assets does in the editor.
		public static string dataPath
		{
			get { return Path.GetDirectoryName(Path.GetFullPath(UnityStandIn.Engine.StreamingAssetsPath).TrimEnd('/', '\\')); }
		}

		public static void OpenURL(string url)
		{
			UnityStandIn.Platform.OpenedUrls.Add(url);
		}

		public static void Quit()
		{
			UnityStandIn.Engine.QuitRequested = true;
		}
	}
}
