// Server stand-in: the shop's rules beside Lobby.cs (rented items, VIP cards and props, recipes), the bank's coin
// packages, the bag's key (HTTP bagpass, bagunlock) and the bag's share on the market.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Code = NetCode.CMD_RECV;
using Err = NetCode.CMD_ERR;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		public float SecondsPerDay = 86400f;	// a rented item's day; the client counts down with the same (secondToDayFactor)
		readonly Dictionary<int, float> mRentDays = new Dictionary<int, float>();	// props.txt "day": sold for that many days
		readonly Dictionary<int, int> mVipProps = new Dictionary<int, int>();	// vipprops.txt: prop -> the VIP level it needs
		readonly Dictionary<int, int[]> mRecipes = new Dictionary<int, int[]>();	// combines.txt: recipe -> target, items..., nums...
		readonly Dictionary<Slot, DateTime> mExpires = new Dictionary<Slot, DateTime>();
		readonly Dictionary<Account, int> mVip = new Dictionary<Account, int>();
		readonly Dictionary<Account, string> mBagPins = new Dictionary<Account, string>();

		// The bank: silver coins paid in mi; the last one is a store product (real money), never confirmed here.
		static readonly (int tmpl, string name, float price, string unit, int coins)[] Packages = {
			(1, "1000coins", 10, "[M]", 1000), (2, "6000coins", 50, "[M]", 6000), (3, "100mi", 0.99f, "$", 0) };

		void LoadShop()
		{
			foreach (JsonProperty e in Table("props.txt"))
				if (e.Value.TryGetProperty("day", out JsonElement d)) mRentDays[int.Parse(e.Name)] = d.GetSingle();
			foreach (JsonProperty e in Table("vipprops.txt")) mVipProps[int.Parse(e.Name)] = e.Value.GetInt32();
			foreach (JsonProperty e in Table("combines.txt"))
				mRecipes[int.Parse(e.Name)] = new[] { e.Value.GetProperty("target").GetInt32() }
					.Concat(e.Value.GetProperty("items").EnumerateArray().Select(x => x.GetInt32()))
					.Concat(e.Value.GetProperty("nums").EnumerateArray().Select(x => x.GetInt32())).ToArray();
		}

		// Every prop but the VIP ones (those come with the VIP level, not from the shop).
		List<Prop> ShopProps() { return mProps.Where(p => !mVipProps.ContainsKey(p.Tmpl)).ToList(); }

		float ShopDays(int tmpl) { return mRentDays.TryGetValue(tmpl, out float d) ? d : -1f; }

		int Vip(Account a) { return mVip.GetValueOrDefault(a); }

		// Days left of a rented item (0 when expired), -1 for one owned for good.
		float Life(Slot s)
		{
			return mExpires.TryGetValue(s, out DateTime end) ? (float)Math.Max(0, (end - DateTime.UtcNow).TotalSeconds / SecondsPerDay) : -1f;
		}

		// How many of that item the account has on the market, unsold.
		int Saled(Account a, int tmpl) { return mMarket.Where(x => x.Saler == a && x.Tmpl == tmpl && x.Buyer == null).Sum(x => x.Num); }

		// An item it may equip: owned and not expired, or a VIP prop within its VIP level.
		bool Owns(Account a, int tmpl)
		{
			Slot s = a.Items.FirstOrDefault(x => x.Tmpl == tmpl);
			return s != null ? Life(s) != 0 : mVipProps.TryGetValue(tmpl, out int level) && Vip(a) >= level;
		}

		// Taking a tank part off puts the first one of its kind back (every account owns those for good).
		void Unequip(Account a, int off)
		{
			Prop p = mProps.FirstOrDefault(x => x.Tmpl == off);
			if (p == null || !a.Used.Remove(off)) return;
			string kind = p.Type.Split('_')[0];
			Prop first = mProps.First(x => x.Type.StartsWith(kind));
			if (new[] { "mesh", "skin", "weapon", "lacquer", "decal" }.Contains(kind) && first.Tmpl != off
				&& !a.Used.Any(t => mProps.Any(x => x.Tmpl == t && x.Type.StartsWith(kind)))) a.Used.Add(first.Tmpl);
		}

		// Expired rentals come off the tank.
		void Expire(Account a)
		{
			foreach (int t in a.Used.Where(t => !Owns(a, t)).ToList()) Unequip(a, t);
		}

		// A bought item: a VIP card raises the VIP level, a rental gets (more) days or, bought unlimited, is kept for good,
		// anything else one more in the bag.
		void Stock(Account a, Prop p, bool unlimited)
		{
			if (p.Type == "vip") { mVip[a] = Math.Max(Vip(a), p.Tmpl - 100); return; }
			Slot s = a.Items.FirstOrDefault(x => x.Tmpl == p.Tmpl);
			if (s == null) a.Items.Add(s = new Slot { Num = 0, Tmpl = p.Tmpl });
			if (!mRentDays.TryGetValue(p.Tmpl, out float days)) { s.Num++; return; }
			s.Num = 1;
			if (unlimited) { mExpires.Remove(s); return; }
			DateTime from = mExpires.TryGetValue(s, out DateTime end) && end > DateTime.UtcNow ? end : DateTime.UtcNow;
			mExpires[s] = from.AddSeconds(days * SecondsPerDay);
		}

		static void Take(Account a, int tmpl, int num)
		{
			Slot s = a.Items.FirstOrDefault(x => x.Tmpl == tmpl);
			s.Num -= num;
			if (s.Num > 0) return;
			a.Items.Remove(s);
			a.Used.Remove(tmpl);
		}

		// A recipe in the bag with its items makes its target; the recipe and the items are used up.
		void Combine(Client c, int recipe, int target)
		{
			Account a = c.Acct;
			int[] r = mRecipes.GetValueOrDefault(recipe);
			int n = r == null ? 0 : (r.Length - 1) / 2;
			bool ok = r != null && r[0] == target && a.Items.Count(x => x.Tmpl == recipe && x.Num - Saled(a, recipe) > 0) == 1;
			for (int i = 0; ok && i < n; i++)
				ok = r[1 + n + i] < 1 || a.Items.Any(x => x.Tmpl == r[1 + i] && x.Num - Saled(a, x.Tmpl) >= r[1 + n + i]);
			if (!ok) { Send(c, Msg(Code.USER_COMBINE_ITEM, Err.ITEM_NOT_EXIST)); return; }
			Take(a, recipe, 1);
			for (int i = 0; i < n; i++)
				if (r[1 + n + i] > 0) Take(a, r[1 + i], r[1 + n + i]);
			Give(a, target, 1);
			Send(c, Msg(Code.USER_COMBINE_ITEM));
			SendItems(c);
		}

		void SendStore(Client c)
		{
			Packet store = Msg(Code.USER_IPHONE_STORE);
			store.writeInt32(0);	// no platform store products
			store.writeInt32(Packages.Length);
			foreach (var k in Packages)
			{
				store.writeInt8(k.tmpl);
				store.writeString(k.name);
				store.writeFloat(k.price);
				store.writeString(k.unit);
			}
			Send(c, store);
		}

		void BuyCoins(Client c, int tmpl, int num)
		{
			Account a = c.Acct;
			var k = Packages.FirstOrDefault(x => x.tmpl == tmpl);
			if (k.unit != "[M]") { Send(c, Msg(Code.USER_BUY_GAMECOIN, k.tmpl == 0 ? Err.ITEM_NOT_EXIST : Err.STORE_UNAVAILABLE)); return; }
			int mi = (int)k.price * Math.Max(1, num);
			if (a.Mi < mi) { Send(c, Msg(Code.USER_BUY_GAMECOIN, Err.ACCT_GOLD_LEAK)); return; }
			a.Mi -= mi;
			a.Money += k.coins * Math.Max(1, num);
			Packet r = Msg(Code.USER_BUY_GAMECOIN);
			r.writeInt32(a.Money);
			r.writeInt32(a.Mi);
			Send(c, r);
		}

		// A bag with a key is locked at every sign-in.
		bool BagLocked(Account a) { return mBagPins.ContainsKey(a); }

		// "bagpass" with six characters sets the bag's key (and locks it); without, the key is mailed to the player.
		string BagPass(Dictionary<string, object> r, Account a, string pin)
		{
			if (pin.Length > 0 && (pin.Length != 6 || mBagPins.ContainsKey(a))) return Error(r, "opfailed");
			if (pin.Length > 0) mBagPins[a] = pin;
			else if (mBagPins.ContainsKey(a)) Mail(a, "bag key " + mBagPins[a]);
			r["bagpass"] = mBagPins.ContainsKey(a);
			return Json(r);
		}

		string BagUnlock(Dictionary<string, object> r, Account a, string pin)
		{
			if (!mBagPins.TryGetValue(a, out string key) || key != pin) return Error(r, "BAG_PIN_WRONG");
			return Json(r);
		}
	}
}
