/*
 * Plays the offline single match from the main menu to the game over by stepping the engine frame
 * by frame while feeding clicks, keys and touches, then asserting on the active scene, the drawn
 * GUI, the players and the room score. StartMenu boots the game, resets the frame rate and records
 * the current log count so that Dispose can fail a test on any exception logged afterwards.
 * StepUntil is the common wait: it steps until a condition holds or a budget of simulated seconds
 * runs out. StartMatch, FirstKill and TimeOut build on StepUntil, so a test must reach the menu or
 * the match before it reads Room or Me.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

// The offline single game, from the main menu's "Single Practice" to the game over, driven through the
// example's scenes and the stand-in's input.
public class SinglePracticeTests : IDisposable
{
	/// <summary>
	/// Log count taken once the main menu was up; Dispose looks only at entries after it, so
	/// anything logged while booting never fails a test. It is static and is set only by StartMenu.
	/// </summary>
	static int sMatchLogs;

	// No script threw once the main menu was up; time steps back at the default rate for the next test.
	public void Dispose()
	{
		// Tests raise the delta to 0.05 or 0.1 s to get through long waits in fewer frames, so it
		// is put back here for the next test.
		Engine.FrameDelta = 1f / 30f;
		Assert.DoesNotContain(Engine.Logs.Skip(sMatchLogs), l => l.Level == LogType.Exception);
	}

	static void StartMenu()
	{
		Engine.FrameDelta = 1f / 30f;
		Boot.Start();
		// Taken after Boot.Start, so the boot's own log entries are left out of the Dispose check.
		sMatchLogs = Engine.Logs.Count;
	}

	/// <summary>
	/// An expression-bodied property is read again on every access, so after "playagain" builds a
	/// new match it sees the new room's state.
	/// </summary>
	static Room Room => DataMgr.gameServer.myPlyData.room;
	static Player Me => DataMgr.mainPlayer;

	static void StepUntil(Func<bool> done, float maxSeconds)
	{
		// The budget counts simulated time, not frames: t grows by the current FrameDelta, so 10 s
		// allows 100 steps at 0.1 s and 300 at 1/30 s. The condition is checked before each step,
		// so one that is already true costs no frame.
		for (float t = 0; !done(); t += Engine.FrameDelta)
		{
			Assert.True(t < maxSeconds, "timed out");
			Engine.Step();
		}
	}

	// Single Practice clicked and stepped until the match runs (every tank spawned).
	static void StartMatch()
	{
		StartMenu();
		Assert.True(Gui.Click(DataMgr.localString("Single Practice")));
		// Loading runs at 0.1 s frames so it fits the 10 s budget in 100 steps, and the match then
		// starts at the default rate the tests' timings assume.
		Engine.FrameDelta = 0.1f;
		StepUntil(() => GameMaster.Instance != null && Room.status == Room.Status.game, 10);
		Engine.FrameDelta = 1f / 30f;
	}

	/// <summary>
	/// Takes the last drawn control with that image, so a copy drawn later in the frame wins; it
	/// throws if the image was not drawn.
	/// </summary>
	static Vector2 Centre(string image) => Gui.Drawn.Last(c => c.Image == image).Rect.center;

	static void Touch(Vector2 p)
	{
		// Begin and end fall in separate frames so the GUI sees both a press and a release, and
		// the two trailing steps give the response time to be drawn.
		Gui.TouchBegin(0, p.x, p.y);
		Engine.Step();
		Gui.TouchEnd(0, p.x, p.y);
		Engine.Step(2);
	}

	/// <summary>
	/// The key is localised first, so the check matches the text as the menu actually draws it.
	/// </summary>
	static bool Shows(string key) => Gui.Find(DataMgr.localString(key)) != null;

	// A shell in flight (pooled shells are inactive between shots), or null.
	static Grenade Shell()
	{
		// GameObject.Find returns only active objects, so a pooled shell waiting between shots
		// gives null here.
		GameObject go = GameObject.Find("tank_missile(Clone)");
		return go != null ? go.GetComponent<Grenade>() : null;
	}

	[Fact]
	public void SinglePracticeShowsTheLoadFrameThenSpawnsTheTeamsAtTheirGrids()
	{
		StartMenu();
		Assert.True(Gui.Click(DataMgr.localString("Single Practice")));
		// Two frames after the click, the load frame is already up and the valley scene is already
		// active.
		Engine.Step(2);
		Assert.True(DataMgr.pop.isVisible && DataMgr.pop.type == PopFrame.Type.loadframe);
		Assert.Equal("valley", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		StepUntil(() => Room.status == Room.Status.game, 10);
		// One more frame after the status change, so the popup is hidden and "Game Start" is
		// drawn.
		Engine.Step();

		Assert.False(DataMgr.pop.isVisible);
		Assert.True(Shows("Game Start"));
		Assert.Equal(10, DataMgr.players.Count);
		GameMap map = GameMap.fromBytes(File.ReadAllBytes(Path.Combine(Engine.StreamingAssetsPath, "maps", "valley.dat")));
		foreach (Player p in DataMgr.players)
		{
			// Team 1 must stand on a respawn1 grid and every other team on a respawn2 grid; a
			// squared distance under 0.01 means within 0.1 units.
			MapGridLogicType grid = p.teamid == 1 ? MapGridLogicType.respawn1 : MapGridLogicType.respawn2;
			Assert.Contains(map.grids, g => g.logicType == grid && (g.p.v3 - p.ts.position).sqrMagnitude < 0.01f);
		}
		Assert.Equal(5, DataMgr.players.Count(p => p.teamid == 1));
		Assert.Equal(1, Me.teamid);
	}

	[Fact]
	public void TheShippedDataHoldsEverythingTheMatchPicks()
	{
		StartMenu();
		Assert.True(DataMgr.loadStaticData());
		// Each mesh id pairs with the weapon at id + 2000, e.g. mesh 1000 with cannon 3000, and
		// with the prefab chars/tank_1000, which needs a firepoint.
		for (int mesh = 1000; mesh < 1010; mesh++)
		{
			Assert.Equal("mesh", DataMgr.prop(mesh).type);
			Assert.NotNull(DataMgr.prop(mesh).icon2);
			Assert.Equal("weapon_cannon", DataMgr.prop(mesh + 2000).type);
			Assert.True(DataMgr.weapon(mesh + 2000).damage > 0);
			Transform tank = (Resources.Load("chars/tank_" + mesh) as GameObject).transform;
			Assert.NotNull(tank.Find("turret/cannon/firepoint"));
		}
		// Enumerable.Range takes a start and a count: skins 2000 to 2007, lacquers 10000 to 10007
		// and decals 11000 to 11015.
		Assert.All(Enumerable.Range(2000, 8), t => Assert.Equal("skin", DataMgr.prop(t).type));
		Assert.All(Enumerable.Range(10000, 8), t => Assert.Equal("lacquer", DataMgr.prop(t).type));
		Assert.All(Enumerable.Range(11000, 16), t => Assert.Equal("decal", DataMgr.prop(t).type));
		for (int i = 0; i < DataMgr.mapCount; i++)
		{
			GameMap map = GameMap.fromBytes(File.ReadAllBytes(Path.Combine(Engine.StreamingAssetsPath, "maps", DataMgr.map(i).name + ".dat")));
			// Every listed map needs at least five grids per team's respawn, matching the five
			// tanks on each side, and at least one random grid.
			Assert.True(map.grids.Count(g => g.logicType == MapGridLogicType.respawn1) >= 5);
			Assert.True(map.grids.Count(g => g.logicType == MapGridLogicType.respawn2) >= 5);
			Assert.Contains(map.grids, g => g.logicType == MapGridLogicType.random);
		}
	}

	[Fact]
	public void HeldKeysDriveAndTurnThePlayersTank()
	{
		StartMatch();
		Vector3 start = Me.ts.position;
		float yaw = Me.ts.eulerAngles.y;
		Gui.KeyDown(KeyCode.UpArrow);
		Gui.KeyDown(KeyCode.RightArrow);
		Engine.StepSeconds(1);
		Gui.KeyUp(KeyCode.UpArrow);
		Gui.KeyUp(KeyCode.RightArrow);
		Engine.Step();

		Vector3 moved = Me.ts.position - start;
		// Over one simulated second the tank covers 2 to 4.5 units, and a dot above 0.99 keeps the
		// path within about 8 degrees of the final facing.
		Assert.InRange(moved.magnitude, 2f, 4.5f);
		Assert.True(Vector3.Dot(moved.normalized, Me.ts.forward) > 0.99f);
		// The precision argument rounds both yaws to three decimals before comparing them.
		Assert.NotEqual(yaw, Me.ts.eulerAngles.y, 3);
	}

	[Fact]
	public void TouchOnTheFireAreaFiresShellsThatFlyAndExplode()
	{
		StartMatch();
		Vector2 fire = Centre("btn_fire_n");
		// The touch is kept down, with no TouchEnd, so that the fire control stays held.
		Gui.TouchBegin(0, fire.x, fire.y);
		Engine.Step();
		Grenade shell = Shell();
		Assert.Same(Me, shell.thrower);
		Vector3 from = shell.transform.position;
		Engine.Step(3);
		// More than 2 units in three 1/30 s frames means faster than 20 units per second.
		Assert.True((shell.transform.position - from).magnitude > 2f);

		// The shell must go inactive within 2 s, back in the pool, and leave a ground explosion
		// effect behind.
		StepUntil(() => !shell.gameObject.activeSelf, 2);
		Assert.NotNull(GameObject.Find("boomefx_ground(Clone)"));
		// Held, it fires again a second after the first shot; released, it stops.
		StepUntil(() => Shell() != null && Shell().thrower == Me, 1.2f);
		Gui.TouchEnd(0, fire.x, fire.y);
		Engine.Step();
		// The same touch id and point that began the hold must end it.
		Assert.False(Me.fc.isFiring());
	}

	[Fact]
	public void DragAimsTheTurret()
	{
		StartMatch();
		Transform turret = Me.fc.mainWeaponTransform;
		float yaw = turret.localEulerAngles.y;
		// A 100 px sideways drag away from the fire button must turn the turret and fire nothing.
		Gui.TouchBegin(0, 640, 300);
		Engine.Step();
		Gui.TouchMove(0, 740, 300);
		Engine.Step();
		Gui.TouchEnd(0, 740, 300);
		Engine.Step();
		Assert.NotEqual(yaw, turret.localEulerAngles.y, 1);
		Assert.Null(Shell());
	}

	// Steps until a tank has been killed; returns the victim.
	static Player FirstKill()
	{
		// At 0.05 s frames the 30 s budget is 600 steps. Single throws unless exactly one tank is
		// dead, so two deaths in the same frame would fail here.
		Engine.FrameDelta = 0.05f;
		StepUntil(() => Room.score1 + Room.score2 > 0, 30);
		return DataMgr.players.Single(p => p.gd.dead);
	}

	[Fact]
	public void BotsWanderAimAndFireAtEnemiesAndHitsLowerHealth()
	{
		StartMatch();
		Engine.FrameDelta = 0.05f;
		Vector3[] spawns = DataMgr.players.Select(p => p.ts.position).ToArray();
		Grenade shot = null;
		// The assignment inside the lambda keeps the shell that ended the wait, and the thrower
		// check skips the player's own shots.
		StepUntil(() => (shot = Shell()) != null && shot.thrower != Me, 10);
		// Its turret points at an enemy within the 15 units bots fire at.
		Player bot = shot.thrower;
		Vector3 aim = bot.fc.mainWeaponTransform.forward;
		// Zeroing y flattens the turret's aim so that its pitch does not count toward the 30
		// degree angle.
		aim.y = 0;
		Assert.Contains(DataMgr.players, p => p.teamid != bot.teamid && (p.ts.position - bot.ts.position).magnitude <= 15f
			&& Vector3.Angle(aim, p.ts.position - bot.ts.position) < 30f);
		Assert.Contains(DataMgr.players, p => p != Me && (p.ts.position - spawns[p.id]).magnitude > 1f);

		// Every tank starts at 100 health, so any lower value means a hit landed.
		StepUntil(() => DataMgr.players.Any(p => p.gd.template.health < 100), 10);
		Player hit = DataMgr.players.First(p => p.gd.template.health < 100);
		Assert.True(hit.gd.hpPlane.rate < 1f);
	}

	[Fact]
	public void AKillShowsInTheKillFeedAndTheScore()
	{
		StartMatch();
		Player victim = FirstKill();
		// Assert.Single with a predicate returns the one match, which gives the killer.
		Player killer = Assert.Single(DataMgr.players, p => p.kills == 1);
		// One frame so the kill feed and the score are drawn.
		Engine.Step();
		Assert.NotEqual(killer.teamid, victim.teamid);
		Assert.Equal(1, killer.point);
		Assert.Equal(1, victim.death);
		Assert.Equal(1, killer.teamid == 1 ? Room.score1 : Room.score2);
		Assert.NotNull(Gui.Find(killer.name));
		Assert.NotNull(Gui.Find(victim.name));
		Assert.Contains(Gui.Drawn, c => c.Image == "cannon");
		// Team 1's score sits in frame_green and the other team's in frame_red; the "1" must be
		// drawn within 2 px of that frame's centre.
		Vector2 score = Centre(killer.teamid == 1 ? "frame_green" : "frame_red");
		Assert.Contains(Gui.Drawn, c => c.Text == "1" && (c.Rect.center - score).magnitude < 2f);
	}

	[Fact]
	public void DeadTanksFadeAndRespawnWithAShortInvincibility()
	{
		StartMatch();
		Player victim = FirstKill();
		// Stops 0.2 s past five seconds before ghostTime after the kill, when the tank is still
		// dead, its name plane is hidden and a body renderer uses a Fade shader.
		Engine.StepSeconds(DataMgr.ghostTime - 5 + 0.2f);
		Assert.True(victim.gd.dead);
		Assert.False(victim.gd.namePlane.visible);
		Assert.Contains(victim.ts.Find("body").GetComponentsInChildren<MeshRenderer>(), r => r.material.shader.name.EndsWith("/Fade"));

		// The respawn budget of respawnTime starts from this point.
		StepUntil(() => !victim.gd.dead, DataMgr.respawnTime);
		Assert.Equal(100f, victim.gd.template.health);
		Assert.True(victim.gd.hasAura(GameAura.Type.Invincible));
		Assert.All(victim.ts.Find("body").GetComponentsInChildren<MeshRenderer>(), r => Assert.Same(DataMgr.invincibleShader, r.material.shader));
		GameMap map = GameMap.fromBytes(File.ReadAllBytes(Path.Combine(Engine.StreamingAssetsPath, "maps", "valley.dat")));
		// The respawn point must lie on a grid of type normal, not only on the team's respawn
		// grids.
		Assert.Contains(map.grids, g => g.type == MapGridType.normal && (g.p.v3 - victim.ts.position).sqrMagnitude < 0.01f);
		Player enemy = DataMgr.players.First(p => p.teamid != victim.teamid);
		// 50 damage during the invincibility leaves the health at 100.
		victim.gd.onDamaged(enemy.ts, 50, HurtType.Grenade, enemy.wepnID);
		Assert.Equal(100f, victim.gd.template.health);

		// Killed in the middle of a grenade throw and of that invincibility: the death ends both.
		Renderer turret = victim.fc.mainWeaponTransform.GetComponent<Renderer>();
		victim.fc.onThrowGrenade(5006);
		Assert.False(turret.enabled);
		victim.gd.onDamaged(enemy.ts, 500, HurtType.Grenade, enemy.wepnID);
		Assert.True(victim.gd.dead);
		// The budget is the longer of ghostTime and respawnTime plus one second.
		StepUntil(() => !victim.gd.dead, Math.Max(DataMgr.ghostTime, DataMgr.respawnTime) + 1);
		Assert.True(turret.enabled);

		// 4.1 s after that respawn the aura has ended, so the next 50 damage counts in full.
		Engine.StepSeconds(4.1f);
		Assert.False(victim.gd.hasAura(GameAura.Type.Invincible));
		float health = victim.gd.template.health;
		victim.gd.onDamaged(enemy.ts, 50, HurtType.Grenade, enemy.wepnID);
		Assert.Equal(health - 50, victim.gd.template.health);
	}

	[Fact]
	public void ThePauseButtonOpensThePauseMenu()
	{
		StartMatch();
		// The position is read once and reused, so the pause button must keep its place across the
		// three openings.
		Vector2 pause = Centre("btn_pause_n");
		Touch(pause);
		foreach (string key in new[] { "Option", "PlayerList", "Exit", "Resume" })
			Assert.True(Shows(key), key);
		Assert.True(Gui.Click(DataMgr.localString("PlayerList")));
		Engine.Step();
		Assert.All(DataMgr.players, p => Assert.NotNull(Gui.Find(p.name)));
		Assert.True(Shows("S") && Shows("D") && Shows("H"));
		// A finger dragged up from the list's half-shown last row scrolls the list.
		DrawnControl last = Gui.Drawn.Where(c => DataMgr.players.Any(p => p.name == c.Text)).OrderBy(c => c.Rect.y).Last();
		// The finger starts 8 px below the row's top and moves to 12 px above it, a 20 px drag up,
		// so the row must end 20 px higher, compared to one decimal.
		Gui.TouchBegin(0, last.Rect.center.x, last.Rect.y + 8);
		Engine.Step();
		Gui.TouchMove(0, last.Rect.center.x, last.Rect.y - 12);
		Engine.Step();
		Assert.Equal(last.Rect.y - 20, Gui.Find(last.Text).Rect.y, 1);
		Gui.TouchEnd(0, last.Rect.center.x, last.Rect.y - 12);
		Engine.Step();
		Gui.ClickAt(Centre("btn_close_n").x, Centre("btn_close_n").y);
		Engine.Step();
		Assert.False(Shows("PlayerList"));

		// Each sub page closes back to the match, so pause is tapped again before every button.
		Touch(pause);
		Assert.True(Gui.Click(DataMgr.localString("Option")));
		Engine.Step();
		Assert.True(Shows("Sensitivity"));
		Gui.ClickAt(Centre("btn_back_n").x, Centre("btn_back_n").y);
		Engine.Step();
		Assert.False(Shows("Sensitivity"));

		Touch(pause);
		Assert.True(Gui.Click(DataMgr.localString("Resume")));
		Engine.Step();
		Assert.False(Shows("Resume"));
		// After Resume the HUD's fire button is drawn again.
		Assert.Contains(Gui.Drawn, c => c.Image == "btn_fire_n");
	}

	[Fact]
	public void InGameChatSendsALineAndShowsIt()
	{
		StartMatch();
		Touch(Centre("btn_chat_n"));
		// The last drawn text field is the chat input; its rectangle is reused for the second
		// message.
		DrawnControl field = Gui.Drawn.Last(c => c.Kind == "TextField");
		Gui.ClickAt(field.Rect.center.x, field.Rect.center.y);
		Gui.Type("hello team");
		Engine.Step();
		Assert.True(Gui.Click(DataMgr.localString("Send")));
		Engine.Step();
		// Sending closes the input, and the line is then drawn with "[" and the sender's name.
		Assert.DoesNotContain(Gui.Drawn, c => c.Kind == "TextField");
		Assert.NotNull(Gui.Find("hello team"));
		Assert.NotNull(Gui.Find("[" + Me.name));

		// The name button picks the target: all players, then the allies.
		Touch(Centre("btn_chat_n"));
		// Clicking the target button moves it from "allplayers" to "allallies".
		Assert.True(Gui.Click(DataMgr.localString("allplayers")));
		Engine.Step();
		Assert.True(Shows("allallies"));
		Gui.ClickAt(field.Rect.center.x, field.Rect.center.y);
		Gui.Type("go left");
		Engine.Step();
		Assert.True(Gui.Click(DataMgr.localString("Send")));
		Engine.Step();
		Assert.NotNull(Gui.Find("go left"));
	}

	[Fact]
	public void TheOtherHudButtonsDoWhatTheirCodeDoesOffline()
	{
		StartMatch();
		int logs = Engine.Logs.Count;
		// ToArray takes a snapshot first, because each touch changes Gui.Drawn.
		foreach (DrawnControl slot in Gui.Drawn.Where(c => c.Image == "slot").ToArray())
			Touch(slot.Rect.center);
		Assert.DoesNotContain(Engine.Logs.Skip(logs), l => l.Level == LogType.Exception || l.Level == LogType.Error);
		// Touching the slots must not leave the player's tank firing.
		Assert.False(Me.fc.isFiring());

		// Touching the red score frame lists every player's name.
		Touch(Centre("frame_red"));
		Assert.All(DataMgr.players, p => Assert.NotNull(Gui.Find(p.name)));
	}

	[Fact]
	public void ExitAsksAndReturnsToTheMainMenu()
	{
		StartMatch();
		Touch(Centre("btn_pause_n"));
		Assert.True(Gui.Click(DataMgr.localString("Exit")));
		Engine.Step();
		Assert.True(Shows("ReturnRoomList?"));
		// "no" closes only the question and leaves the pause menu up, which is why Exit is clicked
		// again without reopening it.
		Assert.True(Gui.Click(DataMgr.localString("no")));
		Engine.Step(2);
		Assert.Equal("valley", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.False(Shows("ReturnRoomList?"));

		Assert.True(Gui.Click(DataMgr.localString("Exit")));
		Engine.Step();
		Assert.True(Gui.Click(DataMgr.localString("ok")));
		// Three frames cover the scene change back to MainMenu.
		Engine.Step(3);
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(Shows("Single Practice"));
	}

	// The match runs out of time (its 720 s cut to one) with the given score.
	static void TimeOut(int score1, int score2)
	{
		// The scores are written straight into the room, then one second is left, so a 1.2 s step
		// passes the end.
		Room.score1 = score1;
		Room.score2 = score2;
		Room.timeleft = 1f;
		Engine.StepSeconds(1.2f);
		Assert.Equal(Room.Status.end, Room.status);
	}

	[Theory]
	[InlineData(3, 1, "WIN")]
	[InlineData(1, 3, "LOSE")]
	[InlineData(2, 2, "DRAW")]
	public void TheGameOverNamesTheWinnerFromTheTeamScores(int score1, int score2, string result)
	{
		StartMatch();
		// The player is on team 1, so a score of 3 to 1 is a WIN, 1 to 3 a LOSE and 2 to 2 a DRAW.
		TimeOut(score1, score2);
		Engine.Step();
		Assert.True(Shows(result));
		Assert.All(DataMgr.players, p => Assert.False(p.ba.enabled));
	}

	[Fact]
	public void WhenTheTimeRunsOutTheGameOverShowsTheScoreGridAndPlayAgainStartsANewMatch()
	{
		StartMatch();
		Engine.FrameDelta = 0.1f;
		// At least 20 s of real play, at 0.1 s frames, before the result is worked out from
		// whatever score the bots made.
		StepUntil(() => Room.timeleft < 700f, 30);
		string result = Room.score1 > Room.score2 ? "WIN" : Room.score1 < Room.score2 ? "LOSE" : "DRAW";
		TimeOut(Room.score1, Room.score2);
		Engine.Step();
		Assert.True(Shows(result));
		Assert.All(DataMgr.players, p => Assert.NotNull(Gui.Find(p.name)));

		GameMaster first = GameMaster.Instance;
		Assert.True(Gui.Click(DataMgr.localString("playagain")));
		// A different GameMaster instance proves a new match was built, not the old one resumed.
		StepUntil(() => GameMaster.Instance != first && GameMaster.Instance != null && Room.status == Room.Status.game, 10);
		Assert.Equal(0, Room.score1 + Room.score2);
		// The new match starts with its timer close to the full 720 s and no score.
		Assert.InRange(Room.timeleft, 715f, 720f);
		Assert.Equal(10, DataMgr.players.Count);
	}

	[Fact]
	public void ShowMenusAfterTheGameOverReturnsToTheMainMenu()
	{
		StartMatch();
		TimeOut(0, 0);
		Engine.Step();
		// The game over's "showmenus" button leaves the match for the main menu.
		Assert.True(Gui.Click(DataMgr.localString("showmenus")));
		Engine.Step(3);
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(Shows("Single Practice"));
	}
}
