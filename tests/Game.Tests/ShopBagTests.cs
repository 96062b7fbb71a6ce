using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Recv = NetCode.CMD_RECV;
using Req = NetCode.CMD_SEND;

// The shop, the bag (Account -> Props), the market and the bank, driven through the example's MainMenu scene against the
// server stand-in; a second player, where one is needed, speaks the protocol (Wire).
public class ShopBagTests : OnlineSession
{
	static Slot Bag(int tmpl) { return DataMgr.slot(tmpl); }

	// Clicks the button with that text in a list row that shows the cell (a text or an image), once no popup holds the page.
	static void ClickInRow(string cell, string button)
	{
		Func<DrawnControl, bool> find = b => b.Text == button && Gui.Drawn.Any(d => (d.Text == cell || d.Image == cell) && d != b
			&& d.Rect.center.y >= b.Rect.y && d.Rect.center.y <= b.Rect.yMax);
		StepUntil(() => !DataMgr.pop.isVisible && Gui.Drawn.Any(find));
		DrawnControl c = Gui.Drawn.Last(find);
		Gui.ClickAt(c.Rect.center.x, c.Rect.center.y);
		Engine.Step(3);
	}

	// Buys an item as the shop's buy would, without its pages (the result popup is dismissed).
	static void Buy(int tmpl)
	{
		int had = Bag(tmpl) == null ? 0 : Bag(tmpl).num;
		DataMgr.gameServer.requestShopBuy(tmpl, true, false);
		StepUntil(() => Bag(tmpl) != null && Bag(tmpl).num > had && DataMgr.pop.isVisible);
		DataMgr.pop.hide();
		Engine.Step(2);
	}

	// A request of the wire's player to the HTTP server, as HttpServer.requestHttpsGet writes it; the reply's object.
	Hashtable Http(Wire w, string action, string data)
	{
		string plain = string.Format("{0}&device=and&id={1}&pass=secret123&data={2}&lan=en&ver=10605&time=0&game=tw", action, w.Id, data);
		string url = "http://127.0.0.1:" + mServer.HttpPort + "?actions=" + Utility.urlEncode(Utility.EncryptDES(plain, DataMgr.httpCrpKey)) + "&des=True";
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
			return http.GetStringAsync(url).Result.hashtableFromJson();
	}

	static void Pin(string digits)
	{
		foreach (char d in digits) Boot.Click(d.ToString());
	}

	static void OpenBag()
	{
		Boot.Click(Text("Profile"));
		Boot.Click(Text("Props"));
	}

	// Clicks the last-drawn control with that text (the top one: a price button over the list's price cells).
	static void ClickLast(string text)
	{
		StepUntil(() => Shows(text));
		DrawnControl c = Gui.Drawn.Last(d => d.Text == text);
		Gui.ClickAt(c.Rect.center.x, c.Rect.center.y);
		Engine.Step(3);
	}

	[Fact]
	public void ShopTabsFilterAndBuyingWithMoneyOrMiUpdatesBalancesAndBagAndOffersToEquip()
	{
		StartMenu();
		Register("shopper", "secret123");
		Boot.Click(Text("Shop"));
		Assert.True(Shows(Text("Iron")) && Shows(Text("VIPCard")));	// HOT: materials and VIP cards
		Boot.Click(Text("Tank"));
		Assert.False(Shows(Text("Iron")));
		int rows = Gui.Drawn.Count(d => d.Text == Text("Buy"));
		Assert.True(rows > 1 && rows == Gui.Drawn.Count(d => d.Image == "tank"), Gui.Describe());

		Boot.Click(Text("SilverCoins"));	// dearest first
		ClickInRow("1500", Text("Buy"));	// a level-3 tank: 1500 silver or 15 mi
		ClickLast("1500");
		StepUntil(() => Shows(Text("purchaseokequipit?")));
		Assert.Equal((8500, 100), (Me.money, Me.mi));
		int tank = Assert.Single(DataMgr.gameServer.slots.Cast<Slot>(), s => DataMgr.prop(s.tmpl).level == 3).tmpl;
		Boot.Click(Text("OK"));
		StepUntil(() => DataMgr.gameServer.usedProps.Contains(tank) && !DataMgr.pop.isVisible);
		Assert.DoesNotContain(1000, DataMgr.gameServer.usedProps);

		Boot.ClickOn("btn_close_n");	// the preview
		Boot.Click(Text("HOT"));
		ClickInRow(Text("Iron"), Text("Buy"));
		ClickLast("5");
		StepUntil(() => Shows(Text("purchaseok")));
		Assert.Equal((8500, 95), (Me.money, Me.mi));
		Assert.Equal(1, Bag(8000).num);
		Boot.Click(Text("OK"));
		Assert.True(Shows("8500") && Shows("95"));
	}

