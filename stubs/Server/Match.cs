// Server stand-in: the online match: entering the scene, the round, relayed movement, aim and shots, damage
// from explosions, deaths and respawns, the round's end with its rewards.
using System;
using System.Collections.Generic;
using System.Linq;
using Code = NetCode.CMD_RECV;
using Req = NetCode.CMD_SEND;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		const float BlastRange = 3f, GrenadeSeconds = 3f, RejoinSeconds = 30f;

		IEnumerable<Client> InScene(Room room) { return room.Plys.Where(x => x.InScene); }

		void EnterScene(Client c)
		{
			Room room = c.Room;
			if (room == null || c.InScene) return;
			DateTime now = DateTime.UtcNow;
			if (room.Status != RoomStatus.Game)
			{
				room.Status = RoomStatus.Game;
				room.Started = now;
				room.Score1 = room.Score2 = 0;
				foreach (Client x in room.Plys) x.Kills = x.Death = x.Point = x.Headshot = 0;
			}
			Spawn(c);
			c.InScene = true;
			Packet self = Msg(Code.USER_ENTER_SCENE);
			WritePlayer(self, c, false);
			Send(c, self);
			foreach (Client x in InScene(room).Where(x => x != c))
			{
				Packet r = Msg(Code.USER_ENTER_SCENE);
				WritePlayer(r, c, false);
				Send(x, r);
			}
			Packet start = Msg(Code.USER_ROUND_START);
			start.writeInt32(room.Score1);
			start.writeInt32(room.Score2);
			start.writeFloat(room.TimeLeft(now, SecondsPerMinute));
			start.writeInt8(InScene(room).Count());
			foreach (Client x in InScene(room)) WritePlayer(start, x, true);
			start.writeInt32(0);
			start.writeInt32(0);	// no dropped guns
			start.writeInt32(0);	// no scene objects
			Send(c, start);
		}

		// A free respawn grid of the player's team on the room's map (away from the others), facing the map's centre.
		void Spawn(Client c)
		{
			c.Dead = false;
			c.Health = Stats(c.Acct).MaxHealth;
			GameMap map = c.Room.Map < mMaps.Count ? mMaps[c.Room.Map] : null;
			List<MapGrid> grids = map == null ? new List<MapGrid>() : map.grids.Where(g => g.logicType == (c.Team == 2 ? MapGridLogicType.respawn2 : MapGridLogicType.respawn1)).ToList();
			if (grids.Count == 0) return;
			List<MapGrid> free = grids.Where(g => !InScene(c.Room).Any(x => x != c && Distance(x.Pos, g.p.v3) < 3.5f)).ToList();
			MapGrid grid = (free.Count > 0 ? free : grids)[mRandom.Next(free.Count > 0 ? free.Count : grids.Count)];
			UnityEngine.Vector3 centre = map.grids[map.grids.Count / 2].p.v3;
			UnityEngine.Quaternion look = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(centre.x - grid.p.v3.x, 0, centre.z - grid.p.v3.z));
			c.Pos = new[] { grid.p.v3.x, grid.p.v3.y, grid.p.v3.z };
			c.Rot = new[] { look.x, look.y, look.z, look.w };
		}

		static float Distance(float[] a, UnityEngine.Vector3 b)
		{
			return (float)Math.Sqrt((a[0] - b.x) * (a[0] - b.x) + (a[1] - b.y) * (a[1] - b.y) + (a[2] - b.z) * (a[2] - b.z));
		}

		// A player as USER_ENTER_SCENE and USER_ROUND_START read it (the round's list has the points too).
		void WritePlayer(Packet r, Client x, bool withPoints)
		{
			Account a = x.Acct;
			r.writeInt32(a.Id);
			r.writeInt8(x.Team);
			r.writeUTF8String(a.Name);
			r.writeString(a.Country);
			r.writeInt8(x.Kills);
			if (withPoints) r.writeInt8(x.Point);
			r.writeInt8(x.Death);
			r.writeInt8(x.Headshot);
			r.writeInt8(0);
			r.writeInt8(a.Level);
			r.writeInt32(a.Clan == null ? 0 : a.Clan.Id);
			r.writeString(a.Clan == null ? "" : a.Clan.Name);
			foreach (float f in x.Pos) r.writeFloat(f);
			foreach (float f in x.Rot) r.writeFloat(f);
			WriteTemplate(r, a, false, x.Health);
			foreach (int part in Parts(a)) r.writeInt32(part);
		}

		// The raw in-game packets: relayed to the others in the scene (shots and explosions to everybody).
		void InGame(Client c, Req cmd, Packet p, int len)
		{
			Room room = c.Room;
			if (room == null || !c.InScene) return;
			byte[] body = p.bytes();
			if (body.Length < 4 || BitConverter.ToInt32(body, 0) != c.Acct.Id) return;
			switch (cmd)
			{
				case Req.USER_SYNC_MOVEMENT:
					if (body.Length < 36 || c.Dead) return;
					for (int i = 0; i < 3; i++) c.Pos[i] = BitConverter.ToSingle(body, 8 + 4 * i);
					for (int i = 0; i < 4; i++) c.Rot[i] = BitConverter.ToSingle(body, 20 + 4 * i);
					Relay(room, c, Code.USER_SYNC_MOVEMENT, body, false);
					break;
				case Req.USER_JUMP_START: Relay(room, c, Code.USER_JUMP_START, body, false); break;
				case Req.USER_AIM_ROT: Relay(room, c, Code.USER_AIM_ROT, body, false); break;
				case Req.USER_ONE_SHOOT:
					if (len == 38 && !c.Dead) Relay(room, c, Code.USER_ONE_SHOOT, body, true);
					else if (len == 69)
					{
						Client target = InScene(room).FirstOrDefault(x => x.Acct.Id == BitConverter.ToInt32(body, 4));
						bool headshot = body[60] != 0;
						if (target != null) Hurt(c, target, Stats(c.Acct).Damage * (headshot ? 2 : 1), HurtType.Weapon, Parts(c.Acct)[2], headshot);
					}
					break;
				case Req.GAME_BOOM_EXPLODE:
					if (body.Length < 18) return;
					Relay(room, c, Code.GAME_BOOM_EXPLODE, body, true);
					UnityEngine.Vector3 at = new UnityEngine.Vector3(BitConverter.ToSingle(body, 6), BitConverter.ToSingle(body, 10), BitConverter.ToSingle(body, 14));
					foreach (Client x in InScene(room).ToList())
						if (Distance(new[] { x.Pos[0], x.Pos[1] + 1, x.Pos[2] }, at) <= BlastRange)
							Hurt(c, x, Stats(c.Acct).Damage, HurtType.Grenade, BitConverter.ToInt16(body, 4), false);
					break;
			}
		}

		// An action button's prop: everybody sees it thrown, its slot cools down for the grenade time.
		void UseProp(Client c, int slot, int tmpl)
		{
			if (c.Room == null || !c.InScene || c.Dead) return;
			foreach (Client x in InScene(c.Room))
			{
				Packet r = Msg(Code.USER_THROW_GRENADE);
				r.writeInt32(c.Acct.Id);
				r.writeInt16(slot);
				r.writeInt16(tmpl);
				r.writeFloat(GrenadeSeconds);
				Send(x, r);
			}
		}

		void Relay(Room room, Client from, Code code, byte[] body, bool toSender)
		{
			foreach (Client x in InScene(room).Where(x => toSender || x != from))
			{
				Packet r = Msg(code);
				r.writeBinary(body);
				Send(x, r);
			}
		}

		bool Enemies(Room room, Client a, Client b)
		{
			return a != b && (room.Mode == RoomMode.Personal || a.Team != b.Team);
		}

		void Hurt(Client attacker, Client target, float damage, HurtType how, int weapon, bool headshot)
		{
			Room room = attacker.Room;
			if (target.Dead || attacker.Dead || !Enemies(room, attacker, target) || room.Status != RoomStatus.Game) return;
			target.Health = Math.Max(0, target.Health - damage);
			if (target.Health <= 0)
			{
				target.Dead = true;
				target.Death++;
				target.Acct.Death++;
				target.RespawnAt = DateTime.UtcNow.AddSeconds(RespawnSeconds);
				attacker.Kills++;
				attacker.Acct.Kills++;
				attacker.Point++;
				if (headshot) { attacker.Headshot++; attacker.Acct.Headshot++; }
				if (attacker.Team == 2) room.Score2++; else room.Score1++;
				foreach (Client x in InScene(room))
				{
					Packet d = Msg(Code.USER_PLY_DEATH);
					d.writeInt8((int)how);
					d.writeInt32(weapon);
					d.writeBool(headshot);
					d.writeInt32(attacker.Acct.Id);
					d.writeInt8(1);
					d.writeInt32(1);
					d.writeInt32(target.Acct.Id);
					d.writeInt32(1);
					Send(x, d);
				}
			}
			foreach (Client y in new[] { target, attacker })
				foreach (Client x in InScene(room))
				{
					Packet r = Msg(Code.USER_PLY_DATA);
					r.writeInt32(y.Acct.Id);
					WriteTemplate(r, y.Acct, true, y.Health);
					r.writeInt8(y.Kills);
					r.writeInt8(y.Death);
					r.writeInt8(y.Headshot);
					Send(x, r);
				}
		}

		void Update(DateTime now)
		{
			foreach (Client c in mClients.Where(x => x.Acct != null && x.CountsAt != default && now >= x.CountsAt))
			{
				c.CountsAt = default;
				Packet r = Msg(Code.USER_SVR_DATA);
				r.writeInt32(Online().Count());
				r.writeInt32(mRooms.Count);
				Send(c, r);
			}
			foreach (Room room in mRooms.ToList())
			{
				if (room.Status == RoomStatus.Game && room.TimeLeft(now, SecondsPerMinute) <= 0) RoundOver(room);
				if (room.Plys.Count == 0 && now >= room.Ended.AddSeconds(RejoinSeconds))
				{
					mRooms.Remove(room);
					RoomChanged(room, 0);
				}
				foreach (Client c in InScene(room).Where(x => x.Dead && now >= x.RespawnAt).ToList())
				{
					Spawn(c);
					foreach (Client x in InScene(room))
					{
						Packet r = Msg(Code.USER_PLY_RESPAWN);
						r.writeInt32(c.Acct.Id);
						WriteTemplate(r, c.Acct, true);
						foreach (float f in c.Pos) r.writeFloat(f);
						foreach (float f in c.Rot) r.writeFloat(f);
						Send(x, r);
					}
				}
			}
		}

		// The winners get 100 money and 50 experience, the others 50 and 20, and 10 more of each for every kill;
		// a clan match counts for the clans (3 points a win), in their history with the points each got, and their members see it.
		void RoundOver(Room room)
		{
			room.Status = RoomStatus.End;
			room.Ended = DateTime.UtcNow;
			int winner = room.Mode == RoomMode.Personal || room.Score1 == room.Score2 ? 0 : room.Score1 > room.Score2 ? 1 : 2;
			if (room.Mode == RoomMode.Clan && room.Clan1 != null && room.Clan2 != null)
			{
				int score1 = room.Clan1.Score, score2 = room.Clan2.Score;
				if (winner == 0) { room.Clan1.Draw++; room.Clan2.Draw++; }
				else
				{
					(winner == 1 ? room.Clan1 : room.Clan2).Win++;
					(winner == 1 ? room.Clan1 : room.Clan2).Score += 3;
					(winner == 1 ? room.Clan2 : room.Clan1).Lose++;
				}
				RecordClanMatch(room, winner, room.Clan1.Score - score1, room.Clan2.Score - score2);
				foreach (Account m in room.Clan1.Members.Keys.Concat(room.Clan2.Members.Keys)) SendClan(m);
			}
			foreach (Client x in room.Plys.Where(x => x.InScene).ToList())
			{
				Account a = x.Acct;
				bool won = winner != 0 && x.Team == winner;
				int money = (won ? 100 : 50) + 10 * x.Kills, exp = (won ? 50 : 20) + 10 * x.Kills;
				a.Money += money;
				a.Exp += exp;
				bool levelUp = false;
				while (a.Exp >= a.MaxExp) { a.Exp -= a.MaxExp; a.Level++; levelUp = true; }
				Packet r = Msg(Code.USER_ROUND_OVER);
				r.writeInt32(winner);
				r.writeInt32(money);
				r.writeInt32(exp);
				r.writeInt32(a.Money);
				r.writeInt32(a.Exp);
				r.writeInt32(a.MaxExp);
				r.writeInt8(a.Level);
				r.writeBool(levelUp);
				Send(x, r);
			}
		}
	}
}
