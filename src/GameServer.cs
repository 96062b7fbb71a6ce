/*
 * Keeps the client's game-server session alive across scene loads and handles all traffic for it.
 * Start sets the HTTP address, either from the configured ip or through HttpServer.requestMainIP.
 * connect creates one TCPConnecter tied to a TCP IOService loop. Update polls that loop and a
 * main-thread loop every frame, so packet callbacks run on Unity's thread. The public request
 * methods each build a Packet that starts with a command code and usually the local player's id.
 * onReadPacket reads a header, the command and an error code, then decodes the rest into shared
 * state such as myPlyData, rooms and slots, and passes results to GameMaster.Instance during a
 * match or to DataMgr.currentUI otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A single persistent component: Start marks it DontDestroyOnLoad, and scene-load handling finds
/// GameMaster and wires itself into it.
/// </summary>
[AddComponentMenu("TankLogic/GameServer")]
public class GameServer : MonoBehaviour
{
	/// <summary>
	/// The string argument is empty on success, an error code name from NetCode.CMD_ERR on failure,
	/// or a fixed word such as "BUY_SUCCESSED" or "ABANDON_SUCCESSED".
	/// </summary>
	public delegate void OnConnectedCallback(string msg);
	public event OnConnectedCallback onLoginOK;
	public event OnConnectedCallback onLoginFailed;
	public event OnConnectedCallback onJoinRoom;
	/// <summary>
	/// Raised after USER_SVR_INFO or USER_SVR_DATA updates the player and room counts in myPlyData.
	/// </summary>
	public event OnConnectedCallback onNetDataChanged;
	/// <summary>
	/// Raised only after the third phase (opcode 2) of a USER_ROOM_LIST reply, once rooms is fully
	/// filled.
	/// </summary>
	public event OnConnectedCallback onRoomListChanged;
	/// <summary>
	/// Raised after GAME_UPDATE_ROOM changes the room list, except when an update names a room that
	/// is not in the list.
	/// </summary>
	public event OnConnectedCallback onRoomPlayerChanged;
	/// <summary>
	/// Raised after USER_MY_ITEMS rebuilds slots and usedProps; in online scenes
	/// GameMaster.onMyItemsChanged is added to it on scene load.
	/// </summary>
	public event OnConnectedCallback onMyItemsChanged;
	public event OnConnectedCallback onShopChanged;
	public event OnConnectedCallback onAbandonItems;
	/// <summary>
	/// Raised after the bank list is rebuilt, but only while canPayByGoogleWallet is false.
	/// </summary>
	public event OnConnectedCallback onIStoreChanged;
	public event OnConnectedCallback onIStoreBuy;
	public event OnConnectedCallback onFindPassEnd;
	public event OnConnectedCallback onGameCoinBuyEnd;
	
	public delegate void SvrMsgHandler(int lvl, string msg);
	/// <summary>
	/// Receives the level and the text of a GAME_SYS_MSG packet; online scene loads add
	/// GameMaster.onSvrMsgRec.
	/// </summary>
	public event SvrMsgHandler onSvrMsgRec;
	
	/// <summary>
	/// startOnlineGame falls back to ips[0] when no address has been set by then, so this needs at
	/// least one entry in that case.
	/// </summary>
	public string[] ips;
	public int pingPort;
	/// <summary>
	/// Combined with the address in setIPAddress to form mHttpUrl.
	/// </summary>
	public int httpPort;
	public int httpsPort;
	/// <summary>
	/// When empty, Start asks HttpServer for the main address instead of using this value.
	/// </summary>
	public string ip = string.Empty;
	/// <summary>
	/// Upper bound for bots in offline scenes; onSceneWasLoaded uses 8 instead on low graphic rank
	/// and then subtracts one.
	/// </summary>
	public int botNumber = 10;

	[HideInInspector]
	public string deviceID = string.Empty;
	[HideInInspector]
	public string deviceType = "ios";
	[HideInInspector]
	public string cacheIP = string.Empty;
	[HideInInspector]
	public bool online = false;
	[HideInInspector]
	public bool hasConnected = false;
	[HideInInspector]
	public int singleGameHardLevel = 0;
	[HideInInspector]
	public int cachePort = 0;
	[HideInInspector]
	public int mode = 0;
	public const int GAME_MODE_SINGLE = 1, GAME_MODE_MULTI = 2, GAME_MODE_ONLINE = 3, GAME_MODE_STARTUP = 4;
	[HideInInspector]
	public DateTime loginTimeServer = DateTime.Now;
	[HideInInspector]
	public DateTime loginTimeClient = DateTime.Now;
	[HideInInspector]
	public bool canPayByGoogleWallet = false;

	/// <summary>
	/// Same loop that Start hands to UDPPinger; anything queued on it runs inside Update.
	/// </summary>
	public IOService mainThreadLoop { get { return mMainLoop; } }
	/// <summary>
	/// The local player's account, room and template state, filled by login and room packets and
	/// reset on disconnect, lost connection, kick and menu scene loads.
	/// </summary>
	public PlayerNetData myPlyData = new PlayerNetData();
	/// <summary>
	/// Room objects rebuilt by USER_ROOM_LIST opcode 0 and patched in place by its later phases, by
	/// GAME_UPDATE_ROOM and by USER_UPDATE_ROOM.
	/// </summary>
	public ArrayList rooms = new ArrayList();
	/// <summary>
	/// Slot objects from USER_MY_ITEMS; their remaining life is counted down each frame by
	/// updateSlotsTime.
	/// </summary>
	public ArrayList slots = new ArrayList();
	/// <summary>
	/// Shop Item entries, cleared and refilled by each USER_SHOP reply.
	/// </summary>
	public ArrayList items = new ArrayList();
	public ArrayList istores = new ArrayList();
	public ArrayList googleSkus = new ArrayList();
	public ArrayList topRanks = new ArrayList();
	/// <summary>
	/// BankItem entries, cleared and refilled by USER_IPHONE_STORE.
	/// </summary>
	public ArrayList bank = new ArrayList();
	/// <summary>
	/// Clan entries, cleared and refilled by USER_CLAN_LIST for the local player.
	/// </summary>
	public ArrayList clans = new ArrayList();
	/// <summary>
	/// Prop template ids from USER_MY_ITEMS; DataMgr.props() runs right after this list is
	/// refilled.
	/// </summary>
	public List<int> usedProps = new List<int>(10);
	public List<int> saleProps = new List<int>(10);

	public delegate bool AdShowAction();
	/// <summary>
	/// Actions tried in turn by showAD; an action returns true once it has handled the request.
	/// </summary>
	List<AdShowAction> mAdShowActions = new List<AdShowAction>();
	/// <summary>
	/// Position of the next action to try; it carries over between showAD calls, so successive
	/// calls rotate through the list.
	/// </summary>
	int mAdShowIndex = 0;

	/// <summary>
	/// Built only in setIPAddress and handed to HttpServer.url in startOnlineGame.
	/// </summary>
	private string mHttpUrl = string.Empty;
	private string mIPAddress = string.Empty;
	
	/// <summary>
	/// Passed to the TCPConnecter so its network events are queued here and delivered when Update
	/// polls this loop.
	/// </summary>
	private IOService mTCPLoop = new IOService();
	/// <summary>
	/// Polled right after the TCP loop in each Update.
	/// </summary>
	private IOService mMainLoop = new IOService();
	
	/// <summary>
	/// Accumulates frame time so checkNetwork runs about once a second.
	/// </summary>
	private float mTimer;
	/// <summary>
	/// Null until the first connect, then reused. Many request methods call mConn.send without
	/// checking online, so they expect connect to have run first.
	/// </summary>
	private TCPConnecter mConn;
	/// <summary>
	/// DateTime.MinValue means no rejoin wait; onPlayerExitedGame sets the current time when
	/// leaving a running game.
	/// </summary>
	private DateTime mLastExitGameTime = DateTime.MinValue;
	/// <summary>
	/// Last reachability value seen by checkNetwork; it is compared with the current one to detect
	/// a change in network type.
	/// </summary>
	private NetworkReachability mNetworkReachability;
	
	void Awake()
	{
	}
	
	void Start()
	{
		// Keeps this object, its connection and its cached lists alive when scenes change;
		// onSceneWasLoaded runs on every later load.
		DontDestroyOnLoad(this);
		
		Debug.Log(Application.systemLanguage);
		Debug.Log(Utility.systemLanguage);
		Debug.Log(Application.internetReachability);
		Debug.Log(Application.platform);
		Debug.Log(Application.persistentDataPath);
		Debug.Log(SystemInfo.deviceName);
		Debug.Log(SystemInfo.deviceType);
		Debug.Log(Utility.deviceUniqueIdentifier);
		Debug.Log(Environment.OSVersion);
		Debug.Log(Environment.Version);
		Debug.Log(SystemInfo.deviceName);
		Debug.Log(SystemInfo.deviceModel);
		Debug.Log(SystemInfo.operatingSystem);
		// Looks up the name of the active quality level by its index.
		Debug.Log(QualitySettings.names[QualitySettings.GetQualityLevel()]);
		Debug.Log(Social.Active);
		Debug.Log("systemMemorySize : " + SystemInfo.systemMemorySize);
		Debug.Log("graphicsMemorySize : " + SystemInfo.graphicsMemorySize);
		
		// With no configured IP the main IP is requested over HTTP, which calls setIPAddress
		// with the answer.
		if (string.IsNullOrEmpty(ip))
		{
            HttpServer.requestMainIP();
		}
		else
		{
			setIPAddress(ip);
		}
		// Cleared here; connect creates the connection on first use.
		mConn = null;
		
		mTimer = 0.0f;
		// Start resets the player data and empties the room list before any packet can arrive.
		myPlyData.reset();
		rooms.Clear();
		
		deviceID = Utility.deviceUniqueIdentifier;
		
		// UDPPinger's callbacks go through the main loop, which Update polls every frame.
		UDPPinger.ioService = mMainLoop;
		
		// The device is kept awake while the game runs; OnApplicationPause relaxes this only while
		// online.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
        // Replaces the "ios" default before any register or login packet reads deviceType.
        deviceType = "and";
        DataMgr.checkAndroidManifest();
        
        Debug.Log("Device Type : " + deviceType);
		Debug.Log("Screen DPI : " + Screen.dpi);
		Debug.Log("currentResolution : " + Screen.currentResolution);
		Debug.Log(string.Format("screen size : {0}x{1}", Screen.width, Screen.height));
	}
	
	void OnEnable()
	{
		// Added in OnEnable and removed in OnDisable, so the handler is attached only while the
		// component is enabled.
		SceneManager.sceneLoaded += onSceneWasLoaded;
	}
	
	void OnDisable()
	{
		SceneManager.sceneLoaded -= onSceneWasLoaded;
	}

	/// <summary>
	/// Returns float.MaxValue when offline. Otherwise returns the connection's ping with a floor of
	/// 3, so 1.2 gives 3 and 45 gives 45.
	/// </summary>
	public float ping
	{
		get
		{
			if (!online) return float.MaxValue;
			return (float)Math.Max(3.0, mConn.ping);
		}
	}
	
	public void setIPAddress(string ipStr)
	{
		mIPAddress = ipStr;
		mHttpUrl = "http://" + mIPAddress + ":" + httpPort;
	}

	/// <summary>
	/// Returns false, so showAD goes on to the next action.
	/// </summary>
	bool showAdvertisement1()
	{
		Debug.Log("showAdvertisement1 : Admob");
        return false;
	}
	
	/// <summary>
	/// Returns true, so showAD stops rotating after this action.
	/// </summary>
	bool showAdvertisement2()
	{
		Debug.Log("showAdvertisement2 : HZAd");
        return true;
    }
	
	/// <summary>
	/// Returns false, so showAD goes on to the next action.
	/// </summary>
	bool showAdvertisement3()
	{
		Debug.Log("showAdvertisement3 : Unity Ad");
        return false;
	}
	
	/// <summary>
	/// Tries at most Count actions, starting at mAdShowIndex and wrapping to 0. With three actions
	/// and index 2, it calls action 2; if that returns false, it calls action 0, then action 1,
	/// stopping at the first that returns true. The index always moves past the action just called.
	/// </summary>
	void showAD()
	{
		Debug.Log("showAD");
		
		for (int i = 0; i < mAdShowActions.Count; ++i)
		{
			// The index is wrapped before use because the previous call may have left it at Count.
			if (mAdShowIndex >= mAdShowActions.Count)
			{
				mAdShowIndex = 0;
			}
			
			if (mAdShowActions[mAdShowIndex++]())
			{
				break;
			}
		}
	}
	
	void hideAd()
	{
    }
	
	/// <summary>
	/// Advances each live slot's timer by frame time times DataMgr.secondToDayFactor and recomputes
	/// life as maxLife minus timer, clamped at 0. Example: maxLife 2.0, timer 1.99 and a step of
	/// 0.02 give life 0, so requestMyItems runs once and the loop stops. The reply then rebuilds
	/// slots with fresh timers.
	/// </summary>
	void updateSlotsTime()
	{
		bool update = false;
		for (int i = 0; i < slots.Count; ++i)
		{
			Slot s = slots[i] as Slot;
			// Slots that have already expired are skipped, so one expiry triggers just one item
			// request.
			if (s.life <= 0.0f) continue;
			s.timer += Time.deltaTime * DataMgr.secondToDayFactor;
			s.life = Math.Max(0.0f, s.maxLife - s.timer);
			if (s.life <= 0.0f)
			{
				update = true;
				break;
			}
		}
		if (update)
		{
			requestMyItems();
		}
	}
	
	/// <summary>
	/// Counts the room clock down only while a GameMaster exists, the room is in game status and
	/// time remains.
	/// </summary>
	void updateRoomTime()
	{
		if (GameMaster.Instance == null) return;
		if (myPlyData.room.status != Room.Status.game) return;
		if (myPlyData.room.timeleft <= 0.0f) return;
		
		myPlyData.room.timeleft -= Time.deltaTime;
		
		// When the countdown crosses zero it is clamped and onSingleGameOver is called. Later
		// frames return early on timeleft <= 0, so this happens once per countdown.
		if (myPlyData.room.timeleft <= 0.0f)
		{
			myPlyData.room.timeleft = 0.0f;
			GameMaster.Instance.onSingleGameOver();
		}
	}
	
	/// <summary>
	/// Logs a warning and hands handling to DataMgr.onDataBroken.
	/// </summary>
	public void onSpeedHackDetected()
	{
		Debug.LogWarning("Speed hack detected!");
		DataMgr.onDataBroken();
	}
	
	/// <summary>
	/// Returns false when there is no network. It also returns false when the reachability type
	/// changes between two reachable values, such as carrier to local area network. In both cases
	/// it stores NotReachable and calls onNetworkChanged. After a change, the next check stores the
	/// new type and returns true.
	/// </summary>
	bool checkNetwork()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			mNetworkReachability = NetworkReachability.NotReachable;
			onNetworkChanged();
			return false;
		}
		if (mNetworkReachability != Application.internetReachability && mNetworkReachability != NetworkReachability.NotReachable)
		{
			mNetworkReachability = NetworkReachability.NotReachable;
			onNetworkChanged();
			return false;
		}
		mNetworkReachability = Application.internetReachability;
		return true;
	}
	
	/// <summary>
	/// Escape is what Unity reports for the Android back key; the current UI handles it.
	/// </summary>
	void deviceBackKeyHandler()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			DataMgr.currentUI.onDeviceBackKeyEvent();
		}
	}
	
	/// <summary>
	/// Per-frame order: back key, connection loop, TCP then main event loops, popup, pinger, room
	/// clock. After that comes the one-second network check and then slot timers.
	/// </summary>
	void Update()
	{
		deviceBackKeyHandler();
		// The connection's own loop runs before the event loops are drained.
		if (mConn != null) mConn.loop();
		
		mTCPLoop.poll();
		mMainLoop.poll();

		DataMgr.pop.update();
		
		UDPPinger.update();
		updateRoomTime();

		mTimer += Time.deltaTime;
		if (mTimer >= 1.0f)
		{
			mTimer = 0.0f;
			// A failed network check skips the rest of this frame, including slot timers.
			if (!checkNetwork()) return;
		}
		// Slot lifetimes count down only while connected.
		if (!online) return;

		updateSlotsTime();
	}
	
	/// <summary>
	/// Runs after every scene load. A scene with a GameMaster object is set up for offline or
	/// online play; any other scene resets the player data and may show an ad.
	/// </summary>
	private void onSceneWasLoaded(Scene s, LoadSceneMode m)
	{
		GC.Collect();
		Debug.Log("OnLevelWasLoaded : " + SceneManager.GetActiveScene().name);
		
		GameObject go = GameObject.Find("GameMaster");
		if (go != null)
		{
			GameMaster gm = go.GetComponent<GameMaster>();
			// Offline loads run the match as single player and get difficulty and bot count from
			// here.
			gm.singleGame = !online;
			gm.gameServer = this;
			
			if (!online)
			{
				gm.singleGameHardLevel = singleGameHardLevel;
                // Example: botNumber 10 gives 9 bots after the decrement; graphicRank below 0.5
                // gives 8, then 7.
                gm.maxBotNumber = DataMgr.graphicRank < 0.5f ? 8 : botNumber;
				--gm.maxBotNumber;
			}
			else
			{
				// In online scenes these handlers are added on each load.
				onMyItemsChanged += gm.onMyItemsChanged;
				onSvrMsgRec += gm.onSvrMsgRec;
			}
			
			hideAd();
		}
		else
		{
			myPlyData.reset();
			
			// Ads are considered only for non-VIP players (vip below 1) in mode 0 or single-player
			// mode.
			if (myPlyData.vip < 1)
			{
				if (mode == 0 || mode == GAME_MODE_SINGLE)
				{
					showAD();
				}
			}
		}
	}
	
	/// <summary>
	/// Only while online: it tells the server about the pause, relaxes the sleep timeout on pause,
	/// restores it on resume, and tells a running GameMaster.
	/// </summary>
	void OnApplicationPause(bool b)
	{
		Debug.Log("OnApplicationPause");
		
		if (online)
		{
			paused(b);
			
			if (b)
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
			else
			{
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}
			
			if (GameMaster.Instance) GameMaster.Instance.networkPaused(b);
		}
	}

	/// <summary>
	/// Returns "N/A" when offline; otherwise returns the connection's address.
	/// </summary>
	public string ipAddress
	{
		get
		{
			if (!online) return "N/A";
			return mConn.ipAddress;
		}
	}
	
	/// <summary>
	/// Does nothing for an empty host, a port of zero or less, or when already online. The
	/// TCPConnecter and its four handlers are created only once, on the first call, and reused for
	/// later attempts.
	/// </summary>
	public void connect(string host, int port)
	{
		if (host.Length <= 0 || port <= 0 || online) return;
        
		if (mConn == null)
		{
			mConn = new TCPConnecter (mTCPLoop);
			mConn.onReadPacketEvent += onReadPacket;
			mConn.onConnectOKEvent += onConnectOK;
			mConn.onConnectFailedEvent += onConnectFailed;
			mConn.onConnectLostEvent += onConnectLost;
		}
		
		// Cleared before connecting so that checkOnline tests only this attempt.
		hasConnected = false;
		
		mConn.connect(host, port);
		
		// If no connect callback has arrived after 16 seconds, checkOnline stops the attempt and
		// reports failure; an earlier attempt's check is dropped.
		CancelInvoke("checkOnline");
		Invoke("checkOnline", 16.0f);
	}
	
	/// <summary>
	/// Runs 16 seconds after connect. If onConnectOK has not set hasConnected by then, it stops the
	/// attempt, hides the popup and reports a failed connection to the current UI.
	/// </summary>
	private void checkOnline()
	{
		if (!hasConnected) 
		{
			Debug.Log("Connect to Server TimeOut.");

			if (mConn != null) mConn.stopConnecting();
			
			DataMgr.pop.hide();
			DataMgr.currentUI.onGameServerConnectFailed(DataMgr.localString("connectionfailed"));
		}
	}

	/// <summary>
	/// onConnectOK does not cancel checkOnline; when that timer fires, it sees hasConnected set and
	/// does nothing.
	/// </summary>
	private void onConnectOK()
	{
		Debug.Log("onConnectOK");
		online = true;
		hasConnected = true;
		DataMgr.currentUI.onGameServerConnectOK();
	}
	
	/// <summary>
	/// Cancels the pending timeout so the failure is not reported a second time 16 seconds later.
	/// </summary>
	private void onConnectFailed()
	{
		Debug.Log("onConnectFailed");
		CancelInvoke("checkOnline");
		DataMgr.pop.hide();
		DataMgr.currentUI.onGameServerConnectFailed(DataMgr.localString("connectionfailed"));
	}
	
	/// <summary>
	/// Tells the UI first, then marks the session offline and clears the player id.
	/// </summary>
	private void onConnectLost()
	{
		Debug.Log("onConnectLost");
		DataMgr.pop.hide();
		DataMgr.currentUI.onGameServerConnectionLost(DataMgr.localString("connectionlost"));
		
		online = false;
		myPlyData.reset();
		myPlyData.id = 0;
	}
	
	/// <summary>
	/// Clears local state before closing the connection. OnDestroy also calls it, and mConn may
	/// still be null then.
	/// </summary>
	public void disconnect()
	{
		Debug.Log("disconnect");
		DataMgr.pop.hide();
		
		online = false;
		myPlyData.reset();
		myPlyData.id = 0;
		
		if (mConn != null) mConn.disconnect();
	}
	
	/// <summary>
	/// Acts only when online. It sends a logout first, which also zeroes the player id, then resets
	/// the data, closes the connection and reports the lost connection.
	/// </summary>
	void onNetworkChanged()
	{
		if (!online) return;
		
		logout();
		myPlyData.reset();
		
		mConn.disconnect();
		online = false;
		
		DataMgr.currentUI.onGameServerConnectionLost(DataMgr.localString("connectionlost"));
	}

	/// <summary>
	/// Starts the rejoin wait only if the player left while the room was in game status; otherwise
	/// the wait is cleared.
	/// </summary>
	public void onPlayerExitedGame()
	{
		mLastExitGameTime = (myPlyData.room.status == Room.Status.game ? DateTime.Now : DateTime.MinValue);
	}
	
	/// <summary>
	/// Packets are dropped without notice while offline; sendChatMsg and useProp send through here.
	/// </summary>
	public void sendPacket(Packet pkt)
	{
		if (!online) return;
		mConn.send(pkt);
	}

	/// <summary>
	/// Layout: command, sender id, target id, UTF-8 text, then a flag that marks a room message.
	/// </summary>
	public void sendChatMsg(int tID, string str, bool room)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_CHAT_MSG);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(tID);
		pkt.writeUTF8String(str);
		pkt.writeBool(room);
		sendPacket(pkt);
	}
	
	/// <summary>
	/// Checks online before and after its one-second wait, so a packet is not sent if the session
	/// ended during the wait.
	/// </summary>
	private IEnumerator sendPacketDelay(Packet pkt)
	{
		if (!online) yield break;
		yield return new WaitForSeconds(1);
		if (!online) yield break;
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Sends only while online; the packet carries just the command and the local player's id.
	/// </summary>
	public void reportCheater()
	{
		if (!online) return;
		
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_REPORT_CHEATER);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	public void requestFriendList()
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.GAME_FRIEND_LIST);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}

	/// <summary>
	/// Join and exit share one command; the trailing bool is true for join and false for exit.
	/// </summary>
	public void requestJoinChatRoom()
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.GAME_JOIN_EXIT_CHAT);
		pkt.writeInt32(myPlyData.id);
		pkt.writeBool(true);
		mConn.send(pkt);
	}
	
	public void requestExitChatRoom()
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.GAME_JOIN_EXIT_CHAT);
		pkt.writeInt32(myPlyData.id);
		pkt.writeBool(false);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Uses ips[0] if no address was set yet, points HttpServer at mHttpUrl, then requests
	/// "serverconfig".
	/// </summary>
	public void startOnlineGame()
	{
		if (string.IsNullOrEmpty(mIPAddress))
		{
			setIPAddress(ips[0]);
		}

		Debug.Log(mHttpUrl);
		HttpServer.url = mHttpUrl;
        
		HttpServer.requestHttpsGet("serverconfig");
	}

	/// <summary>
	/// Field order: client version, UTF-8 user name, password, mail, then the "deviceType:deviceID"
	/// string.
	/// </summary>
	public void registerAccount(string userName, string password, string mail)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_MASTER_REGIEST);
		pkt.writeString(DataMgr.version);
		pkt.writeUTF8String(userName);
		pkt.writeString(password);
		pkt.writeString(mail);
		pkt.writeString(deviceType + ":" + deviceID);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Field order must match the server: version, UTF-8 name, password, device string, platform,
	/// UTF-8 platform name, platform id, mail, use-mail flag.
	/// </summary>
	public void loginAccount(string userName, string password, string platform, string pname, string pid, string mail, bool usemail)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_MASTER_LOGIN);
		pkt.writeString(DataMgr.version);
		pkt.writeUTF8String(userName);
		pkt.writeString(password);
		pkt.writeString(deviceType + ":" + deviceID);
		pkt.writeString(platform);
		pkt.writeUTF8String(pname);
		pkt.writeString(pid);
		pkt.writeString(mail);
		pkt.writeBool(usemail);
		mConn.send(pkt);
	}
	
	public void verifyMail(string mail)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_VERIFY_MAIL);
		pkt.writeInt32(myPlyData.id);
		pkt.writeString(mail);
		mConn.send(pkt);
	}
	
	public void changePass(string oldpass, string newpass)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_CHANGE_PASS);
		pkt.writeInt32(myPlyData.id);
		pkt.writeString(oldpass);
		pkt.writeString(newpass);
		mConn.send(pkt);
	}
	
	public void changeName(string name)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_CHANGE_NAME);
		pkt.writeInt32(myPlyData.id);
		pkt.writeUTF8String(name);
		mConn.send(pkt);
	}
	
	public void startClanGame()
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_START_CLAN_GAME);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt8(myPlyData.room.id);
		mConn.send(pkt);
	}

	/// <summary>
	/// Sent by OnApplicationPause with true on pause and false on resume.
	/// </summary>
	public void paused(bool b)
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_MASTER_PAUSE);
		pkt.writeInt32(myPlyData.id);
		pkt.writeBool(b);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Carries only the scene id after the command, with no player id.
	/// </summary>
	public void enterScene(int id)
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_ENTER_SCENE);
		pkt.writeInt32(id);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// The mode parameter shadows the mode field here. maxNum, minutes, mode and submode are each
	/// written as one byte; clan rooms also carry the player's clan id and name.
	/// </summary>
	public void createRoom(string rname, int map, string pass, int maxNum, int minutes, int mode, int submode)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.GAME_CREATE_ROOM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(map);
		pkt.writeUTF8String(pass);
		pkt.writeUTF8String(rname);
		pkt.writeInt8(maxNum);
		pkt.writeInt8(minutes);
		pkt.writeInt8(mode);
		pkt.writeInt8(submode);
		if (mode == (int)Room.Mode.clan)
		{
			pkt.writeInt32(myPlyData.clan.id);
			pkt.writeString(myPlyData.clan.name);
		}
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Blocks rejoining until DataMgr.rejoinPendTime milliseconds have passed since the last exit
	/// from a running game. Example: a wait of 30000 and an exit 10000 ms ago shows a remaining
	/// 20000 ms. With mLastExitGameTime at MinValue the elapsed time is huge, so the join goes
	/// through.
	/// </summary>
	public void joinRoom(int roomId, string pass)
	{
		var ts = DateTime.Now - mLastExitGameTime;
		if (ts.TotalMilliseconds < DataMgr.rejoinPendTime)
		{
			ts = TimeSpan.FromMilliseconds(DataMgr.rejoinPendTime - ts.TotalMilliseconds);
			DataMgr.pop.showOK();
			// This time text passes true to Utility.timeToString, while the random and friend
			// joins use the one-argument form.
			DataMgr.pop.contentText = string.Format(DataMgr.localString("cannotjoinwaitfor{0}"), Utility.timeToString(ts, true));
			return;
		}
		
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_MASTER_JOIN_ROOM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(roomId);
		pkt.writeUTF8String(myPlyData.name);
		pkt.writeUTF8String(pass);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Same rejoin wait as joinRoom. The packet carries the caller's id and name, not myPlyData.
	/// </summary>
	public void joinRandomRoom(int id, string name)
	{
		var ts = DateTime.Now - mLastExitGameTime;
		if (ts.TotalMilliseconds < DataMgr.rejoinPendTime)
		{
			ts = TimeSpan.FromMilliseconds(DataMgr.rejoinPendTime - ts.TotalMilliseconds);
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = string.Format(DataMgr.localString("cannotjoinwaitfor{0}"), Utility.timeToString(ts));
			return;
		}
		
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_JOIN_RANDOM_ROOM);
		pkt.writeInt32(id);
		pkt.writeUTF8String(name);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Same rejoin wait; the join request is sent through sendPacketDelay, so it leaves one second
	/// later and only if still online.
	/// </summary>
	public void joinWithFriend(int friend)
	{
		var ts = DateTime.Now - mLastExitGameTime;
		if (ts.TotalMilliseconds < DataMgr.rejoinPendTime)
		{
			ts = TimeSpan.FromMilliseconds(DataMgr.rejoinPendTime - ts.TotalMilliseconds);
			DataMgr.pop.showOK();
			DataMgr.pop.contentText = string.Format(DataMgr.localString("cannotjoinwaitfor{0}"), Utility.timeToString(ts));
			return;
		}
		
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_JOIN_FRIEND_ROOM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(friend);
		StartCoroutine(sendPacketDelay(pkt));
	}
	
	public void exitRoom()
	{
		Debug.Log("exitRoom");
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_EXIT_ROOM);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	public void kickRoomPlayer(int plyid)
	{
		Packet pkt = new Packet(12);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_KICK_ROOM_PLY);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(plyid);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// The room id and map are written as bytes, and boss is written before the player id.
	/// </summary>
	public void updateRoom(int roomid, int map, int plyid, bool ready, int boss, int mbet, int sbet)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_UPDATE_ROOM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt8(roomid);
		pkt.writeInt8(map);
		pkt.writeInt32(boss);
		pkt.writeInt32(plyid);
		pkt.writeInt32(mbet);
		pkt.writeInt32(sbet);
		pkt.writeBool(ready);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// The id is zeroed after the packet is built, so the logout still carries the old id.
	/// </summary>
	public void logout()
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_MASTER_LOGOUT);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
		myPlyData.id = 0;
	}
	
	/// <summary>
	/// Asks for rooms from start to end; the reply arrives in the phases that the USER_ROOM_LIST
	/// handler decodes.
	/// </summary>
	public void requestRoomList(int start, int end)
	{
		Packet pkt = new Packet(16);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_ROOM_LIST);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(start);
		pkt.writeInt32(end);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// The USER_MY_ITEMS reply replaces slots and usedProps.
	/// </summary>
	public void requestMyItems()
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_MY_ITEMS);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	public void requestShop()
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_SHOP);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	public void requestShopBuy(int id, bool money, bool unlimited)
	{
		Packet pkt = new Packet(14);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_SHOP_BUY);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(id);
		pkt.writeBool(money);
		pkt.writeBool(unlimited);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Sends the item ids to put on and take off, plus a vip flag.
	/// </summary>
	public void equipItem(int on, int off, bool vip)
	{
		Packet pkt = new Packet(16);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_EQUIP_ITEM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(on);
		pkt.writeInt32(off);
		pkt.writeBool(vip);
		mConn.send(pkt);
	}
	
	public void changeAvatar(int mesh, int skin, int weapon)
	{
		Packet pkt = new Packet(20);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_CHANGE_AVATAR);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(mesh);
		pkt.writeInt32(skin);
		pkt.writeInt32(weapon);
		mConn.send(pkt);
	}
	
	public void abandonItems(int itemTmpl)
	{
		Packet pkt = new Packet(12);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_ABANDON_ITEMS);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(itemTmpl);
		mConn.send(pkt);
	}
	
	public void combineItem(int from, int to)
	{
		Packet pkt = new Packet(16);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_COMBINE_ITEM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(from);
		pkt.writeInt32(to);
		mConn.send(pkt);
	}
	
	public void useCard(int tmpl)
	{
		Packet pkt = new Packet(12);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_USE_CARD);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(tmpl);
		mConn.send(pkt);
	}

	public void requestServerInfo()
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_SVR_INFO);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	public void requestIphoneStore()
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_IPHONE_STORE);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Carries no player id, so it can be sent before login.
	/// </summary>
	public void requestFindPassword(string name, string mail)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_FINDPASS);
		pkt.writeUTF8String(name);
		pkt.writeUTF8String(mail);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// The clan name is written with writeString, while player names elsewhere use writeUTF8String.
	/// </summary>
	public void createClan(string name)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_CREATE_CLAN);
		pkt.writeInt32(myPlyData.id);
		pkt.writeString(name);
		mConn.send(pkt);
	}
	
	public void disbandClan()
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_DISBAND_CLAN);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(myPlyData.clan.id);
		mConn.send(pkt);
	}
	
	public void addClanMember(string name, int id)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_ADD_CLAN_MEM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(id);
		pkt.writeUTF8String(name);
		mConn.send(pkt);
	}
	
	public void kickClanMember(int id)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_KICK_CLAN_MEM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(id);
		mConn.send(pkt);
	}
	
	public void promotionClanMember(int id)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_PROMOTION_CLAN_MEM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(id);
		mConn.send(pkt);
	}
	
	public void demotionClanMember(int id)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_DEMOTION_CLAN_MEM);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(id);
		mConn.send(pkt);
	}
	
	public void quitClan()
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_QUIT_CLAN);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	public void joinClan(string name)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_JOIN_CLAN);
		pkt.writeInt32(myPlyData.id);
		pkt.writeString(name);
		mConn.send(pkt);
	}
	
	public void showClanList()
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_CLAN_LIST);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}

	/// <summary>
	/// Accept and decline share one command; the trailing bool is true for accept and false for
	/// decline.
	/// </summary>
	public void passClanRequest(int id)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_PASS_CLAN_REQ);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(myPlyData.clan.id);
		pkt.writeInt32(id);
		pkt.writeBool(true);
		mConn.send(pkt);
	}
	
	public void declineClanRequest(int id)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_PASS_CLAN_REQ);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(myPlyData.clan.id);
		pkt.writeInt32(id);
		pkt.writeBool(false);
		mConn.send(pkt);
	}
	
	public void requestTop10()
	{
		Packet pkt = new Packet(8);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_TOP10);
		pkt.writeInt32(myPlyData.id);
		mConn.send(pkt);
	}
	
	public void purchaseGameCoin(int tmpl, int num)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_BUY_GAMECOIN);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(tmpl);
		pkt.writeInt32(num);
		mConn.send(pkt);
	}
	
	public void moneyRelive(int money)
	{
		Packet pkt = new Packet(36);
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_BUY_RELIVE);
		pkt.writeInt32(myPlyData.id);
		pkt.writeInt32(money);
		mConn.send(pkt);
	}
	
	/// <summary>
	/// Uses the given player's id rather than myPlyData.id, writes slot and template as 16-bit
	/// values, and sends through sendPacket, so it is dropped offline.
	/// </summary>
	public void useProp(Player ply, int slotIndex, int tmpl)
	{
		Packet pkt = new Packet();
		pkt.writeInt32((Int32)NetCode.CMD_SEND.USER_USE_PROP);
		pkt.writeInt32(ply.id);
		pkt.writeInt16(slotIndex);
		pkt.writeInt16(tmpl);
		sendPacket(pkt);
	}

	/// <summary>
	/// Closes the session when this persistent object is destroyed.
	/// </summary>
	void OnDestroy()
	{
		disconnect();
	}
	
	/// <summary>
	/// Loads asynchronously in a coroutine; when the load finishes, sceneLoaded fires and
	/// onSceneWasLoaded runs.
	/// </summary>
	public void loadScene(string name)
	{
		StartCoroutine(loadSceneImpl(name));
	}
	
	private IEnumerator loadSceneImpl(string name)
	{
		yield return SceneManager.LoadSceneAsync(name);
	}
	
	/// <summary>
	/// Every packet begins with a header int, the command and an error code. Each case must read
	/// fields in exactly the order the server writes them; one read too few or too many shifts
	/// every field after it in that packet.
	/// </summary>
	void onReadPacket(Packet pkt)
	{
		if (pkt == null) return;
		
		// The header value is read only to move past it.
		pkt.readInt32();
		NetCode.CMD_RECV cmd = (NetCode.CMD_RECV)pkt.readInt32();
		
		NetCode.CMD_ERR err = (NetCode.CMD_ERR)pkt.readInt32();
		// On an error, only the commands listed here report it, and the method returns without
		// running any success decoding.
		if (err != NetCode.CMD_ERR.NONE)
		{
			switch (cmd)
			{
			case NetCode.CMD_RECV.USER_MASTER_LOGIN:
				if (onLoginFailed != null) onLoginFailed(err.ToString());
				break;
			// A failed join clears the cached room id and password and hides the loading popup
			// before notifying listeners.
			case NetCode.CMD_RECV.USER_MASTER_JOIN_ROOM:
				DataMgr.cacheRoomData.clear();
				DataMgr.pop.hide();
				if (onJoinRoom != null) onJoinRoom(err.ToString());
				break;
			case NetCode.CMD_RECV.GAME_CREATE_ROOM:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_SHOP_BUY:
				DataMgr.currentUI.onShopBuy(err.ToString(), 0);
				break;
			case NetCode.CMD_RECV.USER_ABANDON_ITEMS:
                if (onAbandonItems != null) onAbandonItems(err.ToString());
				break;			
			case NetCode.CMD_RECV.USER_COMBINE_ITEM:
				DataMgr.currentUI.onShopBuy(err.ToString(), 0);
				break;
			case NetCode.CMD_RECV.USER_FINDPASS:
                if (onFindPassEnd != null) onFindPassEnd(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_BUY_GAMECOIN:
                if (onGameCoinBuyEnd != null) onGameCoinBuyEnd(err.ToString());
				break;
			case NetCode.CMD_RECV.GAME_MAKE_FRIEND:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_UPDATE_CLAN:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_DISBAND_CLAN:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_JOIN_CLAN:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			// Even the failure reply carries the money total and a flag, so both are read.
			case NetCode.CMD_RECV.USER_ISTORE_BUY_RESULT:
				myPlyData.money = pkt.readInt32();
				bool result = pkt.readBool();
				if (onIStoreBuy != null) onIStoreBuy("Purchase Failed");
				break;
			// The failure reply still carries id, verify state and mail; they are applied only if
			// the id is the local player's.
			case NetCode.CMD_RECV.USER_VERIFY_MAIL:
				int id = pkt.readInt32();
				int verify = pkt.readInt8();
				string mail = pkt.readString();
				if (myPlyData.id != id) break;
				
				myPlyData.verify = verify;
				myPlyData.mail = mail;
				(DataMgr.currentUI as MenuUI).onMailVerifyOver(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_CHANGE_PASS:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_CHANGE_NAME:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			case NetCode.CMD_RECV.USER_CLAN_LIST:
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString(err.ToString());
				break;
			default:
				break;
			}
			return;
		}
		
		switch (cmd)
		{
		// The packet carries a DateTime in binary form; the time from that value to now is only
		// logged.
		case NetCode.CMD_RECV.USER_HEART_BEAT:
			{
				var ts = DateTime.Now - DateTime.FromBinary(pkt.readInt64());
				Debug.Log("fakeping : " + ts.TotalMilliseconds);
			}
			break;
		// Fills the account from the reply in wire order, saves id, name and password to
		// DataMgr.cfg, reads the bag lock and server time, then raises onLoginOK.
		case NetCode.CMD_RECV.USER_MASTER_LOGIN:
			myPlyData.id = pkt.readInt32();
			myPlyData.name = pkt.readUTF8String();
			myPlyData.pass = pkt.readString();
			myPlyData.mail = pkt.readString();
			myPlyData.verify = pkt.readInt8();
			// Country codes are lowercased before they are stored.
			myPlyData.country = pkt.readString().ToLower();
			myPlyData.roomNum = pkt.readInt32();
			myPlyData.playerNum = pkt.readInt32();
			myPlyData.money = pkt.readInt32();
			myPlyData.mi = pkt.readInt32();
			myPlyData.level = pkt.readInt8();
			myPlyData.exp = pkt.readInt32();
			myPlyData.maxExp = pkt.readInt32();
            myPlyData.clan.reset();
			
			DataMgr.cfg.userID = myPlyData.id;
			DataMgr.cfg.userName = myPlyData.name;
			DataMgr.cfg.userPass = myPlyData.pass;
			DataMgr.cfg.write();
			
			myPlyData.bagLocked = pkt.readBool();
			// bagPass starts equal to the lock flag read from the reply.
			myPlyData.bagPass = myPlyData.bagLocked;
			loginTimeServer = DateTime.FromBinary(pkt.readInt64());
			loginTimeClient = DateTime.Now;
			
			onLoginOK(string.Empty);
			Debug.Log(string.Format("Login Successfully : {0} {1} {2} ", myPlyData.name, myPlyData.country, loginTimeServer));
			break;
		// One command covers both the local player's own join and another player entering the
		// room. The first six fields are common; the local player's id selects the long form that
		// describes the whole room.
		case NetCode.CMD_RECV.USER_MASTER_JOIN_ROOM:
			{
	            int id = pkt.readInt32();
	            int roomID = pkt.readInt32();
				int vip = pkt.readInt8();
				int teamId = pkt.readInt8();
				string name = pkt.readUTF8String();
	            string countryName = pkt.readString();
	            
				if (myPlyData.id == id)
				{
					myPlyData.team = teamId;
					myPlyData.name = name;
					myPlyData.country = countryName;
					
					int mode = pkt.readInt8();
					int submode = pkt.readInt8();
					int weapon = pkt.readInt8();
					
					myPlyData.room.id = roomID;
					myPlyData.room.mode = (Room.Mode)mode;
					myPlyData.room.subMode = (Room.SubMode)submode;
					myPlyData.room.weapon = (Room.WeaponMode)weapon;
					myPlyData.room.timeleft = pkt.readFloat();
					myPlyData.room.map = pkt.readInt8();
					myPlyData.room.pass = pkt.readUTF8String();
					myPlyData.room.name = pkt.readUTF8String();
					// An empty room name is replaced with DataMgr.randomRoomName.
					myPlyData.room.name = myPlyData.room.name.Length == 0 ? DataMgr.randomRoomName : myPlyData.room.name;
					
					// The room's tail depends on mode. Clan mode has host, status, two clan blocks
					// and players; boss mode has host, boss id, status and players; bets mode has
					// host, status and players with two bet values each. Other modes have no tail.
					if (myPlyData.room.mode == Room.Mode.clan)
					{
						myPlyData.room.host = pkt.readInt32();
						// The status byte is always read, but it changes the room only when it
						// equals end, which maps to first_ui.
						if ((int)Room.Status.end == pkt.readInt8()) myPlyData.room.status = Room.Status.first_ui;
						
						myPlyData.room.clan1.id = pkt.readInt32();
						// A clan block carries name, flag and score only when its id is positive,
						// so a zero id takes just four bytes.
						if (myPlyData.room.clan1.id > 0)
						{
							myPlyData.room.clan1.name = pkt.readString();
							myPlyData.room.clan1.flag = pkt.readInt64();
							myPlyData.room.clan1.score = pkt.readInt32();
						}
						
						myPlyData.room.clan2.id = pkt.readInt32();
						if (myPlyData.room.clan2.id > 0)
						{
							myPlyData.room.clan2.name = pkt.readString();
							myPlyData.room.clan2.flag = pkt.readInt64();
							myPlyData.room.clan2.score = pkt.readInt32();
						}
						
						myPlyData.room.plys.Clear();
						int count = pkt.readInt8();
						for (int i = 0; i < count; ++i)
						{
							var p = new PlayerBase();
	                        p.id = pkt.readInt32();
	                        p.teamid = pkt.readInt8();
	                        p.name = pkt.readUTF8String();
	                        p.ctry = pkt.readString();
	                        p.ready = pkt.readBool();
							myPlyData.room.plys.Add(p.id, p);
						}
					}
					else if (myPlyData.room.mode == Room.Mode.boss)
					{
						myPlyData.room.host = pkt.readInt32();
						myPlyData.room.boss = pkt.readInt32();
						if ((int)Room.Status.end == pkt.readInt8()) myPlyData.room.status = Room.Status.first_ui;
						
						myPlyData.room.plys.Clear();
						int count = pkt.readInt8();
						for (int i = 0; i < count; ++i)
						{
							var p = new PlayerBase();
	                        p.id = pkt.readInt32();
	                        p.teamid = pkt.readInt8();
	                        p.name = pkt.readUTF8String();
	                        p.ctry = pkt.readString();
	                        p.ready = pkt.readBool();
							myPlyData.room.plys.Add(p.id, p);
						}
						
					}
					else if (myPlyData.room.mode == Room.Mode.bets)
					{
						myPlyData.room.host = pkt.readInt32();
						if ((int)Room.Status.end == pkt.readInt8()) myPlyData.room.status = Room.Status.first_ui;
						
						myPlyData.room.plys.Clear();
						int count = pkt.readInt8();
						for (int i = 0; i < count; ++i)
						{
							PlayerBase p = new PlayerBase();
							p.id = pkt.readInt32();
							p.teamid = pkt.readInt8();
							p.name = pkt.readUTF8String();
							p.ctry = pkt.readString();
							p.ready = pkt.readBool();
							p.mbet = pkt.readInt32();
							p.sbet = pkt.readInt32();
							myPlyData.room.plys.Add(p.id, p);
						}
					}
					
					// The player template comes after the mode-specific tail, so the tail must be
					// read fully first.
					myPlyData.tmpl.tmpl = pkt.readInt8();
					myPlyData.tmpl.health = pkt.readFloat();
					myPlyData.tmpl.maxHealth = pkt.readFloat();
					myPlyData.tmpl.armor = pkt.readFloat();
					myPlyData.tmpl.damage = pkt.readFloat();
					myPlyData.tmpl.speed = pkt.readFloat();
					if (onJoinRoom != null) onJoinRoom(string.Empty);
					// Stores the joined room's id and password in DataMgr.cacheRoomData.
					DataMgr.cacheRoomData.roomID = roomID;
					DataMgr.cacheRoomData.pass = myPlyData.room.pass;
				}
				else
				{
					// While a match scene runs, another player's join notice is ignored here.
					if (GameMaster.Instance != null) break;

					PlayerBase ply = new PlayerBase();
					ply.id = id;
					ply.teamid = teamId;
					ply.name = name;
					ply.vip = vip;
					ply.ctry = countryName;
					ply.ready = pkt.readBool();
	
					// The new member is added before the clan or boss fields that follow it are
					// read.
					myPlyData.room.plys.Add(ply.id, ply);
					if (myPlyData.room.mode == Room.Mode.clan)
					{
						myPlyData.room.clan1.id = pkt.readInt32();
						if (myPlyData.room.clan1.id > 0)
						{
							myPlyData.room.clan1.name = pkt.readString();
							myPlyData.room.clan1.flag = pkt.readInt64();
							myPlyData.room.clan1.score = pkt.readInt32();
						}
						
						myPlyData.room.clan2.id = pkt.readInt32();
						if (myPlyData.room.clan2.id > 0)
						{
							myPlyData.room.clan2.name = pkt.readString();
							myPlyData.room.clan2.flag = pkt.readInt64();
							myPlyData.room.clan2.score = pkt.readInt32();
						}
					}
					else if (myPlyData.room.mode == Room.Mode.boss)
					{
						myPlyData.room.boss = pkt.readInt32();
					}
					if (onJoinRoom != null) onJoinRoom(string.Empty);
				}
			}
			break;
		// The local player's own exit is ignored. In a match the player object is destroyed; in
		// menus MenuUI gets the packet to read the remaining fields.
		case NetCode.CMD_RECV.USER_EXIT_ROOM:
			{
				int id = pkt.readInt32();
	
				if (myPlyData.id == id) break;
				
				if (GameMaster.Instance != null)
				{
					GameMaster.Instance.destroyPlayer(id);
				}
				else
				{
					(DataMgr.currentUI as MenuUI).onPlayerExitRoom(id, pkt);
				}
			}
			break;
		// Needs a running GameMaster. It decodes a player, a position, a rotation and a template
		// with five props, then creates either the main player or a remote one.
		case NetCode.CMD_RECV.USER_ENTER_SCENE:
			{
				if (GameMaster.Instance == null) break;
				Player ply = new Player();
				ply.id = pkt.readInt32();
				ply.teamid = pkt.readInt8();
				ply.name = pkt.readUTF8String();
				ply.ctry = pkt.readString();
				ply.kills = pkt.readInt8();
				ply.death = pkt.readInt8();
				ply.headshot = pkt.readInt8();
				ply.vip = pkt.readInt8();
				ply.rank = pkt.readInt8();
				ply.clanid = pkt.readInt32();
				ply.clanname = pkt.readString();
				
				ply.blocked = DataMgr.isChatBlock(ply.id);
				
				Vector3 pos;
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				
				Quaternion rot;
				rot.x = pkt.readFloat();
				rot.y = pkt.readFloat();
				rot.z = pkt.readFloat();
				rot.w = pkt.readFloat();
				
				bool isMainPlayer = (myPlyData.id == ply.id ? true : false);
				// For the local player the decoded template is written into myPlyData.tmpl, so it
				// replaces the stored stats; other players get a fresh template.
				PlayerTmpl tmpl = isMainPlayer ? myPlyData.tmpl : new PlayerTmpl();
				
				tmpl.tmpl = pkt.readInt8();
				tmpl.health = pkt.readFloat();
				tmpl.maxHealth = pkt.readFloat();
				tmpl.armor = pkt.readFloat();
				tmpl.damage = pkt.readFloat();
				tmpl.speed = pkt.readFloat();
				tmpl.props[0] = pkt.readInt32();
				tmpl.props[1] = pkt.readInt32();
				tmpl.props[2] = pkt.readInt32();
				tmpl.props[3] = pkt.readInt32();
				tmpl.props[4] = pkt.readInt32();

				if (isMainPlayer)
				{
					GameMaster.Instance.createMainPlayer(ply, pos, rot, tmpl);
				}
				else
				{
					GameMaster.Instance.createPlayer(ply, pos, rot, tmpl);
				}
			}
			break;
		// Another player's new template goes into a fresh object; the local player's is written
		// into myPlyData.tmpl before the model change.
		case NetCode.CMD_RECV.USER_CHANGE_AVATAR:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				if (myPlyData.id != id)
				{
					PlayerTmpl tmpl = new PlayerTmpl();
					tmpl.tmpl = pkt.readInt8();
					tmpl.health = pkt.readFloat();
					tmpl.maxHealth = pkt.readFloat();
					tmpl.armor = pkt.readFloat();
					tmpl.damage = pkt.readFloat();
					tmpl.speed = pkt.readFloat();
					tmpl.props[0] = pkt.readInt32();
					tmpl.props[1] = pkt.readInt32();
					tmpl.props[2] = pkt.readInt32();
					tmpl.props[3] = pkt.readInt32();
					tmpl.props[4] = pkt.readInt32();
					GameMaster.Instance.changeCharModel(id, tmpl);
				}
				else
				{
					myPlyData.tmpl.tmpl = pkt.readInt8();
					myPlyData.tmpl.health = pkt.readFloat();
					myPlyData.tmpl.maxHealth = pkt.readFloat();
					myPlyData.tmpl.armor = pkt.readFloat();
					myPlyData.tmpl.damage = pkt.readFloat();
					myPlyData.tmpl.speed = pkt.readFloat();
					myPlyData.tmpl.props[0] = pkt.readInt32();
					myPlyData.tmpl.props[1] = pkt.readInt32();
					myPlyData.tmpl.props[2] = pkt.readInt32();
					myPlyData.tmpl.props[3] = pkt.readInt32();
					myPlyData.tmpl.props[4] = pkt.readInt32();
					GameMaster.Instance.changeCharModel(id, myPlyData.tmpl);
					
					Debug.Log(string.Format("Data changed : damage[{0}] speed[{1}]", myPlyData.tmpl.damage, myPlyData.tmpl.speed));
				}
			}
			break;
		case NetCode.CMD_RECV.GET_RES_POINT:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				int point = pkt.readInt32();
				GameMaster.Instance.onPlayerGetPoint(id, point);
			}
			break;
		case NetCode.CMD_RECV.USER_USE_CARD:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				int card = pkt.readInt32();
				GameMaster.Instance.onPlayerUseCard(id, card);
			}
			break;
		case NetCode.CMD_RECV.FLAG_STATUS_CHANGED:
			{
				if (GameMaster.Instance == null) break;
				
				int clan = pkt.readInt32();
				int flag = pkt.readInt8();
				int status = pkt.readInt8();
				GameMaster.Instance.onFlagStatusChanged(clan, flag, status);
			}
			break;
		// Movement for the local player's own id is skipped, since the local player moves itself.
		case NetCode.CMD_RECV.USER_SYNC_MOVEMENT:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				if (myPlyData.id == id) break;
				
				float hv;
				Vector3 pos;
				Quaternion rot;
				Vector3 vel;
				Vector3 aim;
				
				hv = pkt.readFloat();
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				rot.x = pkt.readFloat();
				rot.y = pkt.readFloat();
				rot.z = pkt.readFloat();
				rot.w = pkt.readFloat();
				vel.x = pkt.readFloat();
				vel.y = pkt.readFloat();
				vel.z = pkt.readFloat();
				aim.x = pkt.readFloat();
				aim.y = pkt.readFloat();
				aim.z = pkt.readFloat();
				GameMaster.Instance.updatePlayerMovement(id, pos, rot, hv, vel, aim);
			}
			break;
		case NetCode.CMD_RECV.USER_MOVE_END:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				Vector3 pos;
				Quaternion rot;
				
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				rot.x = pkt.readFloat();
				rot.y = pkt.readFloat();
				rot.z = pkt.readFloat();
				rot.w = pkt.readFloat();
				// All fields are read before the own-id check.
				if (myPlyData.id == id) break;
				
				GameMaster.Instance.stopPlayer(id, pos, rot);
			}
			break;
		case NetCode.CMD_RECV.USER_JUMP_START:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				Vector3 pos;
				Quaternion rot;
				float heightVal;
				bool jump;
				
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				rot.x = pkt.readFloat();
				rot.y = pkt.readFloat();
				rot.z = pkt.readFloat();
				rot.w = pkt.readFloat();
				heightVal = pkt.readFloat();
				jump = pkt.readBool();
				
				if (myPlyData.id == id) break;
				
				GameMaster.Instance.jump(id, pos, rot, heightVal, jump);
			}
			break;
		case NetCode.CMD_RECV.USER_AIM_ROT:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				Quaternion rot;
				
				rot.x = pkt.readFloat();
				rot.y = pkt.readFloat();
				rot.z = pkt.readFloat();
				rot.w = pkt.readFloat();
				
				if (myPlyData.id == id) break;
				
				GameMaster.Instance.rotateAim(id, rot);
			}
			break;
		// Shots are passed on for every player id, including the local player's.
		case NetCode.CMD_RECV.USER_ONE_SHOOT:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				int bullet = pkt.readInt16();
				Vector3 pos;
				Vector3 fwd;
				
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				fwd.x = pkt.readFloat();
				fwd.y = pkt.readFloat();
				fwd.z = pkt.readFloat();
				GameMaster.Instance.fireMissile(id, bullet, pos, fwd);
			}
			break;
		case NetCode.CMD_RECV.USER_THROW_GRENADE:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				int grenade = pkt.readInt16();
				int tmpl = pkt.readInt16();
				float heightVal = pkt.readFloat();
				GameMaster.Instance.useProp(id, grenade, tmpl, heightVal);
			}
			break;
		case NetCode.CMD_RECV.USER_SHOOT_STATE:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				int mode = pkt.readInt32();
				Vector3 pos;
				
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				GameMaster.Instance.shoot(id, mode, pos);
			}
			break;
		// The template here is a 32-bit value, unlike the single byte in USER_ENTER_SCENE; kills,
		// death and point follow as bytes.
		case NetCode.CMD_RECV.USER_PLY_DATA:
			{
				if (GameMaster.Instance == null) break;
				
				int id = pkt.readInt32();
				PlayerTmpl tmpl = new PlayerTmpl();
				tmpl.tmpl = pkt.readInt32();
				tmpl.health = pkt.readFloat();
				tmpl.maxHealth = pkt.readFloat();
				tmpl.armor = pkt.readFloat();
				tmpl.damage = pkt.readFloat();
				tmpl.speed = pkt.readFloat();
				int point = pkt.readInt8();
				int kills = pkt.readInt8();
				int death = pkt.readInt8();
				GameMaster.Instance.updatePlayerData(id, tmpl, point, kills, death);
			}
			break;
		case NetCode.CMD_RECV.USER_PLY_DEATH:
			{
				if (GameMaster.Instance == null) break;
				HurtType ht = (HurtType)pkt.readInt8();
				int weaponID = pkt.readInt32();
				bool headshot = pkt.readBool();
				int killer = pkt.readInt32();
				int serialKill = pkt.readInt8();
				int deathNum = pkt.readInt32();
				// One packet may carry several players killed by the same killer, each reported
				// with the same serial-kill value. For example, 3 with 2 deaths gives
				// 3 - 2 + 1 = 2 for each call. With zero deaths the loop does not run and
				// onPlayerDead is never called.
				serialKill = serialKill - deathNum + 1;
				for (int i = 0; i < deathNum; ++i)
				{
					GameMaster.Instance.onPlayerDead(killer, pkt.readInt32(), ht, weaponID, headshot, serialKill);
				}
				
				// After the victims, one more int gives the points awarded to the killer.
				int point = pkt.readInt32();
				GameMaster.Instance.onPlayerGetPoint(killer, point);
			}
			break;
		case NetCode.CMD_RECV.USER_PLY_RESPAWN:
			{
				if (GameMaster.Instance == null) break;
				int id = pkt.readInt32();
				PlayerTmpl tmpl = new PlayerTmpl();
				tmpl.tmpl = pkt.readInt32();
				tmpl.health = pkt.readFloat();
				tmpl.maxHealth = pkt.readFloat();
				tmpl.armor = pkt.readFloat();
				tmpl.damage = pkt.readFloat();
				tmpl.speed = pkt.readFloat();
				Vector3 pos;
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				Quaternion rot;
				rot.x = pkt.readFloat();
				rot.y = pkt.readFloat();
				rot.z = pkt.readFloat();
				rot.w = pkt.readFloat();
				GameMaster.Instance.onPlayerRespawn(id, tmpl, pos, rot);
			}
			break;
		// Sets the scores, clock and game status and calls gameStarted before creating anyone.
		// Then come a byte count of players, one skipped int, a dropped-gun list and a
		// scene-object list.
		case NetCode.CMD_RECV.USER_ROUND_START:
			{
				if (GameMaster.Instance == null) break;
	            
                myPlyData.room.score1 = pkt.readInt32();
                myPlyData.room.score2 = pkt.readInt32();
				myPlyData.room.timeleft = pkt.readFloat();
				myPlyData.room.status = Room.Status.game;
				GameMaster.Instance.gameStarted();
	            
                int plyCount, groupCount, sceneObjectCount;
				
				plyCount = pkt.readInt8();
				for (int i = 0; i < plyCount; ++i)
				{
					Player ply = new Player();
					ply.id = pkt.readInt32();
					ply.teamid = pkt.readInt8();
					ply.name = pkt.readUTF8String();
					ply.ctry = pkt.readString();
					ply.kills = pkt.readInt8();
					ply.point = pkt.readInt8();
					ply.death = pkt.readInt8();
					ply.headshot = pkt.readInt8();
					ply.vip = pkt.readInt8();
					ply.rank = pkt.readInt8();
					ply.clanid = pkt.readInt32();
					ply.clanname = pkt.readString();
					
					ply.blocked = DataMgr.isChatBlock(ply.id);
					
					Vector3 pos;
					pos.x = pkt.readFloat();
					pos.y = pkt.readFloat();
					pos.z = pkt.readFloat();
					
					Quaternion rot;
					rot.x = pkt.readFloat();
					rot.y = pkt.readFloat();
					rot.z = pkt.readFloat();
					rot.w = pkt.readFloat();
					
					bool isMainPlayer = (myPlyData.id == ply.id ? true : false);
					PlayerTmpl tmpl = isMainPlayer ? myPlyData.tmpl : new PlayerTmpl();
					
					tmpl.tmpl = pkt.readInt8();
					tmpl.health = pkt.readFloat();
					tmpl.maxHealth = pkt.readFloat();
					tmpl.armor = pkt.readFloat();
					tmpl.damage = pkt.readFloat();
					tmpl.speed = pkt.readFloat();
					tmpl.props[0] = pkt.readInt32();
					tmpl.props[1] = pkt.readInt32();
					tmpl.props[2] = pkt.readInt32();
					tmpl.props[3] = pkt.readInt32();
					tmpl.props[4] = pkt.readInt32();
					
					if (isMainPlayer)
					{
						GameMaster.Instance.createMainPlayer(ply, pos, rot, tmpl);
					}
					else
					{
						GameMaster.Instance.createPlayer(ply, pos, rot, tmpl);
					}
				}
				
				// Read only to reach the dropped-gun count.
				pkt.readInt32();
				
				// dropped item
				groupCount = pkt.readInt32();
				for (int j = 0; j < groupCount; ++j)
				{
					Vector3 pos;
					int id = pkt.readInt32();
					int bulletID = pkt.readInt32();
					int bulletNum = pkt.readInt32();
					float dur = pkt.readFloat();
					pos.x = pkt.readFloat();
					pos.y = pkt.readFloat();
					pos.z = pkt.readFloat();
					GameMaster.Instance.createDroppedGun(id, bulletID, bulletNum, pos, dur);
				}
				
				// scene static object
				sceneObjectCount = pkt.readInt32();
				for (int j = 0; j < sceneObjectCount; ++j)
				{
					Vector3 pos;
					int id = pkt.readInt32();
					int tmpl = pkt.readInt32();
					// In this list, duration comes before scale; CREATE_SCENEOBJECT sends scale
					// first.
					float dur = pkt.readFloat();
					float scale = pkt.readFloat();
					pos.x = pkt.readFloat();
					pos.y = pkt.readFloat();
					pos.z = pkt.readFloat();
					int action = pkt.readInt32();
					int status = pkt.readInt32();
					GameMaster.Instance.createSceneObject(id, tmpl, action, pos, dur, scale, status);
				}
			}
			break;
		case NetCode.CMD_RECV.USER_ROUND_OVER:
			{
				if (GameMaster.Instance == null) break;
				
				// The round's earned exp and gold come first; they are followed by the player's
				// new totals and level.
				int team = pkt.readInt32();
				int exp = pkt.readInt32();
				int gold = pkt.readInt32();
				myPlyData.money = pkt.readInt32();
				myPlyData.exp = pkt.readInt32();
				myPlyData.maxExp = pkt.readInt32();
				myPlyData.level = pkt.readInt8();
				bool ready = pkt.readBool();
				
				myPlyData.room.status = Room.Status.end;
				GameMaster.Instance.onGameOver(team, exp, gold, ready);
			}
			break;
		case NetCode.CMD_RECV.USER_SVR_INFO:
			myPlyData.name = pkt.readUTF8String();
			myPlyData.roomNum = pkt.readInt32();
			myPlyData.playerNum = pkt.readInt32();
			myPlyData.verify = pkt.readInt8();
			myPlyData.country = pkt.readString();
			myPlyData.money = pkt.readInt32();
			myPlyData.mi = pkt.readInt32();
			if (onNetDataChanged != null) onNetDataChanged(string.Empty);
			break;
		case NetCode.CMD_RECV.USER_SVR_DATA:
			myPlyData.playerNum = pkt.readInt32();
			myPlyData.roomNum = pkt.readInt32();
			if (onNetDataChanged != null) onNetDataChanged(string.Empty);
			break;
		// Opcode 0 deletes the room. Opcode 2 updates a listed room only and leaves this method
		// when the room is missing. Any other opcode adds the room if needed and updates it.
		case NetCode.CMD_RECV.GAME_UPDATE_ROOM:
			{
				int opcode = pkt.readInt8();
				int rID = pkt.readInt8();
				string pass = pkt.readUTF8String();
				string name = pkt.readUTF8String();
				int plyNum = pkt.readInt8();
				int maxNum = pkt.readInt8();
				int map = pkt.readInt8();
				int mode = pkt.readInt8();
				int submode = pkt.readInt8();
				
				if (opcode == 0)
				{
					foreach (Room r in rooms)
					{
						if (r.id == rID)
						{
							// The loop breaks right after Remove because changing an ArrayList
							// ends its foreach enumeration.
							rooms.Remove(r);
							Debug.Log("Delete room " + rID);
							break;
						}
					}
				}
				else
				{
					Room room = null;
					foreach (Room r in rooms)
					{
						if (r.id == rID)
						{
							room = r;
							break;
						}
					}
					// Returning here skips the onRoomPlayerChanged event for an update to an
					// unlisted room.
					if (opcode == 2 && room == null) return;
					if (room == null)
					{
						room = new Room();
						rooms.Add(room);
					}
					
					room.id = rID;
					room.map = map;
					room.plyNum = plyNum;
					room.maxNum = maxNum;
					room.mode = (Room.Mode)mode;
					room.subMode = (Room.SubMode)submode;
					room.pass = pass;
					// The name is set only while empty, so a listed room keeps its first name.
					if (string.IsNullOrEmpty(room.name))
						room.name = string.IsNullOrEmpty(name) ? DataMgr.randomRoomName : name;
					
					// Clan rooms carry both clan ids and names with no positive-id check, unlike
					// the join reply.
					if (room.mode == Room.Mode.clan)
					{
						room.clan1.id = pkt.readInt32();
						room.clan1.name = pkt.readString();
						room.clan2.id = pkt.readInt32();
						room.clan2.name = pkt.readString();
					}
				}
				
				if (onRoomPlayerChanged != null) onRoomPlayerChanged(string.Empty);
			}
			break;
		// The list arrives in three phases keyed by opcode. Phase 0 rebuilds rooms with id, map,
		// player count, version and mask. Phase 1 adds size, mode, submode and weapon by position.
		// Later phases add time, password, name and clan data. Later phases match rooms by
		// position only, so the phases need the same order and count.
		case NetCode.CMD_RECV.USER_ROOM_LIST:
			{
				int roomNum = pkt.readInt32();
				int opcode = pkt.readInt8();
	            
				if (opcode == 0) rooms.Clear();
				if (opcode == 0)
				{
					for (int i = 0; i < roomNum; ++i)
					{
						Room room = new Room();
						room.id = pkt.readInt8();
						room.map = pkt.readInt8();
						room.plyNum = pkt.readInt8();
						room.ver = pkt.readInt32();
						room.devMask = pkt.readInt8();
						rooms.Add(room);
					}
				}
				else if (opcode == 1)
				{
					for (int i = 0; i < roomNum; ++i)
					{
						// Entries beyond the rooms built in phase 0 stop the loop.
						if (i >= rooms.Count) break;
						Room room = rooms[i] as Room;
						room.maxNum = pkt.readInt8();
						room.mode = (Room.Mode)pkt.readInt8();
						room.subMode = (Room.SubMode)pkt.readInt8();
						room.weapon = (Room.WeaponMode)pkt.readInt8();
					}
				}
				else
				{
					for (int i = 0; i < roomNum; ++i)
					{
						if (i >= rooms.Count) break;
						Room room = rooms[i] as Room;
						room.timeleft = pkt.readFloat();
						room.pass = pkt.readUTF8String();
						room.name = pkt.readUTF8String();
						room.name = room.name.Length == 0 ? DataMgr.randomRoomName : room.name;
						
						if (room.mode == Room.Mode.clan)
						{
							room.clan1.id = pkt.readInt32();
							if (room.clan1.id > 0)
							{
								room.clan1.name = pkt.readString();
								room.clan1.flag = pkt.readInt64();
								room.clan1.score = pkt.readInt32();
							}
							
							room.clan2.id = pkt.readInt32();
							if (room.clan2.id > 0)
							{
								room.clan2.name = pkt.readString();
								room.clan2.flag = pkt.readInt64();
								room.clan2.score = pkt.readInt32();
							}
						}
					}
					
					// Listeners hear about the list only once the opcode 2 phase is done.
					if (onRoomListChanged != null && opcode == 2) onRoomListChanged(string.Empty);
				}
			}
			break;
		// Reads exp, vip and bag capacity, rebuilds slots and usedProps, refreshes the template's
		// props, then reads a card count and four stats before raising onMyItemsChanged.
		case NetCode.CMD_RECV.USER_MY_ITEMS:
			{
				myPlyData.exp = pkt.readInt32();
				myPlyData.vip = pkt.readInt8();
				myPlyData.bagCapacity = pkt.readInt8();
				
				slots.Clear();
				usedProps.Clear();
				
				int n = pkt.readInt8();
				for (int i = 0; i < n; ++i)
				{
					var s = new Slot();
					s.tmpl = pkt.readInt32();
					s.num = pkt.readInt32();
					s.life = pkt.readFloat();
					s.used = pkt.readInt32();
					s.saled = pkt.readInt32();
					// maxLife takes the life just received and timer restarts at 0, so
					// updateSlotsTime counts down from the server's value.
					s.maxLife = s.life;
					s.timer = 0.0f;
					
					slots.Add(s);
				}
				
				n = pkt.readInt8();
				for (int i = 0; i < n; ++i)
				{
					int tmpl = pkt.readInt32();
					usedProps.Add(tmpl);
				}
				
				// The props are refreshed from DataMgr after usedProps is filled, which
				// DataMgr.props() reads.
				myPlyData.tmpl.props = DataMgr.props();
				
				int extraCardNum = pkt.readInt16();
				myPlyData.tmpl.maxHealth = pkt.readFloat();
				myPlyData.tmpl.damage = pkt.readFloat();
				myPlyData.tmpl.armor = pkt.readFloat();
				myPlyData.tmpl.speed = pkt.readFloat();
				
				if (onMyItemsChanged != null) onMyItemsChanged(string.Empty);
			}
			break;
		case NetCode.CMD_RECV.USER_REWARD:
			myPlyData.money = pkt.readInt32();
			myPlyData.exp = pkt.readInt32();
			
			break;
		case NetCode.CMD_RECV.USER_BUY_RELIVE:
			{
				int id = pkt.readInt32();
				// The money field is present and read only when the reviving player is the local
				// one.
				if (id == myPlyData.id) myPlyData.money = pkt.readInt32();
				if (GameMaster.Instance != null) GameMaster.Instance.onPlayerBuyRelive(id);
			}
			break;
		case NetCode.CMD_RECV.USER_SHOP:
			items.Clear();
			int itemNum = pkt.readInt32();
			
			for (int i = 0; i < itemNum; ++i)
			{
				Item item = new Item();
				item.id = pkt.readInt32();
				item.tmpl = pkt.readInt32();
				item.num = pkt.readInt32();
				item.day = pkt.readFloat();
				item.money = pkt.readInt32();
				item.mi = pkt.readInt32();
				item.sfactor = pkt.readInt8();
				item.gfactor = pkt.readInt8();
				items.Add(item);
			}
			break;
		case NetCode.CMD_RECV.USER_SHOP_BUY:
			myPlyData.money = pkt.readInt32();
			myPlyData.mi = pkt.readInt32();
			// The third int of the reply goes to onShopBuy with the success word.
			DataMgr.currentUI.onShopBuy("BUY_SUCCESSED", pkt.readInt32());
			break;
		case NetCode.CMD_RECV.USER_ABANDON_ITEMS:
			if (onAbandonItems != null) onAbandonItems("ABANDON_SUCCESSED");
			break;
		case NetCode.CMD_RECV.USER_COMBINE_ITEM:
			DataMgr.currentUI.onCombineItem("COMBINE_SUCCESSED");
			break;
		case NetCode.CMD_RECV.USER_KILL_REWARD:
			{
				int id = pkt.readInt32();
				int reward = pkt.readInt32();
				int count = pkt.readInt32();
				int day = pkt.readInt32();
				if (GameMaster.Instance != null)
					GameMaster.Instance.onKillingReward(id, reward, count, day);
			}
			break;
		case NetCode.CMD_RECV.USER_FINDPASS:
			if (onFindPassEnd != null) onFindPassEnd(string.Empty);
			break;
		// A list of strings comes first and must be read to reach the bank list that follows. Each
		// entry has "com" replaced by "coins".
		case NetCode.CMD_RECV.USER_IPHONE_STORE:
			{
				int count = pkt.readInt32();
				if (count > 0)
				{
					var pids = new List<string>();
					for (int i = 0; i < count; ++i)
					{
						pids.Add(pkt.readString().Replace("com", "coins"));
					}
				}

				bank.Clear();
				count = pkt.readInt32();
				if (count > 0)
				{
					for (int i = 0; i < count; ++i)
					{
						BankItem item = new BankItem();
						item.tmpl = pkt.readInt8();
						item.name = pkt.readString();
						item.price = pkt.readFloat();
						item.unit = pkt.readString();
						bank.Add(item);
					}
				}
				if (!canPayByGoogleWallet)
					if (onIStoreChanged != null) onIStoreChanged.Invoke(string.Empty);
            }
			break;
		case NetCode.CMD_RECV.USER_ISTORE_BUY_RESULT:
			myPlyData.money = pkt.readInt32();
			myPlyData.mi = pkt.readInt32();
			bool result = pkt.readBool();
			if (onIStoreBuy != null) onIStoreBuy("BUY_SUCCESSED");
			break;
		// Two layouts: inside a match the packet has ids and text only; in menus it also has both
		// names and a room-message flag.
		case NetCode.CMD_RECV.USER_CHAT_MSG:
			if (GameMaster.Instance != null)
			{
				int fromID = pkt.readInt32();
				int targetID = pkt.readInt32();
				string msg = pkt.readUTF8String();
				GameMaster.Instance.onRecChatMsg(fromID, targetID, msg);
			}
			else
			{
				int fromID = pkt.readInt32();
				string fromName = pkt.readUTF8String();
				int targetID = pkt.readInt32();
				string targetName = pkt.readUTF8String();
				string msg = pkt.readUTF8String();
				bool isRoomMsg = pkt.readBool();
                
				(DataMgr.currentUI as MenuUI).onRecChatMsg(fromID, fromName, targetID, targetName, msg, isRoomMsg);
			}
			break;
		case NetCode.CMD_RECV.GAME_JOIN_EXIT_CHAT:
			if (pkt.readBool()) (DataMgr.currentUI as MenuUI).onJoinChatRoom();
			break;
		case NetCode.CMD_RECV.GAME_CREATE_BBOX:
			{
				if (GameMaster.Instance == null) break;
				Vector3 pos;
				int id = pkt.readInt32();
				int tmpl = pkt.readInt32();
				int num = pkt.readInt32();
				float life = pkt.readFloat();
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				GameMaster.Instance.createBonusBox(id, tmpl, num, pos, life);
			}
			break;
			case NetCode.CMD_RECV.GAME_REMOVE_BBOX:
			{
				if (GameMaster.Instance == null) break;
				int id = pkt.readInt32();
				// Any positive value counts as true.
				bool mustCount = (pkt.readInt32() > 0);
				GameMaster.Instance.removeBonusBox(id, mustCount);
			}
			break;
		case NetCode.CMD_RECV.GAME_ADD_AURA:
			{
				if (GameMaster.Instance == null) break;
				int plyID = pkt.readInt32();
				int auraTmpl = pkt.readInt32();
				int durTmpl = pkt.readInt32();
				int status = pkt.readInt32();
				GameMaster.Instance.addAura(plyID, auraTmpl, durTmpl, status);
			}
			break;
		case NetCode.CMD_RECV.GAME_DEL_AURA:
			{
				if (GameMaster.Instance == null) break;
				int plyID = pkt.readInt32();
				int auraTmpl = pkt.readInt32();
				int durTmpl = pkt.readInt32();
				GameMaster.Instance.delAura(plyID, auraTmpl, durTmpl);
			}
			break;
		case NetCode.CMD_RECV.GAME_CREATE_LMINE:
			{
				if (GameMaster.Instance == null) break;
				Vector3 pos;
				int id = pkt.readInt32();
				int ply = pkt.readInt32();
				int tmpl = pkt.readInt32();
				int status = pkt.readInt32();
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				GameMaster.Instance.createLandMine(id, ply, tmpl, pos, status);
			}
			break;
		case NetCode.CMD_RECV.GAME_REMOVE_LMINE:
			{
				if (GameMaster.Instance == null) break;
				int id = pkt.readInt32();
				GameMaster.Instance.removeLandMine(id);
			}
			break;
		// This guard sits before the block, so the whole list is skipped outside a match.
		case NetCode.CMD_RECV.GAME_CREATE_DROPPEDGUN:
			if (GameMaster.Instance == null) break;
			{
				int count = pkt.readInt32();
				for (int i = 0; i < count; ++i)
				{
					int groupID = pkt.readInt32();
					int bulletID = pkt.readInt32();
					int bulletNum = pkt.readInt32();
					float dur = pkt.readFloat();
					Vector3 pos;
					pos.x = pkt.readFloat();
					pos.y = pkt.readFloat();
					pos.z = pkt.readFloat();
					GameMaster.Instance.createDroppedGun(groupID, bulletID, bulletNum, pos, dur);
				}
			}
			break;
		case NetCode.CMD_RECV.GAME_REMOVE_DROPPEDGUN:
			if (GameMaster.Instance == null) break;
			{
				int count = pkt.readInt32();
				for (int i = 0; i < count; ++i)
				{
					int groupID = pkt.readInt32();
					GameMaster.Instance.removeDroppedGun(groupID);
				}
			}
			break;
		case NetCode.CMD_RECV.USER_PICK_GUN:
			{
				if (GameMaster.Instance == null) break;
				int playerID = pkt.readInt32();
				int groupID = pkt.readInt32();
				GameMaster.Instance.pickGun(playerID, groupID);
			}
			break;
		// Each object is read as id, template, scale, duration, position, action and status.
		case NetCode.CMD_RECV.CREATE_SCENEOBJECT:
			if (GameMaster.Instance == null) break;
			int createCount = pkt.readInt32();
			for (int i = 0; i < createCount; ++i)
			{
				Vector3 pos;
				int id = pkt.readInt32();
				int tmpl = pkt.readInt32();
				float scale = pkt.readFloat();
				float dur = pkt.readFloat();
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				int action = pkt.readInt32();
				int status = pkt.readInt32();
				GameMaster.Instance.createSceneObject(id, tmpl, action, pos, dur, scale, status);
			}
			break;
		case NetCode.CMD_RECV.REMOVE_SCENEOBJECT:
			if (GameMaster.Instance == null) break;
			int removeCount = pkt.readInt32();
			for (int i = 0; i < removeCount; ++i)
			{
				int id = pkt.readInt32();
				GameMaster.Instance.removeSceneObject(id);
			}
			break;
		case NetCode.CMD_RECV.GAME_DROP:
			{
				if (GameMaster.Instance == null) break;
				Debug.Log("GAME_DROP");
				GameMaster.Instance.gameDrop();
			}
			break;
		case NetCode.CMD_RECV.GAME_NEED_BALANCE:
			{
				if (GameMaster.Instance == null) break;
				float val = pkt.readFloat();
				GameMaster.Instance.needTeamBalance(val);
				
				Debug.Log("GAME_NEED_BALANCE " + val);
			}
			break;
		case NetCode.CMD_RECV.GAME_BALANCE:
			{
				if (GameMaster.Instance == null) break;
				int playerID = pkt.readInt32();
				int team = pkt.readInt32();
				
				// The local player's stored team follows any balance move that names it.
				if (playerID == myPlyData.id) myPlyData.team = team;
				GameMaster.Instance.changeGroup(playerID, team);
			}
			break;
		case NetCode.CMD_RECV.GAME_BOOM_EXPLODE:
			{
				if (GameMaster.Instance == null) break;
				int id = pkt.readInt32();
				int fromTmpl = pkt.readInt16();
				Vector3 pos;
				pos.x = pkt.readFloat();
				pos.y = pkt.readFloat();
				pos.z = pkt.readFloat();
				GameMaster.Instance.missileExplode(id, fromTmpl, pos);
			}
			break;
		case NetCode.CMD_RECV.GAME_USED_ACTBAR:
			{
				if (GameMaster.Instance == null) break;
				int plyID = pkt.readInt32();
				GameMaster.Instance.usedActBar(plyID);
			}
			break;
		case NetCode.CMD_RECV.GAME_SYS_MSG:
			// C# evaluates arguments left to right, so the level int is read before the text.
			if (onSvrMsgRec != null) onSvrMsgRec(pkt.readInt32(), pkt.readUTF8String());
			break;
		case NetCode.CMD_RECV.USER_BUY_GAMECOIN:
			myPlyData.money = pkt.readInt32();
			myPlyData.mi = pkt.readInt32();
			if (onGameCoinBuyEnd != null) onGameCoinBuyEnd("");
			break;
		// Shows a password prompt for the room; joinRoomInputPass runs when it is confirmed.
		case NetCode.CMD_RECV.GAME_JOIN_PLY_NEED_PWD:
			{
				int roomID = pkt.readInt32();
				DataMgr.pop.showInputPass(roomID, joinRoomInputPass);
			}
			break;
		// Applies only to the local player. A positive clan id carries the full clan, its members
		// and its pending requests; a zero id clears a clan the player had.
		case NetCode.CMD_RECV.USER_UPDATE_CLAN:
			{
				int uid = pkt.readInt32();
				if (myPlyData.id != uid) break;
				
				int cid = pkt.readInt32();
				if (cid > 0)
				{
					myPlyData.clan.id = cid;
					myPlyData.clan.name = pkt.readString();
					myPlyData.clan.capacity = pkt.readInt8();
					myPlyData.clan.flag = pkt.readInt64();
					myPlyData.clan.leader = pkt.readInt32();
					myPlyData.clan.score = pkt.readInt32();
					myPlyData.clan.win = pkt.readInt32();
					myPlyData.clan.draw = pkt.readInt32();
					myPlyData.clan.lose = pkt.readInt32();
					
					myPlyData.clan.num = pkt.readInt32();
					var members = new List<ClanMember>();
					// Cleared before the member list is read and set again only if the local
					// player's id is among the members.
					myPlyData.clanMember = null;
					for (int i = 0; i < myPlyData.clan.num; ++i)
					{
						var member = new ClanMember();
						member.id = pkt.readInt32();
						member.name = pkt.readUTF8String();
						member.memRank = pkt.readInt8();
						member.level = pkt.readInt8();
						member.ctry = pkt.readString();
						member.online = pkt.readBool();
						members.Add(member);
						if (member.id == myPlyData.id)
						{
							myPlyData.clanMember = member;
						}
					}
					// Stored as null when there are no members.
					myPlyData.clan.members = members.Count > 0 ? members.ToArray() : null;
					
					myPlyData.clan.requests = readClanRequests(pkt);
					
					if (GameMaster.Instance == null)
					{
						(DataMgr.currentUI as MenuUI).onMyClanChanged();
					}
				}
				else if (myPlyData.clan.id > 0)
				{
					myPlyData.clan.id = 0;
					myPlyData.clan.reset();
					if (GameMaster.Instance == null)
					{
						(DataMgr.currentUI as MenuUI).onMyClanChanged();
					}
				}
			}
			break;
		// For the sender this confirms the request was sent; for members of the target clan the
		// packet carries the updated request list.
		case NetCode.CMD_RECV.USER_JOIN_CLAN:
			{
				int uid = pkt.readInt32();
				if (myPlyData.id == uid)
				{
					DataMgr.pop.showOK();
					DataMgr.pop.contentText = DataMgr.localString("joinclanreqsendok");
					break;
				}
				
				int cid = pkt.readInt32();
				if (myPlyData.clan.id != cid) break;
				
				myPlyData.clan.requests = readClanRequests(pkt);
				
				if (GameMaster.Instance == null)
				{
					(DataMgr.currentUI as MenuUI).onMyClanChanged();
				}
			}
			break;
		// The map is updated in the room list first; the boss id and player list are read only
		// when the packet is for the local player's room.
		case NetCode.CMD_RECV.USER_UPDATE_ROOM:
			{
				int roomID = pkt.readInt8();
				int map = pkt.readInt8();
				foreach (Room r in rooms)
				{
					if (r.id == roomID)
					{
						r.map = map;
						break;
					}
				}
				
				if (myPlyData.room.id != roomID) break;
				
				int boss = pkt.readInt32();
				myPlyData.room.boss = boss;
				myPlyData.room.map = map;

				myPlyData.room.plys.Clear();
				int n = pkt.readInt8();
				for (int i = 0; i < n; ++i)
				{
					PlayerBase p = new PlayerBase();
					p.id = pkt.readInt32();
	                p.teamid = pkt.readInt8();
	                p.name = pkt.readUTF8String();
	                p.ctry = pkt.readString();
	                p.ready = pkt.readBool();
					myPlyData.room.plys.Add(p.id, p);
				}
				
				if (GameMaster.Instance == null)
				{
					(DataMgr.currentUI as MenuUI).onUpdateClanRoom();
				}
			}
			break;
		// Only a kick aimed at the local player resets its data and tells the menu.
		case NetCode.CMD_RECV.USER_KICK_ROOM_PLY:
			{
				int kickID = pkt.readInt32();
				if (myPlyData.id != kickID) break;
				
				myPlyData.reset();
				if (GameMaster.Instance == null)
				{
					(DataMgr.currentUI as MenuUI).onBeKicked();
				}
			}
			break;
		// Marks the local player's room ready and stores the map and the time until restart.
		case NetCode.CMD_RECV.USER_START_GAME:
			{
				int roomID = pkt.readInt8();
				if (roomID != myPlyData.room.id) break;
				
				myPlyData.room.map = pkt.readInt8();
				myPlyData.room.timeToRestart = pkt.readFloat();
				myPlyData.room.status = Room.Status.ready;
				
				if (GameMaster.Instance == null)
				{
					(DataMgr.currentUI as MenuUI).onStartGame();
				}
			}
			break;
		// A positive time is a countdown and nothing else is read. At zero, the scores are
		// cleared, the clock is set, and each listed player is reset with a template and pose.
		case NetCode.CMD_RECV.USER_RESTART_GAME:
			{
				int roomID = pkt.readInt8();
				if (roomID != myPlyData.room.id || GameMaster.Instance == null) break;
				
				int time = pkt.readInt8();
				GameMaster.Instance.onRestartGame(time);
				if (time > 0) break;
				
				myPlyData.room.score1 = 0;
				myPlyData.room.score2 = 0;
				myPlyData.room.timeleft = pkt.readFloat();
				
				int count = pkt.readInt8();
				for (int i = 0; i < count; ++i)
				{
					int id = pkt.readInt32();
					PlayerTmpl tpl = new PlayerTmpl();
					tpl.tmpl = pkt.readInt32();
					tpl.health = pkt.readFloat();
					tpl.maxHealth = pkt.readFloat();
					tpl.armor = pkt.readFloat();
					tpl.damage = pkt.readFloat();
					tpl.speed = pkt.readFloat();
					
					Vector3 pos;
					pos.x = pkt.readFloat();
					pos.y = pkt.readFloat();
					pos.z = pkt.readFloat();
					
					Quaternion rot;
					rot.x = pkt.readFloat();
					rot.y = pkt.readFloat();
					rot.z = pkt.readFloat();
					rot.w = pkt.readFloat();
					
					GameMaster.Instance.onRestartGame(id, tpl, pos, rot);
				}
			}
			break;
		case NetCode.CMD_RECV.USER_VERIFY_MAIL:
			{
				int id = pkt.readInt32();
				int verify = pkt.readInt8();
				string mail = pkt.readString();
				if (myPlyData.id != id) break;
				
				myPlyData.verify = verify;
				myPlyData.mail = mail;
				(DataMgr.currentUI as MenuUI).onMailVerifyOver(string.Empty);
			}
			break;
		// The new password is saved to DataMgr.cfg so the next login uses it.
		case NetCode.CMD_RECV.USER_CHANGE_PASS:
			{
				int id = pkt.readInt32();
				string pass = pkt.readString();
				
				if (myPlyData.id != id) break;
	            
				DataMgr.cfg.userPass = pass;
				DataMgr.cfg.write();
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString("passchangedok");
			}
			break;
		case NetCode.CMD_RECV.USER_CHANGE_NAME:
			{
				int id = pkt.readInt32();
				string name = pkt.readUTF8String();
				
				if (myPlyData.id != id) break;
	            
				myPlyData.name = name;
				DataMgr.cfg.userName = name;
				DataMgr.cfg.write();
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString("namechangedok");
			}
			break;
		// Rebuilds clans only for a reply addressed to the local player, then tells MenuUI.
		case NetCode.CMD_RECV.USER_CLAN_LIST:
			{
				int id = pkt.readInt32();
				
				if (myPlyData.id != id) break;
	            
				clans.Clear();
				int count = pkt.readInt8();
				for (int i = 0; i < count; ++i)
				{
					Clan clan = new Clan();
					clan.id = pkt.readInt32();
					clan.name = pkt.readString();
					clan.num = pkt.readInt8();
					clan.capacity = pkt.readInt8();
					clan.win = pkt.readInt32();
					clan.draw = pkt.readInt32();
					clan.lose = pkt.readInt32();
					clans.Add(clan);
				}
				
				(DataMgr.currentUI as MenuUI).onShowClanList();
			}
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// The room id and password come from popup data slots 0 and 1. joinRoom may still show the
	/// rejoin wait instead of sending.
	/// </summary>
	private void joinRoomInputPass(PopFrame.Button btn)
	{
		int roomID = (int)DataMgr.pop.data(0);
		string pass = (string)DataMgr.pop.data(1);
		DataMgr.pop.showLoadFrame();
		joinRoom(roomID, pass);
	}
	
	/// <summary>
	/// Reads a count and that many requests, each with id, UTF-8 name, level byte and country;
	/// returns null when the count is zero.
	/// </summary>
	private ClanRequest[] readClanRequests(Packet pkt)
	{
		int reqNum = pkt.readInt32();
		var requests = new List<ClanRequest>();
		for (int i = 0; i < reqNum; ++i)
		{
			var req = new ClanRequest();
			req.id = pkt.readInt32();
			req.name = pkt.readUTF8String();
			req.level = pkt.readInt8();
			req.ctry = pkt.readString();
			requests.Add(req);
		}
		return requests.Count > 0 ? requests.ToArray() : null;
	}
	
	public void checkPurchaseStatus()
	{
	}
}
