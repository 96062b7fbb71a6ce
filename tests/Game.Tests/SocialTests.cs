/*
 * Drives the signed-in social pages by clicks and touches on the drawn GUI, while a server reached
 * through mServer answers and other players are Wire connections that send Req requests and wait
 * for Recv replies. Most tests first build server-side state through wires, such as a clan, a
 * room, a kill or a verified mail, then register this client and step until the page shows the
 * expected text. Mail verification codes are taken from the last message in the server's outbox,
 * and wire HTTP actions are encrypted the way the client encrypts them. Some tests change server
 * settings such as StartLevel or SecondsPerMinute to reach a level or end a match at once.
 */
using System;
using System.Linq;
using System.Net.Http;
using ServerStandIn;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Recv = NetCode.CMD_RECV;
using Req = NetCode.CMD_SEND;

// The social pages after signing in (TOP10, friends, clan, the chat bar, account, security and mail pages), driven
// through the sub menu against the server stand-in; other players speak the protocol (Wire).
public class SocialTests : OnlineSession
{
	// Clicks the last drawn control with that text (the PIN popup draws the entered digits before its keys).
	static void Press(string text)
	{
		// Waits for the text first, then clicks the last copy drawn and gives the response three
		// frames.
		StepUntil(() => Shows(text));
		DrawnControl c = Gui.Drawn.Last(d => d.Text == text);
		Gui.ClickAt(c.Rect.center.x, c.Rect.center.y);
		Engine.Step(3);
	}

	// Clicks the button with that text in the list row that shows the given text.
	static void PressInRow(string row, string text)
	{
		// A control counts as part of the row when its vertical centre is within half the row
		// label's height plus 1 px of the label's centre; e.g. a 30 px label centred at y 200
		// accepts centres strictly between 184 and 216.
		Func<Rect, bool> inRow = r => Math.Abs(r.center.y - Gui.Find(row).Rect.center.y) < Gui.Find(row).Rect.height / 2f + 1f;
		// The label is looked up again on every check, so the row is found wherever the list has
		// since drawn it.
		StepUntil(() => Shows(row) && Gui.Drawn.Any(d => d.Text == text && inRow(d.Rect)));
		DrawnControl c = Gui.Drawn.Last(d => d.Text == text && inRow(d.Rect));
		Gui.ClickAt(c.Rect.center.x, c.Rect.center.y);
		Engine.Step(3);
	}

	static void ClosePopup()
	{
		Boot.Click(Text("OK"));
		StepUntil(() => !DataMgr.pop.isVisible);
	}

	/// <summary>
	/// The verification code is taken to be the last six characters of the newest outbox message's
	/// text.
	/// </summary>
	string LastCode { get { return mServer.Outbox.Last().Text.Substring(mServer.Outbox.Last().Text.Length - 6); } }

	// An HTTP action as the client encrypts it, for a wire player.
	string Http(Wire w, string action, string data)
	{
		// The plain query carries the action, the wire's id, the shared password secret123 and the
		// data; it is DES-encrypted with DataMgr.httpCrpKey, URL-encoded and sent with des=True,
		// and the call blocks on Result.
		string plain = string.Format("{0}&device=and&id={1}&pass=secret123&data={2}&lan=en&ver=1&time=0&game=tw", action, w.Id, data);
		using (HttpClient http = new HttpClient())
			return http.GetStringAsync("http://127.0.0.1:" + mServer.HttpPort + "?actions=" + Utility.urlEncode(Utility.EncryptDES(plain, DataMgr.httpCrpKey)) + "&des=True").Result;
	}

	// A wire player (level 5) that verifies its mail and founds a clan.
	Wire ClanLeader(string name, string clan)
	{
		// The start level is set before NewWire so this account starts at level 5.
		mServer.StartLevel = 5;
		Wire w = NewWire(name);
		w.Send(Req.USER_VERIFY_MAIL, p => { p.writeInt32(w.Id); p.writeString(name + "@example.com"); });
		w.Next(Recv.USER_VERIFY_MAIL);
		// The mailed code is posted back over HTTP, and an empty error field means it was
		// accepted.
		Assert.Contains("\"error\":\"\"", Http(w, "verify", LastCode));
		w.Send(Req.USER_CREATE_CLAN, p => { p.writeInt32(w.Id); p.writeString(clan); });
		// USER_UPDATE_CLAN is the reply awaited once the clan is created.
		w.Next(Recv.USER_UPDATE_CLAN);
		return w;
	}

