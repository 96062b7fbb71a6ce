// Server stand-in: clans (create, requests, members and ranks, quit, disband, the list), kept in memory.
using System.Collections.Generic;
using System.Linq;
using Code = NetCode.CMD_RECV;
using Err = NetCode.CMD_ERR;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		public int NewClanMoney = 1000;

		void CreateClan(Client c, string name)
		{
			Account a = c.Acct;
			Err err = a.Clan != null ? Err.CLAN_EXIST : name.Trim().Length < 3 || mClans.Any(x => x.Name == name) ? Err.CLAN_EXIST
				: a.Verify != 1 ? Err.ACCT_NO_VERIFIED : a.Level < NewClanLevel ? Err.PLAYER_LEVEL : a.Money < NewClanMoney ? Err.ACCT_MONEY_LEAK : Err.NONE;
			if (err != Err.NONE) { Send(c, Msg(Code.USER_UPDATE_CLAN, err)); return; }
			a.Money -= NewClanMoney;
			SendSvrInfo(c);
			Clan clan = new Clan { Id = mNextClan++, Name = name, Leader = a };
			mClans.Add(clan);
			JoinClan(clan, a, 2);
		}

		void JoinClan(Clan clan, Account a, int rank)
		{
			clan.Requests.Remove(a);
			if (a.Clan != null || clan.Members.Count >= clan.Capacity) return;
			a.Clan = clan;
			clan.Members[a] = rank;
			foreach (Account m in clan.Members.Keys) SendClan(m);
		}

		void LeaveClan(Clan clan, Account a)
		{
			clan.Members.Remove(a);
			a.Clan = null;
			if (a.Client != null)
			{
				Packet r = Msg(Code.USER_UPDATE_CLAN);
				r.writeInt32(a.Id);
				r.writeInt32(0);
				Send(a.Client, r);
			}
			foreach (Account m in clan.Members.Keys) SendClan(m);
		}

		// The clan of a member as USER_UPDATE_CLAN: its data, members and pending requests.
		void SendClan(Account a)
		{
			Clan clan = a.Clan;
			if (a.Client == null || clan == null) return;
			Packet r = Msg(Code.USER_UPDATE_CLAN);
			r.writeInt32(a.Id);
			r.writeInt32(clan.Id);
			r.writeString(clan.Name);
			r.writeInt8(clan.Capacity);
			r.writeInt64(clan.Flag);
			r.writeInt32(clan.Leader.Id);
			r.writeInt32(clan.Score);
			r.writeInt32(clan.Win);
			r.writeInt32(clan.Draw);
			r.writeInt32(clan.Lose);
			r.writeInt32(clan.Members.Count);
			foreach (KeyValuePair<Account, int> m in clan.Members)
			{
				r.writeInt32(m.Key.Id);
				r.writeUTF8String(m.Key.Name);
				r.writeInt8(m.Value);
				r.writeInt8(m.Key.Level);
				r.writeString(m.Key.Country);
				r.writeBool(m.Key.Client != null);
			}
			WriteRequests(r, clan);
			Send(a.Client, r);
		}

		static void WriteRequests(Packet r, Clan clan)
		{
			r.writeInt32(clan.Requests.Count);
			foreach (Account q in clan.Requests)
			{
				r.writeInt32(q.Id);
				r.writeUTF8String(q.Name);
				r.writeInt8(q.Level);
				r.writeString(q.Country);
			}
		}

		// A request to join: the requester is told it went out, the clan's officers see it in their list.
		void JoinClan(Client c, string name)
		{
			Clan clan = mClans.FirstOrDefault(x => x.Name == name);
			Err err = clan == null ? Err.CLAN_NOT_EXIST : c.Acct.Clan != null ? Err.CLAN_EXIST : Err.NONE;
			if (err != Err.NONE) { Send(c, Msg(Code.USER_JOIN_CLAN, err)); return; }
			if (!clan.Requests.Contains(c.Acct)) clan.Requests.Add(c.Acct);
			Packet r = Msg(Code.USER_JOIN_CLAN);
			r.writeInt32(c.Acct.Id);
			Send(c, r);
			foreach (Account m in clan.Members.Keys.Where(m => m.Client != null))
			{
				Packet n = Msg(Code.USER_JOIN_CLAN);
				n.writeInt32(c.Acct.Id);
				n.writeInt32(clan.Id);
				WriteRequests(n, clan);
				Send(m.Client, n);
			}
		}

		bool Officer(Account a) { return a.Clan != null && a.Clan.Members[a] >= 1; }

		void PassClanRequest(Client c, int id, bool accept)
		{
			Clan clan = c.Acct.Clan;
			Account q = clan == null || !Officer(c.Acct) ? null : clan.Requests.FirstOrDefault(x => x.Id == id);
			if (q == null) return;
			clan.Requests.Remove(q);
			if (accept) JoinClan(clan, q, 0);
			else foreach (Account m in clan.Members.Keys) SendClan(m);
		}

		void AddClanMember(Client c, int id, string name)
		{
			Account q = Account(id) ?? Account(name);
			if (!Officer(c.Acct) || q == null || q.Clan != null) { Send(c, Msg(Code.USER_UPDATE_CLAN, Err.ACCT_NOT_EXIST)); return; }
			JoinClan(c.Acct.Clan, q, 0);
		}

		// rank -1 kicks the member; 0 and 1 set its rank. Only over members of a lower rank.
		void ClanRank(Client c, int id, int rank)
		{
			Clan clan = c.Acct.Clan;
			Account m = clan == null ? null : clan.Members.Keys.FirstOrDefault(x => x.Id == id);
			if (m == null || clan.Members[m] >= clan.Members[c.Acct]) return;
			if (rank < 0) LeaveClan(clan, m);
			else
			{
				clan.Members[m] = rank;
				foreach (Account x in clan.Members.Keys) SendClan(x);
			}
		}

		void DisbandClan(Client c)
		{
			Clan clan = c.Acct.Clan;
			if (clan == null || clan.Leader != c.Acct) { Send(c, Msg(Code.USER_DISBAND_CLAN, Err.CLAN_NOT_EXIST)); return; }
			mClans.Remove(clan);
			foreach (Account m in clan.Members.Keys.ToList()) LeaveClan(clan, m);
		}

		void SendClanList(Client c)
		{
			if (c.InScene) return;
			Packet r = Msg(Code.USER_CLAN_LIST);
			r.writeInt32(c.Acct.Id);
			r.writeInt8(mClans.Count);
			foreach (Clan clan in mClans)
			{
				r.writeInt32(clan.Id);
				r.writeString(clan.Name);
				r.writeInt8(clan.Members.Count);
				r.writeInt8(clan.Capacity);
				r.writeInt32(clan.Win);
				r.writeInt32(clan.Draw);
				r.writeInt32(clan.Lose);
			}
			Send(c, r);
		}
	}

	class Clan
	{
		public int Id, Capacity = 10, Score, Win, Draw, Lose;
		public string Name;
		public long Flag;
		public Account Leader;
		public Dictionary<Account, int> Members = new Dictionary<Account, int>();	// rank: 2 leader, 1 officer, 0 member
		public List<Account> Requests = new List<Account>();
	}
}
