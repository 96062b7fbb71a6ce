/*
 * Turns each JSON reply from the web server into game state. init maps action names to handlers,
 * and handleHttpMessage sends each parsed reply to the handler named by its "action" field. Each
 * handler first checks "error" and reports it to DataMgr.currentUI or a popup. Otherwise it
 * updates DataMgr and notifies the UI with an empty string for success. Startup is a chain: the
 * serverconfig reply queues outdated files, each patch reply requests the next one, then news is
 * fetched if it changed, and finally onServerConfig is called. handleHttpError covers failed
 * requests.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;


public static class HttpHandler
{
	/// <summary>
	/// A handler receives the whole top-level table of one reply.
	/// </summary>
	public delegate void HttpHandlerFunc(System.Collections.Hashtable t);

	/// <summary>
	/// Filled only by init, so replies arriving before init are dropped. "relation" and "relations"
	/// share one handler.
	/// </summary>
	static Dictionary<string, HttpHandlerFunc> mActions = new Dictionary<string, HttpHandlerFunc>();

	/// <summary>
	/// Rebuilt from scratch on every serverlist reply; 10 is only the starting capacity.
	/// </summary>
	public static List<GameSvr>	servers = new List<GameSvr>(10);
	public static string 		news = string.Empty;
	public static string		newsMd5 = string.Empty;
	/// <summary>
	/// The news md5 announced in the server config. News is downloaded only while it differs from
	/// newsMd5, which is updated after a successful news reply.
	/// </summary>
	public static string		newsMd5Server = string.Empty;

	public static long plyTop10LoadTime = 0;
	public static long clanTop10LoadTime = 0;

	/// <summary>
	/// MinValue until the first successful report.
	/// </summary>
	public static DateTime lastReportSendTime = DateTime.MinValue;

	/// <summary>
	/// Keeps the raw failure reason, since the UI is shown a localized generic text instead.
	/// </summary>
	public static string errorMessage = string.Empty;
	
	/// <summary>
	/// Files whose local md5 is missing or outdated. They are requested one at a time, and each
	/// patch reply dequeues the next.
	/// </summary>
	static Queue<string>        mNeedPatchFiles = new Queue<string>(10);
	static System.Collections.Hashtable mServerPatchMd5s = null;
	/// <summary>
	/// Md5s of files already current locally. It is rewritten to patch.txt after each downloaded
	/// file, so files finished before an interruption are kept. The serverconfig handler creates
	/// it, and _http_patch writes into it.
	/// </summary>
	static System.Collections.Hashtable mTempPatchMd5s = null;

	public static void init()
	{
		mActions["patch"] = HttpHandler._http_patch;
		mActions["serverconfig"] = HttpHandler._http_server_config;
		mActions["serverlist"] = HttpHandler._http_server_list;
		mActions["upgradebag"] = HttpHandler._http_upgrade_bag;
		mActions["upgradeclan"] = HttpHandler._http_upgrade_clan;
		mActions["plytop10"] = HttpHandler._http_player_top10;
		mActions["clantop10"] = HttpHandler._http_clan_top10;
		mActions["detail"] = HttpHandler._http_detail;
		mActions["report"] = HttpHandler._http_report;
		mActions["news"] = HttpHandler._http_news;
		mActions["clanflag"] = HttpHandler._http_clan_flag;
		mActions["clanhistory"] = HttpHandler._http_clan_history;
		mActions["bagpass"] = HttpHandler._http_bag_pass;
		mActions["bagunlock"] = HttpHandler._http_bag_unlock;
		mActions["marketlist"] = HttpHandler._http_market_list;
		mActions["marketsale"] = HttpHandler._http_market_sale;
		mActions["marketbuy"] = HttpHandler._http_market_buy;
		mActions["verify"] = HttpHandler._http_verify_email;
		mActions["relation"] = HttpHandler._http_relations;
		mActions["relations"] = HttpHandler._http_relations;
		mActions["clanmems"] = HttpHandler._http_clan_mems;
	}

	public static void handleHttpError(string action, string reason)
	{
		Debug.Log(action + " : " + reason);
		errorMessage = reason;

		// From here reason is the localized "connectionfailed" text, whatever the transport
		// reported.
		reason = DataMgr.localString("connectionfailed");

		if (action.Equals("patch"))
		{
			// A failed patch download is reported like a failed server list.
			DataMgr.currentUI.onServerListChanged(reason);
		}
		else if (action.Equals("serverconfig"))
		{
			DataMgr.currentUI.onServerConfig(reason);
		}
		else if (action.Equals("serverlist"))
		{
			DataMgr.currentUI.onServerListChanged(reason);
		}
		else if (action.Equals("upgradebag"))
		{
			DataMgr.currentUI.onUpgradeBag(reason);
		}
		else if (action.Equals("upgradeclan"))
		{
			DataMgr.currentUI.onUpgradeClan(reason);
		}
		else if (action.Equals("plytop10"))
		{
			DataMgr.currentUI.onGetPlayerTop10(reason);
		}
		else if (action.Equals("clantop10"))
		{
			DataMgr.currentUI.onGetClanTop10(reason);
		}
		else if (action.Equals("clanhistory"))
		{
			DataMgr.currentUI.onGetClanHistory(reason);
		}
		else if (action.Equals("bagpass"))
		{
			DataMgr.currentUI.onBagPassChanged(reason);
		}
		else if (action.Equals("bagunlock"))
		{
			DataMgr.currentUI.onBagUnlocked(reason);
		}
		else if (action.Equals("marketlist"))
		{
			DataMgr.currentUI.onMarketlist(reason);
		}
		else
		{
			// Actions without their own branch, such as detail, report or news, get a generic
			// retry popup.
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString("opfailedtryagain");
		}
	}

	public static void handleHttpMessage(string json)
	{
		Hashtable t = MiniJsonExtensions.hashtableFromJson(json);
		// Replies that are not valid JSON are ignored.
		if (t == null)
		{
			return;
		}

		string action = t.stringValue("action");
		HttpHandlerFunc func;
		// Unknown actions are dropped without any message.
		if (! mActions.TryGetValue(action, out func))
		{
			return;
		}

		func(t);
	}

	static void _http_patch(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onServerListChanged(error);

			return;
		}
		
		// The "patch" field is itself a JSON string that maps file names to file contents.
		foreach (System.Collections.DictionaryEntry de in MiniJsonExtensions.hashtableFromJson(table.stringValue("patch")))
		{
			// Names that are rooted or contain ".." segments are logged and not written.
			if (! isRelativeFileName(de.Key as string))
			{
				Debug.Log("skip patch file : " + de.Key);
				continue;
			}

			DataMgr.writeTextFileOnMobile(de.Key as string, de.Value as string);
			
			// write temp patch file for exit.
			mTempPatchMd5s[de.Key] = mServerPatchMd5s[de.Key];
			DataMgr.writeTextFileOnMobile("patch.txt", MiniJsonExtensions.toJson(mTempPatchMd5s));
		}
		
		// check not complete patch files...
		if (mNeedPatchFiles.Count > 0)
		{
			string fileName = mNeedPatchFiles.Dequeue();
			
			// ui message...
			DataMgr.pop.hintText = string.Format("File[{0}] Downloading...", fileName.Replace(".txt", string.Empty));
			// begin to download the File List data.
			HttpServer.requestHttpsPatchFile(fileName);
		}
		else if (! newsMd5Server.Equals(newsMd5))
		{
			DataMgr.pop.hintText = "News Downloading...";
			// begin to download the news.
			HttpServer.requestHttpsGet("news");
		}
		else
		{
			DataMgr.currentUI.onServerConfig(string.Empty);
		}
	}

	// a file name stays below the data folder: not rooted and without parent segments
	private static bool isRelativeFileName(string name)
	{
		if (string.IsNullOrEmpty(name) || Path.IsPathRooted(name))
		{
			return false;
		}

		// Both separators are split, so "a/../b" and "a\..\b" are rejected. Only an exact ".."
		// segment fails, so a name like "..x" passes.
		foreach (string part in name.Split('/', '\\'))
		{
			if (part == "..")
			{
				return false;
			}
		}

		return true;
	}

	// received server config from handleHttpMessage function
	static void _http_server_config(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onServerConfig(error);
			
			return;
		}

		// console message
		if (table.stringValue("needupdate").ToLower().Equals("true"))
		{
			// ui message...
			DataMgr.pop.hintText = "Configs Downloading...";
			
            string sConfig = table.stringValue("config");

            // Parsed config, its md5 and config.txt are updated together, so they always describe
            // the same text.
            DataMgr.serverConfig = MiniJsonExtensions.hashtableFromJson(sConfig);
            DataMgr.serverConfigMd5 = Utility.md5Encode(sConfig);

            DataMgr.writeTextFileOnMobile("config.txt", sConfig);
		}

        // Read after the optional update, so it comes from whichever config is now current.
        HttpServer.patchUrl = DataMgr.serverConfig.stringValue("patchUrl");

		// Every config reply starts a fresh table of up-to-date files.
		mTempPatchMd5s = new Hashtable();
		string patch = table.stringValue("patch");
		if (! string.IsNullOrEmpty(patch))
		{
			mServerPatchMd5s = MiniJsonExtensions.hashtableFromJson(patch);
			foreach (System.Collections.DictionaryEntry de in mServerPatchMd5s)
			{
				string fileName = de.Key as string;
				string md5 = de.Value as string;
				
				Patch p = DataMgr.patch(fileName);
				// A file is queued when there is no local Patch for it or its md5 differs.
				// Otherwise it is recorded as already current.
				if (p == null || ! p.md5.Equals(md5))
				{
					mNeedPatchFiles.Enqueue(fileName);
				}
				else
				{
					mTempPatchMd5s[fileName] = md5;
				}
			}
		}

		newsMd5Server = table.stringValue("newsMd5");
		plyTop10LoadTime = table.longValue("plyTop10LoadTime");
		clanTop10LoadTime = table.longValue("clanTop10LoadTime");

		// Only the first queued file is requested here; _http_patch requests each of the rest.
		if (mNeedPatchFiles.Count > 0)
		{
			Debug.Log("start patch static data file from server. Total : " + mNeedPatchFiles.Count);

			string fileName = mNeedPatchFiles.Dequeue();

			// ui message...
			DataMgr.pop.hintText = string.Format("File[{0}] Downloading...", fileName.Replace(".txt", string.Empty));
			// begin to download the File List data.
			HttpServer.requestHttpsPatchFile(fileName);
		}
		else if (! newsMd5Server.Equals(newsMd5))
		{
			DataMgr.pop.hintText = "News Downloading...";
			// begin to download the news.
			HttpServer.requestHttpsGet("news");
		}
		else
		{
			DataMgr.currentUI.onServerConfig(string.Empty);
		}
	}

	/// <summary>
	/// UDPPinger calls this once pinging ends. Static data is loaded before the UI hears of the
	/// list.
	/// </summary>
	static void _ping_servers_finished(UDPPinger.UDPPing p)
	{
		Debug.Log("show server list");
		
		// ui message...
		DataMgr.loadStaticData();

		DataMgr.currentUI.onServerListChanged(string.Empty);
	}

	static void _http_server_list(Hashtable table)
	{
		// The list is cleared before the error check, so an error reply leaves it empty.
		servers.Clear();
		
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onServerListChanged(error);

			return;
		}

        Hashtable serverTable = MiniJsonExtensions.hashtableFromJson(table.stringValue("servers"));
        Debug.Log(MiniJsonExtensions.toJson(serverTable));

		int i = 0;
		// Each server's "ip:port" key is collected in list order for the pinger.
		string[] serverKeys = new string[serverTable.Count];
		foreach (Hashtable item in serverTable.Values)
		{
			GameSvr svr = new GameSvr();
			svr.ip = item.stringValue("ip");
			svr.port = item.intValue("port");
			svr.key = string.Format("{0}:{1}", svr.ip, svr.port);
			svr.num = item.intValue("playernumber").ToString();
			svr.name = item.stringValue("name");
			svr.verCode = item.intValue("verCode");
			// The ping shows "N/A" until the pinger fills it in.
			svr.ping = "N/A";
			HttpHandler.servers.Add(svr);

			serverKeys[i++] = svr.key;
		} 

		// With no servers the ping step is skipped, and the code does the same as
		// _ping_servers_finished directly.
		if (HttpHandler.servers.Count > 0)
		{
			UDPPinger.pingInterval = 0.2f;
			UDPPinger.start(serverKeys, _ping_servers_finished, 2.0f);
			Debug.Log("start ping servers");
		}
		else
		{
			// ui message...
			DataMgr.loadStaticData();

			DataMgr.currentUI.onServerListChanged(string.Empty);
		}
	}
	
	static void _http_upgrade_bag(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onUpgradeBag(error);
			
			return;
		}

		// The server sends the new values, and they replace the local ones as they are.
		DataMgr.gameServer.myPlyData.mi = table.intValue("mi");
		DataMgr.gameServer.myPlyData.bagCapacity = table.intValue("bagCapacity");
		
		DataMgr.currentUI.onUpgradeBag(string.Empty);
	}

	static void _http_upgrade_clan(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onUpgradeClan(error);
			
			return;
		}

		DataMgr.gameServer.myPlyData.mi = table.intValue("mi");
		DataMgr.gameServer.myPlyData.clan.capacity = table.intValue("capacity");
		
		DataMgr.currentUI.onUpgradeClan(string.Empty);
	}

	static void _http_player_top10(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onGetPlayerTop10(error);
			
			return;
		}

		HttpHandler.plyTop10LoadTime = table.longValue("plyTop10LoadTime");
		// Player and clan lists share DataMgr.top10, so the whole table is saved back to top10.txt
		// each time.
		DataMgr.top10["plyTop10LoadTime"] = HttpHandler.plyTop10LoadTime;
		DataMgr.top10["plyTop10LoadAt"] = table["plyTop10LoadAt"];
		DataMgr.top10["plyTop10"] = table["plyTop10"];
		DataMgr.writeTextFileOnMobile("top10.txt", MiniJsonExtensions.toJson(DataMgr.top10));

		Debug.Log("Download Player Top10 List Finished.");
		
		DataMgr.currentUI.onGetPlayerTop10(string.Empty);
	}
	
	static void _http_clan_top10(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onGetClanTop10(error);
			
			return;
		}

		HttpHandler.clanTop10LoadTime = table.longValue("clanTop10LoadTime");
		// Only the clan keys are replaced, and the player entries already in the table are written
		// out unchanged.
		DataMgr.top10["clanTop10LoadTime"] = HttpHandler.clanTop10LoadTime;
		DataMgr.top10["clanTop10LoadAt"] = table["clanTop10LoadAt"];
		DataMgr.top10["clanTop10"] = table["clanTop10"];
		DataMgr.writeTextFileOnMobile("top10.txt", MiniJsonExtensions.toJson(DataMgr.top10));
		
		Debug.Log("Download Clan Top10 List Finished.");
		
		DataMgr.currentUI.onGetClanTop10(string.Empty);
	}

	static void _http_detail(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = error;
			return;
		}

		string type = table.stringValue("type");
		// Detail types other than "prop" and "player" are ignored.
		if (type.Equals("prop"))
		{
			DataMgr.pop.hide();
			
			DataMgr.tooltip.show();
			DataMgr.tooltip.text = table.stringValue("detail");
			// Called after the text is set so the rect fits the new text.
			DataMgr.tooltip.calculateRect();
		}
		else if (type.Equals("player"))
		{
			// The "tmpl" field is passed on as the player's uin.
			int uin = table.intValue("tmpl");
			DataMgr.currentUI.onPlayerDetail(uin, table.stringValue("detail"));
		}
	}

	static void _http_report(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			// The error string is used as a localization key.
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}
		
		DataMgr.pop.showOK();
		DataMgr.pop.contentText = DataMgr.localString("sendsuccessfully");
		// Set only on success.
		lastReportSendTime = System.DateTime.Now;
	}

	static void _http_news(Hashtable table)
	{
		// The startup chain is ended first, so the UI goes on even when news fails.
		DataMgr.currentUI.onServerConfig(string.Empty);

		string error = table.stringValue("error");
		if (string.IsNullOrEmpty(error))
		{
			news = table.stringValue("news");
			// The news text is a format string whose {0} gets Rector.fontSize(16).
			news = string.Format(news, Rector.fontSize(16));
			// Matching md5s stop the next config reply from downloading the news again.
			newsMd5 = newsMd5Server;
		}
	}

	static void _http_clan_flag(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}
		
		DataMgr.gameServer.myPlyData.mi = table.intValue("mi");
		DataMgr.gameServer.myPlyData.money = table.intValue("money");
		DataMgr.gameServer.myPlyData.clan.flag = table.longValue("flag");

		DataMgr.currentUI.onApplyClanFlag(string.Empty);

		// The popup is shown after the UI callback, so it appears on top of the refreshed view.
		DataMgr.pop.showOK();
		DataMgr.pop.contentText = "OK";
	}

	static void _http_clan_history(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}
		
		DataMgr.clanHistories = table["history"] as Hashtable;
		
		DataMgr.currentUI.onGetClanHistory(string.Empty);
	}

	static void _http_bag_pass(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}

		DataMgr.gameServer.myPlyData.bagPass = table.boolValue("bagpass");
		// Setting a bag password also leaves the bag locked; clearing it unlocks.
		DataMgr.gameServer.myPlyData.bagLocked = DataMgr.gameServer.myPlyData.bagPass;
		
		DataMgr.currentUI.onBagPassChanged(string.Empty);
	}

	static void _http_bag_unlock(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}

		DataMgr.gameServer.myPlyData.bagLocked = false;
		
		DataMgr.currentUI.onBagUnlocked(string.Empty);
	}

	static void _http_market_list(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}

		DataMgr.marketlist = table["marketlist"] as Hashtable;

		DataMgr.currentUI.onMarketlist(string.Empty);
	}

	static void _http_market_sale(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}

		int sale = table.intValue("sale");
		int unsale = table.intValue("unsale");
		Slot slot = null;
		// The sale and unsale ids are looked up separately, and each slot that exists gets "num"
		// as its saled count.
		if ((slot = DataMgr.slot(sale)) != null)
		{
			slot.saled = table.intValue("num");
		}

		if ((slot = DataMgr.slot(unsale)) != null)
		{
			slot.saled = table.intValue("num");
		}

		DataMgr.marketlist = table["marketlist"] as Hashtable;
		
		DataMgr.currentUI.onMarketlist(string.Empty);
	}

	static void _http_market_buy(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}

		DataMgr.gameServer.myPlyData.money = table.intValue("money");
		DataMgr.gameServer.myPlyData.mi = table.intValue("mi");
		int tmpl = table.intValue("tmpl");
		Slot slot = DataMgr.slot(tmpl);
		// Buying an item with no slot yet appends a new slot, and every field is then overwritten
		// from the reply.
		if (slot == null)
		{
			slot = new Slot();
			DataMgr.gameServer.slots.Add(slot);
		}

		slot.tmpl = tmpl;
		slot.num = table.intValue("num");
		slot.life = table.intValue("life");
		slot.used = table.intValue("used");
		slot.saled = table.intValue("saled");
		// A bought item starts at full life with its timer reset.
		slot.maxLife = slot.life;
		slot.timer = 0;

		DataMgr.marketlist = table["marketlist"] as Hashtable;
		DataMgr.currentUI.onMarketlist(string.Empty);
	}

	static void _http_verify_email(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = DataMgr.localString(error);
			return;
		}

		// Success always means verified, so the flag is set without reading the reply.
		DataMgr.gameServer.myPlyData.verify = 1;
		
		DataMgr.currentUI.onVerifyEmail(string.Empty);
	}

	static void _http_relations(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			// Errors here go to the UI callback instead of a popup.
			DataMgr.currentUI.onRelationChanged(error);
			
			return;
		}

		DataMgr.gameServer.myPlyData.relations = table["relations"] as Hashtable;
		
		DataMgr.currentUI.onRelationChanged(string.Empty);
	}

	static void _http_clan_mems(Hashtable table)
	{
		string error = table.stringValue("error");
		if (! string.IsNullOrEmpty(error))
		{
			DataMgr.currentUI.onClanMembersChanged(error);
			
			return;
		}
		
		// The table replaces the previous member list as a whole.
		DataMgr.gameServer.myPlyData.clanmems = table["clanmems"] as Hashtable;
		DataMgr.currentUI.onClanMembersChanged(string.Empty);
	}
}
