// Server stand-in: the HttpServer actions (server config, patch, news, server list, friends, top 10, clans,
// the market), each answered as the JSON object HttpHandler reads, from the decrypted request and the state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		public int BagUpgradeMi = 10, ClanUpgradeMi = 10;
		public string PatchUrl = "";	// the config's patchUrl: where the client fetches patch files (empty: this server)
		readonly List<MarketRow> mMarket = new List<MarketRow>();
		readonly List<string> mReports = new List<string>();
		int mNextRow = 1;
		static readonly int[] RoomModes = { RoomMode.Team, RoomMode.Personal, RoomMode.Bets, RoomMode.Clan, RoomMode.Boss };	// the client's roomValidModes

		string Config
		{
			get
			{
				return JsonSerializer.Serialize(new Dictionary<string, string> {
					{ "patchUrl", PatchUrl }, { "andAllUpdateUrl", "" }, { "newClanMoney", NewClanMoney.ToString() },
					{ "clanUpgradeMi", ClanUpgradeMi.ToString() }, { "bagUpgradeMi", BagUpgradeMi.ToString() }, { "maxSaleDay", "3" },
					{ "marketmfactor", "0.05" }, { "marketsfactor", "0.05" }, { "respawnTime", RespawnSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) },
					{ "secondToDayFactor", (1 / SecondsPerDay).ToString(System.Globalization.CultureInfo.InvariantCulture) } });
			}
		}

		// The data tables offered as the patch: file name -> md5 of its text.
		Dictionary<string, string> PatchFiles()
		{
			Dictionary<string, string> files = new Dictionary<string, string>();
			if (DataDir != null && Directory.Exists(DataDir))
				foreach (string path in Directory.GetFiles(DataDir, "*.txt").OrderBy(p => p, StringComparer.Ordinal))
					files[Path.GetFileName(path)] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))).ToLowerInvariant();
			return files;
		}

		static string Md5(string s) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant(); }

		// plain: "action&device=..&id=..&pass=..&data=..&..."; the reply names its action.
		string HandleHttp(string plain)
		{
			string[] parts = plain.Split('&');
			string action = parts[0];
			Dictionary<string, string> q = new Dictionary<string, string>();
			foreach (string kv in parts.Skip(1))
				if (kv.Contains('=') && !q.ContainsKey(kv.Substring(0, kv.IndexOf('=')))) q[kv.Substring(0, kv.IndexOf('='))] = kv.Substring(kv.IndexOf('=') + 1);
			Dictionary<string, object> r = new Dictionary<string, object> { { "action", action }, { "error", "" } };
			string data = q.TryGetValue("data", out string d) ? d : "";
			string[] args = data.Split(';');
			Account a = int.TryParse(q.GetValueOrDefault("id"), out int id) ? Account(id) : null;
			if (a != null && a.Pass != q.GetValueOrDefault("pass")) a = null;
			switch (action)
			{
				case "serverconfig":
					r["needupdate"] = q.GetValueOrDefault("cfgmd5") == Utility.md5Encode(Config) ? "false" : "true";
					r["config"] = Config;
					r["patch"] = JsonSerializer.Serialize(PatchFiles());
					r["newsMd5"] = Md5(News);
					r["plyTop10LoadTime"] = Stamp(ref mPlyTop10, PlyTop10());
					r["clanTop10LoadTime"] = Stamp(ref mClanTop10, ClanTop10());
					return Json(r);
				case "patch":
					string file = q.GetValueOrDefault("file") ?? "";
					if (!PatchFiles().ContainsKey(file)) return Error(r, "FILE_NOT_EXIST");
					r["patch"] = JsonSerializer.Serialize(new Dictionary<string, string> { { file, File.ReadAllText(Path.Combine(DataDir, file)) } });
					return Json(r);
				case "news":
					r["news"] = News;
					return Json(r);
				case "serverlist":
					r["servers"] = JsonSerializer.Serialize(new Dictionary<string, object> { { "1", new Dictionary<string, object> {
						{ "ip", "127.0.0.1" }, { "port", TcpPort }, { "playernumber", Online().Count() }, { "name", "Local" }, { "verCode", VerCode } } } });
					return Json(r);
				case "report":
					mReports.Add(data);
					Console.WriteLine("report: " + data);
					return Json(r);
				case "plytop10":
					r["plyTop10"] = PlyTop10();
					r["plyTop10LoadTime"] = Stamp(ref mPlyTop10, r["plyTop10"]);
					r["plyTop10LoadAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
					return Json(r);
				case "clantop10":
					r["clanTop10"] = ClanTop10();
					r["clanTop10LoadTime"] = Stamp(ref mClanTop10, r["clanTop10"]);
					r["clanTop10LoadAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
					return Json(r);
			}
			if (a == null) return Error(r, "ACCT_PASSWORD");
			switch (action)
			{
				case "relation":	// "plyId;2" makes a friend, "plyId;0" drops one
					Account other = int.TryParse(args[0], out int oid) ? Account(oid) : null;
					if (other == null || other == a) return Error(r, "ACCT_NOT_EXIST");
					if (args.Length > 1 && args[1] == "2") a.Relations[other.Id] = 2; else a.Relations.Remove(other.Id);
					goto case "relations";
				case "relations":
					Dictionary<string, object> friends = new Dictionary<string, object>();
					foreach (Account f in a.Relations.Keys.Select(Account))
						friends[f.Name] = new Dictionary<string, object> { { "id", f.Id }, { "relation", a.Relations[f.Id] }, { "online", f.Client != null },
							{ "name", f.Name }, { "room", f.Client != null && f.Client.Room != null ? f.Client.Room.Id : 0 },
							{ "mode", f.Client != null && f.Client.Room != null ? Array.IndexOf(RoomModes, f.Client.Room.Mode) : 0 }, { "server", "Local" } };
					r["relations"] = friends;
					return Json(r);
				case "clanmems":
					if (a.Clan == null) return Error(r, "CLAN_NOT_EXIST");
					r["clanmems"] = Keyed(a.Clan.Members.Keys.Select(m => (object)new Dictionary<string, object> { { "id", m.Id }, { "online", m.Client != null },
						{ "room", m.Client != null && m.Client.Room != null ? m.Client.Room.Id : 0 }, { "mode", m.Client != null && m.Client.Room != null ? Array.IndexOf(RoomModes, m.Client.Room.Mode) : 0 }, { "server", "Local" } }));
					return Json(r);
				case "upgradebag":
					if (a.Mi < BagUpgradeMi) return Error(r, "ACCT_GOLD_LEAK");
					a.Mi -= BagUpgradeMi;
					a.BagCapacity += 5;
					r["mi"] = a.Mi;
					r["bagCapacity"] = a.BagCapacity;
					return Json(r);
				case "upgradeclan":
					if (a.Clan == null || a.Clan.Leader != a) return Error(r, "CLAN_NOT_EXIST");
					if (a.Mi < ClanUpgradeMi) return Error(r, "ACCT_GOLD_LEAK");
					a.Mi -= ClanUpgradeMi;
					a.Clan.Capacity += 5;
					foreach (Account m in a.Clan.Members.Keys.Where(m => m != a)) SendClan(m);	// the reply updates this one's page
					r["mi"] = a.Mi;
					r["capacity"] = a.Clan.Capacity;
					return Json(r);
				case "clanflag":
					if (a.Clan == null || a.Clan.Members[a] < 2 || !long.TryParse(data, out long flag)) return Error(r, "CLAN_NOT_EXIST");
					a.Clan.Flag = flag;
					foreach (Account m in a.Clan.Members.Keys.Where(m => m != a)) SendClan(m);
					r["mi"] = a.Mi;
					r["money"] = a.Money;
					r["flag"] = flag;
					return Json(r);
				case "clanhistory":
					if (a.Clan == null) return Error(r, "CLAN_NOT_EXIST");
					r["history"] = ClanHistory(a.Clan);
					return Json(r);
				case "detail":
					r["type"] = q.GetValueOrDefault("type");
					r["tmpl"] = int.TryParse(q.GetValueOrDefault("tmpl"), out int t) ? t : 0;
					Account who = Account(t);
					r["detail"] = who != null ? string.Join(";", Parts(who)) : "";
					return Json(r);
				case "verify": return VerifyCode(r, a, data);
				case "marketlist": return Market(r, a);
				case "marketsale": return Sale(r, a, args);
				case "marketbuy": return MarketBuy(r, a, args);
				case "bagpass": return BagPass(r, a, data);
				case "bagunlock": return BagUnlock(r, a, data);
			}
			return Error(r, "UNKNOWN_ACTION");
		}

		static object Keyed(IEnumerable<object> rows)
		{
			Dictionary<string, object> t = new Dictionary<string, object>();
			foreach (object row in rows) t[(t.Count + 1).ToString()] = row;
			return t;
		}

		static string Error(Dictionary<string, object> r, string error)
		{
			r["error"] = error;
			return Json(r);
		}

		static string Json(Dictionary<string, object> r) { return JsonSerializer.Serialize(r); }

		string Market(Dictionary<string, object> r, Account a)
		{
			r["marketlist"] = mMarket.Where(x => x.Buyer == null || x.Buyer == a || x.Saler == a).ToDictionary(x => x.Id.ToString(), x => (object)new Dictionary<string, object> {
				{ "id", x.Id }, { "tmpl", x.Tmpl }, { "num", x.Num }, { "mprice", x.MPrice }, { "sprice", x.SPrice }, { "saler", x.Saler.Id },
				{ "buyer", x.Buyer == null ? 0 : x.Buyer.Id }, { "msold", x.MSold ? 1 : 0 }, { "ssold", x.Buyer != null && !x.MSold ? 1 : 0 },
				{ "name0", x.Saler.Name }, { "time0", x.Time.ToBinary() }, { "time1", x.Sold.ToBinary() } });
			return Json(r);
		}

		// "sale;tmpl;num;mprice;sprice" puts owned items on the market (they stay in the bag, on sale), "unsale;rowId;tmpl;num"
		// takes them back; mprice is in mi, sprice in silver coins, and a price the seller cleared (0) is not offered (-1).
		string Sale(Dictionary<string, object> r, Account a, string[] args)
		{
			int[] n = args.Skip(1).Select(s => int.TryParse(s, out int v) ? v : -1).ToArray();
			if (args[0] == "sale" && n.Length >= 4)
			{
				Slot slot = a.Items.FirstOrDefault(x => x.Tmpl == n[0]);
				if (slot == null || n[1] < 1 || n[1] > slot.Num - Saled(a, n[0]) - (a.Used.Contains(n[0]) ? 1 : 0)) return Error(r, "ITEM_NOT_EXIST");
				mMarket.Add(new MarketRow { Id = mNextRow++, Tmpl = n[0], Num = n[1], MPrice = n[2] > 0 ? n[2] : -1, SPrice = n[3] > 0 ? n[3] : -1, Saler = a, Time = DateTime.Now });
				r["sale"] = n[0];
				r["num"] = Saled(a, n[0]);
			}
			else if (args[0] == "unsale" && n.Length >= 1)
			{
				MarketRow row = mMarket.FirstOrDefault(x => x.Id == n[0] && x.Saler == a && x.Buyer == null);
				if (row == null) return Error(r, "ITEM_NOT_EXIST");
				mMarket.Remove(row);
				r["unsale"] = row.Tmpl;
				r["num"] = Saled(a, row.Tmpl);
			}
			else return Error(r, "ITEM_NOT_EXIST");
			return Market(r, a);	// the reply updates the bag (a USER_MY_ITEMS push would close the reply's popup)
		}

		// "sbuy;rowId" pays the silver price, "mbuy;rowId" the mi price; the seller is paid less the market's fee.
		string MarketBuy(Dictionary<string, object> r, Account a, string[] args)
		{
			MarketRow row = args.Length > 1 && int.TryParse(args[1], out int rid) ? mMarket.FirstOrDefault(x => x.Id == rid && x.Buyer == null) : null;
			if (row == null || row.Saler == a) return Error(r, "ITEM_NOT_EXIST");
			bool money = args[0] == "sbuy";
			if (money ? row.SPrice < 0 || a.Money < row.SPrice : row.MPrice < 0 || a.Mi < row.MPrice) return Error(r, money ? "ACCT_MONEY_LEAK" : "ACCT_GOLD_LEAK");
			if (money) { a.Money -= row.SPrice; row.Saler.Money += row.SPrice - (int)(row.SPrice * 0.05f); }
			else { a.Mi -= row.MPrice; row.Saler.Mi += row.MPrice - (int)(row.MPrice * 0.05f); }
			row.Buyer = a;
			row.MSold = !money;
			row.Sold = DateTime.Now;
			Take(row.Saler, row.Tmpl, row.Num);
			if (row.Saler.Client != null) SendItems(row.Saler.Client);
			Slot slot = Give(a, row.Tmpl, row.Num);
			r["money"] = a.Money;
			r["mi"] = a.Mi;
			r["tmpl"] = slot.Tmpl;
			r["num"] = slot.Num;
			r["life"] = -1;
			r["used"] = a.Used.Contains(slot.Tmpl) ? 1 : 0;
			r["saled"] = 0;
			return Market(r, a);
		}

		static Slot Give(Account a, int tmpl, int num)
		{
			Slot slot = a.Items.FirstOrDefault(x => x.Tmpl == tmpl);
			if (slot == null) a.Items.Add(slot = new Slot { Tmpl = tmpl, Num = 0 });
			slot.Num += num;
			return slot;
		}
	}

	class MarketRow
	{
		public int Id, Tmpl, Num, MPrice, SPrice;
		public bool MSold;
		public Account Saler, Buyer;
		public DateTime Time, Sold;
	}
}