	// Setup: this player's mail verified with the mailed code.
	void VerifyMe()
	{
		DataMgr.gameServer.verifyMail(Me.name + "@example.com");
		// Waits for both the popup and the stored mail address before the code is read from the
		// outbox.
		StepUntil(() => DataMgr.pop.isVisible && Me.mail.Length > 0);
		// The code goes through the client's own HTTP request, so the client sees verify change to
		// 1.
		HttpServer.requestHttpsGet("verify", LastCode);
		StepUntil(() => Me.verify == 1);
		DataMgr.pop.hide();
	}

	void OpenAccountTab(string tab)
	{
		Click(Text("Profile"));
		Click(Text(tab));
	}

	[Fact]
	public void Top10ShowsThePlayersAndClansRankingsAndViewShowsAPlayersTank()
	{
		StartMenu();
		Wire w = ClanLeader("ranker", "Hawks");
		Register("topme", "secret123");
		Click(Text("TOP10"));
		StepUntil(() => Shows("ranker") && Shows("topme"));
		Click(Text("Name"));
		Click(Text("Name"));	// ascending: this player's row, with no data under View, below ranker's
		Gui.ClickAt(Gui.Find(Text("view")).Rect.center.x, Gui.Find(Text("Name")).Rect.center.y);	// the untitled column over View sorts
		Engine.Step(3);
		PressInRow("ranker", Text("view"));
		StepUntil(() => Gui.Drawn.Any(d => d.Image == "slot") && !DataMgr.pop.isVisible);	// the tank in the view, its slots over it
		Transform shown = ((MenuUI)DataMgr.currentUI).showObject;
		Quaternion was = shown.rotation;
		// 100 px to the right of the topmost slot lands in the view's top area, away from the
		// slots themselves.
		Vector2 at = Gui.Drawn.Where(d => d.Image == "slot").OrderBy(d => d.Rect.y).First().Rect.center + new Vector2(100, 0);
		Gui.TouchBegin(0, at.x, at.y);	// a finger dragged across the view's top turns the tank
		Engine.Step();
		Gui.TouchMove(0, at.x + 50, at.y);
		Engine.Step();
		Gui.TouchEnd(0, at.x + 50, at.y);
		Engine.Step();
		Assert.NotEqual(was, shown.rotation);
		Click(Text("Clan"));
		// "1/10" is the clan's one member out of a capacity of ten.
		StepUntil(() => Shows("Hawks") && Shows("1/10"));
	}

	[Fact]
	public void Top10CountsThePlayersKillsDeathsHeadshotsAndVip()
	{
		StartMenu();
		Wire a = NewWire("shooter"), b = NewWire("target");
		a.Send(Req.USER_SHOP_BUY, p => { p.writeInt32(a.Id); p.writeInt32(101); p.writeBool(true); p.writeBool(false); });	// a VIP card
		a.Next(Recv.USER_SHOP_BUY);
		// The shooter creates the room and the target joins it, so both are in one match before
		// the shots.
		b.Join(a.CreateRoom("Range", "", 0, 8), "");
		b.Next(Recv.USER_MASTER_JOIN_ROOM);
		foreach (Wire w in new[] { a, b })
		{
			w.Send(Req.USER_ENTER_SCENE, p => p.writeInt32(w.Id));
			w.EnterScene();
		}
		for (int i = 0; i < 2; i++)	// two headshots of 2 x 25 bring the 100 health down
			a.Send(Req.USER_ONE_SHOOT, p => { p.writeInt32(a.Id); p.writeInt32(b.Id); p.writeBinary(new byte[52]); p.writeBool(true); });
		b.Next(Recv.USER_PLY_DEATH);
		Register("counter", "secret123");
		Click(Text("TOP10"));
		StepUntil(() => Shows("VIP1") && Gui.Drawn.Count(d => d.Text == "1.00") == 2);	// the shooter's K/D and headshot rate
		// The death count is read straight from the cached plyTop10 table: the target's row must
		// show one death.
		Assert.Equal(1, ((System.Collections.Hashtable)DataMgr.top10["plyTop10"]).Values.Cast<System.Collections.Hashtable>().Single(r => r.intValue("id") == b.Id).intValue("death"));
	}

