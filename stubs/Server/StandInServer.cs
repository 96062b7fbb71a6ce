// Server stand-in: the game server on this machine only (127.0.0.1): TCP for the game protocol, HTTP for the
// HttpServer actions, UDP for the pinger, state in memory. Start/Stop for the tests; Program.Main for the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Code = NetCode.CMD_RECV;
using Err = NetCode.CMD_ERR;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		// The defaults match the game's settings: the GameServer prefab (ip 127.0.0.1, httpPort) and DataCenter's
		// httpCrpKey and encryptBytes in the example's MainMenu scene.
		public const int DefaultTcpPort = 9000, DefaultHttpPort = 9001, DefaultReportPort = 52009;
		public const string DefaultKey = "tankhttpkey";
		public static readonly byte[] DefaultIV = { 1, 2, 3, 4, 5, 6, 7, 8 };

		public int TcpPort = DefaultTcpPort;	// 0: a free port. UDP pings are answered on the same number.
		public int HttpPort = DefaultHttpPort;	// 0: a free port
		public int ReportPort = DefaultReportPort;	// HTTP too: About's report before going online (the game's fixed 52009); 0: a free port
		public string HttpKey = DefaultKey;
		public byte[] HttpIV = DefaultIV;
		public string DataDir;	// the data tables: offered as the patch; props.txt stocks the shop, maps.txt and maps/*.dat the rooms
		public string News = "Welcome to the local stand-in server.";
		public int VerCode = 10605;
		public float SecondsPerMinute = 60f;	// rooms are created with a time in minutes; a round runs that long
		public float RespawnSeconds = 5f;

		readonly object mLock = new object();
		readonly List<Client> mClients = new List<Client>();
		TcpListener mTcp, mHttp, mReport;
		UdpClient mUdp;
		volatile bool mRunning;

		public void Start()
		{
			LoadData();
			for (int tries = 0; ; tries++)
			{
				mTcp = new TcpListener(IPAddress.Loopback, TcpPort);
				mTcp.Start();
				int port = ((IPEndPoint)mTcp.LocalEndpoint).Port;
				try { mUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)); TcpPort = port; break; }
				catch (SocketException) { mTcp.Stop(); if (TcpPort != 0 || tries > 20) throw; }
			}
			mHttp = new TcpListener(IPAddress.Loopback, HttpPort);
			mHttp.Start();
			HttpPort = ((IPEndPoint)mHttp.LocalEndpoint).Port;
			mReport = new TcpListener(IPAddress.Loopback, ReportPort);
			mReport.Start();
			ReportPort = ((IPEndPoint)mReport.LocalEndpoint).Port;
			mRunning = true;
			Run(AcceptGame);
			Run(() => AcceptHttp(mHttp));
			Run(() => AcceptHttp(mReport));
			Run(ServeUdp);
			Run(Tick);
		}

		/// <summary>Closes every connection (the clients see the connection lost) and the listeners.</summary>
		public void Stop()
		{
			if (!mRunning) return;
			mRunning = false;
			mTcp.Stop();
			mHttp.Stop();
			mReport.Stop();
			mUdp.Close();
			lock (mLock)
			{
				foreach (Client c in mClients.ToArray()) Close(c);
			}
		}

		static void Run(ThreadStart loop)
		{
			new Thread(loop) { IsBackground = true }.Start();
		}

		// Game connections: one reader thread each; every request is handled under the one lock.
		void AcceptGame()
		{
			while (mRunning)
			{
				TcpClient tcp;
				try { tcp = mTcp.AcceptTcpClient(); } catch (Exception) { return; }
				tcp.NoDelay = true;
				Client c = new Client { Tcp = tcp, Stream = tcp.GetStream() };
				lock (mLock) mClients.Add(c);
				Run(() => Serve(c));
			}
		}

		void Serve(Client c)
		{
			byte[] head = new byte[4];
			try
			{
				while (ReadFull(c.Stream, head, 0, 4))
				{
					int len = BitConverter.ToInt32(head, 0);
					if (len < 8 || len > 65536) break;
					byte[] buf = new byte[len];
					Buffer.BlockCopy(head, 0, buf, 0, 4);
					if (!ReadFull(c.Stream, buf, 4, len - 4)) break;
					Packet p = new Packet(buf, 0, len);
					p.readInt32();
					int cmd = p.readInt32();
					lock (mLock)
					{
						try { Handle(c, cmd, p, len); }
						catch (Exception e) { Console.Error.WriteLine("request " + cmd + " not answered: " + e.Message); }
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			lock (mLock) Close(c);
		}

		static bool ReadFull(Stream s, byte[] buf, int at, int n)
		{
			while (n > 0)
			{
				int r = s.Read(buf, at, n);
				if (r <= 0) return false;
				at += r;
				n -= r;
			}
			return true;
		}

		void Close(Client c)
		{
			if (!mClients.Remove(c)) return;
			if (c.Room != null) LeaveRoom(c);
			if (c.Acct != null && c.Acct.Client == c) c.Acct.Client = null;
			try { c.Tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			c.Tcp.Close();
		}

		static Packet Msg(Code cmd, Err err = Err.NONE)
		{
			Packet p = new Packet();
			p.writeInt32((int)cmd);
			p.writeInt32((int)err);
			return p;
		}

		static void Send(Client c, Packet p)
		{
			p.buildHeader();
			try { c.Stream.Write(p.bytes(), 0, p.pos()); }
			catch (Exception) { }
		}

		// UDP pinger: [len][512][key str][time i64] is answered with [len][USER_PING][0][key][time].
		void ServeUdp()
		{
			while (mRunning)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] d;
				try { d = mUdp.Receive(ref from); } catch (Exception) { return; }
				if (d.Length < 8 || BitConverter.ToInt32(d, 4) != (int)NetCode.CMD_SEND.USER_PING) continue;
				try
				{
					Packet p = new Packet(d, 0, d.Length);
					p.readInt32();
					p.readInt32();
					Packet r = Msg(Code.USER_PING);
					r.writeString(p.readString());
					r.writeInt64(p.readInt64());
					r.buildHeader();
					mUdp.Send(r.bytes(), r.pos(), from);
				}
				catch (ArgumentException) { }
				catch (SocketException) { }
				catch (ObjectDisposedException) { return; }
			}
		}

		// HTTP: one request a connection, "GET /?actions=..&des=True" or the report's POST form; the reply is JSON.
		void AcceptHttp(TcpListener listener)
		{
			while (mRunning)
			{
				TcpClient tcp;
				try { tcp = listener.AcceptTcpClient(); } catch (Exception) { return; }
				Run(() => ServeHttp(tcp));
			}
		}

		void ServeHttp(TcpClient tcp)
		{
			using (tcp)
			{
				try
				{
					NetworkStream s = tcp.GetStream();
					StringBuilder head = new StringBuilder();
					while (!head.ToString().EndsWith("\r\n\r\n"))
					{
						int b = s.ReadByte();
						if (b < 0) return;
						head.Append((char)b);
					}
					string[] lines = head.ToString().Split("\r\n");
					int length = 0;
					foreach (string l in lines)
						if (l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(l.Substring(15).Trim());
					byte[] body = new byte[length];
					if (!ReadFull(s, body, 0, length)) return;
					string target = lines[0].Split(' ')[1];
					string query = target.Contains('?') ? target.Substring(target.IndexOf('?') + 1) : "";
					bool post = lines[0].StartsWith("POST");
					string actions = Field(post ? Encoding.UTF8.GetString(body) : query, "actions");
					if (post) actions = WebUtility.UrlDecode(actions);
					string json;
					lock (mLock) json = HandleHttp(Decrypt(Uri.UnescapeDataString(actions ?? "")));
					byte[] reply = Encoding.UTF8.GetBytes(json);
					byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: "
						+ reply.Length + "\r\nConnection: close\r\n\r\n");
					s.Write(header, 0, header.Length);
					s.Write(reply, 0, reply.Length);
				}
				catch (Exception e) when (!(e is ThreadAbortException)) { Console.Error.WriteLine("HTTP request not answered: " + e.Message); }
			}
		}

		static string Field(string form, string name)
		{
			foreach (string kv in form.Split('&'))
				if (kv.StartsWith(name + "=")) return kv.Substring(name.Length + 1);
			return null;
		}

		// The client's Utility.EncryptDES: DES-CBC, PKCS7, key = the first 8 chars of the HTTP key, IV given; Base64.
		string Decrypt(string base64)
		{
			try
			{
				using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
				{
					byte[] data = Convert.FromBase64String(base64);
					byte[] plain = des.CreateDecryptor(Encoding.UTF8.GetBytes(HttpKey.Substring(0, 8)), HttpIV).TransformFinalBlock(data, 0, data.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
			catch (Exception e) when (e is FormatException || e is System.Security.Cryptography.CryptographicException || e is ArgumentException)
			{
				return "";
			}
		}

		// Rounds that run out, players waiting to respawn.
		void Tick()
		{
			while (mRunning)
			{
				Thread.Sleep(50);
				lock (mLock)
				{
					try { Update(DateTime.UtcNow); }
					catch (Exception e) { Console.Error.WriteLine("tick: " + e.Message); }
				}
			}
		}
	}

	class Client
	{
		public TcpClient Tcp;
		public NetworkStream Stream;
		public Account Acct;
		public Room Room;
		public bool InScene, Ready, Dead;
		public int Team, MBet, SBet, Kills, Death, Point, Headshot;
		public float Health;
		public float[] Pos = new float[3];
		public float[] Rot = { 0, 0, 0, 1 };
		public DateTime RespawnAt, CountsAt;
	}
}
