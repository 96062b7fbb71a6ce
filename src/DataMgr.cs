/*
 * Holds the game's global state as statics and runs startup in a fixed order. preConfig creates or
 * finds the persistent GameServer object and its settings, then loads the language strings and the
 * files saved by earlier runs. loadAllData loads fonts, textures and styles. loadStaticData parses
 * every JSON table into typed records by reflection and replaces language keys with their texts,
 * which is why reloadLanguage rebuilds the tables instead of retranslating them. Weapon masks
 * taken at load are compared later by the integrity checks, and the lookup methods answer from the
 * loaded tables, returning null for unknown templates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's shared state: settings, assets, static data tables, localisation and saved files.
///
/// Static data tables are JSON files named below, read from the persistent data folder when the
/// patch download (HttpHandler "patch") has written a copy there, otherwise from dataUrl
/// (StreamingAssets). Each file is one JSON object keyed by the record's id (a prop template,
/// or the map index for maps.txt); each value is an object whose keys are the record class's
/// public field names. A missing "tmpl" is taken from the key. Field values: numbers, strings
/// and booleans as they are; Texture2D/GameObject/AudioClip fields hold a Resources path;
/// PropData fields hold a prop template, PropData[]/int[] fields an array of them.
///   props.txt       PropData   + "default": true (no abandon/sale/unequip), "color": "r,g,b,a" (lacquers)
///                              type: mesh, skin, weapon_cannon, weapon_gun, weapon_awp, lacquer, decal,
///                              card, gem, bullet, grenade, prop, combine, material, vip
///   weapons.txt     Weapon     keyed by the weapon's prop template
///   maps.txt        MapDesc    keyed 0..n-1, the room map index
///   gems.txt        Gem        bullets.txt  Bullet     cards.txt  Card
///   combines.txt    Combine    "target": tmpl, "items": [tmpl, tmpl, tmpl], "nums": [n, n, n]
///   auras.txt       AuraData   + "color": "r,g,b,a" (its energy colour)
///   saleables.txt   Saleable
///   flagshapes.txt  FlagShape  flagstyles.txt  FlagStyle  flagsigils.txt  FlagSigil (listed by tmpl)
///   vipprops.txt    { "tmpl": vipLevel, ... }
/// localName, localDesc, MapDesc.nameLoacted and AuraData.name hold language keys.
///
/// Language files: lang/en.txt, lang/tw.txt, lang/cn.txt, lang/kr.txt (cfg.lanIndex 0-3, the
/// order OptionMenu offers), found like the tables. UTF-8 lines "key=value" split at the first
/// '='; "\n" in a value is a line break; empty lines and lines starting with '#' are skipped.
///
/// Files under Application.persistentDataPath: autosave (settings), config.txt (server config),
/// patch.txt (md5 of each patched file), top10.txt, chatblocks.txt (blocked player ids,
/// comma separated), dns.txt (last resolved main host) and the patched tables.
/// </summary>
public static class DataMgr
{
	/// <summary>
	/// Indexed by cfg.lanIndex; the positions must match the indices
	/// ConfigParser.setDefaultLanIndex picks.
	/// </summary>
	static readonly string[] sLanNames = { "en", "tw", "cn", "kr" };
	// props() slot of each prop type, matched by prefix: 0-4 the tank, 5-9 the equipped items.
	static readonly string[] sSlotTypes = { "mesh", "skin", "weapon", "lacquer", "decal", "card", "gem", "bullet", "grenade", "prop" };
	// Tuning values the server config may override (initStaticValues).
	static readonly string[] sServerTunables = { "ghostTime", "respawnTime", "invincibleTime", "idleMaxTime", "rejoinPendTime",
		"syncMoveInter", "secondToDayFactor", "maxRankLevel", "warningPing", "worstPing" };

	/// <summary>
	/// Maps each language key to its text. reloadLanguage replaces the whole dictionary, so readers
	/// never see a half-loaded language.
	/// </summary>
	static Dictionary<string, string> mStrings = new Dictionary<string, string>();
	/// <summary>
	/// Sorted by template, so Values enumerate in ascending id; the map list and the flag lists
	/// depend on that order.
	/// </summary>
	static SortedDictionary<int, PropData> mProps = new SortedDictionary<int, PropData>();
	static SortedDictionary<int, Weapon> mWeapons = new SortedDictionary<int, Weapon>();
	static SortedDictionary<int, Gem> mGems = new SortedDictionary<int, Gem>();
	static SortedDictionary<int, Card> mCards = new SortedDictionary<int, Card>();
	static SortedDictionary<int, Bullet> mBullets = new SortedDictionary<int, Bullet>();
	static SortedDictionary<int, Combine> mCombines = new SortedDictionary<int, Combine>();
	static SortedDictionary<int, AuraData> mAuras = new SortedDictionary<int, AuraData>();
	static List<MapDesc> mMaps = new List<MapDesc>();
	static HashSet<int> mDefaultProps = new HashSet<int>();
	static Dictionary<int, Color> mLacquerColors = new Dictionary<int, Color>();
	static Dictionary<int, Color> mEnergyColors = new Dictionary<int, Color>();
	/// <summary>
	/// Null until preConfig runs loadSavedFiles, so the chat-block methods need preConfig first.
	/// </summary>
	static List<int> mChatBlocks;
	/// <summary>
	/// Set after the first successful loadStaticData; from then on reloadLanguage rebuilds the
	/// tables in the new language.
	/// </summary>
	static bool mStaticLoaded;
	/// <summary>
	/// Makes onDataBroken act only once per session; preConfig clears it.
	/// </summary>
	static bool mDataBroken;

	#region settings copied by DataCenter

	public static string mainHostIP = string.Empty;
	public static int intMaskValue1;
	public static int intMaskValue2;
	public static int intMaskValue3;
	public static float floatMaskValue1;
	public static float floatMaskValue2;
	public static float floatMaskValue3;
	public static int verCode;
	public static string versionBundle = string.Empty;
	public static string compatibleVersions = string.Empty;
	public static float grenadeCDTime;
	public static float baseGravity;
	public static string googleKey = string.Empty;
	public static string encryptKey = string.Empty;
	public static string httpCrpKey = string.Empty;
	public static byte[] encryptBytes;

	#endregion

	#region tuning

	/// <summary>
	/// The names listed in sServerTunables must stay public static fields with exactly those names.
	/// initStaticValues finds them with GetField, which would return null for a renamed field.
	/// </summary>
	public static float ghostTime = 8f;
	public static float respawnTime = 10f;
	public static float invincibleTime = 4f;
	public static double idleMaxTime = 120000;
	public static double rejoinPendTime = 30000;
	public static float syncMoveInter = 100f;
	/// <summary>
	/// Multiplying a time in seconds by this gives days, since a day has 86400 seconds.
	/// </summary>
	public static float secondToDayFactor = 1f / 86400f;
	public static int maxInt = int.MaxValue;
	public static int maxRankLevel = 30;
	public static float warningPing = 300f;
	public static float worstPing = 500f;
	public static float notificationTextAlpha = 1f;
	public static float sensitivity = 1f;
	public static float graphicRank = 1f;
	public static Vector2 healthbarSize;
	public static Rect screenRect;
	public static Vector2 screenCenter;
	/// <summary>
	/// A character class that matches any character other than letters, digits, '_', '@', '.' and
	/// '-'.
	/// </summary>
	public static string regularPass = "[^A-Za-z0-9_@.\\-]";

	public static Room.Mode[] roomValidModes = { Room.Mode.team, Room.Mode.personal, Room.Mode.bets, Room.Mode.clan, Room.Mode.boss };
	public static Room.SubMode[] roomValidSubModes = { Room.SubMode.kills, Room.SubMode.resource, Room.SubMode.survival, Room.SubMode.flag };
	public static int[] roomValidPlys = { 4, 6, 8, 10, 12, 16 };
	public static int[] roomValidTimes = { 5, 8, 10, 12, 15, 20 };

	#endregion

	#region runtime objects

	public static GameServer gameServer;
	public static ConfigParser cfg;
	public static UIBase currentUI;
	public static PopFrame pop;
	public static ToolTip tooltip;
	public static Player mainPlayer;
	public static List<Player> players = new List<Player>();
	public static CacheRoomData cacheRoomData = new CacheRoomData();
	public static AudioSource btnClickedSound;
	public static bool loginFromGameCenter;
	public static Hashtable serverConfig;
	public static string serverConfigMd5 = string.Empty;
	public static Hashtable marketlist;
	public static Hashtable clanHistories;
	public static Hashtable top10;
	public static string lanName = "en";
	public static int loadingTextNum;

	public static Dictionary<int, Saleable> Saleables = new Dictionary<int, Saleable>();
	public static Dictionary<int, int> VIPProps = new Dictionary<int, int>();
	public static List<FlagShape> FlagShapes = new List<FlagShape>();
	public static List<FlagStyle> FlagStyles = new List<FlagStyle>();
	public static List<FlagSigil> FlagSigils = new List<FlagSigil>();

	#endregion

	#region assets

	public static Color darkGray = new Color(0.25f, 0.25f, 0.25f, 1f);
	public static Color darkGrayAlpha = new Color(0.2f, 0.2f, 0.2f, 0.8f);
	public static Color halfDark = new Color(0f, 0f, 0f, 0.5f);
	public static Color halfWhite = new Color(1f, 1f, 1f, 0.5f);
	public static Color halfWhiteSolid = new Color(0.5f, 0.5f, 0.5f, 1f);
	public static Color selfBlue = new Color(0.3f, 0.6f, 1f, 1f);

	public static GUIStyle labelStyle;
	public static GUIStyle boxStyle;
	public static GUIStyle btnStyle;
	public static GUIStyle smallbtnStyle;
	public static GUIStyle btnBackStyle;
	public static GUIStyle btnCloseStyle;
	public static GUIStyle btnStartStyle;
	public static GUIStyle btnTwitterStyle;
	public static GUIStyle colSliderBarStyle;
	public static GUIStyle colSliderBtnStyle;

	public static Font sysFont;
	public static Font enFont;
	public static Font cnFont;

	public static Shader bossShader;
	public static Shader charMainShader;
	public static Shader flag3DShader;
	public static Shader flag3DShaderSimple;
	public static Shader invincibleShader;

	public static Texture2D blackBack;
	public static Texture2D chatIcon;
	public static Texture2D clanFlagTex;
	public static Texture2D flagIcon;
	public static Texture2D gmIcon;
	public static Texture2D headshotTex;
	public static Texture2D loadingTex;
	public static Texture2D logoTex;
	public static Texture2D miIcon;
	public static Texture2D moneyIcon;
	public static Texture2D pingIcon;
	public static Texture2D radarTex;
	public static Texture2D scrollbarback;
	public static Texture2D scrollbarfront;
	public static Texture2D slotTex;
	public static Texture2D tooltipBack;
	public static Texture2D vip1Icon;
	public static Texture2D vip2Icon;
	public static Texture2D vip3Icon;

	#endregion

	/// <summary>The client version sent at login and register, from verCode (10605 is "1.6.5").</summary>
	public static string version
	{
		get { return Utility.verString(verCode); }
	}

	/// <summary>URL of StreamingAssets with a trailing '/', usable with WWW on every platform.</summary>
	public static string dataUrl
	{
		get
		{
			string path = Application.streamingAssetsPath;
			return (path.Contains("://") ? path : new Uri(Path.GetFullPath(path)).AbsoluteUri) + "/";
		}
	}

	public static string randomRoomName
	{
		// Range with int bounds excludes the maximum, so the suffix is always three digits, 100 to
		// 999.
		get { return localString("Room") + UnityEngine.Random.Range(100, 1000); }
	}

	public static int mapCount
	{
		get { return mMaps.Count; }
	}

	#region life cycle

	/// <summary>
	/// Runs at the start of the main menu, before any UI object exists. The first time it creates
	/// the persistent "GameServer" object from the "GameServer" prefab (its inspector values point
	/// the game at its servers) with the settings (ConfigParser), reads them, the language and the
	/// files saved by earlier runs.
	/// </summary>
	public static void preConfig()
	{
		// This runs even when gameServer already exists, so every return to the main menu
		// refreshes the screen metrics.
		initScreen();

		if (gameServer != null)
		{
			return;
		}

		// An object already in the scene is reused. Otherwise the prefab (or an empty object) is
		// named "GameServer" so later Find calls locate it.
		GameObject go = GameObject.Find("GameServer");
		if (go == null)
		{
			GameObject prefab = Resources.Load("GameServer") as GameObject;
			go = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject();
			go.name = "GameServer";
		}

		gameServer = go.GetComponent<GameServer>();
		if (gameServer == null)
		{
			gameServer = go.AddComponent<GameServer>();
			// A component added here has no prefab values, so it gets the loopback address.
			gameServer.ip = "127.0.0.1";
		}

		cfg = go.GetComponent<ConfigParser>();
		if (cfg == null)
		{
			cfg = go.AddComponent<ConfigParser>();
		}
		// read must come before reloadLanguage, which picks the language from cfg.lanIndex.
		cfg.read();
		sensitivity = cfg.sensitivity;
		graphicRank = cfg.graphicRank;

		reloadLanguage();
		HttpHandler.init();
		loadSavedFiles();
		// Cleared so that a new session after onDataBroken can detect and react again.
		mDataBroken = false;
	}

	/// <summary>
	/// Loads fonts, shaders, textures and styles, and builds the shared popup and tooltip (their
	/// constructors read the fonts and textures).
	/// </summary>
	public static void loadAllData()
	{
		sysFont = Resources.Load("fonts/sysfont") as Font;
		enFont = Resources.Load("fonts/enfont") as Font;
		cnFont = Resources.Load("fonts/cnfont") as Font;

		charMainShader = Resources.Load("shaders/charmain", typeof(Shader)) as Shader;
		bossShader = Resources.Load("shaders/boss", typeof(Shader)) as Shader;
		invincibleShader = Resources.Load("shaders/invincible", typeof(Shader)) as Shader;
		flag3DShader = Resources.Load("shaders/flag3d", typeof(Shader)) as Shader;
		flag3DShaderSimple = Resources.Load("shaders/flag3dsimple", typeof(Shader)) as Shader;

		blackBack = uiTexture("blackback");
		chatIcon = uiTexture("chat_icon");
		flagIcon = uiTexture("flag_icon");
		gmIcon = uiTexture("gm_icon");
		headshotTex = uiTexture("headshot");
		loadingTex = uiTexture("loading");
		logoTex = uiTexture("logo");
		miIcon = uiTexture("mi_icon");
		moneyIcon = uiTexture("money_icon");
		pingIcon = uiTexture("ping_icon");
		radarTex = uiTexture("radar");
		scrollbarback = uiTexture("scrollbar_back");
		scrollbarfront = uiTexture("scrollbar_front");
		slotTex = uiTexture("slot");
		tooltipBack = uiTexture("tooltip_back");
		vip1Icon = uiTexture("vip1");
		vip2Icon = uiTexture("vip2");
		vip3Icon = uiTexture("vip3");

		// The clan flag is composited into this canvas: as wide as the flag shapes and square.
		Texture2D shape = Resources.Load("flags2/flag_shape_1") as Texture2D;
		clanFlagTex = new Texture2D(shape.width, shape.width);

		// Styles come after the fonts because buttonStyle and resetLabelStyle assign sysFont. The
		// popup and tooltip come last because their constructors read both.
		initStyles();

		pop = new PopFrame();
		tooltip = new ToolTip(ToolTip.Type.tooltip);
	}

	/// <summary>
	/// Loads every static data table; false, with the previous tables kept, when one of the files
	/// is missing or is not a JSON object.
	/// </summary>
	public static bool loadStaticData()
	{
		string[] names = { "props.txt", "weapons.txt", "maps.txt", "gems.txt", "cards.txt", "bullets.txt", "combines.txt",
			"auras.txt", "saleables.txt", "flagshapes.txt", "flagstyles.txt", "flagsigils.txt", "vipprops.txt" };
		Dictionary<string, Hashtable> files = new Dictionary<string, Hashtable>();
		// Every file is parsed before any table is replaced, so one bad file leaves all the old
		// tables in place. Each file comes independently from its patched copy or the shipped one.
		foreach (string name in names)
		{
			Hashtable table = readDataText(name).hashtableFromJson();
			if (table == null)
			{
				Debug.Log("static data not found : " + name);
				return false;
			}
			files[name] = table;
		}

		// Props must be loaded first: fieldValue resolves PropData fields of later tables, such as
		// Combine.target, through prop(), which reads mProps.
		mProps = loadTable<PropData>(files["props.txt"]);
		mDefaultProps = new HashSet<int>();
		mLacquerColors = new Dictionary<int, Color>();
		foreach (DictionaryEntry de in files["props.txt"])
		{
			Hashtable row = de.Value as Hashtable;
			// Keys are JSON object keys, so they arrive as strings; a non-numeric key throws
			// instead of making the method return false.
			int tmpl = int.Parse((string)de.Key);
			if (row.boolValue("default"))
			{
				mDefaultProps.Add(tmpl);
			}
			if (row.ContainsKey("color"))
			{
				mLacquerColors[tmpl] = Utility.strToColor(row.stringValue("color"));
			}
		}
		foreach (PropData p in mProps.Values)
		{
			// localName and localDesc arrive as language keys from the file and are replaced by
			// their texts. A key with no text stays as it is.
			p.localName = localString(p.localName);
			p.localDesc = localString(p.localDesc);
		}

		mWeapons = loadTable<Weapon>(files["weapons.txt"]);
		foreach (Weapon w in mWeapons.Values)
		{
			// The mask computed from freshly loaded values is the reference that checkWeaponDatas
			// and checkInGameCoreData compare against.
			w.mask = weaponMask(w);
		}

		// Sorted values make list index equal the key only while keys run 0..n-1 without gaps.
		// With keys 0, 1 and 3, map(2) would return the record keyed 3.
		mMaps = new List<MapDesc>(loadTable<MapDesc>(files["maps.txt"]).Values);
		foreach (MapDesc m in mMaps)
		{
			m.nameLoacted = localString(m.nameLoacted);
		}

		mGems = loadTable<Gem>(files["gems.txt"]);
		mCards = loadTable<Card>(files["cards.txt"]);
		mBullets = loadTable<Bullet>(files["bullets.txt"]);
		mCombines = loadTable<Combine>(files["combines.txt"]);

		mAuras = loadTable<AuraData>(files["auras.txt"]);
		mEnergyColors = new Dictionary<int, Color>();
		foreach (DictionaryEntry de in files["auras.txt"])
		{
			Hashtable row = de.Value as Hashtable;
			if (row.ContainsKey("color"))
			{
				mEnergyColors[int.Parse((string)de.Key)] = Utility.strToColor(row.stringValue("color"));
			}
		}
		foreach (AuraData a in mAuras.Values)
		{
			a.name = localString(a.name);
		}

		Saleables = new Dictionary<int, Saleable>(loadTable<Saleable>(files["saleables.txt"]));
		// Like maps, the flag lists are in ascending tmpl order, because they come from sorted
		// values.
		FlagShapes = new List<FlagShape>(loadTable<FlagShape>(files["flagshapes.txt"]).Values);
		FlagStyles = new List<FlagStyle>(loadTable<FlagStyle>(files["flagstyles.txt"]).Values);
		FlagSigils = new List<FlagSigil>(loadTable<FlagSigil>(files["flagsigils.txt"]).Values);

		VIPProps = new Dictionary<int, int>();
		foreach (DictionaryEntry de in files["vipprops.txt"])
		{
			// Convert.ToInt32 accepts whatever numeric type the JSON reader produced for the VIP
			// level.
			VIPProps[int.Parse((string)de.Key)] = Convert.ToInt32(de.Value, CultureInfo.InvariantCulture);
		}

		mStaticLoaded = true;
		return true;
	}

	/// <summary>Applies the tuning values the server config carries (keys named as the fields).</summary>
	public static void initStaticValues()
	{
		// Needs serverConfig, which loadSavedFiles always sets to a table. Only keys present in
		// the config are applied. ChangeType turns a JSON number into the field's float, double or
		// int type.
		foreach (string name in sServerTunables)
		{
			if (serverConfig.ContainsKey(name))
			{
				FieldInfo f = typeof(DataMgr).GetField(name);
				f.SetValue(null, Convert.ChangeType(serverConfig[name], f.FieldType, CultureInfo.InvariantCulture));
			}
		}
	}

	/// <summary>Loads the strings of cfg.lanIndex; loaded tables are reloaded for their texts.</summary>
	public static void reloadLanguage()
	{
		// Any index outside 0-3, such as the initial -1, falls back to 0.
		int index = cfg.lanIndex >= 0 && cfg.lanIndex < sLanNames.Length ? cfg.lanIndex : 0;
		lanName = sLanNames[index];

		Dictionary<string, string> strings = new Dictionary<string, string>();
		string text = readDataText("lang/" + lanName + ".txt");
		if (text != null)
		{
			foreach (string raw in text.Split('\n'))
			{
				// Trimming '\r' lets files with CRLF line endings parse the same way.
				string line = raw.TrimEnd('\r');
				int eq = line.IndexOf('=');
				// eq <= 0 also catches empty lines and lines with no '=' or an empty key, so
				// line[0] is never read on an empty string.
				if (eq <= 0 || line[0] == '#')
				{
					continue;
				}
				// The split is at the first '=', so values may contain '='. The line "A=b=c\nd"
				// gives key A and the value "b=c", a line break, then "d". A repeated key keeps
				// its last value.
				strings[line.Substring(0, eq)] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
		}
		mStrings = strings;

		loadingTextNum = 0;
		// Counts LoadingText0, LoadingText1 and so on until the first missing number. Keys 0, 1
		// and 3 give 2.
		while (mStrings.ContainsKey("LoadingText" + loadingTextNum))
		{
			++loadingTextNum;
		}

		// The call from preConfig comes before any tables are loaded, so only later language
		// changes rebuild them.
		if (mStaticLoaded)
		{
			loadStaticData();
		}
	}

	public static void onResolutionChanged()
	{
		initScreen();
		// Styles are rebuilt rather than adjusted, so any change a caller made to labelStyle is
		// lost.
		initStyles();
		// The first scene's ReloadScene calls this before the main menu has built them.
		if (pop != null)
		{
			pop.onResolutionChanged();
			tooltip.onResolutionChanged();
		}
	}

	/// <summary>Applies the saved graphic rank as the quality level and keeps the level it got.</summary>
	public static void onGraphicLevelChanged()
	{
		// Uses the same rank-to-level mapping as ConfigParser, then stores the snapped rank both
		// in cfg and in autosave.
		QualitySettings.SetQualityLevel((int)(5f * cfg.graphicRank), true);
		cfg.graphicRank = QualitySettings.GetQualityLevel() * 0.2f;
		graphicRank = cfg.graphicRank;
		cfg.write();
	}

	// The server config, top 10 lists, chat blocks and main host address saved by earlier runs.
	static void loadSavedFiles()
	{
		string config = readTextFileOnMobile("config.txt");
		serverConfig = config.hashtableFromJson();
		// The md5 is taken only when the saved config parses; otherwise it stays empty.
		serverConfigMd5 = serverConfig != null ? Utility.md5Encode(config) : string.Empty;
		if (serverConfig == null)
		{
			serverConfig = new Hashtable();
		}

		top10 = readTextFileOnMobile("top10.txt").hashtableFromJson();
		if (top10 == null)
		{
			top10 = new Hashtable();
		}
		// The load times are compared with longs, whatever number type the JSON reader gives back.
		foreach (string key in new string[] { "plyTop10LoadTime", "clanTop10LoadTime" })
		{
			if (top10.ContainsKey(key))
			{
				top10[key] = top10.longValue(key);
			}
		}

		mChatBlocks = new List<int>();
		string blocks = readTextFileOnMobile("chatblocks.txt");
		if (!string.IsNullOrEmpty(blocks))
		{
			foreach (string id in blocks.Split(','))
			{
				// saveChatBlocks writes ids in the "12,34" form parsed here; a malformed entry
				// makes int.Parse throw.
				mChatBlocks.Add(int.Parse(id));
			}
		}

		string dns = readTextFileOnMobile("dns.txt");
		if (!string.IsNullOrEmpty(dns))
		{
			// With no saved dns.txt, mainHostIP keeps its previous value.
			mainHostIP = dns;
		}
	}

	static void initScreen()
	{
		screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
		screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		healthbarSize = new Vector2(64f * Rector.xscale, 8f * Rector.yscale);
	}

	static void initStyles()
	{
		labelStyle = new GUIStyle();
		resetLabelStyle();

		boxStyle = buttonStyle("box", null, 24);
		btnStyle = buttonStyle("btn_nor", "btn_hov", 28);
		smallbtnStyle = buttonStyle("smallbtn_nor", "smallbtn_hov", 20);
		btnBackStyle = buttonStyle("btn_back_n", "btn_back_h", 20);
		btnCloseStyle = buttonStyle("btn_close_n", "btn_close_h", 20);
		btnStartStyle = buttonStyle("btn_start_n", "btn_start_h", 32);
		btnTwitterStyle = buttonStyle("btn_twitter_n", "btn_twitter_h", 20);
		colSliderBarStyle = buttonStyle("slider_bar", null, 20);
		colSliderBtnStyle = buttonStyle("slider_thumb_n", "slider_thumb_h", 20);
	}

	static GUIStyle buttonStyle(string normal, string hover, int fontSize)
	{
		GUIStyle style = new GUIStyle();
		style.normal.background = uiTexture(normal);
		style.normal.textColor = Color.white;
		// Styles built with a null hover, the box and slider bar, keep the same look under the
		// mouse.
		if (hover != null)
		{
			style.hover.background = uiTexture(hover);
			style.hover.textColor = Color.white;
		}
		// An 8-pixel border on each side keeps the texture corners unstretched when the style is
		// scaled to any rect.
		style.border = new RectOffset(8, 8, 8, 8);
		style.alignment = TextAnchor.MiddleCenter;
		style.font = sysFont;
		style.fontSize = Rector.fontSize(fontSize);
		return style;
	}

	/// <summary>labelStyle is shared and changed by its users; this puts its defaults back.</summary>
	public static void resetLabelStyle()
	{
		labelStyle.font = sysFont;
		labelStyle.fontSize = Rector.fontSize(20);
		labelStyle.alignment = TextAnchor.MiddleLeft;
		labelStyle.normal.textColor = Color.white;
		labelStyle.normal.background = null;
		labelStyle.border = new RectOffset(0, 0, 0, 0);
		labelStyle.wordWrap = false;
	}

	#endregion

	#region integrity

	/// <summary>
	/// Ends the game on a broken client: the network is dropped and the "FirstMenu" scene shows
	/// the illegal client message.
	/// </summary>
	public static void onDataBroken()
	{
		if (mDataBroken)
		{
			return;
		}
		// Set before the disconnect and scene load so that checks reached during them return at
		// once.
		mDataBroken = true;
		Debug.LogWarning("Client data broken.");
		if (gameServer != null)
		{
			gameServer.disconnect();
		}
		SceneManager.LoadScene("FirstMenu");
	}

	/// <summary>False, after onDataBroken, when a weapon's values no longer match the mask taken at load.</summary>
	public static bool checkWeaponDatas()
	{
		foreach (Weapon w in mWeapons.Values)
		{
			// The mask is recomputed on every call, so the cost grows with the number of weapons.
			if (!w.mask.Equals(weaponMask(w)))
			{
				onDataBroken();
				return false;
			}
		}
		return true;
	}

	/// <summary>Checks the main player's weapon and its masked template speed while a match runs.</summary>
	public static void checkInGameCoreData()
	{
		// mainPlayer must be set. Without a fire controller (fc) the weapon check is skipped.
		Weapon w = mainPlayer.fc != null ? mainPlayer.fc.currWeapon : null;
		if (w != null && !w.mask.Equals(weaponMask(w)))
		{
			onDataBroken();
			return;
		}
		// Reading speed checks it against its masked copy.
		if (mainPlayer.gd != null)
		{
			float speed = mainPlayer.gd.template.speed;
		}
	}

	/// <summary>
	/// On Android the installed package must come from a store (side-loaded, repackaged clients
	/// have no installer). The manifest only exists on Android; elsewhere there is nothing to check.
	/// </summary>
	public static void checkAndroidManifest()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return;
		}
		// Reads the package and installer names from the current activity through Unity's Java
		// bridge.
		AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		string package = activity.Call<string>("getPackageName");
		string installer = activity.Call<AndroidJavaObject>("getPackageManager").Call<string>("getInstallerPackageName", package);
		if (string.IsNullOrEmpty(installer))
		{
			onDataBroken();
		}
	}

	static string weaponMask(Weapon w)
	{
		return Utility.md5Encode(w.maskString);
	}

	#endregion

	#region localisation and files

	/// <summary>The text of key in the current language, or the key itself when it has none.</summary>
	public static string localString(string key)
	{
		string text;
		// A null key returns null rather than throwing.
		if (key != null && mStrings.TryGetValue(key, out text))
		{
			return text;
		}
		return key;
	}

	/// <summary>The text saved under name, or null when there is none.</summary>
	public static string readTextFileOnMobile(string name)
	{
		string path = Path.Combine(Application.persistentDataPath, name);
		// Null for a missing file is what readDataText, loadSavedFiles and patch test for.
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public static void writeTextFileOnMobile(string name, string text)
	{
		string path = Path.Combine(Application.persistentDataPath, name);
		// CreateDirectory makes names with subfolders, such as "lang/en.txt", writable; it does
		// nothing when the folder exists.
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
	}

	public static void deleteTextFileOnMobile(string name)
	{
		string path = Path.Combine(Application.persistentDataPath, name);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public static void saveDNS(string ip)
	{
		mainHostIP = ip;
		// Saved so the next preConfig restores it through loadSavedFiles.
		writeTextFileOnMobile("dns.txt", ip);
	}

	/// <summary>The md5 recorded in patch.txt for a downloaded file, or null when it was never patched.</summary>
	public static Patch patch(string fileName)
	{
		// patch.txt is read and parsed again on every call.
		Hashtable md5s = readTextFileOnMobile("patch.txt").hashtableFromJson();
		if (md5s == null || !md5s.ContainsKey(fileName))
		{
			return null;
		}
		Patch p = new Patch();
		p.key = fileName;
		p.md5 = md5s.stringValue(fileName);
		return p;
	}

	// A data file: the patched copy if there is one, else the shipped one at dataUrl; null if neither.
	static string readDataText(string name)
	{
		// A patched copy always wins over the shipped file.
		string text = readTextFileOnMobile(name);
		if (text != null)
		{
			return text;
		}
		// The loop waits until the request finishes so the text can be returned directly. Any
		// request error, including a missing file, yields null.
		WWW www = new WWW(dataUrl + name);
		while (!www.isDone)
		{
		}
		return string.IsNullOrEmpty(www.error) ? www.text : null;
	}

	static SortedDictionary<int, T> loadTable<T>(Hashtable table) where T : new()
	{
		SortedDictionary<int, T> records = new SortedDictionary<int, T>();
		foreach (DictionaryEntry de in table)
		{
			// The JSON key becomes the record's dictionary key.
			int key = int.Parse((string)de.Key);
			Hashtable row = de.Value as Hashtable;
			T record = new T();
			// Only public instance fields are filled. A field missing from the row or null there
			// keeps its initializer, except an int tmpl.
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (row.ContainsKey(f.Name) && row[f.Name] != null)
				{
					f.SetValue(record, fieldValue(f.FieldType, row[f.Name]));
				}
				else if (f.Name == "tmpl" && f.FieldType == typeof(int))
				{
					// A props.txt row keyed "1001" with no "tmpl" gets tmpl 1001. No other field,
					// such as AuraData.id, is filled from the key.
					f.SetValue(record, key);
				}
			}
			records[key] = record;
		}
		return records;
	}

	static object fieldValue(Type type, object value)
	{
		if (type == typeof(PropData))
		{
			// A template missing from mProps gives null.
			return prop(Convert.ToInt32(value, CultureInfo.InvariantCulture));
		}
		if (type == typeof(int[]) || type == typeof(PropData[]))
		{
			// Both arrays are built from the JSON list; only the one matching the field type is
			// returned.
			IList list = (IList)value;
			int[] ids = new int[list.Count];
			PropData[] ps = new PropData[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				ids[i] = Convert.ToInt32(list[i], CultureInfo.InvariantCulture);
				ps[i] = prop(ids[i]);
			}
			return type == typeof(int[]) ? (object)ids : ps;
		}
		if (typeof(UnityEngine.Object).IsAssignableFrom(type))
		{
			string path = (string)value;
			// An empty path leaves the asset null instead of calling Resources.Load.
			return string.IsNullOrEmpty(path) ? null : Resources.Load(path, type);
		}
		// Everything else, numbers, strings and booleans, is converted to the field's type with
		// invariant culture.
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	#endregion

	#region look-ups

	public static PropData prop(int tmpl)
	{
		return find(mProps, tmpl);
	}

	/// <summary>The PropData of the main player's ten template slots, null where a slot is empty.</summary>
	public static PropData[] propDatas()
	{
		int[] ids = gameServer.myPlyData.tmpl.props;
		PropData[] ps = new PropData[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			// A zero or unknown template gives a null entry, because prop returns null for it.
			ps[i] = prop(ids[i]);
		}
		return ps;
	}

	/// <summary>
	/// The ten template slots filled from the equipped props (gameServer.usedProps), each in the
	/// slot of its type: mesh, skin, weapon, lacquer, decal, card, gem, bullet, grenade, prop.
	/// </summary>
	public static int[] props()
	{
		// Ten slots, 0 when empty. Types match by prefix, so "weapon_cannon" fills slot 2. The
		// first prop of a type wins. Types with no listed prefix, such as "combine", "material"
		// and "vip", are skipped.
		int[] slots = new int[sSlotTypes.Length];
		foreach (int tmpl in gameServer.usedProps)
		{
			PropData p = prop(tmpl);
			if (p == null)
			{
				continue;
			}
			for (int i = 0; i < sSlotTypes.Length; i++)
			{
				if (p.type.StartsWith(sSlotTypes[i]) && slots[i] == 0)
				{
					slots[i] = tmpl;
					break;
				}
			}
		}
		return slots;
	}

	public static bool isDefaultProp(int tmpl)
	{
		return mDefaultProps.Contains(tmpl);
	}

	static T find<T>(SortedDictionary<int, T> table, int tmpl)
	{
		T v;
		// TryGetValue leaves default(T), null for these record classes, when the template is
		// absent.
		table.TryGetValue(tmpl, out v);
		return v;
	}

	public static Weapon weapon(int tmpl)
	{
		return find(mWeapons, tmpl);
	}

	public static Bullet bullet(int tmpl)
	{
		return find(mBullets, tmpl);
	}

	public static Card card(int tmpl)
	{
		return find(mCards, tmpl);
	}

	public static Gem gem(int tmpl)
	{
		return find(mGems, tmpl);
	}

	public static Combine combine(int tmpl)
	{
		return find(mCombines, tmpl);
	}

	/// <summary>True when the recipe prop tmpl has a recipe with a product.</summary>
	public static bool isCombineable(int tmpl, out Combine combine)
	{
		combine = DataMgr.combine(tmpl);
		// target is null when the row names no target or names a template missing from props.txt.
		return combine != null && combine.target != null;
	}

	public static AuraData aura(int tmpl)
	{
		return find(mAuras, tmpl);
	}

	/// <summary>The player's bag slot holding tmpl, or null.</summary>
	public static Slot slot(int tmpl)
	{
		return Utility.findSlot(tmpl);
	}

	public static MapDesc map(int index)
	{
		// Throws for an index outside 0..mapCount-1.
		return mMaps[index];
	}

	public static Color lacquerColor(int tmpl)
	{
		Color c;
		// Props without a "color" entry in props.txt get white.
		return mLacquerColors.TryGetValue(tmpl, out c) ? c : Color.white;
	}

	public static Color energyColor(int tmpl)
	{
		Color c;
		return mEnergyColors.TryGetValue(tmpl, out c) ? c : Color.white;
	}

	public static bool isUsingAWP(Player ply)
	{
		PropData p = prop(ply.wepnID);
		// The match on the type string is exact; a weapon id missing from props gives false.
		return p != null && p.type.Equals("weapon_awp");
	}

	public static bool isMainPlayerUsingAWP()
	{
		return mainPlayer != null && isUsingAWP(mainPlayer);
	}

	public static bool isUsingCannon(Player ply)
	{
		PropData p = prop(ply.wepnID);
		return p != null && p.type.Equals("weapon_cannon");
	}

	public static Texture2D uiTexture(string name)
	{
		return Resources.Load("ui/" + name) as Texture2D;
	}

	public static Texture2D rankIcon(int level)
	{
		return Resources.Load("ranks/rank_" + level) as Texture2D;
	}

	public static Texture2D ctryFlag(string countryCode)
	{
		// Lower-cased, so "US" loads flags/us.
		return Resources.Load("flags/" + countryCode.ToLower()) as Texture2D;
	}

	#endregion

	#region chat blocks

	public static void addChatBlock(int playerId)
	{
		// Ids are never added twice, and changes stay in memory until saveChatBlocks writes them.
		if (!mChatBlocks.Contains(playerId))
		{
			mChatBlocks.Add(playerId);
		}
	}

	public static void removeChatBlock(int playerId)
	{
		mChatBlocks.Remove(playerId);
	}

	public static bool isChatBlock(int playerId)
	{
		return mChatBlocks.Contains(playerId);
	}

	public static void saveChatBlocks()
	{
		// An empty list writes an empty file, which loadSavedFiles reads back as no blocks.
		writeTextFileOnMobile("chatblocks.txt", string.Join(",", mChatBlocks));
	}

	#endregion
}

public class Patch
{
	public string key = string.Empty;

	public string md5 = string.Empty;
}

/// <summary>
/// Filled by DataMgr.loadTable from props.txt: each public field takes the row value of the same
/// name, so renaming a field stops it loading.
/// </summary>
public class PropData
{
	public int tmpl;

	public int level;

	public string anim = string.Empty;

	public string type = string.Empty;

	public string localName = string.Empty;

	public string localDesc = string.Empty;

	public Texture2D icon1;

	public Texture2D icon2;

	public GameObject mesh;
}

public class MapDesc
{
	public string name = string.Empty;

	public string nameLoacted = string.Empty;

	public Texture2D image128;

	public AudioClip stepSound;
}

public class CacheRoomData
{
	/// <summary>
	/// clear sets the same values as this constructor.
	/// </summary>
	public CacheRoomData()
	{
		this.roomID = 0;
		this.pass = string.Empty;
	}

	public CacheRoomData(int r, string s)
	{
		this.roomID = r;
		this.pass = s;
	}

	public void clear()
	{
		this.roomID = 0;
		this.pass = string.Empty;
	}

	public int roomID;

	public string pass = string.Empty;
}

/// <summary>
/// items and nums are parallel arrays. The three-element initializers remain only when a row lacks
/// them; a loaded array takes the JSON array's length.
/// </summary>
public class Combine
{
	public int tmpl;

	public int level;

	public PropData target;

	public PropData[] items = new PropData[3];

	public int[] nums = new int[3];
}

public class AuraData
{
	public AuraData()
	{
	}

	public int id;

	public int tmpl;

	public string name;

	public Texture2D icon;

	public bool positive;
}

public class Saleable
{
	public int tmpl;

	public int sprice;

	public int mprice;
}

public class FlagShape
{
	public int tmpl;

	public int sprice;

	public int mprice;

	public int vip;

	public Texture2D tex;
}

public class FlagStyle
{
	public int tmpl;

	public int sprice;

	public int mprice;

	public int vip;

	public Texture2D tex;
}

public class FlagSigil
{
	public int tmpl;

	public int sprice;

	public int mprice;

	public int vip;

	public Texture2D tex;
}