	[Fact]
	public void Top10IsCachedUntilTheServersLoadTimeChanges()
	{
		// The returned directory is kept so that a second start can reuse the same saved data.
		string dir = StartMenu();
		NewWire("early");
		Register("cacher", "secret123");
		Click(Text("TOP10"));
		StepUntil(() => Shows("early"));
		NewWire("later");	// the server's load time changes; this session still holds the one it signed in with
		Boot.ClickOn("btn_back_n");
		Click(Text("TOP10"));
		StepUntil(() => Shows("early"));
		// A full second of frames after the page reopens still shows no "later", so the old list
		// was used.
		Engine.StepSeconds(1);
		Assert.False(Shows("later"));

		// A new start and connect signs in again and picks up the server's new load time, which
		// refreshes the list.
		StartMenu(dir);
		Connect();
		Click(Text("TOP10"));
		StepUntil(() => Shows("later"));
	}

	[Fact]
	public void FriendsAddedFromTheRankingsShowTheirStateCanBeRemovedAndJoinedInTheirRoom()
	{
		StartMenu();
		Wire host = NewWire("palhost"), idle = NewWire("palidle");
		int room = host.CreateRoom("PalRoom", "", 0, 8);
		Register("friendly", "secret123");
		Click(Text("TOP10"));
		PressInRow("palhost", "+");
		StepUntil(() => Me.isFriend(host.Id));
		PressInRow("palidle", "+");
		StepUntil(() => Me.isFriend(idle.Id));

		Boot.ClickOn("btn_back_n");
		OpenAccountTab("Friends");
		// The host's row shows that it is online and the room it created.
		StepUntil(() => Shows("palidle") && Shows(Text("Online")) && Shows(Text("Room") + room));
		PressInRow("palidle", "-");
		StepUntil(() => !Shows("palidle"));
		Assert.False(Me.isFriend(idle.Id));

		// Join on a friend's row puts this player into that friend's room and loads the match.
		PressInRow("palhost", Text("Join"));
		StepUntil(() => Me.room.id == room && GameMaster.Instance != null);
	}

	[Fact]
	public void APlayerIsAddedAsFriendFromTheScoreFrame()
	{
		StartMenu();
		Wire w = NewWire("scorer"), w2 = NewWire("runner");
		int room = w.CreateRoom("Duel", "", 0, 8);
		w2.Join(room, "");
		w2.Next(Recv.USER_MASTER_JOIN_ROOM);
		foreach (Wire x in new[] { w, w2 })
		{
			x.Send(Req.USER_ENTER_SCENE, p => p.writeInt32(x.Id));
			x.EnterScene();
		}
		Register("scoreme", "secret123");
		Boot.Click(Text("QuickGame"));
		StepUntil(() => GameMaster.Instance != null && DataMgr.players.Count == 3 && !DataMgr.pop.isVisible);
		// With zero seconds per minute the match ends at once; the normal 60 is restored after the
		// game over.
		mServer.SecondsPerMinute = 0f;
		StepUntil(() => DataMgr.pop.isVisible && DataMgr.pop.type == PopFrame.Type.gameover);
		mServer.SecondsPerMinute = 60f;
		Press("Show Score");
		PressInRow("scorer", "+");
		StepUntil(() => Me.isFriend(w.Id));
		// The second plus is looked for again after the first add, so the row's buttons must be
		// rebuilt.
		PressInRow("runner", "+");	// its button set again when the friends changed
		StepUntil(() => Me.isFriend(w2.Id));
	}