	[Fact]
	public void TheBagShowsItsItemsWithDetailsAndEquipsUnequipsAndAbandons()
	{
		StartMenu();
		Register("bagger", "secret123");
		Buy(1001);
		Buy(8000);
		OpenBag();
		Assert.True(Shows(Text("Iron")) && Shows("7/40"), Gui.Describe());	// a tank part of each kind, the new tank, iron
		Assert.True(Shows(Text("Equipped")) && !Shows(Text("Unequip")));	// the starting tank stays on
		ClickInRow("tank", Text("Preview"));
		StepUntil(() => Shows(Text("Damage")) && Shows("25") && Shows(Text("Abandon")));	// the tank's details

		ClickInRow("tank", Text("Equip"));
		StepUntil(() => DataMgr.gameServer.usedProps.Contains(1001) && !DataMgr.pop.isVisible);
		Assert.DoesNotContain(1000, DataMgr.gameServer.usedProps);
		ClickInRow("tank", Text("Unequip"));	// the first tank goes back on
		StepUntil(() => DataMgr.gameServer.usedProps.Contains(1000) && !DataMgr.pop.isVisible);
		Assert.DoesNotContain(1001, DataMgr.gameServer.usedProps);

		ClickInRow(Text("Iron"), Text("Preview"));
		Click(Text("Abandon"));
		Assert.True(Shows(Text("Willyouabandonit?")));
		Boot.Click(Text("OK"));
		StepUntil(() => Bag(8000) == null && !DataMgr.pop.isVisible);
		StepUntil(() => !Shows(Text("Iron")) && Shows(Text("ABANDON_SUCCESSED")));
	}

	[Fact]
	public void ARecipeWithItsItemsCombinesIntoItsTargetAndOneItemShortIsRefused()
	{
		StartMenu();
		Register("maker", "secret123");
		Buy(9000);
		Buy(8000);
		Buy(8001);
		OpenBag();
		Click(Text("Use"));	// two iron and a gear make the level-3 tank
		StepUntil(() => Shows(string.Format(Text("need{0}countitem{1}"), Text("Iron"), "★", 2)));
		Boot.Click(Text("OK"));
		Buy(8000);
		Click(Text("Use"));
		Assert.True(DataMgr.pop.isVisible && Shows(Text("OK")));
		Boot.Click(Text("OK"));
		StepUntil(() => Bag(1009) != null && !DataMgr.pop.isVisible);
		Assert.True(Bag(9000) == null && Bag(8000) == null && Bag(8001) == null);
		StepUntil(() => !Shows(Text("Use")) && !Shows(Text("Iron")) && Gui.Drawn.Count(d => d.Image == "tank") == 2);
	}

	[Fact]
	public void AnExpiredRentalShowsRenewAndRenewingRentsItAgain()
	{
		StartMenu();
		mServer.SecondsPerDay = 0.2f;	// the lacquer's 7 days last 1.4 s
		Register("renter", "secret123");
		Buy(10007);
		Assert.InRange(Bag(10007).life, 6f, 7f);
		// The client counts a day by frame time, the server by the clock: let the server's 1.4 s pass first, so the
		// refresh the client asks for at its own zero answers expired too, and let that answer land before Renew.
		System.Threading.Thread.Sleep(1500);
		OpenBag();
		StepUntil(() => Shows(Text("Expired")) && Shows(Text("Renew")), 5);
		DateTime settled = DateTime.UtcNow.AddSeconds(0.3);
		StepUntil(() => DateTime.UtcNow > settled);
		Boot.Click(Text("Renew"));
		ClickLast("500");	// 500 silver for 7 more days
		StepUntil(() => Shows(Text("purchaseok")));
		Assert.True(Bag(10007).life > 1f);
		Assert.Equal(9000, Me.money);
	}

