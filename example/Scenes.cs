// The start: the scenes Unity would load, built as their root objects with the inspector values the code reads.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityStandIn;

public static class Scenes
{
	// The scene Unity loads first; nothing in the code loads it by name.
	public const string First = "Start";

	/// <summary>Points the engine at the repository's Assets and at the given persistent folder, and registers the scenes.</summary>
	public static void Setup(string persistentDataPath)
	{
		string root = RepoRoot();
		Engine.AssetsPath = Path.Combine(root, "Assets", "Resources");
		Engine.StreamingAssetsPath = Path.Combine(root, "Assets", "StreamingAssets");
		Engine.PersistentDataPath = persistentDataPath;
		Engine.RegisterScene(First, BuildFirst);
		Engine.RegisterScene("MainMenu", BuildMainMenu);
		Engine.RegisterScene("FirstMenu", BuildFirstMenu);
		MapScenes.Register();
	}

	// The folder holding Game.slnx, above the program, the current folder or (a build elsewhere) this source file.
	static string RepoRoot([CallerFilePath] string source = "")
	{
		foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), source })
			for (string d = start; d != null; d = Path.GetDirectoryName(d))
				if (File.Exists(Path.Combine(d, "Game.slnx"))) return d;
		throw new DirectoryNotFoundException("Game.slnx not found above " + AppContext.BaseDirectory);
	}

	public static void BuildFirst()
	{
		new GameObject("ReloadScene").AddComponent<ReloadScene>().firstScene = "MainMenu";
	}

	public static void BuildMainMenu()
	{
		GameObject go = new GameObject("MenuUI");
		DataCenter dc = go.AddComponent<DataCenter>();
		dc.mainHostIP = "127.0.0.1";
		dc.versionBundle = "1.6.5";
		dc.verCorde = 10605;
		dc.compatibleVersions = "1.6.5";
		dc.encryptKey = "tankgamekey";
		dc.httpCrpKey = "tankhttpkey";
		dc.encryptBytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
		dc.intMaskValue1 = 17;
		dc.intMaskValue2 = 3;
		dc.intMaskValue3 = 1234;
		dc.floatMaskValue1 = 1.5f;
		dc.floatMaskValue2 = 2f;
		dc.floatMaskValue3 = 7.25f;
		dc.grenadeCDTime = 3f;
		dc.baseGravity = 9.8f;

		MenuUI menu = go.AddComponent<MenuUI>();
		menu.dataCenter = dc;
		menu.btnClick = go.AddComponent<AudioSource>();
		GameObject show = new GameObject("showObject");
		show.layer = 30;
		menu.showObject = show.transform;
		Camera cam = new GameObject("showCamera").AddComponent<Camera>();
		cam.enabled = false;
		menu.showCamera = cam;
	}

	public static void BuildFirstMenu()
	{
		new GameObject("FirstMenu").AddComponent<FirstMenu>();
	}
}