	[Fact]
	public void TheChatBarJoinsSendsReceivesAndGoesBack()
	{
		StartMenu();
		Wire w = NewWire("talker");
		Register("chatter", "secret123");
		Boot.ClickOn("btn_chat_n");
		StepUntil(() => Gui.Drawn.Any(d => d.Kind == "TextField") && !Shows(Text("QuickGame")));
		// Both target buttons must end within the screen width; Gui.Describe gives the drawn
		// controls as the failure message.
		Assert.True(Gui.Find(Text("allplayers")).Rect.xMax <= Screen.width && Gui.Find(Text("Room")).Rect.xMax <= Screen.width, Gui.Describe());
		w.Send(Req.USER_CHAT_MSG, p => { p.writeInt32(w.Id); p.writeInt32(0); p.writeUTF8String("hello lobby"); p.writeBool(false); });
		StepUntil(() => Shows("[talker] : hello lobby"));
		Fill("TextField", "hi talker");
		Press(Text("Send"));
		StepUntil(() => Shows("[chatter] : hi talker"));
		// NextFrom waits for the chat sent by this player; the first string read is the sender's
		// name.
		Packet chat = w.NextFrom(Recv.USER_CHAT_MSG, Me.id);
		Assert.Equal("chatter", chat.readUTF8String());
		Boot.ClickOn("btn_back_n");
		// Back leaves the chat bar and returns to the sub menu.
		StepUntil(() => InSubMenu);
	}

	[Fact]
	public void TheAccountAndSecurityPagesShowTheAccountAndChangeNameAndPasswordAndVerifyTheMail()
	{
		string dir = StartMenu();
		Register("secure", "secret123");
		Click(Text("Profile"));
		StepUntil(() => Shows("secure"));
		Boot.ClickOn("btn_back_n");

		Boot.ClickOn("btn_secu_n");
		// The security page's header joins the id, the name and the level in one line.
		StepUntil(() => Shows(string.Format("ID : {0}    {1}    LV.{2}", Me.id, "secure", 1)));
		PressInRow(Text("Nickname"), Text("change"));
		Fill("TextField", "safer");
		Press(Text("ok"));
		StepUntil(() => Shows(Text("namechangedok")));
		ClosePopup();
		Assert.Equal("safer", Me.name);

		PressInRow(Text("Password"), Text("change"));
		Fill("TextField", "secret123", 0);
		Fill("TextField", "newsecret9", 1);
		Press(Text("ok"));
		StepUntil(() => Shows(Text("passchangedok")));
		ClosePopup();
		// The new password must be written to the autosave in the same data directory.
		Assert.Equal("newsecret9", Boot.Autosave(dir).stringValue("userPass"));

		// Another account takes the address first, so this client's request for it must be
		// refused.
		Wire other = NewWire("other");
		other.Send(Req.USER_VERIFY_MAIL, p => { p.writeInt32(other.Id); p.writeString("taken@example.com"); });
		other.Next(Recv.USER_VERIFY_MAIL);
		PressInRow(Text("Email"), Text("verify"));
		Fill("TextField", "taken@example.com");
		Press(Text("ok"));
		StepUntil(() => Shows(Text("EMAIL_INVALID")));
		ClosePopup();
		PressInRow(Text("Email"), Text("verify"));
		Fill("TextField", "safer@example.com");
		Press(Text("ok"));
		StepUntil(() => Shows(Text("EMAIL_SENDING")));
		ClosePopup();
		// Once a valid address is sent, verify is still 0 and the newest outbox message went to
		// that address.
		Assert.Equal((0, "safer@example.com"), (Me.verify, mServer.Outbox.Last().To));
		PressInRow(Text("Email"), Text("verify"));
		// The code is typed one digit at a time on the PIN popup.
		foreach (char digit in LastCode) Press(digit.ToString());
		Press(Text("verify"));
		StepUntil(() => Me.verify == 1 && Shows(Text("verified")));
	}

	[Fact]
	public void AWrongVerificationCodeLeavesTheMailUnverified()
	{
		StartMenu();
		Register("wrongc", "secret123");
		DataMgr.gameServer.verifyMail("wrongc@example.com");
		StepUntil(() => Me.mail.Length > 0);
		// Either value is chosen so that it can never match the mailed code.
		string wrong = LastCode == "000000" ? "111111" : "000000";
		HttpServer.requestHttpsGet("verify", wrong);
		StepUntil(() => Shows(Text("VERIFY_CODE_WRONG")));
		Assert.Equal(0, Me.verify);
	}