	[Fact]
	public void ARentalBoughtWithItsUnlimitedOptionIsKeptForGood()
	{
		StartMenu();
		Register("keeper", "secret123");
		Boot.Click(Text("Shop"));
		Boot.Click(Text("Lacquer"));
		Boot.Click(Text("Lifetime"));	// sorted by it: the rental on top
		StepUntil(() => Shows(Utility.timeToString(7f)));
		DrawnControl days = Gui.Find(Utility.timeToString(7f));	// the rental's 7 days switch to Unlimited
		Gui.ClickAt(days.Rect.center.x, days.Rect.center.y);
		Engine.Step(3);
		Assert.Equal(Text("Unlimited"), Gui.Drawn.Last(d => d.Rect.Contains(days.Rect.center)).Text);
		DrawnControl buy = Gui.Drawn.Last(d => d.Text == Text("Buy") && Math.Abs(d.Rect.center.y - days.Rect.center.y) < 1f);
		Gui.ClickAt(buy.Rect.center.x, buy.Rect.center.y);
		Engine.Step(3);
		ClickLast("500");
		StepUntil(() => Bag(10007) != null && DataMgr.pop.isVisible);
		Assert.Equal(-1f, Bag(10007).life);
	}

	[Fact]
	public void TheVipTabOffersTheVipCardBelowItsLevelAndEquipsItsPropOnceBought()
	{
		StartMenu();
		Register("vipper", "secret123");
		OpenBag();
		Boot.Click(Text("VIP"));
		Assert.True(Shows("VIP.1"));
		Click(Text("Preview"));
		StepUntil(() => Shows(Text("GoldLacquer")));
		Click(Text("Equip"));
		StepUntil(() => Shows(string.Format(Text("needavipcard[{0}]wanttobuyonenow?"), Text("VIPCard"))));
		ClickLast("500");
		StepUntil(() => Shows(Text("purchaseok")));
		Boot.Click(Text("OK"));
		StepUntil(() => Me.vip == 1);
		Click(Text("Equip"));
		StepUntil(() => DataMgr.gameServer.usedProps.Contains(10100) && !DataMgr.pop.isVisible);
		StepUntil(() => Shows(Text("Equipped")));
		Assert.Equal((9500, 100), (Me.money, Me.mi));
	}

	[Fact]
	public void TheBagUpgradesForMiAndLocksWithAPinThatUnlocksIt()
	{
		StartMenu();
		Register("locker", "secret123");
		Buy(8000);
		OpenBag();
		Click(Text("Upgrade"));
		ClickLast("10");	// 10 mi
		StepUntil(() => Shows("successfully"));	// shown as written
		Assert.Equal((90, 45), (Me.mi, Me.bagCapacity));
		Boot.Click(Text("OK"));

		Click(Text("lock"));
		Assert.True(Shows(Text("doyouwantsetyourbagkeynow")));
		Boot.Click(Text("OK"));
		Pin("123456");
		Boot.Click(Text("lock"));
		StepUntil(() => Me.bagLocked && Shows(Text("EMAIL_SENT_ALREADY")));
		Boot.Click(Text("OK"));

		// Locked, the bag asks for its key before an item goes.
		ClickInRow(Text("Iron"), Text("Preview"));
		Click(Text("Abandon"));
		Assert.True(Shows(Text("forget?")));
		Pin("654321");
		Boot.Click(Text("unlock"));
		StepUntil(() => Shows(Text("BAG_PIN_WRONG")));
		Boot.Click(Text("OK"));
		Assert.True(Me.bagLocked);
		Boot.ClickOn("btn_close_n");	// the preview; the bag's own buttons again
		Click(Text("unlock"));
		Boot.Click(Text("forget?"));	// the key is mailed (printed by the server)
		StepUntil(() => Shows(Text("EMAIL_SENT_ALREADY")) && mServer.Outbox.Any(m => m.Text == "bag key 123456"));
		Boot.Click(Text("OK"));
		Click(Text("unlock"));
		Pin("123456");
		Boot.Click(Text("unlock"));
		StepUntil(() => !Me.bagLocked && Shows(Text("OK")));
		Assert.Equal(6, DataMgr.gameServer.slots.Count);
	}

