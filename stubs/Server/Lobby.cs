// Server stand-in: accounts, items and the shop, clans and the rooms, answered in the layouts the client reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Code = NetCode.CMD_RECV;
using Err = NetCode.CMD_ERR;
using Req = NetCode.CMD_SEND;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		readonly List<Account> mAccounts = new List<Account>();
		readonly List<Room> mRooms = new List<Room>();
		readonly List<Clan> mClans = new List<Clan>();
		readonly List<Prop> mProps = new List<Prop>();
		readonly Dictionary<int, Weapon> mWeapons = new Dictionary<int, Weapon>();
		readonly List<GameMap> mMaps = new List<GameMap>();
		int mNextId = 1000, mNextRoom = 1, mNextClan = 1;
		readonly Random mRandom = new Random();

		string VersionString { get { return Utility.verString(VerCode); } }

		void LoadData()
		{
			if (DataDir == null) return;
			foreach (JsonProperty e in Table("props.txt"))
				mProps.Add(new Prop { Tmpl = int.Parse(e.Name), Type = e.Value.GetProperty("type").GetString(),
					Level = e.Value.TryGetProperty("level", out JsonElement l) ? l.GetInt32() : 1 });
			foreach (JsonProperty e in Table("weapons.txt"))
				mWeapons[int.Parse(e.Name)] = new Weapon { Damage = Number(e.Value, "damage", 20), SpeedRate = Number(e.Value, "speedrate", 1) };
			foreach (JsonProperty e in Table("maps.txt").OrderBy(e => int.Parse(e.Name)))
			{
				string dat = Path.Combine(DataDir, "maps", e.Value.GetProperty("name").GetString() + ".dat");
				mMaps.Add(File.Exists(dat) ? GameMap.fromBytes(File.ReadAllBytes(dat)) : null);
			}
			LoadShop();
		}

		IEnumerable<JsonProperty> Table(string name)
		{
			string path = Path.Combine(DataDir, name);
			return File.Exists(path) ? JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateObject().ToList() : new List<JsonProperty>();
		}

		static float Number(JsonElement e, string key, float otherwise)
		{
			return e.TryGetProperty(key, out JsonElement v) ? v.GetSingle() : otherwise;
		}

		void Handle(Client c, int cmd, Packet p, int len)
		{
			switch ((Req)cmd)
			{
				case Req.USER_HEART_BEAT:
					Packet r = Msg(Code.USER_HEART_BEAT);
					r.writeInt64(p.readInt64());
					Send(c, r);
					return;
				case Req.USER_MASTER_LOGIN: Login(c, p); return;
				case Req.USER_MASTER_REGIEST: Register(c, p); return;
				case Req.USER_FINDPASS: FindPass(c, p); return;
			}
			if (c.Acct == null) return;
			Req[] raw = { Req.USER_SYNC_MOVEMENT, Req.USER_JUMP_START, Req.USER_AIM_ROT, Req.USER_ONE_SHOOT, Req.GAME_BOOM_EXPLODE, Req.GAME_REMOVE_BBOX, Req.GAME_REMOVE_LMINE };
			if (raw.Contains((Req)cmd))
			{
				InGame(c, (Req)cmd, p, len);
				return;
			}
			p.readInt32();	// every other request starts with the sender's id; the connection tells who it is
			Account a = c.Acct;
			switch ((Req)cmd)
			{
				case Req.USER_MASTER_LOGOUT:
					if (c.Room != null) LeaveRoom(c);
					a.Client = null;
					c.Acct = null;
					break;
				case Req.USER_SVR_INFO: SendSvrInfo(c); break;
				case Req.USER_MY_ITEMS: SendItems(c); break;
				case Req.USER_SHOP: SendShop(c); break;
				case Req.USER_SHOP_BUY: Buy(c, p.readInt32(), p.readBool(), p.readBool()); break;
				case Req.USER_EQUIP_ITEM: Equip(a, p.readInt32(), p.readInt32()); SendItems(c); break;
				case Req.USER_ABANDON_ITEMS:
					int tmpl = p.readInt32();
					a.Items.RemoveAll(s => s.Tmpl == tmpl);
					a.Used.Remove(tmpl);
					mMarket.RemoveAll(x => x.Saler == a && x.Tmpl == tmpl && x.Buyer == null);	// what was on sale goes too
					Send(c, Msg(Code.USER_ABANDON_ITEMS));
					SendItems(c);
					break;
				case Req.USER_COMBINE_ITEM: Combine(c, p.readInt32(), p.readInt32()); break;
				case Req.USER_IPHONE_STORE: SendStore(c); break;
				case Req.USER_BUY_GAMECOIN: BuyCoins(c, p.readInt32(), p.readInt32()); break;
				case Req.USER_CHANGE_NAME: ChangeName(c, p.readUTF8String()); break;
				case Req.USER_CHANGE_PASS: ChangePass(c, p.readString(), p.readString()); break;
				case Req.USER_VERIFY_MAIL: VerifyMail(c, p.readString()); break;
				case Req.USER_CHAT_MSG: Chat(c, p.readInt32(), p.readUTF8String(), p.readBool()); break;
				case Req.GAME_JOIN_EXIT_CHAT: JoinChat(c, p.readBool()); break;
				case Req.USER_ROOM_LIST: SendRoomList(c); break;
				case Req.GAME_CREATE_ROOM: CreateRoom(c, p); break;
				case Req.USER_MASTER_JOIN_ROOM:
					Room wanted = Room(p.readInt32());
					p.readUTF8String();
					JoinRoom(c, wanted, p.readUTF8String(), false);
					break;
				case Req.USER_JOIN_RANDOM_ROOM: QuickJoin(c); break;
				case Req.USER_JOIN_FRIEND_ROOM:
					Account friend = Account(p.readInt32());
					if (friend != null && friend.Client != null && friend.Client.Room != null) JoinRoom(c, friend.Client.Room, friend.Client.Room.Pass, false);
					else Send(c, Msg(Code.USER_MASTER_JOIN_ROOM, Err.ROOM_NOT_EXIST));
					break;
				case Req.USER_EXIT_ROOM: if (c.Room != null) LeaveRoom(c); break;
				case Req.USER_UPDATE_ROOM: UpdateRoom(c, p); break;
				case Req.USER_KICK_ROOM_PLY: Kick(c, p.readInt32()); break;
				case Req.USER_START_CLAN_GAME: StartGame(c); break;
				case Req.USER_ENTER_SCENE: EnterScene(c); break;
				case Req.USER_USE_PROP: UseProp(c, p.readInt16(), p.readInt16()); break;
				case Req.USER_CREATE_CLAN: CreateClan(c, p.readString()); break;
				case Req.USER_JOIN_CLAN: JoinClan(c, p.readString()); break;
				case Req.USER_PASS_CLAN_REQ: p.readInt32(); PassClanRequest(c, p.readInt32(), p.readBool()); break;
				case Req.USER_ADD_CLAN_MEM: AddClanMember(c, p.readInt32(), p.readUTF8String()); break;
				case Req.USER_KICK_CLAN_MEM: ClanRank(c, p.readInt32(), -1); break;
				case Req.USER_PROMOTION_CLAN_MEM: ClanRank(c, p.readInt32(), 1); break;
				case Req.USER_DEMOTION_CLAN_MEM: ClanRank(c, p.readInt32(), 0); break;
				case Req.USER_QUIT_CLAN: if (a.Clan != null && a.Clan.Leader != a) LeaveClan(a.Clan, a); break;
				case Req.USER_DISBAND_CLAN: DisbandClan(c); break;
				case Req.USER_CLAN_LIST: SendClanList(c); break;
			}
		}

		IEnumerable<Client> Online() { return mClients.Where(x => x.Acct != null); }

		Account Account(int id) { return mAccounts.FirstOrDefault(x => x.Id == id); }

		Account Account(string name) { return mAccounts.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); }

		Room Room(int id) { return mRooms.FirstOrDefault(x => x.Id == id); }

		// ---- accounts

		void Login(Client c, Packet p)
		{
			string version = p.readString(), name = p.readUTF8String(), pass = p.readString();
			p.readString();
			string platform = p.readString(), pname = p.readUTF8String(), pid = p.readString(), mail = p.readString();
			bool usemail = p.readBool();
			if (version != VersionString) { Send(c, Msg(Code.USER_MASTER_LOGIN, Err.VERSION_WRONG)); return; }
			// A guest ("MI") gets a new account; a game-centre player ("GC") signs in by its platform id.
			if (platform == "MI") { SignIn(c, NewAccount("guest" + (mNextId + 1), Guid.NewGuid().ToString("N").Substring(0, 10))); return; }
			if (platform == "GC") { name = pname; pass = pid; }
			Account a = usemail ? mAccounts.FirstOrDefault(x => x.Mail.Length > 0 && string.Equals(x.Mail, mail, StringComparison.OrdinalIgnoreCase))
				: platform == "GC" ? Account(name) ?? NewAccount(name, pass) : Account(name);
			if (a == null) Send(c, Msg(Code.USER_MASTER_LOGIN, Err.ACCT_NOT_EXIST));
			else if (a.Pass != pass) Send(c, Msg(Code.USER_MASTER_LOGIN, Err.ACCT_PASSWORD));
			else SignIn(c, a);
		}

		void Register(Client c, Packet p)
		{
			string version = p.readString(), name = p.readUTF8String(), pass = p.readString(), mail = p.readString();
			if (version != VersionString) { Send(c, Msg(Code.USER_MASTER_LOGIN, Err.VERSION_WRONG)); return; }
			if (name.Trim().Length < 3 || pass.Length < 8) { Send(c, Msg(Code.USER_MASTER_LOGIN, Err.ACCT_PASSWORD)); return; }
			if (Account(name) != null) { Send(c, Msg(Code.USER_MASTER_LOGIN, Err.ACCT_EXIST)); return; }
			Account a = NewAccount(name, pass);
			a.Mail = mail;
			SignIn(c, a);
		}

		Account NewAccount(string name, string pass)
		{
			Account a = new Account { Id = ++mNextId, Name = name, Pass = pass, Level = StartLevel };
			// The first prop of each kind the tank is built from, owned for good and equipped.
			foreach (string kind in new[] { "mesh", "skin", "weapon", "lacquer", "decal" })
			{
				Prop first = mProps.FirstOrDefault(x => x.Type.StartsWith(kind));
				if (first == null) continue;
				a.Items.Add(new Slot { Tmpl = first.Tmpl });
				a.Used.Add(first.Tmpl);
			}
			mAccounts.Add(a);
			return a;
		}

		void SignIn(Client c, Account a)
		{
			if (a.Client != null && a.Client != c)
			{
				if (a.Client.Room != null) LeaveRoom(a.Client);
				a.Client.Acct = null;
			}
			if (c.Room != null) LeaveRoom(c);
			c.Acct = a;
			a.Client = c;
			Packet r = Msg(Code.USER_MASTER_LOGIN);
			r.writeInt32(a.Id);
			r.writeUTF8String(a.Name);
			r.writeString(a.Pass);
			r.writeString(a.Mail);
			r.writeInt8(a.Verify);
			r.writeString(a.Country);
			r.writeInt32(mRooms.Count);
			r.writeInt32(Online().Count());
			r.writeInt32(a.Money);
			r.writeInt32(a.Mi);
			r.writeInt8(a.Level);
			r.writeInt32(a.Exp);
			r.writeInt32(a.MaxExp);
			r.writeBool(BagLocked(a));
			r.writeInt64(DateTime.Now.ToBinary());
			Send(c, r);
			SendItems(c);
			SendShop(c);
			if (a.Clan != null) SendClan(a);
		}

		void FindPass(Client c, Packet p)
		{
			string name = p.readUTF8String(), mail = p.readUTF8String();
			Account a = name.Length > 0 ? Account(name)
				: mail.Length > 0 ? mAccounts.FirstOrDefault(x => string.Equals(x.Mail, mail, StringComparison.OrdinalIgnoreCase)) : null;
			if (a != null) Mail(a, "password " + a.Pass);
			Send(c, Msg(Code.USER_FINDPASS, a != null ? Err.NONE : Err.ACCT_NOT_EXIST));
		}

		void ChangeName(Client c, string name)
		{
			if (name.Trim().Length < 3 || Account(name) != null) { Send(c, Msg(Code.USER_CHANGE_NAME, Err.ACCT_EXIST)); return; }
			c.Acct.Name = name;
			Packet r = Msg(Code.USER_CHANGE_NAME);
			r.writeInt32(c.Acct.Id);
			r.writeUTF8String(name);
			Send(c, r);
		}

		void ChangePass(Client c, string old, string pass)
		{
			if (old != c.Acct.Pass || pass.Length < 8) { Send(c, Msg(Code.USER_CHANGE_PASS, Err.ACCT_PASSWORD)); return; }
			c.Acct.Pass = pass;
			Packet r = Msg(Code.USER_CHANGE_PASS);
			r.writeInt32(c.Acct.Id);
			r.writeString(pass);
			Send(c, r);
		}

		void VerifyMail(Client c, string mail)
		{
			bool taken = mAccounts.Any(x => x != c.Acct && string.Equals(x.Mail, mail, StringComparison.OrdinalIgnoreCase));
			bool valid = mail.Contains('@') && !taken;
			if (valid)
			{
				c.Acct.Mail = mail;
				c.Acct.Verify = 0;
				MailVerifyCode(c.Acct);
			}
			Packet r = Msg(Code.USER_VERIFY_MAIL, valid ? Err.NONE : Err.EMAIL_INVALID);
			r.writeInt32(c.Acct.Id);
			r.writeInt8(c.Acct.Verify);
			r.writeString(c.Acct.Mail);
			Send(c, r);
		}

		// ---- items and the shop

		PlayerStats Stats(Account a)
		{
			PlayerStats s = new PlayerStats { MaxHealth = 100, Damage = 20, Speed = 4 };
			foreach (int t in a.Used)
				if (mWeapons.TryGetValue(t, out Weapon w)) { s.Damage = w.Damage; s.Speed = 4 * w.SpeedRate; }
			return s;
		}

		// The tank's five parts (mesh, skin, weapon, lacquer, decal) from the equipped items.
		int[] Parts(Account a)
		{
			int[] parts = new int[5];
			string[] kinds = { "mesh", "skin", "weapon", "lacquer", "decal" };
			foreach (int t in a.Used)
			{
				Prop p = mProps.FirstOrDefault(x => x.Tmpl == t);
				for (int i = 0; p != null && i < kinds.Length; i++)
					if (p.Type.StartsWith(kinds[i]) && parts[i] == 0) parts[i] = t;
			}
			return parts;
		}

		void SendItems(Client c)
		{
			Account a = c.Acct;
			Expire(a);
			PlayerStats s = Stats(a);
			Packet r = Msg(Code.USER_MY_ITEMS);
			r.writeInt32(a.Exp);
			r.writeInt8(Vip(a));
			r.writeInt8(a.BagCapacity);
			r.writeInt8(a.Items.Count);
			foreach (Slot slot in a.Items)
			{
				r.writeInt32(slot.Tmpl);
				r.writeInt32(slot.Num);
				r.writeFloat(Life(slot));
				r.writeInt32(a.Used.Contains(slot.Tmpl) ? 1 : 0);
				r.writeInt32(Saled(a, slot.Tmpl));
			}
			r.writeInt8(a.Used.Count);
			foreach (int t in a.Used) r.writeInt32(t);
			r.writeInt16(0);
			r.writeFloat(s.MaxHealth);
			r.writeFloat(s.Damage);
			r.writeFloat(0f);
			r.writeFloat(s.Speed);
			Send(c, r);
		}

		// Every prop is on sale: the shop row's id is the prop's template, prices by level; its count -1 is one item (the
		// client shows it as 1, and buys a rental's Unlimited option only from a row counted below 1).
		void SendShop(Client c)
		{
			Packet r = Msg(Code.USER_SHOP);
			List<Prop> props = ShopProps();
			r.writeInt32(props.Count);
			foreach (Prop p in props)
			{
				r.writeInt32(p.Tmpl);
				r.writeInt32(p.Tmpl);
				r.writeInt32(-1);
				r.writeFloat(ShopDays(p.Tmpl));
				r.writeInt32(p.Money);
				r.writeInt32(p.Mi);
				r.writeInt8(1);
				r.writeInt8(1);
			}
			Send(c, r);
		}

		void Buy(Client c, int id, bool withMoney, bool unlimited)
		{
			Account a = c.Acct;
			Prop p = ShopProps().FirstOrDefault(x => x.Tmpl == id);
			if (p == null) { Send(c, Msg(Code.USER_SHOP_BUY, Err.ITEM_NOT_EXIST)); return; }
			if (withMoney ? a.Money < p.Money : a.Mi < p.Mi) { Send(c, Msg(Code.USER_SHOP_BUY, withMoney ? Err.ACCT_MONEY_LEAK : Err.ACCT_GOLD_LEAK)); return; }
			if (p.Type != "vip" && !a.Items.Any(x => x.Tmpl == id) && a.Items.Count >= a.BagCapacity) { Send(c, Msg(Code.USER_SHOP_BUY, Err.BAG_FULL)); return; }
			if (withMoney) a.Money -= p.Money; else a.Mi -= p.Mi;
			Stock(a, p, unlimited);
			SendItems(c);	// first: the bag's update closes the popups, then the result opens its own
			Packet r = Msg(Code.USER_SHOP_BUY);
			r.writeInt32(a.Money);
			r.writeInt32(a.Mi);
			r.writeInt32(id);
			Send(c, r);
		}

		// Equipping a part takes the place of the part of the same kind.
		void Equip(Account a, int on, int off)
		{
			Unequip(a, off);
			Prop p = mProps.FirstOrDefault(x => x.Tmpl == on);
			if (p == null || !Owns(a, on)) return;
			string kind = p.Type.Split('_')[0];
			a.Used.RemoveAll(t => mProps.Any(x => x.Tmpl == t && x.Type.Split('_')[0] == kind));
			a.Used.Add(on);
		}

		// ---- chat: to the room (or its team, or one player) for a player in a room, else to everyone in the menus

		void Chat(Client c, int target, string msg, bool room)
		{
			IEnumerable<Client> to = c.Room != null ? c.Room.Plys : Online().Where(x => x.Room == null);
			if (target == -1) to = to.Where(x => x.Team == c.Team);
			else if (target != 0) to = to.Where(x => x.Acct.Id == target || x == c);
			foreach (Client x in to.ToList())
			{
				Packet r = Msg(Code.USER_CHAT_MSG);
				r.writeInt32(c.Acct.Id);
				if (x.InScene)
				{
					r.writeInt32(target);
					r.writeUTF8String(msg);
				}
				else
				{
					r.writeUTF8String(c.Acct.Name);
					r.writeInt32(target);
					r.writeUTF8String(target > 0 ? Account(target)?.Name ?? "" : "");
					r.writeUTF8String(msg);
					r.writeBool(c.Room != null);
				}
				Send(x, r);
			}
		}

		// ---- rooms

		void SendRoomList(Client c)
		{
			for (int op = 0; op < 3; op++)
			{
				Packet r = Msg(Code.USER_ROOM_LIST);
				r.writeInt32(mRooms.Count);
				r.writeInt8(op);
				foreach (Room room in mRooms)
				{
					if (op == 0)
					{
						r.writeInt8(room.Id);
						r.writeInt8(room.Map);
						r.writeInt8(room.Plys.Count);
						r.writeInt32(VerCode);
						r.writeInt8(0);
					}
					else if (op == 1)
					{
						r.writeInt8(room.MaxNum);
						r.writeInt8(room.Mode);
						r.writeInt8(room.Sub);
						r.writeInt8(0);	// weapons: all
					}
					else
					{
						r.writeFloat(room.TimeLeft(DateTime.UtcNow, SecondsPerMinute));
						r.writeUTF8String(room.Pass);
						r.writeUTF8String(room.Name);
						if (room.Mode == RoomMode.Clan)
						{
							WriteClan(r, room.Clan1);
							WriteClan(r, room.Clan2);
						}
					}
				}
				Send(c, r);
			}
		}

		static void WriteClan(Packet r, Clan clan)
		{
			r.writeInt32(clan == null ? 0 : clan.Id);
			if (clan == null) return;
			r.writeString(clan.Name);
			r.writeInt64(clan.Flag);
			r.writeInt32(clan.Score);
		}

		// A room's row for the players in the menus: op 1 adds or updates it, op 0 removes it.
		void RoomChanged(Room room, int op)
		{
			foreach (Client x in Online().Where(x => x.Room == null).ToList())
			{
				Packet r = Msg(Code.GAME_UPDATE_ROOM);
				r.writeInt8(op);
				r.writeInt8(room.Id);
				r.writeUTF8String(room.Pass);
				r.writeUTF8String(room.Name);
				r.writeInt8(room.Plys.Count);
				r.writeInt8(room.MaxNum);
				r.writeInt8(room.Map);
				r.writeInt8(room.Mode);
				r.writeInt8(room.Sub);
				if (op != 0 && room.Mode == RoomMode.Clan)
				{
					r.writeInt32(room.Clan1 == null ? 0 : room.Clan1.Id);
					r.writeString(room.Clan1 == null ? "" : room.Clan1.Name);
					r.writeInt32(room.Clan2 == null ? 0 : room.Clan2.Id);
					r.writeString(room.Clan2 == null ? "" : room.Clan2.Name);
				}
				Send(x, r);
			}
		}

		void CreateRoom(Client c, Packet p)
		{
			Room room = new Room { Map = p.readInt32(), Pass = p.readUTF8String(), Name = p.readUTF8String(), MaxNum = p.readInt8(),
				Minutes = p.readInt8(), Mode = p.readInt8(), Sub = p.readInt8() };
			if (room.Mode == RoomMode.Clan)
			{
				p.readInt32();
				room.Clan1 = c.Acct.Clan;
				if (room.Clan1 == null) { Send(c, Msg(Code.GAME_CREATE_ROOM, Err.CLAN_NOT_EXIST)); return; }
			}
			if (room.Map < 0 || room.Map >= Math.Max(1, mMaps.Count) || room.MaxNum < 2 || room.Minutes < 1
				|| !Enum.IsDefined(typeof(global::Room.Mode), room.Mode) || !Enum.IsDefined(typeof(global::Room.SubMode), room.Sub))
			{
				Send(c, Msg(Code.GAME_CREATE_ROOM, Err.ROOM_SETTINGS));
				return;
			}
			if (c.Room != null) LeaveRoom(c);
			room.Id = NextRoomId();
			room.Host = c.Acct.Id;
			mRooms.Add(room);
			JoinRoom(c, room, room.Pass, true);
		}

		int NextRoomId()
		{
			while (Room(mNextRoom) != null || mNextRoom > 30000) mNextRoom = mNextRoom > 30000 ? 1 : mNextRoom + 1;
			return mNextRoom++;
		}

		void QuickJoin(Client c)
		{
			Room room = mRooms.FirstOrDefault(x => x.Pass.Length == 0 && !x.FirstUI && x.Plys.Count < x.MaxNum);
			if (room == null)
			{
				room = new Room { Id = NextRoomId(), Host = c.Acct.Id, Map = mRandom.Next(Math.Max(1, mMaps.Count)), MaxNum = 8, Minutes = 10, Name = "" };
				mRooms.Add(room);
			}
			JoinRoom(c, room, room.Pass, true);
		}

		void JoinRoom(Client c, Room room, string pass, bool asked)
		{
			if (room == null) { Send(c, Msg(Code.USER_MASTER_JOIN_ROOM, Err.ROOM_NOT_EXIST)); return; }
			if (room.Plys.Contains(c)) LeaveRoom(c);
			if (room.Pass.Length > 0 && pass != room.Pass && !asked)
			{
				if (pass.Length > 0) { Send(c, Msg(Code.USER_MASTER_JOIN_ROOM, Err.ROOM_PASSWORD)); return; }
				Packet need = Msg(Code.GAME_JOIN_PLY_NEED_PWD);
				need.writeInt32(room.Id);
				Send(c, need);
				return;
			}
			if (room.Plys.Count >= room.MaxNum) { Send(c, Msg(Code.USER_MASTER_JOIN_ROOM, Err.ROOM_FULL)); return; }
			Account a = c.Acct;
			if (room.Mode == RoomMode.Clan)
			{
				if (a.Clan == null) { Send(c, Msg(Code.USER_MASTER_JOIN_ROOM, Err.CLAN_NOT_EXIST)); return; }
				if (room.Clan1 != a.Clan && room.Clan2 == null) room.Clan2 = a.Clan;
				if (room.Clan1 != a.Clan && room.Clan2 != a.Clan) { Send(c, Msg(Code.USER_MASTER_JOIN_ROOM, Err.ROOM_FULL)); return; }
			}
			if (c.Room != null) LeaveRoom(c);
			c.Room = room;
			c.InScene = false;
			c.Ready = false;
			c.Team = room.Mode == RoomMode.Clan ? (a.Clan == room.Clan1 ? 1 : 2)
				: room.Mode == RoomMode.Boss ? (room.Boss == a.Id ? 1 : 2)
				: room.Plys.Count(x => x.Team == 1) <= room.Plys.Count(x => x.Team == 2) ? 1 : 2;
			room.Plys.Add(c);
			if (room.Mode == RoomMode.Boss && room.Boss == 0) { room.Boss = a.Id; c.Team = 1; }

			Packet r = Msg(Code.USER_MASTER_JOIN_ROOM);
			WriteJoinHead(r, c);
			r.writeInt8(room.Mode);
			r.writeInt8(room.Sub);
			r.writeInt8(0);	// weapons: all
			r.writeFloat(room.TimeLeft(DateTime.UtcNow, SecondsPerMinute));
			r.writeInt8(room.Map);
			r.writeUTF8String(room.Pass);
			r.writeUTF8String(room.Name);
			if (room.FirstUI)
			{
				r.writeInt32(room.Host);
				if (room.Mode == RoomMode.Boss) r.writeInt32(room.Boss);
				// 2 (end) keeps the joiner on the room's first screen; a running game is joined at once.
				r.writeInt8(room.Status == RoomStatus.Game ? RoomStatus.Game : RoomStatus.End);
				if (room.Mode == RoomMode.Clan)
				{
					WriteClan(r, room.Clan1);
					WriteClan(r, room.Clan2);
				}
				WritePlayers(r, room);
			}
			WriteTemplate(r, a, false);
			Send(c, r);

			// The others on the room's first screen see the newcomer (elsewhere the notice would load the map).
			if (room.FirstUI)
				foreach (Client x in room.Plys.Where(x => x != c && !x.InScene))
				{
					Packet n = Msg(Code.USER_MASTER_JOIN_ROOM);
					WriteJoinHead(n, c);
					n.writeBool(c.Ready);
					if (room.Mode == RoomMode.Clan)
					{
						WriteClan(n, room.Clan1);
						WriteClan(n, room.Clan2);
					}
					else if (room.Mode == RoomMode.Boss) n.writeInt32(room.Boss);
					Send(x, n);
				}
			RoomChanged(room, 1);
		}

		static void WriteJoinHead(Packet r, Client c)
		{
			r.writeInt32(c.Acct.Id);
			r.writeInt32(c.Room.Id);
			r.writeInt8(0);
			r.writeInt8(c.Team);
			r.writeUTF8String(c.Acct.Name);
			r.writeString(c.Acct.Country);
		}

		static void WritePlayers(Packet r, Room room)
		{
			r.writeInt8(room.Plys.Count);
			foreach (Client x in room.Plys)
			{
				r.writeInt32(x.Acct.Id);
				r.writeInt8(x.Team);
				r.writeUTF8String(x.Acct.Name);
				r.writeString(x.Acct.Country);
				r.writeBool(x.Ready);
				if (room.Mode == RoomMode.Bets)
				{
					r.writeInt32(x.MBet);
					r.writeInt32(x.SBet);
				}
			}
		}

		// The template block: id, health, max health, armour, damage, speed (the id an Int8 or an Int32 by message).
		void WriteTemplate(Packet r, Account a, bool wide, float health = -1)
		{
			PlayerStats s = Stats(a);
			if (wide) r.writeInt32(1); else r.writeInt8(1);
			r.writeFloat(health < 0 ? s.MaxHealth : health);
			r.writeFloat(s.MaxHealth);
			r.writeFloat(0f);
			r.writeFloat(s.Damage);
			r.writeFloat(s.Speed);
		}

		void LeaveRoom(Client c)
		{
			Room room = c.Room;
			// Back from a match, the menu waits for its counts; they may arrive before it listens, so they come again.
			if (c.InScene) c.CountsAt = DateTime.UtcNow.AddSeconds(1);
			room.Plys.Remove(c);
			c.Room = null;
			c.InScene = false;
			if (room.Plys.Count == 0)
			{
				// A room whose round has ended waits for its players' Play Again (Update removes it after RejoinSeconds).
				if (room.Status != RoomStatus.End) mRooms.Remove(room);
				RoomChanged(room, room.Status != RoomStatus.End ? 0 : 1);
				return;
			}
			if (room.Host == c.Acct.Id) room.Host = room.Plys[0].Acct.Id;
			if (room.Boss == c.Acct.Id) room.Boss = 0;
			if (room.Mode == RoomMode.Clan && room.Clan2 != null && !room.Plys.Any(x => x.Acct.Clan == room.Clan2)) room.Clan2 = null;
			foreach (Client x in room.Plys)
			{
				Packet r = Msg(Code.USER_EXIT_ROOM);
				r.writeInt32(c.Acct.Id);
				if (room.Mode == RoomMode.Boss || room.Mode == RoomMode.Clan) r.writeInt32(room.Host);
				if (room.Mode == RoomMode.Boss) r.writeInt32(room.Boss);
				if (room.Mode == RoomMode.Clan)
				{
					r.writeInt32(room.Clan1 == null ? 0 : room.Clan1.Id);
					r.writeUTF8String(room.Clan1 == null ? "" : room.Clan1.Name);
					r.writeInt32(room.Clan2 == null ? 0 : room.Clan2.Id);
					r.writeUTF8String(room.Clan2 == null ? "" : room.Clan2.Name);
				}
				Send(x, r);
			}
			RoomChanged(room, 1);
		}

		// A player's state on a room's first screen: ready, bets, the boss seat; the host also picks the map.
		void UpdateRoom(Client c, Packet p)
		{
			Room room = c.Room;
			if (room == null || p.readInt8() != room.Id) return;
			int map = p.readInt8(), boss = p.readInt32();
			p.readInt32();
			c.MBet = p.readInt32();
			c.SBet = p.readInt32();
			c.Ready = p.readBool();
			if (room.Host == c.Acct.Id && map >= 0 && map < Math.Max(1, mMaps.Count)) room.Map = map;
			if (room.Mode == RoomMode.Boss && (boss == c.Acct.Id || room.Boss == c.Acct.Id && boss == 0))
			{
				room.Boss = boss;
				foreach (Client x in room.Plys) x.Team = x.Acct.Id == room.Boss ? 1 : 2;
			}
			SendRoomState(room);
			RoomChanged(room, 1);
		}

		void SendRoomState(Room room)
		{
			foreach (Client x in room.Plys)
			{
				Packet r = Msg(Code.USER_UPDATE_ROOM);
				r.writeInt8(room.Id);
				r.writeInt8(room.Map);
				r.writeInt32(room.Boss);
				r.writeInt8(room.Plys.Count);
				foreach (Client y in room.Plys)
				{
					r.writeInt32(y.Acct.Id);
					r.writeInt8(y.Team);
					r.writeUTF8String(y.Acct.Name);
					r.writeString(y.Acct.Country);
					r.writeBool(y.Ready);
				}
				Send(x, r);
			}
		}

		void Kick(Client c, int id)
		{
			Room room = c.Room;
			Client x = room == null || room.Host != c.Acct.Id ? null : room.Plys.FirstOrDefault(y => y.Acct.Id == id && y != c);
			if (x == null) return;
			Packet r = Msg(Code.USER_KICK_ROOM_PLY);
			r.writeInt32(id);
			Send(x, r);
			LeaveRoom(x);
		}

		// The host starts a first-screen room once everybody else is ready: all load the map.
		void StartGame(Client c)
		{
			Room room = c.Room;
			if (room == null || room.Host != c.Acct.Id || room.Status == RoomStatus.Game) return;
			if (room.Plys.Any(x => x != c && !x.Ready) || room.Plys.Count(x => x.Team == 1) == 0 || room.Plys.Count(x => x.Team == 2) == 0)
			{
				SendRoomState(room);
				return;
			}
			room.Status = RoomStatus.Ready;
			foreach (Client x in room.Plys)
			{
				Packet r = Msg(Code.USER_START_GAME);
				r.writeInt8(room.Id);
				r.writeInt8(room.Map);
				r.writeFloat(0f);
				Send(x, r);
			}
		}
	}

	static class RoomMode { public const int Team = 0, Personal = 1, Bets = 2, Clan = 4, Boss = 5; }

	static class RoomStatus { public const int Ready = 0, Game = 1, End = 2; }

	class Room
	{
		public int Id, Map, MaxNum, Minutes, Mode, Sub, Host, Boss, Status, Score1, Score2;
		public string Name = "", Pass = "";
		public Clan Clan1, Clan2;
		public List<Client> Plys = new List<Client>();
		public DateTime Started, Ended;

		public bool FirstUI { get { return Mode == RoomMode.Bets || Mode == RoomMode.Clan || Mode == RoomMode.Boss; } }

		public float TimeLeft(DateTime now, float secondsPerMinute)
		{
			return (float)Math.Max(0, Minutes * secondsPerMinute - (Status == RoomStatus.Game ? (now - Started).TotalSeconds : 0));
		}
	}

	class Account
	{
		public int Id, Money = 10000, Mi = 100, Level = 1, Exp, Verify, BagCapacity = 40, Kills, Death, Headshot;	// the last three over all matches
		public string Name, Pass, Mail = "", Country = "us";
		public List<Slot> Items = new List<Slot>();
		public List<int> Used = new List<int>();
		public Dictionary<int, int> Relations = new Dictionary<int, int>();
		public Clan Clan;
		public Client Client;

		public int MaxExp { get { return Level * 100; } }
	}

	class Slot { public int Tmpl, Num = 1; }

	class Prop
	{
		public int Tmpl, Level;
		public string Type;
		public int Money { get { return 500 * Level; } }
		public int Mi { get { return 5 * Level; } }
	}

	class Weapon { public float Damage, SpeedRate; }

	class PlayerStats { public float MaxHealth, Damage, Speed; }
}