	[Fact]
	public void TheMailPageSendsAReport()
	{
		StartMenu();
		Register("mailer", "secret123");
		HttpHandler.lastReportSendTime = DateTime.MinValue;	// one report per 10 minutes, counted in this process
		Boot.ClickOn("btn_mail_n");
		Fill("TextArea", "the map is great");
		System.IO.TextWriter console = Console.Out;
		System.IO.StringWriter printed = new System.IO.StringWriter();
		// Console output is captured so that the report the server prints can be checked after it
		// arrives.
		Console.SetOut(System.IO.TextWriter.Synchronized(printed));	// the server prints the report it gets
		try
		{
			Press(Text("send"));
			// Three seconds pass first, then the wait for the success text.
			Engine.StepSeconds(3);
			StepUntil(() => Shows(Text("sendsuccessfully")));
		}
		finally { Console.SetOut(console); }
		Assert.Contains(mServer.Reports, r => r.Contains("Name : mailer") && r.Contains("the map is great"));
		Assert.Contains("the map is great", printed.ToString());
	}

	[Fact]
	public void AboutsBugReportReachesTheServerOnceOnlineHasSetItsAddress()
	{
		StartMenu();
		HttpHandler.lastReportSendTime = DateTime.MinValue;
		Connect();
		Boot.Click(Text("Cancel"));
		SendAboutReport("a bug report");
		Assert.Contains(mServer.Reports, r => r.Contains("a bug report"));
	}

	[Fact]
	public void AboutsBugReportBeforeOnlineGameReachesTheServerOnTheGamesReportPort()
	{
		mServer = new StandInServer { TcpPort = 0, HttpPort = 0, DataDir = Engine.StreamingAssetsPath };	// reports also on the game's 52009
		mServer.Start();
		StartMenu();
		HttpServer.url = string.Empty;	// as the game starts: no Online Game yet
		HttpHandler.lastReportSendTime = DateTime.MinValue;
		SendAboutReport("an offline report");
		Assert.Contains(mServer.Reports, r => r.Contains("an offline report"));
	}

	// About's Bugs & Suggestions form, filled and sent, until it says it was sent.
	static void SendAboutReport(string text)
	{
		Click(Text("About"));
		Click(Text("BugSuggestions"));
		// Forty backspaces clear the field's prefilled text before the address is typed.
		Fill("TextField", new string('\b', 40) + "me@example.com", 0);
		Fill("TextField", text + " " + new string('x', 90), 1);
		Press(Text("send"));
		Engine.StepSeconds(3);
		StepUntil(() => Shows(Text("sendsuccessfully")));
	}

	// Creates the clan on the clan page (this player verified, level 5).
	void CreateClan(string name)
	{
		OpenAccountTab("Clan");
		Press(Text("Create"));
		// The button labelled with NewClanMoney confirms paying that price.
		Press(mServer.NewClanMoney.ToString());
		Fill("TextField", name);
		Press(Text("ok"));
		// Waits for the clan id, the name on the page and the popup to close.
		StepUntil(() => Me.clan.id > 0 && Shows(name) && !DataMgr.pop.isVisible);
	}

	[Fact]
	public void ClanCreationNeedsAVerifiedMailAndLevelFive()
	{
		StartMenu();
		Register("lowlvl", "secret123");
		OpenAccountTab("Clan");
		Press(Text("Create"));
		// An unverified player is refused first, and OK then moves on to the mail input.
		StepUntil(() => Shows(Text("ACCT_NO_VERIFIED")));
		Boot.Click(Text("OK"));
		StepUntil(() => Shows(Text("inputmail")));
		VerifyMe();
		Press(Text("Create"));
		StepUntil(() => Shows(Text("needplayerlevel5")));
		ClosePopup();
		// The refusals leave no clan and the money untouched at 10000.
		Assert.Equal(0, Me.clan.id);
		Assert.Equal(10000, Me.money);
	}

