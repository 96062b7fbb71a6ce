// Server stand-in: the social pages' side (rankings and their load times, the chat bar, mailed codes, mail
// verification over HTTP, clan history).
using System;
using System.Collections.Generic;
using System.Linq;
using Code = NetCode.CMD_RECV;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		public int NewClanLevel = 5;
		public int StartLevel = 1;	// the level new accounts start at
		public readonly List<(string To, string Text)> Outbox = new List<(string, string)>();	// mail "sent" by the stand-in
		readonly Dictionary<Account, string> mCodes = new Dictionary<Account, string>();
		readonly List<ClanMatch> mClanMatches = new List<ClanMatch>();

		public IReadOnlyList<string> Reports { get { return mReports; } }
		(string Rows, long At) mPlyTop10, mClanTop10;

		// A ranking's load time (a UTC DateTime as binary, as the client shows it): the second its rows last changed.
		// Whole seconds apart.
		static long Stamp(ref (string Rows, long At) last, object rows)
		{
			string now = Json(new Dictionary<string, object> { { "rows", rows } });
			if (now == last.Rows) return last.At;
			long sec = Math.Max(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond, last.At == 0 ? 0 : DateTime.FromBinary(last.At).Ticks / TimeSpan.TicksPerSecond + 1);
			last = (now, new DateTime(sec * TimeSpan.TicksPerSecond, DateTimeKind.Utc).ToBinary());
			return last.At;
		}

		object PlyTop10()
		{
			return Keyed(mAccounts.OrderByDescending(x => x.Level * 1000000 + x.Exp).Take(10).Select((x, i) => (object)new Dictionary<string, object> {
				{ "id", x.Id }, { "vip", Vip(x) }, { "rank", i + 1 }, { "score", x.Exp }, { "kills", x.Kills }, { "death", x.Death }, { "headshot", x.Headshot },
				{ "name", x.Name }, { "country", x.Country }, { "clanname", x.Clan == null ? "" : x.Clan.Name } }));
		}

		object ClanTop10()
		{
			return Keyed(mClans.OrderByDescending(x => x.Score).Take(10).Select((x, i) => (object)new Dictionary<string, object> {
				{ "id", x.Id }, { "rank", i + 1 }, { "score", x.Score }, { "win", x.Win }, { "draw", x.Draw }, { "lose", x.Lose },
				{ "name", x.Name }, { "memCount", x.Members.Count }, { "capacity", x.Capacity } }));
		}

		// The account's line (also pushed when its money changes here).
		void SendSvrInfo(Client c)
		{
			Account a = c.Acct;
			Packet info = Msg(Code.USER_SVR_INFO);
			info.writeUTF8String(a.Name);
			info.writeInt32(mRooms.Count);
			info.writeInt32(Online().Count());
			info.writeInt8(a.Verify);
			info.writeString(a.Country);
			info.writeInt32(a.Money);
			info.writeInt32(a.Mi);
			Send(c, info);
		}

		// No mail leaves this machine: it is kept in Outbox and printed.
		void Mail(Account a, string text)
		{
			Outbox.Add((a.Mail, text));
			Console.WriteLine("mail to " + a.Mail + ": " + text);
		}

		// USER_VERIFY_MAIL: the address is kept unverified and a 6-digit code mailed to it; HTTP "verify" takes the code.
		void MailVerifyCode(Account a)
		{
			mCodes[a] = mRandom.Next(1000000).ToString("D6");
			Mail(a, "verification code " + mCodes[a]);
		}

		string VerifyCode(Dictionary<string, object> r, Account a, string code)
		{
			if (!mCodes.TryGetValue(a, out string want) || want != code) return Error(r, "VERIFY_CODE_WRONG");
			mCodes.Remove(a);
			a.Verify = 1;
			return Json(r);
		}

		void JoinChat(Client c, bool join)
		{
			if (!join) return;
			Packet r = Msg(Code.GAME_JOIN_EXIT_CHAT);
			r.writeBool(join);
			Send(c, r);
		}

		// A clan match's result as both clans' history keeps it, with the points each clan got for it.
		void RecordClanMatch(Room room, int winner, int points1, int points2)
		{
			mClanMatches.Add(new ClanMatch { Clan1 = room.Clan1, Clan2 = room.Clan2, Winner = winner == 0 ? -1 : winner,
				Score1 = room.Score1, Score2 = room.Score2, Points1 = points1, Points2 = points2, Time = DateTime.Now });
		}

		object ClanHistory(Clan clan)
		{
			return Keyed(mClanMatches.Where(m => m.Clan1 == clan || m.Clan2 == clan).Select(m => (object)new Dictionary<string, object> {
				{ "id1", m.Clan1.Id }, { "time", (int)(DateTime.Now - m.Time).TotalMinutes }, { "winner", m.Winner },
				{ "s1", m.Points1 }, { "s2", m.Points2 }, { "score1", m.Score1 }, { "score2", m.Score2 },
				{ "name1", m.Clan1.Name }, { "name2", m.Clan2.Name } }));
		}
	}

	class ClanMatch
	{
		public Clan Clan1, Clan2;
		public int Winner, Score1, Score2, Points1, Points2;
		public DateTime Time;
	}
}