	[Fact]
	public void TheMarketBuysAnothersRowShowsItInTheHistoryAndSellsAndTakesBackAnItem()
	{
		string dir = StartMenu();
		Wire w = NewWire("seller");
		w.Send(Req.USER_SHOP_BUY, p => { p.writeInt32(w.Id); p.writeInt32(8001); p.writeBool(true); p.writeBool(false); });
		w.Next(Recv.USER_SHOP_BUY);
		Register("trader", "secret123");
		Assert.Equal("", Http(w, "marketsale", "sale;8001;1;3;120")["error"]);	// a gear for 3 mi or 120 silver
		Buy(8000);

		Boot.Click(Text("Market"));
		ClickInRow(Text("Gear"), Text("Buy"));
		ClickLast("120");
		StepUntil(() => Bag(8001) != null && !DataMgr.pop.isVisible);
		Assert.Equal((10000 - 500 - 120, 100), (Me.money, Me.mi));
		Boot.Click(Text("History"));
		StepUntil(() => Shows(Text("Bought")) && Shows("+1") && Shows("-120"));

		Boot.ClickOn("btn_back_n");
		OpenBag();
		ClickInRow(Text("Iron"), Text("Preview"));
		using (Boot.Culture("de-DE"))	// comma decimals: the server's fee factor 0.05 still reads as 0.05
			Click(Text("Sale"));
		Assert.True(Shows(Text("Fee") + ": 0") && Shows(Text("Fee") + ": 5"), Gui.Describe());	// of 1 mi and 100 silver
		Boot.Click("×");	// the mi price cleared: not offered
		Boot.Click(Text("ok"));	// one iron for 100 silver
		StepUntil(() => Bag(8000).saled == 1 && Shows(Text("OK")));
		Boot.Click(Text("OK"));

		StartMenu(dir);	// a new start, the Market not opened: the bag takes it back
		Connect();
		StepUntil(() => DataMgr.marketlist != null);
		OpenBag();
		ClickInRow(Text("Iron"), Text("Preview"));
		Assert.True(Shows("-1"));
		Click(Text("Unsale"));
		StepUntil(() => Bag(8000).saled == 0 && Shows(Text("OK")));
		Boot.Click(Text("OK"));
		StepUntil(() => !DataMgr.pop.isVisible && !Shows("-1"));

		ClickInRow(Text("Iron"), Text("Preview"));
		Click(Text("Sale"));
		Boot.Click(Text("ok"));
		StepUntil(() => Bag(8000).saled == 1 && Shows(Text("OK")));
		Boot.Click(Text("OK"));
		Boot.ClickOn("btn_back_n");
		Boot.Click(Text("Market"));
		StepUntil(() => Shows(Text("History")));
		StepUntil(() => Shows(Text("Iron")) && !DataMgr.pop.isVisible);
		Assert.False(Shows(Text("free")), Gui.Describe());	// the cleared price, not a price of 0
		Assert.False(Gui.Drawn.Any(d => d.Image == "slot"));	// no bag's tank over the market
		ClickInRow(Text("Iron"), Text("Unsale"));
		StepUntil(() => Bag(8000).saled == 0 && !Shows(Text("Iron")) && !DataMgr.pop.isVisible);
		Assert.Equal(1, Bag(8000).num);
	}

	[Fact]
	public void TheBankSellsCoinsForMiShowsThePurchaseRecordsAndNeverConfirmsAStorePurchase()
	{
		StartMenu();
		Register("banker", "secret123");
		// A purchase the platform's store recorded (PlayerPrefs "Purchases").
		System.IO.File.WriteAllText(System.IO.Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json"),
			"{\"Purchases\": \"success;0001;1;14/07/18-10:58;B0718105802;done;100mi\"}");
		Boot.Click(Text("Bank"));
		ClickInRow(Text("1000coins"), "10");	// 1000 silver for 10 mi
		StepUntil(() => Me.money == 11000 && Shows(Text("BUY_SUCCESSED")));
		Assert.Equal(90, Me.mi);
		Assert.True(Shows("11000") && Shows("90"));

		ClickInRow(Text("100mi"), "1$");	// real money: the store is not here
		StepUntil(() => Shows(Text("STORE_UNAVAILABLE")));
		Assert.Equal((11000, 90), (Me.money, Me.mi));

		Boot.ClickOn("editbtn_n");
		StepUntil(() => Shows("B0718105802") && Shows("done"));
	}

	[Fact]
	public void WithoutEnoughMiTheBankAndTheShopRefuseAndNothingChanges()
	{
		StartMenu();
		Register("spender", "secret123");
		Boot.Click(Text("Bank"));
		for (int i = 1; i <= 2; i++)
		{
			ClickInRow(Text("6000coins"), "50");
			StepUntil(() => Me.mi == 100 - 50 * i && !DataMgr.pop.isVisible);
		}
		ClickInRow(Text("6000coins"), "50");
		StepUntil(() => Shows(Text("ACCT_GOLD_LEAK")));
		Assert.Equal((22000, 0), (Me.money, Me.mi));

		Boot.ClickOn("btn_back_n");
		Boot.Click(Text("Shop"));
		ClickInRow(Text("Iron"), Text("Buy"));
		ClickLast("5");
		StepUntil(() => Shows(Text("ACCT_GOLD_LEAK")));
		Engine.Step(30);
		Assert.True(Bag(8000) == null && !DataMgr.pop.isVisible);
		Assert.Equal((22000, 0), (Me.money, Me.mi));
	}
}