	[Fact]
	public void TheLeaderCreatesAClanPassesOrDeclinesRequestsAddsViewsPromotesDemotesAndKicksMembers()
	{
		StartMenu();
		mServer.StartLevel = 5;
		Wire asker = NewWire("asker"), denied = NewWire("denied"), added = NewWire("added"), named = NewWire("named");
		Register("leader", "secret123");
		VerifyMe();
		CreateClan("Lions");
		// Founding the clan costs exactly NewClanMoney.
		Assert.Equal(10000 - mServer.NewClanMoney, Me.money);
		foreach (Wire w in new[] { asker, denied })
		{
			w.Send(Req.USER_JOIN_CLAN, p => { p.writeInt32(w.Id); p.writeString("Lions"); });
			// The leader must not be told of the request; the asker's own reply echoes its id.
			Assert.Equal(w.Id, w.Next(Recv.USER_JOIN_CLAN).readInt32());
		}
		Click(Text("Requests"));
		PressInRow("asker", Text("Pass"));
		StepUntil(() => Me.clan.num == 2 && !DataMgr.pop.isVisible);
		PressInRow("denied", Text("Decline"));
		// The requests count as cleared when the list is either null or empty.
		StepUntil(() => Me.clan.requests == null || Me.clan.requests.Length == 0);
		Assert.Equal(asker.Id, asker.Next(Recv.USER_UPDATE_CLAN).readInt32());
		// Only the passed asker gets a clan update, and the declined player gets none.
		Assert.False(denied.Has(Recv.USER_UPDATE_CLAN));

		Click(Text("Members"));
		StepUntil(() => Shows("asker") && Shows(Text("Online")) && !DataMgr.pop.isVisible);
		Press(Text("addclanmember"));
		// The first field takes the member's id and the second its name.
		Fill("TextField", added.Id.ToString(), 0);
		Fill("TextField", "added", 1);
		Press(Text("ok"));
		StepUntil(() => Me.clan.num == 3 && Shows("added"));

		// A local function reads the member list again on every call, so each wait sees the latest
		// rank.
		ClanMember Asker() { return Me.clan.members.First(m => m.id == asker.Id); }
		PressInRow("asker", Text("View"));
		StepUntil(() => Gui.Drawn.Any(d => d.Image == "slot") && !DataMgr.pop.isVisible);
		Press(Text("promotion"));
		StepUntil(() => Asker().memRank == 1 && !DataMgr.pop.isVisible);
		PressInRow("asker", Text("View"));
		StepUntil(() => !DataMgr.pop.isVisible);
		Press(Text("demotion"));
		StepUntil(() => Asker().memRank == 0 && !DataMgr.pop.isVisible);
		PressInRow("asker", Text("View"));
		StepUntil(() => !DataMgr.pop.isVisible);
		Press(Text("kick"));
		Boot.Click(Text("OK"));
		StepUntil(() => Me.clan.num == 2 && !Shows("asker"));
		Packet kicked;
		// Clan updates are read until one whose first value is 0 arrives, which is taken as the
		// kick notice.
		do kicked = asker.NextFrom(Recv.USER_UPDATE_CLAN, asker.Id); while (kicked.readInt32() != 0);
		Click(Text("Flags"));	// the flag editor after a member's view
		Boot.ClickOn("Slider", 0, 0.01f);
		Press(Text("Apply"));

		added.CreateRoom("Lair", "", 5, 8);	// a member in a Boss room: its mode on the member's row
		Click(Text("Requests"));
		Click(Text("Members"));
		// Switching to Requests and back reloads the member list, so the new room's mode and
		// number are drawn.
		StepUntil(() => Shows(Text("mapmode_boss")) && Shows(Text("Room") + 1));

		Press(Text("addclanmember"));
		Fill("TextField", "named", 1);	// a name and no ID
		Press(Text("ok"));
		StepUntil(() => Me.clan.num == 3 && Shows("named") && !DataMgr.pop.isVisible);
	}

	// Two clans' leaders play a clan match on the wire that ends at once in a draw.
	void ClanMatch(Wire a, Wire b)
	{
		// The field values are sent as they stand, and the reply carries the room id as its second
		// integer.
		a.Send(Req.GAME_CREATE_ROOM, p => { p.writeInt32(a.Id); p.writeInt32(0); p.writeUTF8String(""); p.writeUTF8String("ClanWar"); p.writeInt8(8); p.writeInt8(5);
			p.writeInt8(4); p.writeInt8(0); p.writeInt32(0); p.writeString(""); });
		Packet join = a.Next(Recv.USER_MASTER_JOIN_ROOM);
		join.readInt32();
		int room = join.readInt32();
		b.Join(room, "");
		b.Next(Recv.USER_MASTER_JOIN_ROOM);
		// The second leader's room update must reach the first before the clan game starts.
		b.Send(Req.USER_UPDATE_ROOM, p => { p.writeInt32(b.Id); p.writeInt8(room); p.writeInt8(0); p.writeInt32(0); p.writeInt32(b.Id); p.writeInt32(0); p.writeInt32(0); p.writeBool(true); });
		a.Next(Recv.USER_UPDATE_ROOM);
		a.Send(Req.USER_START_CLAN_GAME, p => { p.writeInt32(a.Id); p.writeInt8(0); });
		a.Next(Recv.USER_START_GAME);
		// With zero seconds per minute the round ends as soon as both leaders enter the scene; 60
		// is restored afterwards.
		mServer.SecondsPerMinute = 0f;
		foreach (Wire w in new[] { a, b }) w.Send(Req.USER_ENTER_SCENE, p => p.writeInt32(w.Id));
		a.Next(Recv.USER_ROUND_OVER);
		mServer.SecondsPerMinute = 60f;
	}

