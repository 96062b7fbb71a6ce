// Unity stand-in: platform services of a desktop — SystemInfo values, SleepTimeout, PlayerPrefs (a JSON file under the persistent data path), Social without a sign-in service, AndroidJavaClass/Object without Java (dummy objects, default answers); host list UnityStandIn.Platform.OpenedUrls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityStandIn
{
	public static class Platform
	{
		// Every URL the game asked Application.OpenURL to open, in order.
		public static List<string> OpenedUrls = new List<string>();
	}
}

namespace UnityEngine
{
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

	public static class SystemInfo
	{
		public static string deviceName { get { return "Desktop"; } }
		public static string deviceModel { get { return "PC"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return "Linux"; } }
		public static int systemMemorySize { get { return 8192; } }
		public static int graphicsMemorySize { get { return 1024; } }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	// Kept in <persistentDataPath>/PlayerPrefs.json: one JSON object of string keys to string values.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> Load()
		{
			string path = Path.Combine(UnityStandIn.Engine.PersistentDataPath, "PlayerPrefs.json");
			if (!File.Exists(path)) return new Dictionary<string, string>();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
		}

		public static bool HasKey(string key)
		{
			return Load().ContainsKey(key);
		}

		public static string GetString(string key)
		{
			string v;
			return Load().TryGetValue(key, out v) ? v : "";
		}
	}

	public static class Social
	{
		static readonly Local sActive = new Local();

		public static ISocialPlatform Active { get { return sActive; } }
		public static ILocalUser localUser { get { return sActive.mUser; } }
	}

	// No Java here: every call answers a default — "" for strings, a new dummy for Java objects.
	public class AndroidJavaObject
	{
		internal AndroidJavaObject()
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Dummy<T>();
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Dummy<T>();
		}

		public T GetStatic<T>(string fieldName)
		{
			return Dummy<T>();
		}

		static T Dummy<T>()
		{
			if (typeof(T) == typeof(string)) return (T)(object)"";
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject();
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool underage { get; }
	}

	public interface ISocialPlatform
	{
		void Authenticate(ILocalUser user, Action<bool> callback);
	}

	// The platform with no sign-in service: authentication always fails, at once.
	internal class Local : ISocialPlatform
	{
		internal readonly LocalUser mUser = new LocalUser();

		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}
	}

	internal class LocalUser : ILocalUser
	{
		public string userName { get { return ""; } }
		public string id { get { return ""; } }
		public bool underage { get { return false; } }
	}
}
