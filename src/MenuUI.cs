/*
 * Drives the main-menu scene. Start builds the load, main, sub, about, option and profile frames,
 * subscribes to the shared game server's events, and picks the first screen from the server's
 * mode. Update and OnGUI forward to the frames and the shared popup, and both do nothing while no
 * game server exists. Button names from the frames go into onBtnClicked, which switches screens
 * with hideAll followed by one frame made visible, opens popups, or starts short delayed
 * coroutines that call the server. Server replies come back through the subscribed handlers and
 * the overrides, which mostly refresh SubMenu only while it is visible and in the matching mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("UIScript/MenuUI")]
public class MenuUI : UIBase
{
    /// <summary>
    /// Initialized first in Start, before DataMgr configures itself and loads its data.
    /// </summary>
    public DataCenter dataCenter;
    /// <summary>
    /// Played for every non-empty button name passed to onBtnClicked.
    /// </summary>
    public AudioSource btnClick;
    /// <summary>
    /// Handed only to SubMenu in Start, together with showCamera.
    /// </summary>
    public Transform showObject;
    public Camera showCamera;

    /// <summary>
    /// The frames are built in Start. hideAll, Update and drawUIElements use them with no null
    /// checks, so Start must have run before any of those.
    /// </summary>
    protected LoadFrame mLoadFrame;
    protected MainMenu mMainMenu;
    protected SubMenu mSubMenu;
    protected AboutFrame mAboutFrame;
    protected OptionMenu mOptionMenu;
    protected ProfileFrame mProfileFrame;
    /// <summary>
    /// False for MainMenu_Single and true for MainMenu_Online; onServerConfig reads it to choose
    /// between downloading the server list and starting a single game.
    /// </summary>
    private bool mOnlineGame;
    /// <summary>
    /// Set only in single mode by createGameServer; the first onNetDataChanged clears it and hides
    /// the loading popup.
    /// </summary>
    private bool mWaitingData;
    /// <summary>
    /// Counts loginMinicraft attempts and is raised after each one ends. The Login_MiniCraft button
    /// refuses new attempts once it reaches 3, and each attempt first waits 3 + 2^count seconds.
    /// </summary>
    private int mAutoRegisterTime;

    protected string currentSelected = string.Empty;

    private void Awake()
    {
    }

    /// <summary>
    /// Order matters: the data center and DataMgr data are ready before any frame is built, and
    /// createGameServer runs after all frames exist because its branches call hideAll and
    /// onBtnClicked, which touch every frame.
    /// </summary>
    void Start()
    {
        dataCenter.init();
        DataMgr.preConfig();
        DataMgr.loadAllData();
        // Publishes this component to DataMgr as the active UI.
        DataMgr.currentUI = this;
        // The menu needs a free, visible pointer.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        mLoadFrame = new LoadFrame();
        mLoadFrame.visible = false;
        mLoadFrame.setLayout(0, 0, Screen.width, Screen.height, GUIAlign.Center);

        mMainMenu = new MainMenu();
        mMainMenu.visible = true;
        mMainMenu.onBtnClicked += onBtnClicked;
        // The main menu fills the bottom 80% of the screen; background() draws the logo in the
        // band above it.
        mMainMenu.setLayout(0, 0, Screen.width, Screen.height * 0.8f, GUIAlign.Bottom);

        mSubMenu = new SubMenu();
        mSubMenu.visible = false;
        // SubMenu receives the preview camera and object that it renders.
        mSubMenu.showCamera = showCamera;
        mSubMenu.showObject = showObject;
        mSubMenu.onBtnClicked += onBtnClicked;
        mSubMenu.setLayout(0, 0, Screen.width, Screen.height, GUIAlign.Center);

        mAboutFrame = new AboutFrame();
        mAboutFrame.visible = false;
        mAboutFrame.onBtnClicked += onBtnClicked;
        mAboutFrame.setLayout(0, 0, Screen.width, Screen.height * 0.8f, GUIAlign.Bottom);

        mOptionMenu = new OptionMenu();
        mOptionMenu.visible = false;
        mOptionMenu.onBtnClicked += onBtnClicked;
        // Unlike the other frames, the option menu takes its rectangle from DataMgr.screenRect
        // rather than from the raw screen size.
        mOptionMenu.setLayout(DataMgr.screenRect);

        mProfileFrame = new ProfileFrame();
        // Starts in login-or-register mode at 40% by 60% of the screen, centered.
        mProfileFrame.mode = ProfileFrame.Mode.LOGIN_OR_REG;
        mProfileFrame.visible = false;
        mProfileFrame.onBtnClicked += onBtnClicked;
        mProfileFrame.setLayout(0, 0, Screen.width * 0.4f, Screen.height * 0.6f, GUIAlign.Center);

        // Begins with the popup hidden; createGameServer may show it again in the next call.
        DataMgr.pop.hide();
        // This dereferences DataMgr.gameServer unguarded, so the server object must already exist
        // when Start runs.
        createGameServer();
        
        // The return value is not used here.
        DataMgr.checkWeaponDatas();
    }

    /// <summary>
    /// Only the load, sub, main and profile frames and the tooltip get per-frame updates.
    /// </summary>
    private void Update()
    {
        if (DataMgr.gameServer == null)
        {
            return;
        }
        mLoadFrame.update();
        mSubMenu.update();
        mMainMenu.update();
        mProfileFrame.update();
        DataMgr.tooltip.update();
    }

    /// <summary>
    /// The logo is drawn first so everything else covers it. While the popup is up, the frames are
    /// drawn only in the Repaint event and only behind a loading popup. They stay visible but get
    /// no input events, and any other popup type is drawn without them. The SubMenu message is
    /// drawn above the frames and the popup last, on top.
    /// </summary>
    private void OnGUI()
    {
        if (DataMgr.gameServer == null)
        {
            return;
        }
        background();
        if (DataMgr.pop.isVisible)
        {
            if (Event.current.type == EventType.Repaint && DataMgr.pop.type == PopFrame.Type.loading)
                drawUIElements();
            mSubMenu.msg.draw();
            DataMgr.pop.draw();
        }
        else
        {
            drawUIElements();
            mSubMenu.msg.draw();

        }
    }

    /// <summary>
    /// Unhooks from the game server so its events no longer reach a destroyed menu.
    /// </summary>
    void OnDestroy()
    {
        clear();
    }

    /// <summary>
    /// In IMMediate-mode GUI, later draws appear on top, so the profile frame covers the others and
    /// the tooltip covers everything.
    /// </summary>
    private void drawUIElements()
    {
        mLoadFrame.onGUI();
        mMainMenu.onGUI();
        mSubMenu.onGUI();
        mAboutFrame.onGUI();
        mOptionMenu.onGUI();
        mProfileFrame.onGUI();
        DataMgr.tooltip.draw();
    }

    /// <summary>
    /// Hides all six frames and clears the selection and the message text on the sub, main and
    /// profile frames, so a new screen starts without stale text. SubMenu.mode and the shared popup
    /// are left unchanged; callers set those themselves.
    /// </summary>
    private void hideAll()
    {
        mLoadFrame.visible = false;
        mMainMenu.visible = false;
        mAboutFrame.visible = false;
        mOptionMenu.visible = false;
        mProfileFrame.visible = false;
        mSubMenu.visible = false;

        mSubMenu.selected = 0;
        mSubMenu.msg.text = string.Empty;
        mMainMenu.msg.text = string.Empty;

        mProfileFrame.msg.text = string.Empty;
    }

    /// <summary>
    /// Subscribes this menu to every server event that clear later removes, then chooses the
    /// opening screen from server.mode. No screen is chosen for any other mode value.
    /// </summary>
    private void createGameServer()
    {
        GameServer server = DataMgr.gameServer;
        server.onJoinRoom += onJoinRoom;
        server.onNetDataChanged += onNetDataChanged;
        server.onLoginOK += onLoginOK;
        server.onLoginFailed += onLoginFailed;
        server.onRoomListChanged += onRoomListChanged;
        server.onRoomPlayerChanged += onRoomPlayerChanged;
        server.onMyItemsChanged += onMyItemsChanged;
        server.onShopChanged += onShopChanged;
        server.onAbandonItems += onAbandonItems;
        server.onSvrMsgRec += onSvrMsgRec;
        server.onIStoreChanged += onIStoreChanged;
        server.onIStoreBuy += onIStoreBuy;
        server.onFindPassEnd += onFindPassEnd;
        server.onGameCoinBuyEnd += onGameCoinBuyEnd;
        // Single mode shows SubMenu behind a loading popup until the first net-data event arrives.
        if (server.mode == GameServer.GAME_MODE_SINGLE)
        {
            hideAll();
            mSubMenu.mode = 0;
            mSubMenu.visible = true;
            mWaitingData = true;
            DataMgr.pop.showLoading();
        }
        else if (server.mode == GameServer.GAME_MODE_MULTI)
        {
            hideAll();
            mSubMenu.mode = 0;
            mSubMenu.visible = true;
            DataMgr.pop.showLoadFrame();
            DataMgr.gameServer.joinRoom(DataMgr.cacheRoomData.roomID, DataMgr.cacheRoomData.pass);
        }
        else if (server.mode == GameServer.GAME_MODE_ONLINE)
        {
            hideAll();
            mMainMenu.visible = true;
            DataMgr.pop.showLoading();
            DataMgr.gameServer.connect(DataMgr.gameServer.cacheIP, DataMgr.gameServer.cachePort);
        }
        else if (server.mode == GameServer.GAME_MODE_STARTUP)
        {
            hideAll();
            mMainMenu.visible = true;
            onBtnClicked("MainMenu_Single");
        }
    }

    /// <summary>
    /// Mirrors createGameServer handler for handler. It also stops every coroutine so no delayed
    /// request fires after the menu is gone.
    /// </summary>
    void clear()
    {
        GameServer server = DataMgr.gameServer;
        server.onJoinRoom -= onJoinRoom;
        server.onNetDataChanged -= onNetDataChanged;
        server.onLoginOK -= onLoginOK;
        server.onLoginFailed -= onLoginFailed;
        server.onRoomListChanged -= onRoomListChanged;
        server.onRoomPlayerChanged -= onRoomPlayerChanged;
        server.onMyItemsChanged -= onMyItemsChanged;
        server.onShopChanged -= onShopChanged;
        server.onAbandonItems -= onAbandonItems;
        server.onSvrMsgRec -= onSvrMsgRec;
        server.onIStoreChanged -= onIStoreChanged;
        server.onIStoreBuy -= onIStoreBuy;
        server.onFindPassEnd -= onFindPassEnd;
        server.onGameCoinBuyEnd -= onGameCoinBuyEnd;
        StopAllCoroutines();
    }

    /// <summary>
    /// Routes on the exact button name. objs carries extra arguments for some names, such as report
    /// text, a player id, a clan id, or an item with its index and divisor. An empty name plays no
    /// click and matches no branch, and unknown names do nothing.
    /// </summary>
    public void onBtnClicked(string btnName, params object[] objs)
    {
        if (btnName.Length > 0)
        {
            btnClick.Play();
        }
        // If static data loads locally, the single game starts at once. Otherwise the server
        // configuration is fetched with mOnlineGame false, and onServerConfig then loads the data
        // and starts the single game.
        if (btnName == "MainMenu_Single")
        {
            DataMgr.checkAndroidManifest();
            DataMgr.checkWeaponDatas();
            if (DataMgr.loadStaticData())
            {
                startSingleGame();
            }
            else
            {
                mOnlineGame = false;
                DataMgr.pop.showLoading();
                DataMgr.gameServer.startOnlineGame();
            }
        }
        else if (btnName == "MainMenu_Online")
        {
            DataMgr.checkAndroidManifest();
            DataMgr.checkWeaponDatas();
            // With mOnlineGame true, onServerConfig continues on to download the server list.
            mOnlineGame = true;
            DataMgr.pop.showLoading();
			DataMgr.pop.hintText = "Connecting to server...";
            DataMgr.gameServer.startOnlineGame();
        }
        else if (btnName == "MainMenu_Option")
        {
            hideAll();
            // Copies the saved settings into the live values before the option menu opens, so the
            // menu edits the live values and OptionMenu_Back writes them back.
            AudioListener.volume = DataMgr.cfg.soundVolume;
            LodChecker.factor = 1f;
            DataMgr.sensitivity = DataMgr.cfg.sensitivity;
            DataMgr.graphicRank = DataMgr.cfg.graphicRank;
            mOptionMenu.visible = true;
            mOptionMenu.mode = OptionMenu.Mode.SHARE;
        }
        else if (btnName == "OptionMenu_Back")
        {
            // This comparison must happen before the copy below, which would make the two values
            // equal.
            bool isRestartGame = (DataMgr.cfg.graphicRank != DataMgr.graphicRank);
            
            DataMgr.cfg.soundVolume = AudioListener.volume;
            DataMgr.cfg.sensitivity = DataMgr.sensitivity;
            DataMgr.cfg.graphicRank = DataMgr.graphicRank;
            
            if (isRestartGame)
            {
                // A changed graphic rank only takes effect on relaunch, so the player is offered
                // to quit. The settings are still written and the main menu shown underneath the
                // popup.
                DataMgr.pop.showOKNO(exitApplication);
                DataMgr.pop.contentText = DataMgr.localString("needrelunchgame");
            }
            
            DataMgr.cfg.write();
            hideAll();
            mMainMenu.visible = true;
        }
        else if (btnName == "MainMenu_About")
        {
            hideAll();
            mAboutFrame.visible = true;
        }
        else if (btnName == "AboutFrame_Back")
        {
            hideAll();
            mMainMenu.visible = true;
        }
        else if (btnName == "ProfileFrame_GO")
        {
        }
        else if (btnName == "Login_NO")
        {
            // Cancelling login also drops the connection.
            DataMgr.gameServer.disconnect();
            hideAll();
            mMainMenu.visible = true;
        }
        else if (btnName == "Register_OK")
        {
            hideAll();
            mLoadFrame.visible = true;
            DataMgr.gameServer.registerAccount(mProfileFrame.userName, mProfileFrame.password, string.Empty); 
        }
        else if (btnName == "Login_OK")
        {
            // Clears the Game Center flag and sends the login two seconds later using the profile
            // frame's fields; see requestLoginAtProfileFrame.
            hideAll();
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
            DataMgr.loginFromGameCenter = false;
            StartCoroutine(requestLoginAtProfileFrame());
        }
        else if (btnName == "Login_MiniCraft")
        {
            // With a count of 3 or more, further automatic-login attempts are refused with a
            // popup.
            if (mAutoRegisterTime >= 3)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("You have try too many times.");
            }
            else
            {
                hideAll();
                mLoadFrame.randomText();
                mLoadFrame.visible = true;
                StartCoroutine(loginMinicraft());
                
            }

        }
        else if (btnName == "Login_GameCenter")
        {
            hideAll();
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
            // The result arrives in onSocialAuthenticateEnd.
            Social.Active.Authenticate(Social.localUser, onSocialAuthenticateEnd);
        }
        else if (btnName == "ProfileFrame_JoinRoom")
        {
        }
        else if (btnName == "MainMenu_ShowProfile")
        {
            hideAll();
            mProfileFrame.mailSign = DataMgr.cfg.verified;
            mProfileFrame.visible = true;
        }
        else if (btnName == "SubMenu_QuickGame")
        {
            if (!DataMgr.checkWeaponDatas())
            {
                return;
            }
            // When ping exceeds DataMgr.warningPing the player confirms first, and the OK/NO popup
            // calls quickStartPlay. Otherwise it is called directly with a null button.
            if (DataMgr.gameServer.ping > DataMgr.warningPing)
            {
                DataMgr.pop.showOKNO(quickStartPlay);
                DataMgr.pop.contentText = DataMgr.localString("warningpingmessage");
            }
            else
            {
                quickStartPlay(null);
            }
        }
        else if (btnName == "SubMenu_RoomList")
        {
            hideAll();
            // The room list is requested after one second. onRoomListChanged then replaces the
            // load frame with the list.
            StartCoroutine(requestRoomList());
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
        }
        else if (btnName == "SubMenu_Account")
        {
            hideAll();
            mSubMenu.selected = 0;
            mSubMenu.visible = true;
            mSubMenu.showAccountData();
        }
        else if (btnName == "SubMenu_Friends")
        {
            hideAll();
            mSubMenu.selected = 0;
            StartCoroutine(requestFriends());
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
        }
        else if (btnName == "SubMenu_ChatBar")
        {
            hideAll();
            mSubMenu.selected = 0;
            StartCoroutine(requestJoinChatRoom());
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
        }
        else if (btnName == "SubMenu_Shop")
        {
            // Shop and market are shown from data already held and send no request here.
            hideAll();
            mSubMenu.visible = true;
            mSubMenu.showShopList();
        }
        else if (btnName == "SubMenu_Market")
        {
            hideAll();
            mSubMenu.visible = true;
            mSubMenu.showMarketList();
        }
        else if (btnName == "SubMenu_Back")
        {
            // Logs out only after confirmation; see confirmLogout.
            DataMgr.pop.showOKNO(confirmLogout);
            DataMgr.pop.contentText = DataMgr.localString("logoutnow?");
        }
        else if (btnName == "SubMenu_SendReport")
        {
            // Reports are limited to one per ten minutes by HttpHandler.lastReportSendTime. If the
            // last one went out 4 minutes ago, 4 < 10 and the popup refuses. objs[0] holds the
            // report text.
            if ((System.DateTime.Now - HttpHandler.lastReportSendTime).TotalMinutes < 10)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("youhavesentareportrecently");
            }
            else
            {
                StartCoroutine(requestSendReport(objs[0] as string));
                mSubMenu.mode = 0;
            }

        }
        else if (btnName == "AboutFrame_SendReport")
        {
            // Same limit as SubMenu_SendReport, but this path sends through
            // requestSendReportOffline, which does not need an online connection.
            if ((System.DateTime.Now - HttpHandler.lastReportSendTime).TotalMinutes < 10)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("youhavesentareportrecently");

            }
            else
            {
                StartCoroutine(requestSendReportOffline(objs[0] as string));
                mAboutFrame.mode = 0;
            }
 
        }
        else if (btnName == "RoomList_Back")
        {
            hideAll();
            mSubMenu.mode = 0;
            mSubMenu.visible = true;
        }
        else if (btnName == "RoomList_Join")
        {
            if (!DataMgr.checkWeaponDatas())
            {
                return;
            }
            DataMgr.pop.showLoadFrame();
            // mSubMenu.selected is passed as the room id, with an empty password.
            DataMgr.gameServer.joinRoom(mSubMenu.selected, string.Empty);
        }
        else if (btnName == "RoomList_JoinWithPass")
        {
            if (!DataMgr.checkWeaponDatas())
            {
                return;
            }

            // Popup slot 0 must hold a boxed int room id and slot 1 a string password, or the
            // casts throw.
            int roomID = (int)DataMgr.pop.data(0);
            string password = (string)DataMgr.pop.data(1);

            DataMgr.pop.showLoadFrame();
            DataMgr.gameServer.joinRoom(roomID, password);

        }
        else if (btnName == "RoomList_Create")
        {
            if (!DataMgr.checkWeaponDatas())
            {
                return;
            }

            // The slot layout for room creation is: 0 map index, 1 password, 2 player-count index,
            // 3 time index, 4 mode index, 6 room name, 7 sub-mode index.
            int mapIndex = (int)DataMgr.pop.data(0);
            string pass = (string)DataMgr.pop.data(1);
            string roomName = (string)DataMgr.pop.data(6);
            int plyRank = (int)DataMgr.pop.data(2);
            int timeRank = (int)DataMgr.pop.data(3);
            int modeRank = (int)DataMgr.pop.data(4);
            int subMode = (int)DataMgr.pop.data(7);

            // The popup holds list indexes, which are mapped through DataMgr's valid-value tables
            // here. A player-count index of 2 becomes roomValidPlys[2]. The map index is passed on
            // unmapped.
            plyRank = DataMgr.roomValidPlys[plyRank];
            timeRank = DataMgr.roomValidTimes[timeRank];
            modeRank = (int)DataMgr.roomValidModes[modeRank];
            subMode = (int)DataMgr.roomValidSubModes[subMode];

            DataMgr.pop.showLoadFrame();
            DataMgr.gameServer.createRoom(
                roomName,
                mapIndex,
                pass,
                plyRank,
                timeRank,
                modeRank,
                subMode);
		}
		else if (btnName == "Account_CreateClan")
		{
			if (!DataMgr.checkWeaponDatas())
	        {
	            return;
	        }

			string clanName = (string)DataMgr.pop.data(0);
			// Names shorter than three characters get a message in the sub menu and no request.
			if (string.IsNullOrEmpty(clanName) || clanName.Length < 3)
			{
				this.mSubMenu.msg.text = DataMgr.localString("Please Enter More Than 2 Chars");
			}
			else
			{
				DataMgr.pop.showLoading();
				DataMgr.gameServer.createClan(clanName);
			}
		}
		else if (btnName == "Account_DisbandClan")
		{
			DataMgr.pop.showLoading();
			DataMgr.gameServer.disbandClan();
		}
        else if (btnName == "Account_JoinClan")
        {
			// A missing or non-string clan id returns silently, without a loading popup.
			string clanID = objs[0] as string;
			if (string.IsNullOrEmpty(clanID)) return;
            DataMgr.pop.showLoading();
			DataMgr.gameServer.joinClan(clanID);
        }
        else if (btnName == "Account_ClanList")
        {
            // The loading popup goes up first, and onShowClanList acts only while that loading
            // popup is still shown.
            DataMgr.pop.showLoading();
            StartCoroutine(requestClanlist());
        }
		else if (btnName == "Account_AddClanMember")
		{
			// Popup slot 0 holds a member name and slot 1 a player id as text. Both empty means
			// nothing to do. A case-insensitive name match or an id match with an existing member
			// just closes the popup. Otherwise the request goes out with the id parsed, and a
			// non-numeric id such as "abc" is sent as 0.
			string mem = (string)DataMgr.pop.data(0);
			string plyID = (string)DataMgr.pop.data(1);
			if (string.IsNullOrEmpty(mem) && string.IsNullOrEmpty(plyID)) return;

			foreach (ClanMember cm in DataMgr.gameServer.myPlyData.clan.members)
			{
				if (mem.ToLower() == cm.name.ToLower() || plyID==cm.id.ToString())
				{
					DataMgr.pop.hide();
					return;
				}
			}
			
			DataMgr.pop.showLoading();
			DataMgr.gameServer.addClanMember(mem, int.TryParse(plyID, out int id) ? id : 0);
		}
        else if (btnName == "MyItems_Back")
        {
            hideAll();
            mSubMenu.mode = 0;
            mSubMenu.visible = true;
        }
        else if (btnName == "Garage_Back")
        {
            hideAll();
            mSubMenu.mode = 0;
            mSubMenu.visible = true;
        }
        else if (btnName == "MyItems_Abandon")
        {
            // The selection is read before hideAll because hideAll resets mSubMenu.selected to 0.
            int selected = mSubMenu.selected;
            hideAll();
            StartCoroutine(requestAbandonItems(selected));
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
        }
        else if (btnName == "Shop_Back")
        {
            hideAll();
            mSubMenu.mode = 0;
            mSubMenu.visible = true;
        }

        else if (btnName == "ChatBar_Back")
        {
            hideAll();
            mSubMenu.mode = 0;
            mSubMenu.visible = true;
            // The server is also told to leave the chat room.
            DataMgr.gameServer.requestExitChatRoom();
        }
        else if (btnName == "RoomFirstUI_Back")
        {
            hideAll();
            mSubMenu.mode = 0;
			// Leaving the room lobby clears its chat, leaves the room on the server, and resets
			// the local player data.
			mSubMenu.clearRoomChatMsg();
            mSubMenu.visible = true;
            DataMgr.pop.hide();
            DataMgr.gameServer.exitRoom();
            DataMgr.gameServer.myPlyData.reset();
        }
        
        else if (btnName == "view_player")
        {
            // objs[0] must be a boxed int. onPlayerDetail later hides the loading popup.
            int id = (int)objs[0];
            StartCoroutine(requestViewPlayer(id));
            DataMgr.pop.showLoading();
        }
        else if (btnName == "Shop_MoneyBuy")
        {
            // objs holds the item, a boxed int index and a boxed float divisor.
            Item item = objs[0] as Item;
            int index = (int)objs[1];
            float divisor = (float)objs[2];

            // A positive divisor charges item.money; otherwise the price is money times sfactor,
            // so money 100 with sfactor 3 and divisor -1 costs 300. A price above the balance, or
            // a negative price such as an overflowing product gives, is refused.
            int money = divisor > 0 ? item.money : item.money * item.sfactor;
            if (money > DataMgr.gameServer.myPlyData.money || money < 0)
            {
                mSubMenu.msg.showError("ACCT_MONEY_LEAK");
                return;
            }
            
            // Money is passed as true. The third argument is true only when the index is below 1
            // and the divisor is negative.
            StartCoroutine(requestShopBuy(item.id, true, index < 1 && divisor < 0));
            DataMgr.pop.showLoading();
        }
        else if (btnName == "Shop_MiBuy")
        {
            Item item = objs[0] as Item;
            int index = (int)objs[1];
            float divisor = (float)objs[2];

            // Gold follows the same rule as Shop_MoneyBuy, using item.mi and gfactor and checking
            // the player's mi balance.
            int mi = divisor > 0 ? item.mi : item.mi * item.gfactor;
            if (mi > DataMgr.gameServer.myPlyData.mi || mi < 0)
            {
                mSubMenu.msg.showError("ACCT_GOLD_LEAK");
                return;
            }

            StartCoroutine(requestShopBuy(item.id, false, index < 1 && divisor < 0));
            DataMgr.pop.showLoading();
        }
        else if (btnName == "SubMenu_Bank")
        {
            hideAll();
            StartCoroutine(requestIphoneStore());
            // This is the only path that picks load-frame text 1 instead of a random one.
            mLoadFrame.setText(1);
            mLoadFrame.visible = true;
        }
        else if (btnName == "FindPass_Name")
        {
            hideAll();
            StartCoroutine(requestFindPassName());
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
        }
        else if (btnName == "FindPass_Mail")
        {
            hideAll();
            StartCoroutine(requestFindPassMail());
            mLoadFrame.randomText();
            mLoadFrame.visible = true;
        }
        else if (btnName == "Bank_PurchaseGameIcon")
        {
            // userData holds a boxed int template here. The purchase goes out after two seconds,
            // and onGameCoinBuyEnd reports the result.
            int tmpl = (int)mSubMenu.userData;
            DataMgr.pop.showLoading(0.1f);
            StartCoroutine(requestBuyGameIcon(tmpl));
        }
        else if (btnName == "Bank_PurchaseMiIcon")
        {
            // userData holds a product id string on this path.
            string productId = mSubMenu.userData as string;
            DataMgr.pop.showLoading(0.1f);
			productId.Replace("com.", "coins.");
        }
        else if (btnName == "Bank_PurchaseMiIcon_Paypal")
        {
            // userData is split on '-' into four fields: 0 is a custom id, 1 the item name, 2 the
            // amount and 3 the currency. The custom field sent is field 0, the URL-encoded player
            // name and the player id, joined by '-'.
            string[] datas = (mSubMenu.userData as string).Split("-"[0]);
            string username = Utility.urlEncode(DataMgr.gameServer.myPlyData.name);
            string pathPrefix = "https://www.paypal.com/cgi-bin/webscr";

            Application.OpenURL(pathPrefix +
                "?cmd=_xclick" +
                "&business=YOUR_PAYPAL_MERCHANT_ID" +
                "&item_name=" + datas[1] +
                "&item_number=1" +
                "&amount=" + datas[2] +
                "&currency_code=" + datas[3] +
                "&custom=" + datas[0] + "-" + username + "-" + DataMgr.gameServer.myPlyData.id);
        }
        else if (btnName == "Bank_PurchaseMiIcon_WiiPay")
        {
        }
        else if (btnName == "SubMenu_RemoveiAd")
        {
            hideAll();
            StartCoroutine(requestIphoneStore());
            mLoadFrame.setText(1);
            mLoadFrame.visible = true;
        }
        else if (btnName == "SubMenu_TOP10")
        {
            hideAll();
            mSubMenu.mode = SubMenu.Mode.TOP10;
            mSubMenu.visible = true;
            mSubMenu.showTop10Menu();
        }
        else if (btnName == "SubMenu_QQWeiboFollow")
        {
            Application.OpenURL("http://social.example/follow");
        }
        else if (btnName == "ModeSelect_Back")
        {
            hideAll();
            mMainMenu.visible = true;
        }
		else if (btnName == "ClanRoom_StartGame")
		{
			if (!DataMgr.checkWeaponDatas())
			{
				return;
			}
			DataMgr.pop.showLoading();
			DataMgr.gameServer.startClanGame();
		}
    }

    private void exitApplication(PopFrame.Button btn)
    {
        // Applies the new graphic level before quitting, so the relaunch uses it.
        DataMgr.onGraphicLevelChanged();
        Application.Quit();
    }

    /// <summary>
    /// Logs out, then refills the profile frame from the saved config and shows the login screen.
    /// </summary>
    void confirmLogout(PopFrame.Button btn)
    {
        hideAll();
        DataMgr.pop.hide();
        DataMgr.gameServer.logout();

        mProfileFrame.userName = DataMgr.cfg.userName;
        mProfileFrame.userMail = DataMgr.cfg.userMail;
        mProfileFrame.password = DataMgr.cfg.userPass;
        mProfileFrame.mailSign = DataMgr.cfg.verified;
        mProfileFrame.mode = ProfileFrame.Mode.LOGIN_OR_REG;
        mProfileFrame.visible = true;
    }
    
    /// <summary>
    /// A non-empty string is an error text shown as it is. An empty one means success, and the
    /// current character view is refreshed.
    /// </summary>
    public override void onUpgradeBag(string str)
    {
        if (!string.IsNullOrEmpty(str))
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = str;
        }
        else
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = "successfully";
            mSubMenu.showCurCharacter();
        }
    }

	/// <summary>
	/// Same convention as onUpgradeBag, but refreshes the clan info instead.
	/// </summary>
	public override void onUpgradeClan(string str)
	{
		if (!string.IsNullOrEmpty(str))
		{
			DataMgr.pop.showOK();
            DataMgr.pop.contentText = str;
		}
		else
		{
			DataMgr.pop.showOK();
            DataMgr.pop.contentText = "successfully";
			mSubMenu.refreshClanInfo();
		}

    }
    
    /// <summary>
    /// An empty string means the configuration arrived. Online play then downloads the server list,
    /// which arrives in onServerListChanged, and single play loads static data and starts. On error
    /// the server-list popup is shown anyway and the error is logged.
    /// </summary>
    public override void onServerConfig(string str)
    {
        if (string.IsNullOrEmpty(str))
        {

            if (mOnlineGame)
            {
                DataMgr.initStaticValues();
				DataMgr.pop.hintText = "Server list Downloading...";
                HttpServer.requestHttpsGet("serverlist");
            }
            else
            {
                DataMgr.loadStaticData();
                startSingleGame();
            }
        }
        else
        {
            DataMgr.pop.hide();
            showServerList(null);
            Debug.LogFormat("serverconfig error : {0}", str);
        }
    }

    /// <summary>
    /// The string is not used; the popup is rebuilt with refresh and join callbacks.
    /// </summary>
    public override void onServerListChanged(string str)
    {
        DataMgr.pop.showServerList(onRefreshSvrList, onJoinSvr);
    }

    /// <summary>
    /// The button parameter lets this serve as a popup callback; it is ignored.
    /// </summary>
    void showServerList(PopFrame.Button btn)
    {
        DataMgr.pop.showServerList(onRefreshSvrList, onJoinSvr);
    }

    void onRefreshSvrList(PopFrame.Button btn)
    {
        DataMgr.pop.showLoading();
		DataMgr.pop.hintText = "Server list Downloading...";
        HttpServer.requestHttpsGet("serverlist");
    }

    /// <summary>
    /// The grid value must have the form host:port, for example name:9000 gives port 9000. Without
    /// a colon the index fails, and a non-numeric port makes int.Parse throw. Address and port are
    /// cached so the online mode in createGameServer can reconnect to them.
    /// </summary>
    void onJoinSvr(GridView.Grid g)
    {
        DataMgr.pop.hide();
        hideAll();
        mLoadFrame.randomText();
        mLoadFrame.visible = true;
        string[] ips = g.data.sValue.Split(":"[0]);
        DataMgr.gameServer.cacheIP = ips[0];
        DataMgr.gameServer.cachePort = int.Parse(ips[1]);
        DataMgr.gameServer.connect(DataMgr.gameServer.cacheIP, DataMgr.gameServer.cachePort);
    }

    void startSingleGame()
    {
        // Unity's int Random.Range excludes the upper bound, so the index runs from 0 to mapCount
        // - 1. It is stored in the room before the scene loads.
        int mapIndex = Random.Range(0, DataMgr.mapCount);
        DataMgr.pop.showLoadFrame();
        MapDesc map = DataMgr.map(mapIndex);
		DataMgr.gameServer.myPlyData.room.map = mapIndex;
		DataMgr.gameServer.loadScene(map.name);
    }

    /// <summary>
    /// Used as the popup callback and called directly with null. It joins a random room with the
    /// player id and the profile frame's user name.
    /// </summary>
    void quickStartPlay(PopFrame.Button btn)
    {
        DataMgr.pop.hide();
        hideAll();
        mSubMenu.mode = 0;
        mSubMenu.visible = true;
        DataMgr.pop.showLoadFrame();
        DataMgr.gameServer.joinRandomRoom(DataMgr.gameServer.myPlyData.id, mProfileFrame.userName);
    }

    void onMapSelected(int index)
    {
    }
	
	public void onMyClanChanged()
	{
		// Clan updates only matter while the sub menu shows the clan page.
		if (!mSubMenu.visible) return;
		
		if (mSubMenu.mode == SubMenu.Mode.CLAN)
		{
			DataMgr.pop.hide();
			this.mSubMenu.refreshClanInfo();
		}
	}

	public void onMailVerifyOver(string error)
	{
		// Ignored unless the sub menu is visible. Both branches refresh the security page.
		if (!mSubMenu.visible) return;
		
		// An empty error and "EMAIL_SENDING" both mean the mail is on its way. Any other error,
		// such as "EMAIL_SENT_ALREADY" or "EMAIL_INVALID", is shown as its text.
		if (error == string.Empty || error == "EMAIL_SENDING")
		{
			DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("EMAIL_SENDING");
			mSubMenu.refreshSecurityInfo();
		}
		else
		{
			DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString(error);
			mSubMenu.refreshSecurityInfo();
		}
	}

	/// <summary>
	/// The string is ignored; the popup closes and the security page refreshes.
	/// </summary>
	public override void onVerifyEmail(string str)
	{
		if (!mSubMenu.visible) return;
		
		DataMgr.pop.hide();
		mSubMenu.refreshSecurityInfo();
	}

	/// <summary>
	/// The list is shown only if the loading popup opened by Account_ClanList is still up. If it
	/// was closed or replaced, the result is dropped.
	/// </summary>
	public void onShowClanList()
	{
		if (!mSubMenu.visible) return;
		
		if (DataMgr.pop.type != PopFrame.Type.loading) return;
        mSubMenu.showClanList();
	}

    /// <summary>
    /// A failed connection and a lost connection are handled the same way: the main menu returns
    /// with the message in red.
    /// </summary>
    public override void onGameServerConnectFailed(string msg)
    {
        hideAll();
        mMainMenu.msg.show(msg, Color.red, false);
        mMainMenu.visible = true;
    }

    public override void onGameServerConnectionLost(string msg)
    {
        hideAll();
        mMainMenu.msg.show(msg, Color.red, false);
        mMainMenu.visible = true;
    }

    /// <summary>
    /// Ignored while any popup is visible. On the main menu it asks to exit, the sub menu handles
    /// its own back step, and the about and option frames act like their Back buttons.
    /// </summary>
    public override void onDeviceBackKeyEvent()
    {
        if (DataMgr.pop.isVisible)
        {
            return;
        }
        if (mMainMenu.visible)
        {
            DataMgr.pop.showOKNO(exitGameConfirm);
            DataMgr.pop.contentText = DataMgr.localString("Exit") + "?";
        }
        else if (mSubMenu.visible)
        {
            mSubMenu.onBackBtnClicked();
        }
        else if (mAboutFrame.visible)
        {
            onBtnClicked("AboutFrame_Back");
        }
        else if (mOptionMenu.visible)
        {
            onBtnClicked("OptionMenu_Back");
            // OptionMenu_Back may have opened the restart popup. hideAll does not close the popup,
            // so it stays above the main menu.
            hideAll();
            mMainMenu.visible = true;
        }
    }

    void exitGameConfirm(PopFrame.Button btn)
    {
        Application.Quit();
    }

    /// <summary>
    /// Does nothing unless connected. On success, a player already logged in (non-zero id) is
    /// skipped; otherwise the login uses provider "GC", the trimmed Game Center name and the local
    /// user id as password. On failure the login form returns with the saved credentials and an
    /// error popup.
    /// </summary>
    private void onSocialAuthenticateEnd(bool successfully)
    {
        Debug.Log("onSocialAuthenticateEnd : " + successfully);
        Debug.Log("Username: " + Social.localUser.userName + "\nIsUnderage: " + Social.localUser.underage);
        if (!DataMgr.gameServer.online)
        {
            return;
        }
        if (successfully)
        {
            if (DataMgr.gameServer.myPlyData.id != 0)
            {
                return;
            }
            DataMgr.loginFromGameCenter = true;
            
            mProfileFrame.userName = Utility.trimAccountName(Social.localUser.userName);
            mProfileFrame.password = Social.localUser.id;
            DataMgr.gameServer.loginAccount(string.Empty, string.Empty, "GC", mProfileFrame.userName, mProfileFrame.password, string.Empty, false);
        }
        else
        {
            hideAll();
            mProfileFrame.userName = DataMgr.cfg.userName;
            mProfileFrame.password = DataMgr.cfg.userPass;
            mProfileFrame.mode = ProfileFrame.Mode.LOGIN_OR_REG;
            mProfileFrame.visible = true;
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("gamecenterloginfailed");
        }
    }

    /// <summary>
    /// Loads the saved credentials into the profile frame and logs in automatically only if the
    /// saved name passes isValidName. A failing name, such as an empty one with length 0 &lt; 3,
    /// leaves the login form shown with isValidName's message instead.
    /// </summary>
    public override void onGameServerConnectOK()
    {
        Debug.Log("[onConnected] : " + DataMgr.cfg.userName);
        DataMgr.loginFromGameCenter = false;
        mProfileFrame.userName = DataMgr.cfg.userName;
        mProfileFrame.password = DataMgr.cfg.userPass;
        mProfileFrame.userMail = DataMgr.cfg.userMail;
        mProfileFrame.mailSign = DataMgr.cfg.verified;
        mProfileFrame.mode = ProfileFrame.Mode.LOGIN_OR_REG;

        if (!isValidName(DataMgr.cfg.userName))
        {
            return;
        }
        DataMgr.gameServer.loginAccount(mProfileFrame.userName, mProfileFrame.password, string.Empty, string.Empty, string.Empty, mProfileFrame.userMail, mProfileFrame.mailSign);

        Debug.Log("[onConnected] loginAccount automatically ");
    }

    /// <summary>
    /// After login, SubMenu opens at mode 0 with its chat cleared and its data refreshed, and
    /// pending purchases are checked.
    /// </summary>
    private void onLoginOK(string msg)
    {
        hideAll();
        mSubMenu.mode = 0;
        mSubMenu.visible = true;

        mSubMenu.clearAllChatMsg();
        
        mSubMenu.refreshGameServerData();
        DataMgr.gameServer.checkPurchaseStatus();
        // The bag's Take back finds its market row in this list.
        HttpServer.requestHttpsGet("marketlist");
    }

    /// <summary>
    /// Popup slot 0 holds the store link and slot 1 the share link for the update prompt.
    /// </summary>
    private void updateFromStore(PopFrame.Button btn)
    {
        Application.OpenURL(DataMgr.pop.data(0) as string);
    }
    private void updateFromShare(PopFrame.Button btn)
    {
        Application.OpenURL(DataMgr.pop.data(1) as string);
    }
    /// <summary>
    /// The message is a localization key. The wrong-version code additionally opens the update
    /// prompt.
    /// </summary>
    void onLoginFailed(string msg)
    {
        hideAll();
        mProfileFrame.msg.text = DataMgr.localString(msg);
        mProfileFrame.visible = true;

        if (msg.Equals(NetCode.CMD_ERR.VERSION_WRONG.ToString()))
        {
            DataMgr.pop.showUpdateClient(updateFromStore, updateFromShare, null);
        }
    }

    /// <summary>
    /// Refreshes the sub menu on every data change. Only the first change after single-mode startup
    /// closes the loading popup.
    /// </summary>
    void onNetDataChanged(string msg)
    {
        mSubMenu.refreshGameServerData();
        if (mWaitingData)
        {
            mWaitingData = false;
            DataMgr.pop.hide();
        }
    }

    /// <summary>
    /// Ignored while not in a room (id 0). The packet layout depends on the room mode: boss rooms
    /// carry host and boss, clan rooms carry host and then id and name for each clan. Any other
    /// mode returns before the player is removed.
    /// </summary>
    public void onPlayerExitRoom(int id, Packet pkt)
    {
        Room myRoom = DataMgr.gameServer.myPlyData.room;
        if (myRoom.id == 0)
        {
            return;
        }

        if (myRoom.mode == Room.Mode.boss)
        {
            myRoom.host = pkt.readInt32();
            myRoom.boss = pkt.readInt32();
        }
        else if (myRoom.mode == Room.Mode.clan)
        {
            myRoom.host = pkt.readInt32();
            myRoom.clan1.id = pkt.readInt32();
            myRoom.clan1.name = pkt.readUTF8String();
            myRoom.clan2.id = pkt.readInt32();
            myRoom.clan2.name = pkt.readUTF8String();
        }
        else
        {
            return;
        }

        // The player is removed only after the packet fields are read.
        myRoom.plys.Remove(id);

        // The lobby is redrawn only while the room is still in its first-UI status.
        if (myRoom.status == Room.Status.first_ui)
        {
            DataMgr.pop.hide();
            mSubMenu.showRoomFirstUI();
        }
    }

    public void onUpdateClanRoom()
    {
        if (mSubMenu.visible && mSubMenu.mode == SubMenu.Mode.ROOM_FIRSTUI_CLAN)
        {
            DataMgr.pop.hide();
            mSubMenu.showRoomFirstUI();
        }
    }

    public void onBeKicked()
    {
        hideAll();
        mSubMenu.mode = 0;
        mSubMenu.visible = true;
        DataMgr.pop.showOK();
        DataMgr.pop.contentText = DataMgr.localString("youhavebeenkicked");
    }

    /// <summary>
    /// Closes the popup, shows the load frame, forces a full garbage collection, and then loads the
    /// room's map scene.
    /// </summary>
    public void onStartGame()
    {
        DataMgr.pop.hide();
        hideAll();
        MapDesc map = DataMgr.map(DataMgr.gameServer.myPlyData.room.map);

        Debug.Log("gameServer.myPlyData.map : " + DataMgr.gameServer.myPlyData.room.map);
        mLoadFrame.randomText();
        mLoadFrame.visible = true;
        System.GC.Collect();
        DataMgr.gameServer.loadScene(map.name);
    }

 

    /// <summary>
    /// A non-empty message is an error key shown in a popup. An empty one means the room was
    /// joined.
    /// </summary>
    void onJoinRoom(string msg)
    {
        if (msg.Length > 0)
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString(msg);
        }
        else
        {
            Room myRoom = DataMgr.gameServer.myPlyData.room;
            // Rooms that need a lobby and are still in first-UI status show it. Everything else
            // loads the map at once, as onStartGame does.
            if (myRoom.needFirstUI() && myRoom.status == Room.Status.first_ui)
            {
                DataMgr.pop.hide();
                mSubMenu.showRoomFirstUI();
                Debug.Log("Clan room created : " + DataMgr.gameServer.myPlyData.room.id);
            }
            else
            {
                hideAll();
                MapDesc map = DataMgr.map(myRoom.map);

                Debug.Log("gameServer.myPlyData.map : " + myRoom.map);
                mLoadFrame.randomText();
                mLoadFrame.visible = true;
                System.GC.Collect();
                DataMgr.gameServer.loadScene(map.name);

            }
        }
    }

    void onRoomListChanged(string msg)
    {
        hideAll();
        mSubMenu.visible = true;
        mSubMenu.showRoomList();
    }

    void onRoomPlayerChanged(string msg)
    {
        // Refreshes the room list only while the sub menu is visible in mode 1.
        if (mSubMenu.visible && mSubMenu.mode == 1)
        {
            mSubMenu.updateRoomList();
        }
    }

    /// <summary>
    /// Ignored while the sub menu is hidden. Otherwise it refreshes the items and player data and
    /// closes the popup.
    /// </summary>
    void onMyItemsChanged(string msg)
    {
        if (!mSubMenu.visible)
        {
            return;
        }

        mSubMenu.refreshItemList();
        mSubMenu.refreshGameServerData();
        DataMgr.pop.hide();
    }

    void onShopChanged(string msg)
    {
        hideAll();
        mSubMenu.visible = true;
        mSubMenu.showShopList();
    }
    
    public override void onShopBuy(string msg, int tmpl)
    {
        // Only the exact text BUY_SUCCESSED counts as success; anything else is shown in red.
        bool success = msg.Equals("BUY_SUCCESSED");
        if (!success)
            mSubMenu.msg.show(msg, Color.red);
        DataMgr.pop.hide();
        mSubMenu.showShopBuyResult(success, tmpl);
        // The selection is reset to -1, not to the 0 that hideAll uses.
        mSubMenu.selected = -1;
    }

    void onAbandonItems(string msg)
    {
        mSubMenu.msg.text = DataMgr.localString(msg);
        mSubMenu.showCurCharacter();
    }

    /// <summary>
    /// The level is ignored, and the message replaces the text of all three frame messages.
    /// </summary>
    void onSvrMsgRec(int lvl, string msg)
    {
        mMainMenu.msg.text = msg;
        mSubMenu.msg.text = msg;
        mProfileFrame.msg.text = msg;
    }

    /// <summary>
    /// The store message is shown in red before the sub menu switches to the bank list.
    /// </summary>
    void onIStoreChanged(string msg)
    {
        hideAll();
        mSubMenu.msg.show(msg, Color.red);
        mSubMenu.mode = SubMenu.Mode.BANK;
        mSubMenu.visible = true;
        mSubMenu.showBankList();
    }

    void onIStoreBuy(string msg)
    {
        mSubMenu.msg.text = DataMgr.localString(msg);
        DataMgr.pop.hide();
    }

	public override void onClanMembersChanged(string error)
	{
		if (!mSubMenu.visible) return;

		if (mSubMenu.mode == SubMenu.Mode.CLAN)
		{
			mSubMenu.refreshClanMems();
		}
	}

    public override void onRelationChanged(string error)
    {
        if (!mSubMenu.visible)
        {
            return;
        }

        // The top-10 page and the friends page (mode 6) are the two views that show the friend list.
        if (mSubMenu.mode == 6 || mSubMenu.mode == SubMenu.Mode.TOP10)
        {
            mSubMenu.refreshFriendList();

            // Errors are shown only when one of these two pages is open.
            if (!string.IsNullOrEmpty(error))
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString(error);
            }
        }
    }

    public override void onGetPlayerTop10(string str)
    {
        if (mSubMenu.mode != SubMenu.Mode.TOP10)
        {
            return;
        }
        // An empty string tells SubMenu the request succeeded; errors are also logged.
        mSubMenu.onGetPlayerTop10(string.IsNullOrEmpty(str));

        if (!string.IsNullOrEmpty(str))
        {
            Debug.Log("onGetPlayerTop10 error : " + str);
        }
    }

    public override void onGetClanTop10(string str)
    {
        if (mSubMenu.mode != SubMenu.Mode.TOP10)
        {
            return;
        }
        mSubMenu.onGetClanTop10(string.IsNullOrEmpty(str));

        if (!string.IsNullOrEmpty(str))
        {
            Debug.Log("onGetClanTop10 error : " + str);
        }
    }

    /// <summary>
    /// The reply is a ';'-separated list of integers with empty entries dropped, so "12;;7;3" gives
    /// [12, 7, 3]. A non-numeric field makes int.Parse throw. The values go to the character view
    /// on the top-10 page, or to the member details on the clan member list.
    /// </summary>
    public override void onPlayerDetail(int plyID, string str)
    {
        DataMgr.pop.hide();
        
        if (string.IsNullOrEmpty(str))
        {
            return;
        }


        string[] fields = str.Split(";".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
        int[] datas = new int[fields.Length];

        for (int i = 0; i < fields.Length; i++)
        {
            datas[i] = int.Parse(fields[i]);
        }

        if (mSubMenu.mode == SubMenu.Mode.TOP10)
        {
            mSubMenu.showCharacter(plyID, datas);
        }
        else if (mSubMenu.mode == SubMenu.Mode.CLAN && mSubMenu.menu == SubMenu.Menu.CLAN_MEM)
        {
            mSubMenu.showClanMemberDetails(plyID, datas);
        }
    }

    /// <summary>
    /// Refreshes clan info only while the clan page is visible; the string is ignored.
    /// </summary>
    public override void onApplyClanFlag(string str)
    {
        if (!this.mSubMenu.visible)
		return;
        if (this.mSubMenu.mode != SubMenu.Mode.CLAN)
		return;

        this.mSubMenu.refreshClanInfo();
    }

    public override void onGetClanHistory(string str)
    {
        if (!this.mSubMenu.visible)
		return;
        if (this.mSubMenu.mode != SubMenu.Mode.CLAN)
		return;
		this.mSubMenu.showClanHistory();
    }

	/// <summary>
	/// Applies only on the security or items page, which is refreshed first. The popup then shows
	/// EMAIL_SENT_ALREADY when the bag password is set, and OK otherwise.
	/// </summary>
	public override void onBagPassChanged(string str)
	{
		 if (!this.mSubMenu.visible)
                return;
		if (this.mSubMenu.mode == SubMenu.Mode.SECURITY)
		{
			this.mSubMenu.refreshSecurityInfo();
            if (DataMgr.gameServer.myPlyData.bagPass)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText =DataMgr.localString("EMAIL_SENT_ALREADY");
            }
            else
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = "OK";

            }
		}
		else if(this.mSubMenu.mode == SubMenu.Mode.ITEMS)
		{
			this.mSubMenu.refreshItemList();
            if (DataMgr.gameServer.myPlyData.bagPass)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("EMAIL_SENT_ALREADY");
            }
            else
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = "OK";

            }

			
		}
	}

	/// <summary>
	/// Refreshes the security or items page. The OK popup appears whenever the sub menu is visible,
	/// whatever its mode.
	/// </summary>
	public override void onBagUnlocked(string str)
	{
		if (!this.mSubMenu.visible)
                return;
		if (this.mSubMenu.mode == SubMenu.Mode.SECURITY)
		{
			this.mSubMenu.refreshSecurityInfo();
		}
		else if(this.mSubMenu.mode == SubMenu.Mode.ITEMS)
		{
			this.mSubMenu.refreshItemList();
			
		}
        DataMgr.pop.showOK();
        DataMgr.pop.contentText = "OK";
    }

    /// <summary>
    /// The market page refreshes from page 0. On the items page, the list requested in onLoginOK
    /// refreshes the bag, which uses it for Take back.
    /// </summary>
    public override void onMarketlist(string str)
    {
        if (!this.mSubMenu.visible)
                return;
        if(this.mSubMenu.mode == SubMenu.Mode.MARKET){

            DataMgr.pop.hide();
            this.mSubMenu.refreshMarketList(0);
            
        }
            
        
        else if (this.mSubMenu.mode == SubMenu.Mode.ITEMS)
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = "OK";
            this.mSubMenu.refreshItemList();
        }
    }

    void onFindPassEnd(string msg)
    {
        hideAll();
        // An empty message means the password was sent by mail. The profile frame stays in
        // find-password mode to show it.
        mProfileFrame.msg.text = string.IsNullOrEmpty(msg) ? DataMgr.localString("passsenttoemail") : DataMgr.localString(msg);
        mProfileFrame.mode = ProfileFrame.Mode.FIND_PWD;
        mProfileFrame.visible = true;
    }

    void onGameCoinBuyEnd(string msg)
    {
        // An empty message means success, shown in green as BUY_SUCCESSED.
        bool success = msg.Length <= 0;
        DataMgr.pop.hide();
        mSubMenu.msg.show(success ? "BUY_SUCCESSED" : msg, success ? Color.green : Color.red);
    }

    public void onRecChatMsg(int sID, string sName, int tID, string tName, string msg, bool isRoom)
    {
        mSubMenu.addChatMsg(sID, sName, tID, tName, msg, isRoom);
    }

    public void onJoinChatRoom()
    {
        hideAll();
        mSubMenu.visible = true;
    }

    /// <summary>
    /// Fallback for every delayed request below when the server is missing or offline.
    /// </summary>
    private void backToMainmenu()
    {
        hideAll();
        mMainMenu.visible = true;
    }

    /// <summary>
    /// Each request coroutine follows this pattern: wait briefly, check that the server exists and
    /// is online, then send, or else return to the main menu.
    /// </summary>
    IEnumerator requestSendReport(string str)
    {
        yield return new WaitForSeconds(3);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            HttpServer.requestHttpPost("report", str);
        }
        else
        {
            backToMainmenu();
        }
    }

    /// <summary>
    /// Only checks that the server object exists, so reports can be sent without being online.
    /// </summary>
    IEnumerator requestSendReportOffline(string str)
    {
        yield return new WaitForSeconds(3);

        if (DataMgr.gameServer != null)
        {
            HttpServer.requestHttpPost("report", str);
        }
        else
        {
            backToMainmenu();
        }
    }


    IEnumerator requestRoomList()
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        { 
            // The two arguments are passed as they stand.
            DataMgr.gameServer.requestRoomList(1,150);
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestMyItems()
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.requestMyItems();
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestFriends()
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.requestFriendList();
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestJoinChatRoom()
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.requestJoinChatRoom();
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestShop()
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            {
                DataMgr.gameServer.requestShop();
            }
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestViewPlayer(int id)
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            {
                HttpServer.requestHttpsDetails("player", id);
            }
        }
        else
        {
            backToMainmenu();
        }
    }

    /// <summary>
    /// money picks coin or gold payment, and unlimited is the flag computed by the Shop buttons.
    /// </summary>
    IEnumerator requestShopBuy(int id, bool money, bool unlimited)
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            {
                DataMgr.gameServer.requestShopBuy(id, money, unlimited);
            }
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestAbandonItems(int index)
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.abandonItems(index);
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestIphoneStore()
    {
        // The store request waits only a tenth of a second, unlike the one-second delay of the
        // others.
        yield return new WaitForSeconds(0.1f);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.requestIphoneStore();
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestFindPassName()
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.requestFindPassword(mProfileFrame.regName, string.Empty);
        }
        else
        {
            backToMainmenu();
        }
    }
    
    IEnumerator requestFindPassMail()
    {
        yield return new WaitForSeconds(1);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.requestFindPassword(string.Empty, mProfileFrame.regMail);
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator requestLoginAtProfileFrame()
    {
        yield return new WaitForSeconds(2);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.loginAccount(mProfileFrame.userName, mProfileFrame.password, string.Empty, string.Empty, string.Empty, mProfileFrame.userMail, mProfileFrame.mailSign);
        }
        else
        {
            backToMainmenu();
        }
    }

    IEnumerator loginMinicraft()
    {
        // The wait grows with each attempt: 4 seconds with count 0, 5 with 1, and 7 with 2.
        yield return new WaitForSeconds(3+Mathf.Pow(2,mAutoRegisterTime));

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.loginAccount(string.Empty, string.Empty, "MI", string.Empty, string.Empty, string.Empty, false);
        }
        else
        {
            backToMainmenu();
        }
        // The counter grows even when the attempt fell back to the main menu.
        mAutoRegisterTime++;
    }

    IEnumerator requestBuyGameIcon(int tmpl)
    {
        yield return new WaitForSeconds(2);

        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.purchaseGameCoin(tmpl, 1);
        }
        else
        {
            backToMainmenu();
        }
    }
    
    IEnumerator requestClanlist()
    {
        yield return new WaitForSeconds(2);
        if (DataMgr.gameServer != null && DataMgr.gameServer.online)
        {
            DataMgr.gameServer.showClanList();
        }
        else
        {
            backToMainmenu();
        }
    }

    /// <summary>
    /// Draws only in the Repaint event. The logo rect is 512 by 64 at y 20, scaled and anchored to
    /// the top left, with its aspect ratio kept.
    /// </summary>
    protected void background()
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }
        GUI.DrawTexture(Rector.scaleRect(0, 20, 512, 64, GUIAlign.LeftTop), DataMgr.logoTex, ScaleMode.ScaleToFit);
    }

    /// <summary>
    /// Shows the message on the login form and returns false, so each check in checkRegInfo can
    /// fail in one statement.
    /// </summary>
    private bool _profileErrorMsg(string msg)
    {
        hideAll();
        mProfileFrame.msg.text = msg;
        mProfileFrame.visible = true;
        return false;
    }
    
    /// <summary>
    /// Runs the checks in order and stops at the first failure. The name needs 3 or more characters
    /// and no reserved substring in any case, the password needs 8 or more characters and must
    /// match its confirmation, and the mail must be present and valid. A 7-character password fails
    /// because 7 &lt;= 7.
    /// </summary>
    protected bool checkRegInfo()
    {
        if (mProfileFrame.regName.Length < 3)
        {
        
            return _profileErrorMsg(DataMgr.localString("Please Enter More Than 2 Chars."));
        }
        string[] reservedWords = { "waroftank", "minicraft", "melvavan", "7654321", "itank", "nettest", "ken", "tankman" };
        string name = mProfileFrame.regName.ToLower();
        foreach (string s in reservedWords)
        {
           
            if (name.Contains(s))
            {
               
                return _profileErrorMsg("[" + mProfileFrame.regName + "] " + DataMgr.localString("ACCT_PASSWORD"));
            }
        }
        if (mProfileFrame.regPass.Length <= 0)
        {
           
            return _profileErrorMsg(DataMgr.localString("Passwordempty"));
        }
        if (mProfileFrame.regPass.Length <= 7)
        {
        
            return _profileErrorMsg(DataMgr.localString("Password8chars"));
        }
        if (!mProfileFrame.regPass.Equals(mProfileFrame.regPass2))
        {
           
            return _profileErrorMsg(DataMgr.localString("Passwordsarenotsame"));
        }
        if (mProfileFrame.regMail.Length <= 0)
        {
           
            return _profileErrorMsg(DataMgr.localString("Emailempty"));
        }
 
 	    if (!Utility.isValidEmail(mProfileFrame.regMail))
	    {
	        return _profileErrorMsg(DataMgr.localString("InvalidEmail"));
	    }
        return true;
    }

    /// <summary>
    /// Applies only the name rules of checkRegInfo: at least 3 characters and no reserved
    /// substring, compared in lower case. On failure it also switches to the login form with a
    /// message, so a false return has already changed the screen.
    /// </summary>
    protected bool isValidName(string name)
    {
        if (name.Length < 3)
        {
            hideAll();
            mProfileFrame.msg.text = DataMgr.localString("Please Enter More Than 2 Chars");
            mProfileFrame.visible = true;
            return false;
        }
        string[] reservedWords = { "waroftank", "minicraft", "melvavan", "7654321", "itank", "nettest", "ken", "tankman" };
        string lowerName = name.ToLower();
        foreach (string s in reservedWords)
        {
            if (lowerName.Contains(s))
            {
                hideAll();
                mProfileFrame.msg.text = "[" + name + "] " + DataMgr.localString("ACCT_PASSWORD");
                mProfileFrame.visible = true;
                return false;
            }
        }
        return true;
    }

}