	[Fact]
	public void AMemberAsksToJoinFromTheClanListSeesTheHistoryAndQuits()
	{
		StartMenu();
		Wire boss = ClanLeader("bossy", "Wolves"), rival = ClanLeader("rival", "Bears");
		Register("joiner", "secret123");
		OpenAccountTab("Clan");
		Press(Text("Join"));
		Press(Text("clanlist"));
		StepUntil(() => Shows("Wolves") && Shows("Bears"));
		PressInRow("Wolves", Text("Join"));
		StepUntil(() => Shows(Text("joinclanreqsendok")));
		ClosePopup();
		Packet request = boss.Next(Recv.USER_JOIN_CLAN);
		Assert.Equal(Me.id, request.readInt32());
		int clan = request.readInt32();
		boss.Send(Req.USER_PASS_CLAN_REQ, p => { p.writeInt32(boss.Id); p.writeInt32(clan); p.writeInt32(Me.id); p.writeBool(true); });
		StepUntil(() => Me.clan.id == clan && Shows("Wolves") && Shows(Text("Quit")));
		Http(boss, "upgradeclan", "");	// the leader's upgrade, flag and match reach the member's page
		Http(boss, "clanflag", "1234567");
		ClanMatch(boss, rival);
		// The upgrade raises the capacity to 15, with two members, and the flag value and a draw
		// reach the member's page.
		StepUntil(() => Shows("2/15") && Me.clan.flag == 1234567 && Me.clan.draw == 1);

		Click(Text("History"));
		// The history shows the draw and the rival clan's name with its score.
		StepUntil(() => Shows(Text("Draw")) && Shows("Bears\n(0)"));
		Press(Text("Quit"));
		Boot.Click(Text("OK"));
		// After quitting, the page offers Create again.
		StepUntil(() => Me.clan.id == 0 && Shows(Text("Create")));
	}

	[Fact]
	public void TheLeaderEditsAndSavesTheFlagUpgradesAndDisbandsTheClan()
	{
		StartMenu();
		mServer.StartLevel = 5;
		Register("flagger", "secret123");
		VerifyMe();
		CreateClan("Eagles");
		Click(Text("Flags"));
		StepUntil(() => Gui.Drawn.Any(d => d.Kind == "Slider") && !DataMgr.pop.isVisible);
		Boot.ClickOn("Slider", 0, 0.01f);	// the shape's red to 0
		Press(Text("Apply"));
		Press(Text("Save"));
		Press(Text("OK"));
		// Saving sets a nonzero flag and shows an OK popup.
		StepUntil(() => Me.clan.flag != 0 && Shows("OK"));
		ClosePopup();
		// The saved flag is split back into parts, and the shape colour's red must be near 0 while
		// its green stays near 1.
		Utility.flagFromInt64(Me.clan.flag, out int shape, out int sigil, out int style, out Color shapeColor, out Color sigilColor, out Color styleColor);
		Assert.True(shapeColor.r < 0.05f && shapeColor.g > 0.95f, shapeColor.ToString());

		Press(Text("Upgrade"));
		Press(mServer.ClanUpgradeMi.ToString());
		// The upgrade sets the capacity to 15 and takes ClanUpgradeMi from the starting 100 mi.
		StepUntil(() => Me.clan.capacity == 15 && Me.mi == 100 - mServer.ClanUpgradeMi);
		ClosePopup();

		Press(Text("Disband"));
		Boot.Click(Text("OK"));
		// Disbanding clears the clan id and brings the Create button back.
		StepUntil(() => Me.clan.id == 0 && Shows(Text("Create")));
	}
}
