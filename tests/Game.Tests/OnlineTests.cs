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
public class OnlineTests : IDisposable
{
	StandInServer mServer;
	readonly List<Wire> mWires = new List<Wire>();
	int mLogs;

	public void Dispose()
	{
		foreach (Wire w in mWires) w.Dispose();
		if (mServer != null) mServer.Stop();
		string thrown = string.Join("\n", Engine.Logs.Skip(mLogs).Where(l => l.Level == LogType.Exception));
		Assert.True(thrown.Length == 0, thrown);
	}

	// The main menu on a fresh engine (or the given persistent folder), pointed at the stand-in (started once).
	string StartMenu(string dir = null)
	{
		dir = Boot.Start(dir);
		MapScenes.Register();
		if (mServer == null)
		{
			mServer = new StandInServer { TcpPort = 0, HttpPort = 0, DataDir = Engine.StreamingAssetsPath };
			mServer.Start();
		}
		DataMgr.gameServer.httpPort = mServer.HttpPort;
		DataMgr.gameServer.setIPAddress("127.0.0.1");
		mLogs = Engine.Logs.Count;
		return dir;
	}

	// Steps frames (the replies arrive in real time) until done, for at most the given real seconds.
	static void StepUntil(Func<bool> done, float seconds = 10f)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!done())
		{
			Assert.True(DateTime.UtcNow < end, "timed out; screen:\n" + Gui.Describe());
			Engine.Step();
			Thread.Sleep(1);
		}
	}

	static bool Shows(string text) { return Gui.Find(text) != null; }

	static string Text(string key) { return DataMgr.localString(key); }

	static void Click(string text)
	{
		StepUntil(() => Shows(text));
		Boot.Click(text);
	}

	// Clicks the n-th drawn control of that kind and types the text into it.
	static void Fill(string kind, string text, int n = 0)
	{
		DrawnControl c = Gui.Drawn.Where(d => d.Kind == kind).ElementAt(n);
		Gui.ClickAt(c.Rect.center.x, c.Rect.center.y);
		Engine.Step();
		Gui.Type(text);
		Engine.Step(2);
	}

	static PlayerNetData Me { get { return DataMgr.gameServer.myPlyData; } }

	static bool InSubMenu { get { return Shows(Text("QuickGame")); } }

	Wire NewWire(string name)
	{
		Wire w = new Wire(mServer.TcpPort);
		mWires.Add(w);
		w.Register(name);
		return w;
	}

	// Online Game up to the server list, then Join: the profile frame, or the sub menu when the saved account signs in.
	void Connect()
	{
		Boot.Click(Text("Online Game"));
		Click("Join");
		StepUntil(() => Shows(Text("signin")) || InSubMenu);
	}

	void Register(string name, string pass)
	{
		Connect();
		Fill("TextField", name);
		Fill("PasswordField", pass);
		Boot.Click(Text("Register"));
		StepUntil(() => InSubMenu);
	}

	[Fact]
	public void OnlineGamePatchesShowsTheNewsAndTheServersAndANewPlayerRegisters()
	{
		string dir = StartMenu();
		// Every table but weapons.txt is already patched to the server's copy: only that one is downloaded.
		Dictionary<string, string> md5s = Directory.GetFiles(Engine.StreamingAssetsPath, "*.txt").ToDictionary(Path.GetFileName,
			f => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(File.ReadAllBytes(f))).ToLowerInvariant());
		md5s["weapons.txt"] = "stale";
		File.WriteAllText(Path.Combine(dir, "patch.txt"), MiniJsonExtensions.toJson(new Hashtable(md5s)));

		Boot.Click(Text("Online Game"));
		StepUntil(() => Shows("Join"));
		Assert.True(Shows("Local") && Shows("1.6.5"));
		float ping = UDPPinger.ping("127.0.0.1:" + mServer.TcpPort);
		Assert.InRange(ping, 0f, 1000f);
		Assert.Equal(File.ReadAllText(Path.Combine(Engine.StreamingAssetsPath, "weapons.txt")), File.ReadAllText(Path.Combine(dir, "weapons.txt")));
		Assert.False(File.Exists(Path.Combine(dir, "props.txt")));
		Assert.NotEqual("stale", ((Hashtable)MiniJsonExtensions.hashtableFromJson(File.ReadAllText(Path.Combine(dir, "patch.txt"))))["weapons.txt"]);

		Boot.Click("Join");
		StepUntil(() => Shows(Text("signin")));
		Fill("TextField", "alice");
		Fill("PasswordField", "secret123");
		Boot.Click(Text("Register"));
		StepUntil(() => InSubMenu);
		Assert.True(Shows("alice") && Shows("10000") && Shows("100"), Gui.Describe());
		Assert.Contains(Gui.Drawn, d => d.Image == "rank_1");
		Assert.Contains(Gui.Drawn, d => d.Text != null && d.Text.Contains(mServer.News));
		Assert.Equal("alice", Boot.Autosave(dir).stringValue("userName"));
	}

	[Fact]
	public void TheSavedAccountSignsInByItselfAfterARestart()
	{
		string dir = StartMenu();
		Register("bobby", "secret123");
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
		Boot.Click(Text("FindPasswordWithMail"));
		Fill("TextField", "nobody@example.com");
		Boot.Click(Text("OK"));
		StepUntil(() => Shows("ACCT_NOT_EXIST"));
	}

	// The create-room popup from the room list: name, password, and the buttons clicked in turn (mode, players, time...).
	void CreateRoom(string name, string pass, params string[] clicks)
	{
		Boot.Click(Text("RoomList"));
		StepUntil(() => Gui.Drawn.Any(d => d.Image == "editbtn_n") && !DataMgr.pop.isVisible);
		Boot.ClickOn("editbtn_n");
		Fill("TextField", new string('\b', 20) + pass, 0);
		Fill("TextField", new string('\b', 20) + name, 1);
		foreach (string c in clicks) Boot.Click(c);
		Boot.Click(Text("ok"));
	}

	static bool InMatch { get { return GameMaster.Instance != null && DataMgr.mainPlayer != null && Me.room.status == Room.Status.game; } }

	[Fact]
	public void RoomListShowsTheRoomsWithMapModeAndPlayers()
	{
		StartMenu();
		Wire w = NewWire("frank");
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
		Assert.Equal((Me.room.id, "Hanks", "abc", 8, 1, (int)Room.Mode.team), (row.id, row.name, row.pass, row.max, row.plys, row.mode));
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
		Assert.True(GameMaster.Instance == null);

		Wire w = NewWire("mike1");
		w.Join(Me.room.id, "");
		w.Next(Recv.USER_MASTER_JOIN_ROOM);
		StepUntil(() => Shows("mike1") && Shows(Text("Not Ready")));
		w.Send(Req.USER_UPDATE_ROOM, p => { p.writeInt32(w.Id); p.writeInt8(Me.room.id); p.writeInt8(0); p.writeInt32(0); p.writeInt32(w.Id); p.writeInt32(0); p.writeInt32(0); p.writeBool(true); });
		w.Next(Recv.USER_UPDATE_ROOM);
		StepUntil(() => Shows(Text("Ready")));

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
		w.Send(Req.USER_ENTER_SCENE, p => p.writeInt32(w.Id));
		w.Spawn = w.EnterScene();
		w.Next(Recv.USER_ROUND_START);
		Register("nina1", "secret123");
		Boot.Click(Text("QuickGame"));
		StepUntil(() => InMatch && DataMgr.players.Count == 2 && !DataMgr.pop.isVisible);
		return w;
	}

	static Player Other(Wire w) { return DataMgr.players.First(p => p.id == w.Id); }

	// A shell in flight (pooled shells are inactive between shots) fired by that player.
	static bool ShellOf(Player ply)
	{
		GameObject go = GameObject.Find("tank_missile(Clone)");
		return go != null && go.GetComponent<Grenade>().thrower == ply;
	}

	static bool Booms { get { return GameObject.Find("boomefx_ground(Clone)") != null || GameObject.Find("boomefx_air(Clone)") != null; } }

	static float Angle(Quaternion a, Quaternion b) { return 2f * (float)Math.Acos(Math.Min(1f, Math.Abs(Quaternion.Dot(a, b)))) * 57.29578f; }

	static Vector2 Centre(string image) { return Gui.Drawn.Last(c => c.Image == image).Rect.center; }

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
		Packet enter = w.Next(Recv.USER_ENTER_SCENE);
		Assert.Equal(Me.id, enter.readInt32());
		Assert.Equal(new[] { Me.id, w.Id }.OrderBy(i => i), DataMgr.players.Select(p => p.id).OrderBy(i => i));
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
			w.Send(4157, p => { p.writeInt32(w.Id); p.writeFloat(4f); p.writeVector3(to.x, to.y, to.z); p.writeVector4(east.x, east.y, east.z, east.w);
				p.writeVector3(0f, 0f, 1f); p.writeVector3(0f, 0f, 1f); });
			Engine.Step(3);
			Thread.Sleep(20);
		}
		StepUntil(() => Angle(other.ts.rotation, east) < 1f && (other.ts.position - to).magnitude < 0.01f
			&& Vector3.Angle(other.fc.mainWeaponTransform.forward, Vector3.forward) < 5f, 3f);
		w.Send(4109, p => { p.writeInt32(w.Id); p.writeVector4(aim.x, aim.y, aim.z, aim.w); });
		StepUntil(() => Angle(other.fc.firePoint.rotation, aim) < 2f, 3f);

		Vector3 start = DataMgr.mainPlayer.ts.position;
		Gui.KeyDown(KeyCode.UpArrow);
		Engine.StepSeconds(1);
		Gui.KeyUp(KeyCode.UpArrow);
		Vector3 seen = start;
		while ((seen - start).magnitude < 1f)
		{
			Packet move = w.Next(Recv.USER_SYNC_MOVEMENT);
			Assert.Equal(Me.id, move.readInt32());
			move.readFloat();
			seen = new Vector3(move.readFloat(), move.readFloat(), move.readFloat());
		}
	}

	[Fact]
	public void ShotsAndExplosionsShowOnBothSides()
	{
		Wire w = StartMatch();
		int cannon = Other(w).fc.currWeapon.tmpl;
		w.Send(4112, p => { p.writeInt32(w.Id); p.writeInt16(cannon); p.writeVector3(0f, 0f, 1f); p.writeVector3(0f, 0f, 1f); });
		StepUntil(() => ShellOf(Other(w)));
		Assert.False(Booms);
		w.Send(4113, p => { p.writeInt32(w.Id); p.writeInt16(cannon); p.writeVector3(w.Spawn.x, 0f, w.Spawn.z + 5f); });
		StepUntil(() => Booms);

		Touch("btn_fire_n");
		w.NextFrom(Recv.USER_ONE_SHOOT, Me.id);
		w.NextFrom(Recv.GAME_BOOM_EXPLODE, Me.id);
	}

	[Fact]
	public void BlastsBringTheTankDownAndItRespawns()
	{
		Wire w = StartMatch();
		mServer.RespawnSeconds = 0.5f;
		GameData me = DataMgr.mainPlayer.gd;
		Vector3 at = DataMgr.mainPlayer.ts.position;
		int cannon = Other(w).fc.currWeapon.tmpl;
		for (int i = 0; i < 4; i++)	// 100 health, 25 a blast
			w.Send(4113, p => { p.writeInt32(w.Id); p.writeInt16(cannon); p.writeVector3(at.x, at.y, at.z); });
		StepUntil(() => me.dead);
		Packet death = w.Next(Recv.USER_PLY_DEATH);
		death.readInt8();
		death.readInt32();
		death.readBool();
		Assert.Equal(w.Id, death.readInt32());
		StepUntil(() => !me.dead);
		Assert.Equal(100f, me.template.health);
		Assert.Equal(Me.id, w.Next(Recv.USER_PLY_RESPAWN).readInt32());
	}

	[Fact]
	public void ChatInTheMatchReachesTheOtherPlayer()
	{
		Wire w = StartMatch();
		w.Send(Req.USER_CHAT_MSG, p => { p.writeInt32(w.Id); p.writeInt32(0); p.writeUTF8String("hello there"); p.writeBool(true); });
		StepUntil(() => Gui.Drawn.Any(d => d.Text != null && d.Text.Contains("hello there")));

		Touch("btn_chat_n");
		Fill("TextField", "hi back");
		Boot.Click(Text("Send"));
		Packet chat = w.NextFrom(Recv.USER_CHAT_MSG, Me.id);
		Assert.Equal(0, chat.readInt32());
		Assert.Equal("hi back", chat.readUTF8String());
	}

	[Fact]
	public void TheRoundEndsWithTheGameOverPopupAndItsRewardsAndPlayAgainRejoins()
	{
		Wire w = StartMatch();
		int room = Me.room.id;
		mServer.SecondsPerMinute = 0f;	// the round's time is up
		StepUntil(() => DataMgr.pop.isVisible && DataMgr.pop.type == PopFrame.Type.gameover);
		mServer.SecondsPerMinute = 60f;
		Assert.Equal(Room.Status.end, Me.room.status);
		Assert.True(Shows(Text("DRAW")));
		Assert.Equal((10050, 20), (Me.money, Me.exp));	// a draw: 50 money and 20 experience
		Packet over = w.Next(Recv.USER_ROUND_OVER);
		Assert.Equal((0, 50, 20), (over.readInt32(), over.readInt32(), over.readInt32()));

		GameMaster ended = GameMaster.Instance;
		Boot.Click(Text("playagain"));
		StepUntil(() => InMatch && !ReferenceEquals(GameMaster.Instance, ended));
		Assert.Equal(room, Me.room.id);
	}

	[Fact]
	public void ExitReturnsToTheSubMenu()
	{
		Wire w = StartMatch();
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
	public void AServerOfAnotherVersionIsListedWithoutJoin()
	{
		StartMenu();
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

// A second player speaking the game protocol over TCP, as the client writes and reads it.
sealed class Wire : IDisposable
{
	readonly TcpClient mTcp = new TcpClient();
	readonly List<(Recv cmd, NetCode.CMD_ERR err, Packet body)> mIn = new List<(Recv, NetCode.CMD_ERR, Packet)>();
	public int Id;

	public Wire(int port)
	{
		mTcp.Connect("127.0.0.1", port);
		new Thread(Read) { IsBackground = true }.Start();
	}

	void Read()
	{
		try
		{
			NetworkStream s = mTcp.GetStream();
			byte[] head = new byte[4];
			while (s.ReadAtLeast(head, 4, false) == 4)
			{
				byte[] buf = new byte[BitConverter.ToInt32(head, 0)];
				head.CopyTo(buf, 0);
				s.ReadExactly(buf, 4, buf.Length - 4);
				Packet p = new Packet(buf, 0, buf.Length);
				p.readInt32();
				Recv cmd = (Recv)p.readInt32();
				NetCode.CMD_ERR err = (NetCode.CMD_ERR)p.readInt32();
				lock (mIn) mIn.Add((cmd, err, p));
			}
		}
		catch (IOException) { }
		catch (ObjectDisposedException) { }
	}

	public void Send(int cmd, Action<Packet> body)
	{
		Packet p = new Packet();
		p.writeInt32(cmd);
		body(p);
		p.buildHeader();
		mTcp.GetStream().Write(p.bytes(), 0, p.pos());
	}

	public void Send(Req cmd, Action<Packet> body) { Send((int)cmd, body); }

	public bool Has(Recv cmd) { lock (mIn) return mIn.Any(m => m.cmd == cmd); }

	// The first unread message of that kind (its body after the error code), waiting for it while the engine steps.
	public Packet Next(Recv cmd, NetCode.CMD_ERR err = NetCode.CMD_ERR.NONE)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(10);
		while (!Has(cmd))
		{
			Assert.True(DateTime.UtcNow < end, "no " + cmd);
			Engine.Step();
			Thread.Sleep(1);
		}
		lock (mIn)
		{
			var m = mIn.First(x => x.cmd == cmd);
			mIn.Remove(m);
			Assert.Equal(err, m.err);
			return m.body;
		}
	}

	// The next message of that kind about that player (its first field), after the player's id.
	public Packet NextFrom(Recv cmd, int id)
	{
		Packet p;
		do p = Next(cmd); while (p.readInt32() != id);
		return p;
	}

	public void Register(string name)
	{
		Send(Req.USER_MASTER_REGIEST, p => { p.writeString("1.6.5"); p.writeUTF8String(name); p.writeString("secret123"); p.writeString(""); p.writeString("and:x"); });
		Id = Next(Recv.USER_MASTER_LOGIN).readInt32();
	}

	public Vector3 Spawn;

	// The player's own USER_ENTER_SCENE: its position.
	public Vector3 EnterScene()
	{
		Packet p = NextFrom(Recv.USER_ENTER_SCENE, Id);
		p.readInt8();
		p.readUTF8String();
		p.readString();
		for (int i = 0; i < 5; i++) p.readInt8();
		p.readInt32();
		p.readString();
		return new Vector3(p.readFloat(), p.readFloat(), p.readFloat());
	}

	// Creates a room (map 0, 5 minutes) and returns its id.
	public int CreateRoom(string name, string pass, int mode, int max)
	{
		Send(Req.GAME_CREATE_ROOM, p => { p.writeInt32(Id); p.writeInt32(0); p.writeUTF8String(pass); p.writeUTF8String(name); p.writeInt8(max); p.writeInt8(5); p.writeInt8(mode); p.writeInt8(0); });
		Packet join = Next(Recv.USER_MASTER_JOIN_ROOM);
		join.readInt32();
		return join.readInt32();
	}

	public void Join(int room, string pass)
	{
		Send(Req.USER_MASTER_JOIN_ROOM, p => { p.writeInt32(Id); p.writeInt32(room); p.writeUTF8String("x"); p.writeUTF8String(pass); });
	}

	// The room list as the client reads its three parts.
	public List<(int id, int map, int plys, int max, int mode, string pass, string name)> RoomList()
	{
		Send(Req.USER_ROOM_LIST, p => { p.writeInt32(Id); p.writeInt32(1); p.writeInt32(150); });
		var rows = new List<(int id, int map, int plys, int max, int mode, string pass, string name)>();
		Packet p0 = Next(Recv.USER_ROOM_LIST), p1 = Next(Recv.USER_ROOM_LIST), p2 = Next(Recv.USER_ROOM_LIST);
		int n = p0.readInt32();
		Assert.Equal((0, n, 1, n, 2), (p0.readInt8(), p1.readInt32(), p1.readInt8(), p2.readInt32(), p2.readInt8()));
		for (int i = 0; i < n; i++)
		{
			int id = p0.readInt8(), map = p0.readInt8(), plys = p0.readInt8();
			p0.readInt32();
			p0.readInt8();
			int max = p1.readInt8(), mode = p1.readInt8();
			p1.readInt8();
			p1.readInt8();
			p2.readFloat();
			rows.Add((id, map, plys, max, mode, p2.readUTF8String(), p2.readUTF8String()));
		}
		return rows;
	}

	public void Dispose() { mTcp.Close(); }
}
