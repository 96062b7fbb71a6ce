/*
 * Boots the game's first scene on a reset engine with its own persistent folder and drives the
 * menus through simulated clicks, keys and frame steps. The tests then check what was drawn, the
 * engine's settings and the autosave file. Boot holds the shared steps: Start resets and loads,
 * Click and ClickOn act and then step three frames so the menu can react, and Culture swaps the
 * current culture until it is disposed. Parallel runs are turned off because the engine, the GUI
 * and the culture are process-wide state.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's first scene (ReloadScene -> MainMenu) on a fresh engine.
static class Boot
{
	public static string Start(string persistent = null)
	{
		// Resets first so that no scene, log or GUI state carries over from an earlier test.
		Engine.Reset();
		Engine.FrameDelta = 1f / 30f;
		// Without a folder, each start gets a fresh unique temp folder. Passing a folder back
		// restarts the game over the same saved files.
		persistent = persistent ?? Path.Combine(Path.GetTempPath(), "tank-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(persistent);
		Scenes.Setup(persistent);
		Engine.LoadScene(Scenes.First);
		// Three frames let the first scene hand over to the main menu before a test looks at the
		// screen.
		Engine.Step(3);
		return persistent;
	}

	public static void Click(string text)
	{
		// On failure, the message lists every drawn control, so a missing label is easy to trace.
		Assert.True(Gui.Click(text), "no control \"" + text + "\" in\n" + Gui.Describe());
		Engine.Step(3);
	}

	// Clicks a control that has no text at a fraction of its width: the n-th of that kind, or the one drawing that image.
	public static void ClickOn(string kindOrImage, int n = 0, float fx = 0.5f)
	{
		// ElementAt throws when fewer than n + 1 controls match.
		DrawnControl c = Gui.Drawn.Where(d => d.Kind == kindOrImage || d.Image == kindOrImage).ElementAt(n);
		// Clicks at fraction fx across the control and at its vertical middle. On a slider, fx
		// picks the value: 0.25 on the 0..1 volume slider sets 0.25.
		Gui.ClickAt(c.Rect.x + c.Rect.width * fx, c.Rect.y + c.Rect.height / 2f);
		Engine.Step(3);
	}

	public static bool Shows(string text) { return Gui.Drawn.Any(d => d.Text == text); }

	// Runs the frames under a culture (e.g. "de-DE", comma decimals) until disposed.
	public static IDisposable Culture(string name)
	{
		CultureInfo was = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo(name);
		// Restore keeps the old culture, so a using block puts it back even if its body throws.
		return new Restore(() => CultureInfo.CurrentCulture = was);
	}

	sealed class Restore : IDisposable
	{
		readonly Action mUndo;
		public Restore(Action undo) { mUndo = undo; }
		public void Dispose() { mUndo(); }
	}

	public static Hashtable Autosave(string persistent)
	{
		// Reads the saved settings back from the autosave file; File.ReadAllText throws if the
		// file is missing.
		return File.ReadAllText(Path.Combine(persistent, "autosave")).hashtableFromJson();
	}
}

// The jobs of the main menu, Option and About, driven through the example's scenes and the stand-in's input.
public class MenuTests
{
	[Fact]
	public void MainMenuShowsItsButtonsAndTheVersion()
	{
		Boot.Start();
		foreach (string text in new[] { "Online Game", "Single Practice", "Option", "About", "TW1.6.5" })
			Assert.True(Boot.Shows(text), text);
		Assert.DoesNotContain(Engine.Logs, l => l.Level == LogType.Exception || l.Level == LogType.Error);
	}

	[Fact]
	public void OptionSetsTheSettingsSavesThemAndTheyComeBack()
	{
		string dir = Boot.Start();
		using (Boot.Culture("de-DE"))	// comma decimals: the field still reads and writes dot decimals
		{
			Boot.Click("Option");
			Assert.True(Boot.Shows("Volume") && Boot.Shows("Sensitivity") && Boot.Shows("English"));
			Assert.Equal(1f, DataMgr.sensitivity);
			Boot.ClickOn("Slider", 0, 0.25f);                 // volume
			Assert.Equal(0.25f, AudioListener.volume, 2);
			Boot.ClickOn("TextField");                        // sensitivity typed: "1.00" -> "1.500"
			Gui.PressKey(KeyCode.LeftArrow);
			Gui.PressKey(KeyCode.LeftArrow);
			Gui.Type("5");
			// The extra frames let the edited text be parsed back into the setting.
			Engine.Step(6);
			Assert.Equal(1.5f, DataMgr.sensitivity, 3);
		}
		Boot.ClickOn("Slider", 1, 0.5f);                  // sensitivity slider: 0.1..10
		// The middle of 0.1..10 is 0.1 + 0.5 * 9.9 = 5.05.
		Assert.Equal(5.05f, DataMgr.sensitivity, 2);
		// The slider at 0.4 is saved as the raw 0.4, while the screen shows level 3.
		Boot.ClickOn("Slider", 2, 0.4f);                  // graphics level
		Assert.True(Boot.Shows("3"));
		// Both toggles start on and are switched off here, which is why the saved showBlood and
		// showChat come back false.
		Boot.ClickOn("Toggle", 0);
		Boot.ClickOn("Toggle", 1);
		Boot.Click("简体中文");
		Assert.True(Boot.Shows("音量") && Boot.Shows("English"));
		// Leaving after a graphics change asks whether to quit now. Cancelling keeps the game
		// running and returns to the main menu, now in the newly picked language.
		Boot.ClickOn("btn_back_n");
		Assert.True(Boot.Shows("新的画质等级需要重新启动游戏才会生效。现在退出吗？"));
		Boot.Click("取消");
		Assert.True(Boot.Shows("在线游戏"));

		// lanIndex 2 is the language picked above.
		Hashtable saved = Boot.Autosave(dir);
		Assert.Equal(0.25f, saved.floatValue("soundVolume"), 2);
		Assert.Equal(5.05f, saved.floatValue("sensitivity"), 2);
		Assert.Equal(0.4f, saved.floatValue("graphicRank"), 3);
		Assert.False(saved.boolValue("showBlood") || saved.boolValue("showChat"));
		Assert.Equal(2, saved.intValue("lanIndex"));

		// Restarting over the same folder must bring back every saved setting, the language
		// included.
		Boot.Start(dir);
		Assert.True(Boot.Shows("在线游戏"));
		Boot.Click("选项");
		Assert.Equal(0.25f, AudioListener.volume, 2);
		Assert.Equal(5.05f, DataMgr.sensitivity, 2);
		Assert.Equal(0.4f, DataMgr.graphicRank, 3);
		Assert.Equal(new[] { 0f, 0f }, Gui.Drawn.Where(d => d.Kind == "Toggle").Select(d => d.Value));
	}

	[Fact]
	public void AboutClearsCookiesOpensTheReportFormFollowsAndGoesBack()
	{
		string dir = Boot.Start();
		Boot.Click("About");
		Assert.True(Boot.Shows("Follow Us") && Gui.Drawn.Any(c => c.Text != null && c.Text.StartsWith("Copyright@")));
		// The autosave exists right after start, so its removal below is the work of Clear
		// Cookies.
		Assert.True(File.Exists(Path.Combine(dir, "autosave")));
		Boot.Click("Clear Cookies");
		Assert.True(Boot.Shows("Are you sure you want to clear the saved data?"));
		Boot.Click("OK");
		Assert.False(File.Exists(Path.Combine(dir, "autosave")));
		Boot.Click("Bugs & Suggestions");
		Assert.True(Boot.Shows("Send") && Boot.Shows("Please enter your message."));
		Boot.Click("Close");
		// Cleared so that only the link opened by Follow Us is counted.
		Platform.OpenedUrls.Clear();
		Boot.Click("Follow Us");
		Assert.StartsWith("https://twitter.com/", Assert.Single(Platform.OpenedUrls));
		Boot.Click("Back");
		Assert.True(Boot.Shows("Online Game"));
	}

	[Fact]
	public void EscapeAsksToExitAndYesQuits()
	{
		Boot.Start();
		Gui.PressKey(KeyCode.Escape);
		Engine.Step(3);
		Assert.True(Boot.Shows("Exit?"));
		Assert.False(Engine.QuitRequested);
		Boot.Click("OK");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void ADamagedMaskedValueShowsIllegalClient()
	{
		Boot.Start();
		PlayerTmpl tmpl = DataMgr.gameServer.myPlyData.tmpl;
		Assert.Equal(4f, tmpl.speed);
		// Writes the private backing field directly, bypassing the property. The getter then
		// answers 0, and the next frames leave for the first menu with the illegal-client message.
		typeof(PlayerTmpl).GetField("mSpeed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tmpl, 40f);
		Assert.Equal(0f, tmpl.speed);
		Engine.Step(3);
		Assert.Equal("FirstMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(Boot.Shows("ERROR : Illegal Client"));
	}

	// The rules the screens rest on: a missing key shows itself; a patched language file wins over the shipped one.
	[Fact]
	public void LanguageFileRulesAndMissingKeys()
	{
		string dir = Boot.Start();
		Assert.Equal("no such key", DataMgr.localString("no such key"));
		Directory.CreateDirectory(Path.Combine(dir, "lang"));
		// Lines starting with # are skipped and only the first = splits a line. A literal
		// backslash-n becomes a newline, an empty key is dropped, and keys missing from the file
		// keep the shipped text.
		File.WriteAllText(Path.Combine(dir, "lang", "en.txt"), "# comment\nOption=Settings=All\r\nAbout=Line1\\nLine2\n=skipped\n");
		DataMgr.reloadLanguage();
		Assert.Equal("Settings=All", DataMgr.localString("Option"));
		Assert.Equal("Line1\nLine2", DataMgr.localString("About"));
		Assert.Equal("Online Game", DataMgr.localString("Online Game"));
	}

	[Fact]
	public void ADamagedAutosaveStartsWithDefaults()
	{
		string dir = Path.Combine(Path.GetTempPath(), "tank-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// An unparsable autosave: start falls back to defaults and writes the file again with
		// sensitivity 1.
		File.WriteAllText(Path.Combine(dir, "autosave"), "{ not json");
		Boot.Start(dir);
		Assert.True(Boot.Shows("Online Game"));
		Assert.Equal(1f, Boot.Autosave(dir).floatValue("sensitivity"));
	}
}
