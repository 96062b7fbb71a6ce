/*
 * Runs the full client against a server started on free loopback ports, driving the menus with
 * clicks and frame steps. Wire plays the other side: it sends raw packets and waits for the
 * expected ones. The tests use StartMenu, Register, Connect, NewWire, StepUntil, Fill, Text, Me
 * and mServer from OnlineSession. Most match tests go through StartMatch, where the wire creates
 * and enters a room first so that the client's quick game lands in it with two players. A packet
 * is read field by field in the order it was written, so earlier fields must be consumed even when
 * only a later one is checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ServerStandIn;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Recv = NetCode.CMD_RECV;
using Req = NetCode.CMD_SEND;

// The online jobs, driven through the example's MainMenu scene and the stand-in's input against the server
// stand-in started here on free loopback ports; a second player, where one is needed, speaks the protocol (Wire).
public class OnlineTests : OnlineSession
{
	[Fact]
	public void OnlineGamePatchesShowsTheNewsAndTheServersAndANewPlayerRegisters()
	{
		string dir = StartMenu();
		// No address set yet: Online Game takes the first fallback address.
		DataMgr.gameServer.setIPAddress("");
		DataMgr.gameServer.ips = new[] { "127.0.0.1" };
		// The config names a patch server of its own, whose weapons.txt has one more line.
		string patchDir = Directory.CreateTempSubdirectory("tank-patch-").FullName;
		string weapons = File.ReadAllText(Path.Combine(Engine.StreamingAssetsPath, "weapons.txt")) + "\n";
		File.WriteAllText(Path.Combine(patchDir, "weapons.txt"), weapons);
		// Ports of 0 let this second server take free ports; HttpPort is read back after Start.
		StandInServer patchServer = new StandInServer { TcpPort = 0, HttpPort = 0, ReportPort = 0, DataDir = patchDir };
		patchServer.Start();
		mServer.PatchUrl = "http://127.0.0.1:" + patchServer.HttpPort;
		// Every table but weapons.txt is already patched to the server's copy: only that one is downloaded.
		Dictionary<string, string> md5s = Directory.GetFiles(Engine.StreamingAssetsPath, "*.txt").ToDictionary(Path.GetFileName,
			f => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(File.ReadAllBytes(f))).ToLowerInvariant());
		// A value that matches no real hash marks weapons.txt as out of date.
		md5s["weapons.txt"] = "stale";
		// Written before the click, so the patch check on entering Online Game reads it.
		File.WriteAllText(Path.Combine(dir, "patch.txt"), MiniJsonExtensions.toJson(new Hashtable(md5s)));

		Boot.Click(Text("Online Game"));
		StepUntil(() => Shows("Join"));
		Assert.True(Shows("Local") && Shows("1.6.5"));
		float ping = UDPPinger.ping("127.0.0.1:" + mServer.TcpPort);
		Assert.InRange(ping, 0f, 1000f);
		// The downloaded copy, extra newline included, now sits in the persistent folder.
		Assert.Equal(weapons, File.ReadAllText(Path.Combine(dir, "weapons.txt")));
		patchServer.Stop();
		// props.txt was already up to date, so it was not fetched.
		Assert.False(File.Exists(Path.Combine(dir, "props.txt")));
		// Afterwards the patch record holds a real hash for weapons.txt.
		Assert.NotEqual("stale", ((Hashtable)MiniJsonExtensions.hashtableFromJson(File.ReadAllText(Path.Combine(dir, "patch.txt"))))["weapons.txt"]);

		Boot.Click("Join");
		StepUntil(() => Shows(Text("signin")));
		Fill("TextField", "alice");
		Fill("PasswordField", "secret123");
		Boot.Click(Text("Register"));
		StepUntil(() => InSubMenu);
		// A new account shows its name and starts with 10000 money, as the draw test below also
		// relies on.
		Assert.True(Shows("alice") && Shows("10000") && Shows("100"), Gui.Describe());
		Assert.Contains(Gui.Drawn, d => d.Image == "rank_1");
		Assert.Contains(Gui.Drawn, d => d.Text != null && d.Text.Contains(mServer.News));
		// Registering saves the name to autosave, which is what lets a restart sign in by itself.
		Assert.Equal("alice", Boot.Autosave(dir).stringValue("userName"));
	}

	[Fact]
	public void TheSavedAccountSignsInByItselfAfterARestart()
	{
		string dir = StartMenu();
		Register("bobby", "secret123");
		// Restarts over the same folder; Connect then reaches the sub menu with the saved account
		// and nothing typed.
		StartMenu(dir);
		Connect();
		Assert.True(InSubMenu);
		Assert.Equal("bobby", Me.name);
		Assert.True(Shows("bobby"));
	}

	[Fact]
	public void AWrongPasswordShowsItsErrorOnTheProfileFrame()
	{
		StartMenu();
		NewWire("carol");
		Connect();
		Fill("TextField", "carol");
		Fill("PasswordField", "wrongpass1");
		Boot.Click(Text("signin"));
		// The server's error key is shown translated, and the sign-in form stays up for another
		// try.
		StepUntil(() => Shows(Text("ACCT_PASSWORD")));
		Assert.True(Shows(Text("signin")));
		Assert.Equal(0, Me.id);
	}

	[Fact]
	public void FindPasswordByNameAndByMailAnswers()
	{
		StartMenu();
		NewWire("dave1");
		Connect();
		Boot.Click(Text("FindPassword"));
		Boot.Click(Text("FindPasswordWithName"));
		Fill("TextField", "dave1");
		Boot.Click(Text("OK"));
		StepUntil(() => Shows(Text("passsenttoemail")));
		// The server's outbox records the mailed text.
		Assert.Equal("password secret123", mServer.Outbox.Last().Text);	// printed by the server, as mailed
		Boot.Click(Text("FindPasswordWithMail"));
		Fill("TextField", "nobody@example.com");
		Boot.Click(Text("OK"));
		StepUntil(() => Shows(Text("ACCT_NOT_EXIST")));
	}

	// The create-room popup from the room list: name, password, and the buttons clicked in turn (mode, players, time...).
	void CreateRoom(string name, string pass, params string[] clicks)
	{
		Boot.Click(Text("RoomList"));
		// Waits for the edit button to appear and any popup to close, so the click reaches the
		// button.
		StepUntil(() => Gui.Drawn.Any(d => d.Image == "editbtn_n") && !DataMgr.pop.isVisible);
		Boot.ClickOn("editbtn_n");
		// Twenty backspaces clear any default text before typing. Field 0 takes the password and
		// field 1 the name.
		Fill("TextField", new string('\b', 20) + pass, 0);
		Fill("TextField", new string('\b', 20) + name, 1);
		foreach (string c in clicks) Boot.Click(c);
		Boot.Click(Text("ok"));
	}

	/// <summary>
	/// The client is in a match when the scene's GameMaster and the main player exist and the
	/// room's status is game.
	/// </summary>
	static bool InMatch { get { return GameMaster.Instance != null && DataMgr.mainPlayer != null && Me.room.status == Room.Status.game; } }

	[Fact]
	public void RoomListShowsTheRoomsWithMapModeAndPlayers()
	{
		StartMenu();
		Wire w = NewWire("frank");
		// The listing below shows this room as 1/8, in personal mode with the kills sub-mode.
		w.CreateRoom("FranksRoom", "", 1, 8);
		Register("gina1", "secret123");
		Boot.Click(Text("RoomList"));
		StepUntil(() => Shows("FranksRoom"));
		Assert.True(Shows("1/8") && Shows(Text("mapmode_personal")) && Shows(Text("mapsubmode_kills")), Gui.Describe());
		Assert.Contains(Gui.Drawn, d => d.Image == "map_valley");
		Assert.Contains(Gui.Drawn, d => d.Kind == "Button" && d.Text == Text("Join"));
	}

	[Fact]
	public void CreateRoomJoinsItAndLoadsItsMapAndASecondPlayerJoinsGivingItsPassword()
	{
		StartMenu();
		Register("hank1", "secret123");
		CreateRoom("Hanks", "abc", "8", "6");	// time 8 -> 10 minutes, players 6 -> 8
		StepUntil(() => InMatch);
		Assert.Equal("valley", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(("Hanks", "abc"), (Me.room.name, Me.room.pass));
		Assert.InRange(Me.room.timeleft, 590f, 600f);	// 10 minutes

		Wire w = NewWire("ivan1");
		var row = Assert.Single(w.RoomList());
		// The host's settings as another client sees them: max 8, one player, team mode.
		Assert.Equal((Me.room.id, "Hanks", "abc", 8, 1, (int)Room.Mode.team), (row.id, row.name, row.pass, row.max, row.plys, row.mode));
		// An empty password to a locked room gets a request for one carrying the room id; a wrong
		// password gets ROOM_PASSWORD; the right one joins.
		w.Join(row.id, "");
		Assert.Equal(row.id, w.Next(Recv.GAME_JOIN_PLY_NEED_PWD).readInt32());
		w.Join(row.id, "abd");
		w.Next(Recv.USER_MASTER_JOIN_ROOM, NetCode.CMD_ERR.ROOM_PASSWORD);
		w.Join(row.id, "abc");
		Packet join = w.Next(Recv.USER_MASTER_JOIN_ROOM);
		Assert.Equal((w.Id, row.id), (join.readInt32(), join.readInt32()));
	}

	[Fact]
	public void QuickGameJoinsARoom()
	{
		StartMenu();
		Wire w = NewWire("jack1");
		// A room with an empty name and password, which quick game then picks.
		int room = w.CreateRoom("", "", 0, 8);
		Register("kate1", "secret123");
		Boot.Click(Text("QuickGame"));
		StepUntil(() => InMatch);
		Assert.Equal(room, Me.room.id);
	}

	[Fact]
	public void ABetsRoomShowsItsFirstScreenWherePlayersReadyAndTheHostChangesTheMapAndStarts()
	{
		StartMenu();
		Register("lena1", "secret123");
		CreateRoom("Bets", "", Text("mapmode_team"), Text("mapmode_personal"));
		StepUntil(() => Shows("VS") && Shows("lena1"));
		Assert.True(Shows(Text("Host")));
		// This room opens on its first screen, not a match, so there is no GameMaster yet.
		Assert.True(GameMaster.Instance == null);

		Wire w = NewWire("mike1");
		w.Join(Me.room.id, "");
		w.Next(Recv.USER_MASTER_JOIN_ROOM);
		StepUntil(() => Shows("mike1") && Shows(Text("Not Ready")));
		// Fields go in the order the server reads them; the final true is what turns the wire's
		// row to Ready.
		w.Send(Req.USER_UPDATE_ROOM, p => { p.writeInt32(w.Id); p.writeInt8(Me.room.id); p.writeInt8(0); p.writeInt32(0); p.writeInt32(w.Id); p.writeInt32(0); p.writeInt32(0); p.writeBool(true); });
		w.Next(Recv.USER_UPDATE_ROOM);
		StepUntil(() => Shows(Text("Ready")));

		// The host's > steps the map, so the other player receives map 1 modulo the map count.
		Boot.Click(">");
		Packet update = w.Next(Recv.USER_UPDATE_ROOM);
		Assert.Equal((Me.room.id, 1 % DataMgr.mapCount), (update.readInt8(), update.readInt8()));
		StepUntil(() => !DataMgr.pop.isVisible);
		Boot.Click(Text("Game Start"));
		Packet start = w.Next(Recv.USER_START_GAME);
		Assert.Equal(Me.room.id, start.readInt8());
		StepUntil(() => InMatch);
	}

	// The client in a team room's match with a second player (the wire) already in its scene.
	Wire StartMatch()
	{
		StartMenu();
		Wire w = NewWire("rival");
		w.CreateRoom("Duel", "", 0, 8);
		// The wire enters the scene and keeps its spawn point for later position checks, and its
		// round starts before the client joins.
		w.Send(Req.USER_ENTER_SCENE, p => p.writeInt32(w.Id));
		w.Spawn = w.EnterScene();
		w.Next(Recv.USER_ROUND_START);
		Register("nina1", "secret123");
		Boot.Click(Text("QuickGame"));
		// Two players and no popup mean both tanks are loaded and the controls are free.
		StepUntil(() => InMatch && DataMgr.players.Count == 2 && !DataMgr.pop.isVisible);
		return w;
	}

	/// <summary>
	/// First throws if that player is no longer in the scene.
	/// </summary>
	static Player Other(Wire w) { return DataMgr.players.First(p => p.id == w.Id); }

	// A shell in flight (pooled shells are inactive between shots) fired by that player.
	static bool ShellOf(Player ply)
	{
		GameObject go = GameObject.Find("tank_missile(Clone)");
		return go != null && go.GetComponent<Grenade>().thrower == ply;
	}

	static bool Booms { get { return GameObject.Find("boomefx_ground(Clone)") != null || GameObject.Find("boomefx_air(Clone)") != null; } }

	/// <summary>
	/// Angle between two rotations in degrees: 2 acos |dot|, capped at 1 against rounding,
	/// converted from radians. The absolute value treats q and -q as the same rotation.
	/// </summary>
	static float Angle(Quaternion a, Quaternion b) { return 2f * (float)Math.Acos(Math.Min(1f, Math.Abs(Quaternion.Dot(a, b)))) * 57.29578f; }

	/// <summary>
	/// Last picks the most recently drawn control with that image.
	/// </summary>
	static Vector2 Centre(string image) { return Gui.Drawn.Last(c => c.Image == image).Rect.center; }

	/// <summary>
	/// Begins and ends a touch one frame apart at the image's centre, a tap on the touch controls.
	/// </summary>
	static void Touch(string image)
	{
		Vector2 p = Centre(image);
		Gui.TouchBegin(0, p.x, p.y);
		Engine.Step();
		Gui.TouchEnd(0, p.x, p.y);
		Engine.Step(2);
	}

	[Fact]
	public void BothPlayersEnterTheMatchAndTheRoundStartsWithEveryPlayer()
	{
		Wire w = StartMatch();
		// The server forwards the client's own scene entry to the wire.
		Packet enter = w.Next(Recv.USER_ENTER_SCENE);
		Assert.Equal(Me.id, enter.readInt32());
		Assert.Equal(new[] { Me.id, w.Id }.OrderBy(i => i), DataMgr.players.Select(p => p.id).OrderBy(i => i));
		// In a team room the two players get different teams.
		Assert.NotEqual(Me.team, Other(w).teamid);
		Assert.True((Other(w).ts.position - w.Spawn).magnitude < 0.01f);
		Assert.False(DataMgr.pop.isVisible);
	}

	[Fact]
	public void EachSeesTheOthersTankMoveTurnAndAim()
	{
		Wire w = StartMatch();
		Player other = Other(w);
		// Driven 2 east and facing east with the turret to the north (off screen a tank takes the pose sent), then aimed.
		Quaternion east = Quaternion.Euler(0f, 90f, 0f), aim = Quaternion.Euler(0f, 45f, 0f);
		Vector3 to = w.Spawn + new Vector3(2f, 0f, 0f);
		for (int i = 0; i < 2; i++)	// as the client sends them, every syncMoveInter ms
		{
			// Raw code carrying the id, a speed, the position, the rotation and two direction
			// vectors. It is sent twice with a pause, so the client gets repeated updates.
			w.Send(4157, p => { p.writeInt32(w.Id); p.writeFloat(4f); p.writeVector3(to.x, to.y, to.z); p.writeVector4(east.x, east.y, east.z, east.w);
				p.writeVector3(0f, 0f, 1f); p.writeVector3(0f, 0f, 1f); });
			Engine.Step(3);
			Thread.Sleep(20);
		}
		StepUntil(() => Angle(other.ts.rotation, east) < 1f && (other.ts.position - to).magnitude < 0.01f
			&& Vector3.Angle(other.fc.mainWeaponTransform.forward, Vector3.forward) < 5f, 3f);
		// Raw code carrying only a rotation, checked against the other tank's fire point.
		w.Send(4109, p => { p.writeInt32(w.Id); p.writeVector4(aim.x, aim.y, aim.z, aim.w); });
		StepUntil(() => Angle(other.fc.firePoint.rotation, aim) < 2f, 3f);

		Vector3 start = DataMgr.mainPlayer.ts.position;
		// Holding Up for one second drives the client's tank. The wire then reads movement syncs
		// until one is at least 1 away from the start.
		Gui.KeyDown(KeyCode.UpArrow);
		Engine.StepSeconds(1);
		Gui.KeyUp(KeyCode.UpArrow);
		Vector3 seen = start;
		while ((seen - start).magnitude < 1f)
		{
			Packet move = w.Next(Recv.USER_SYNC_MOVEMENT);
			Assert.Equal(Me.id, move.readInt32());
			// Skips the speed to reach the position.
			move.readFloat();
			seen = new Vector3(move.readFloat(), move.readFloat(), move.readFloat());
		}
	}

	[Fact]
	public void ShotsAndExplosionsShowOnBothSides()
	{
		Wire w = StartMatch();
		// The other tank's current weapon template, sent with each shot.
		int cannon = Other(w).fc.currWeapon.tmpl;
		// After this code a shell from the other tank is in flight; after the second code an
		// explosion appears 5 ahead of its spawn.
		w.Send(4112, p => { p.writeInt32(w.Id); p.writeInt16(cannon); p.writeVector3(0f, 0f, 1f); p.writeVector3(0f, 0f, 1f); });
		StepUntil(() => ShellOf(Other(w)));
		// No explosion yet, so the one awaited below comes from the second packet.
		Assert.False(Booms);
		w.Send(4113, p => { p.writeInt32(w.Id); p.writeInt16(cannon); p.writeVector3(w.Spawn.x, 0f, w.Spawn.z + 5f); });
		StepUntil(() => Booms);

		// The client's fire button sends a shot and then an explosion, both tagged with its id.
		Touch("btn_fire_n");
		w.NextFrom(Recv.USER_ONE_SHOOT, Me.id);
		w.NextFrom(Recv.GAME_BOOM_EXPLODE, Me.id);
	}

	[Fact]
	public void BlastsBringTheTankDownAndItRespawns()
	{
		Wire w = StartMatch();
		// A short respawn time keeps the wait below brief.
		mServer.RespawnSeconds = 0.5f;
		GameData me = DataMgr.mainPlayer.gd;
		Vector3 at = DataMgr.mainPlayer.ts.position;
		int cannon = Other(w).fc.currWeapon.tmpl;
		for (int i = 0; i < 4; i++)	// 100 health, 25 a blast
			w.Send(4113, p => { p.writeInt32(w.Id); p.writeInt16(cannon); p.writeVector3(at.x, at.y, at.z); });
		StepUntil(() => me.dead);
		// Skips the three leading fields to read the killer's id.
		Packet death = w.Next(Recv.USER_PLY_DEATH);
		death.readInt8();
		death.readInt32();
		death.readBool();
		Assert.Equal(w.Id, death.readInt32());
		StepUntil(() => !me.dead);
		// The tank is back at full health after the respawn.
		Assert.Equal(100f, me.template.health);
		Assert.Equal(Me.id, w.Next(Recv.USER_PLY_RESPAWN).readInt32());

		// A death whose killer has left the match by the time it arrives still brings the tank down.
		w.Send(Req.USER_EXIT_ROOM, p => p.writeInt32(w.Id));
		StepUntil(() => DataMgr.players.Count == 1);
		// Called directly with the departed player as the killer; it must still mark this player
		// dead.
		GameMaster.Instance.onPlayerDead(w.Id, Me.id, HurtType.Grenade, cannon, false, 1);
		Assert.True(me.dead);
	}

	[Fact]
	public void ChatInTheMatchReachesTheOtherPlayer()
	{
		Wire w = StartMatch();
		// A chat with target 0 and its text; it must show in the client's chat.
		w.Send(Req.USER_CHAT_MSG, p => { p.writeInt32(w.Id); p.writeInt32(0); p.writeUTF8String("hello there"); p.writeBool(true); });
		StepUntil(() => Gui.Drawn.Any(d => d.Text != null && d.Text.Contains("hello there")));

		Touch("btn_chat_n");
		Fill("TextField", "hi back");
		Boot.Click(Text("Send"));
		// The client's reply arrives tagged with its id, followed by target 0 and the text.
		Packet chat = w.NextFrom(Recv.USER_CHAT_MSG, Me.id);
		Assert.Equal(0, chat.readInt32());
		Assert.Equal("hi back", chat.readUTF8String());

		// The other player picked as the target leaves: the name button goes back to all players.
		Touch("btn_chat_n");
		// Cycles the target button from all players to all allies to the other player's name.
		Boot.Click(Text("allplayers"));
		Boot.Click(Text("allallies"));
		Assert.True(Gui.Drawn.Any(d => d.Kind == "Button" && d.Text == "rival"), Gui.Describe());
		w.Send(Req.USER_EXIT_ROOM, p => p.writeInt32(w.Id));
		StepUntil(() => DataMgr.players.Count == 1);
		Assert.True(Shows(Text("allplayers")) && !Gui.Drawn.Any(d => d.Kind == "Button" && d.Text == "rival"), Gui.Describe());
	}

	[Fact]
	public void TheRoundEndsWithTheGameOverPopupAndItsRewardsAndPlayAgainRejoins()
	{
		Wire w = StartMatch();
		int room = Me.room.id;
		// Zero seconds per minute ends the room's time at once. The value is set back afterwards
		// so the next round runs normally.
		mServer.SecondsPerMinute = 0f;	// the round's time is up
		StepUntil(() => DataMgr.pop.isVisible && DataMgr.pop.type == PopFrame.Type.gameover);
		mServer.SecondsPerMinute = 60f;
		Assert.Equal(Room.Status.end, Me.room.status);
		Assert.True(Shows(Text("DRAW")));
		Assert.Equal((10050, 20), (Me.money, Me.exp));	// a draw: 50 money and 20 experience
		Packet over = w.Next(Recv.USER_ROUND_OVER);
		// The wire receives the same draw result: a leading 0, then 50 money and 20 experience.
		Assert.Equal((0, 50, 20), (over.readInt32(), over.readInt32(), over.readInt32()));
		w.Send(Req.USER_EXIT_ROOM, p => p.writeInt32(w.Id));	// the other goes: Play Again leaves the room empty a moment
		StepUntil(() => DataMgr.players.Count == 1);

		// Kept so the wait below can tell that a new GameMaster replaced it.
		GameMaster ended = GameMaster.Instance;
		Boot.Click(Text("playagain"));
		StepUntil(() => InMatch && !ReferenceEquals(GameMaster.Instance, ended));
		Assert.Equal(room, Me.room.id);
	}

	[Fact]
	public void ExitReturnsToTheSubMenu()
	{
		Wire w = StartMatch();
		// Pause, Exit and confirm: the client leaves the room, its room id drops to 0 and the wire
		// hears the exit.
		Touch("btn_pause_n");
		Boot.Click(Text("Exit"));
		Boot.Click(Text("OK"));
		StepUntil(() => InSubMenu && !DataMgr.pop.isVisible);
		Assert.Equal(0, Me.room.id);
		Assert.Equal(Me.id, w.Next(Recv.USER_EXIT_ROOM).readInt32());
	}

	[Fact]
	public void StoppingTheServerShowsTheConnectionLostInTheMenu()
	{
		StartMenu();
		Register("olga1", "secret123");
		// The client notices the lost connection, returns to the main menu and goes offline.
		mServer.Stop();
		StepUntil(() => Shows(Text("connectionlost")));
		Assert.True(Shows(Text("Online Game")));
		Assert.False(DataMgr.gameServer.online);
	}

	[Fact]
	public void StoppingTheServerShowsTheConnectionLostInAMatch()
	{
		StartMatch();
		mServer.Stop();
		StepUntil(() => Shows(Text("connectionlostreconnect?")));
		Assert.False(DataMgr.gameServer.online);
	}

	[Fact]
	public void AConnectThatFailsIsReportedOnceAndItsTimeoutLeavesTheNextScreenAlone()
	{
		StartMenu();
		Boot.Click(Text("Online Game"));
		StepUntil(() => Shows("Join"));
		// The server is stopped after the list shows, so Join fails to connect.
		mServer.Stop();
		Boot.Click("Join");
		StepUntil(() => Shows(Text("connectionfailed")));
		Boot.Click(Text("Option"));
		// Steps well past the connect timeout. The Option screen must still be up, not replaced by
		// a second failure report.
		Engine.StepSeconds(17f);
		Assert.True(Shows("Volume"), Gui.Describe());
	}

	[Fact]
	public void AServerOfAnotherVersionIsListedWithoutJoin()
	{
		StartMenu();
		// The listing shows 10700 as 1.7.0, and a server of another version offers no Join button.
		mServer.VerCode = 10700;
		Boot.Click(Text("Online Game"));
		StepUntil(() => Shows("1.7.0"));
		Assert.True(Shows("Local"));
		Assert.DoesNotContain(Gui.Drawn, d => d.Kind == "Button" && d.Text == Text("Join"));	// only the column's title
	}

	[Fact]
	public void ATakenNameCannotBeRegisteredAgain()
	{
		StartMenu();
		NewWire("paul1");
		Connect();
		Fill("TextField", "paul1");
		Fill("PasswordField", "another12");
		Boot.Click(Text("Register"));
		StepUntil(() => Shows(Text("ACCT_EXIST")));
		Assert.True(Shows(Text("signin")));
	}

	[Fact]
	public void AFullRoomRefusesTheJoin()
	{
		StartMenu();
		Wire a = NewWire("quinn"), b = NewWire("rosa1");
		// A two-player room filled by the two wires, which the room list shows as 2/2.
		int room = a.CreateRoom("Pair", "", 0, 2);
		b.Join(room, "");
		b.Next(Recv.USER_MASTER_JOIN_ROOM);
		Register("sam12", "secret123");
		Boot.Click(Text("RoomList"));
		StepUntil(() => Shows("2/2"));
		Boot.Click("Join");
		StepUntil(() => Shows(Text("ROOM_FULL")));
		Assert.Equal(0, Me.room.id);
	}

	[Fact]
	public void LogoutReturnsToTheProfileFrameAndCancelToTheMainMenu()
	{
		StartMenu();
		Register("erin1", "secret123");
		// Back from the sub menu asks to log out. Confirming returns to the sign-in form with no
		// id, and Cancel there goes to the main menu offline.
		Boot.ClickOn("btn_back_n");
		Assert.True(Shows(Text("logoutnow?")));
		Boot.Click(Text("OK"));
		StepUntil(() => Shows(Text("signin")));
		Assert.Equal(0, Me.id);
		Boot.Click(Text("Cancel"));
		Assert.True(Shows(Text("Online Game")));
		Assert.False(DataMgr.gameServer.online);
	}
}
