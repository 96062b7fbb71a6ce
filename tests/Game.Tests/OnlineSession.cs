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

// An online session for the tests: the example's MainMenu scene pointed at the server stand-in, started here on
// free loopback ports; a second player, where one is needed, speaks the protocol (Wire).
public abstract class OnlineSession : IDisposable
{
	protected StandInServer mServer;
	protected readonly List<Wire> mWires = new List<Wire>();
	protected int mLogs;

	public void Dispose()
	{
		foreach (Wire w in mWires) w.Dispose();
		if (mServer != null) mServer.Stop();
		string thrown = string.Join("\n", Engine.Logs.Skip(mLogs).Where(l => l.Level == LogType.Exception));
		Assert.True(thrown.Length == 0, thrown);
	}

	// The main menu on a fresh engine (or the given persistent folder), pointed at the stand-in (started once).
	protected string StartMenu(string dir = null)
	{
		dir = Boot.Start(dir);
		MapScenes.Register();
		if (mServer == null)
		{
			mServer = new StandInServer { TcpPort = 0, HttpPort = 0, ReportPort = 0, DataDir = Engine.StreamingAssetsPath };
			mServer.Start();
		}
		DataMgr.gameServer.httpPort = mServer.HttpPort;
		DataMgr.gameServer.setIPAddress("127.0.0.1");
		DataMgr.marketlist = null;	// as a new start holds it
		mLogs = Engine.Logs.Count;
		return dir;
	}

	// Steps frames (the replies arrive in real time) until done, for at most the given real seconds.
	protected static void StepUntil(Func<bool> done, float seconds = 10f)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!done())
		{
			Assert.True(DateTime.UtcNow < end, "timed out; screen:\n" + Gui.Describe());
			Engine.Step();
			Thread.Sleep(1);
		}
	}

	protected static bool Shows(string text) { return Gui.Find(text) != null; }

	protected static string Text(string key) { return DataMgr.localString(key); }

	protected static void Click(string text)
	{
		StepUntil(() => Shows(text));
		Boot.Click(text);
	}

	// Clicks the n-th drawn control of that kind and types the text into it.
	protected static void Fill(string kind, string text, int n = 0)
	{
		DrawnControl c = Gui.Drawn.Where(d => d.Kind == kind).ElementAt(n);
		Gui.ClickAt(c.Rect.center.x, c.Rect.center.y);
		Engine.Step();
		Gui.Type(text);
		Engine.Step(2);
	}

	protected static PlayerNetData Me { get { return DataMgr.gameServer.myPlyData; } }

	protected static bool InSubMenu { get { return Shows(Text("QuickGame")); } }

	protected Wire NewWire(string name)
	{
		Wire w = new Wire(mServer.TcpPort);
		mWires.Add(w);
		w.Register(name);
		return w;
	}

	// Online Game up to the server list, then Join: the profile frame, or the sub menu when the saved account signs in.
	protected void Connect()
	{
		Boot.Click(Text("Online Game"));
		Click("Join");
		StepUntil(() => Shows(Text("signin")) || InSubMenu);
	}

	protected void Register(string name, string pass)
	{
		Connect();
		Fill("TextField", name);
		Fill("PasswordField", pass);
		Boot.Click(Text("Register"));
		StepUntil(() => InSubMenu && DataMgr.marketlist != null);	// the sign-in's market list in, before a page opens
	}
}

// A second player speaking the game protocol over TCP, as the client writes and reads it.
public sealed class Wire : IDisposable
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
