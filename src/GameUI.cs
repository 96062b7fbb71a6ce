/*
 * Runs the in-match heads-up display as a Unity component. Start builds every panel, button and
 * joystick, laying each out against screen corners or against rects set earlier. Each frame,
 * Update reads touches and ticks the widgets, and OnGUI draws them, swapping the HUD for the
 * option menu or score frame when either is open. Server and game-master events arrive through
 * public callbacks (joins, chat, kills, flags, death, game over) that add rich messages, refresh
 * score rows and the minimap, and switch panels on or off. Widget buttons report by string name
 * into onBtnClicked. Touch ownership (steering finger, fire finger, release-to-shoot) persists in
 * fields between frames.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

[AddComponentMenu("UIScript/GameUI")]
public class GameUI : UIBase
{
    #region 各种UI控件
    /// <summary>
    /// Child widgets stay null until Start creates them, so Start must run before any notification
    /// callback here is invoked.
    /// </summary>
    private     MiniMap					mMiniMap;
    private     AuraFrame				mAuraFrame;
    private     PingFrame               mPingFrame;
    private     OptionMenu              mOptionMenu;
    private     ScoreFrame              mScoreFrame;
    private     StatusPanel 			mStatusPanel;
    private     RichMsgFrame            mRichMsgFrame;
    private     KillsInfoFrame          mKillsFrame;
    private     GameInfoPanel 			mGameInfoPanel;
    public		Texture2D healthbar_front;
    public		Texture2D healthbar_back;
    public		Texture2D mapBtn_normal;
    public		Texture2D mapBtn_hover;
    public		Texture2D[] groupLogo;
    /// <summary>
    /// Besides click feedback, this source plays the flag clips through PlayOneShot and is
    /// published to DataMgr.btnClickedSound at the end of Start.
    /// </summary>
    public      AudioSource                 btnClick;
    public      AudioSource                 cdOverSound;
    public      AudioSource                 reliveSound;
    public      AudioSource                 headshotSound;
    public      AudioSource                 awpzoomSound;
	/// <summary>
	/// Loaded only when the room's sub-mode is flag; in other modes both clips stay null.
	/// </summary>
	private		AudioClip					mFlagNormalSound;
	private		AudioClip					mFlagSucceedSound;
    
	#endregion
	#region variables & objects
	/// <summary>
	/// Copied from GameMaster in onGameInited; when true, Update skips the idle-timeout exit.
	/// </summary>
	private		bool						singleGame=false;
    /// <summary>
    /// Gates drawActionPanel and the clicks on action buttons 2 and 3; set by showAll, hideAll and
    /// showUIMainPlayerAlive.
    /// </summary>
    private     bool                        mActionPanelVisible=true;
    private 	bool 						mSniperGlassVisible;
    /// <summary>
    /// Refreshed whenever a touch begins, moves or ends, and by onGameStarted; Update compares it
    /// against DataMgr.idleMaxTime in milliseconds.
    /// </summary>
    private     DateTime                    mLastInputTime = DateTime.Now;
    /// <summary>
    /// Square scope overlay sized in Start to 85% of the shorter screen side and centred on the
    /// screen.
    /// </summary>
    private     Rect                        mSniperGlassRect;
    private     Texture2D                   mCrosshair;
    private     Texture2D                   mSniperGlassTex;
    private     Texture2D                   mHurtBloodTex;
    private     Material                    mHurtBloodMat;	
    private     Texture2D                   mFlashWhiteTex;
    private     Material                    mFlashWhiteMat;
    /// <summary>
    /// Both overlay alphas double as fade timers: Start zeroes them, showHurtEfx and showFlashEfx
    /// raise them, and the draw methods subtract elapsed time.
    /// </summary>
    private     Color                       mHurtBloodCol=Color.white;
    private     Color                       mFlashWhiteCol=Color.white;
	private		Rect						mAction1Rect;
	private		Rect						mAction2Rect;
	private		Rect						mAction3Rect;
	private		SimpleButton				mAction1Btn;
	private		SimpleButton				mAction2Btn;
	private		SimpleButton				mAction3Btn;
	/// <summary>
	/// Fire area to the upper left of action button 1; the sniper-open button shares this rect, and
	/// inRightJoystick tests a circle around its centre.
	/// </summary>
	private		Rect						rJoystickRect;
    private     Rect                        mReleaseShootRect;
    private     Texture2D                   mRightJoystickNor;
    private     Texture2D                   mRightJoystickTex;
    private     Texture2D                   mRightJoystickHov;
    /// <summary>
    /// fingerId of the first touch that began off every button and now steers the aim; -1 means no
    /// such finger.
    /// </summary>
    private     int                         mPressedFinger = -1;
    /// <summary>
    /// fingerId of the touch that began inside the fire area and was accepted for shooting; -1 when
    /// none.
    /// </summary>
    private     int                         mFireFinger = -1;
    private     SimpleButton                mSniperOpenBtn;
    /// <summary>
    /// True while a scoped fire finger is held away from the buttons; it shows the release label,
    /// and lifting the finger then fires.
    /// </summary>
    private     bool                        mReleaseShoot;
    private     SimpleButton                mSniperShutBtn;
    private     JoyStick                    mLJoyStick;
    private     SimpleButton                mChatBtn;
    private     SimpleButton                mPauseBtn;
	#endregion
    

    #region 框架函数们
    void Start()
    {
        // Registers this component as DataMgr.currentUI so that code outside this class can reach
        // the callbacks below.
        DataMgr.currentUI = this;
        if(DataMgr.gameServer.myPlyData.room.subMode == Room.SubMode.flag){
        	mFlagNormalSound = Resources.Load("sounds/CaptureFlag-2") as AudioClip;
        	mFlagSucceedSound = Resources.Load("sounds/CaptureFlag-1") as AudioClip;        	
        }
		mHurtBloodCol.a = 0;
		mFlashWhiteCol.a = 0;
        mCrosshair = Resources.Load("ui/crosshair") as Texture2D;
        mSniperGlassTex = Resources.Load("ui/sniperglass") as Texture2D;
        
        // Each overlay needs its own material instance, because both draw methods set .color every
        // frame and a shared one would carry one overlay's tint onto the other.
        mHurtBloodMat = new Material(Shader.Find("MiniCraft/GUI"));
        mFlashWhiteMat = new Material(Shader.Find("MiniCraft/GUI"));

        mHurtBloodTex = Resources.Load("ui/hurtblood") as Texture2D;
        mFlashWhiteTex = Resources.Load("ui/flashwhite") as Texture2D;
        // Takes the shorter side so the scope fits either orientation, e.g. 1920x1080 gives a
        // 918-pixel square.
        if(Screen.width >= Screen.height){
            mSniperGlassRect.width = mSniperGlassRect.height = Screen.height * 0.85f;
        }else{
            mSniperGlassRect.width = mSniperGlassRect.height = Screen.width * 0.85f;
        }
        mSniperGlassRect.center = DataMgr.screenRect.center;
        mRightJoystickNor = Resources.Load("ui/btn_fire_n") as Texture2D;
        mRightJoystickHov = mRightJoystickNor;
        mRightJoystickTex = mRightJoystickNor;
        
        mLJoyStick = new JoyStick();
        mLJoyStick.normalTex = Resources.Load("ui/joystick_front_n") as Texture2D;
        mLJoyStick.hoverTex = Resources.Load("ui/joystick_front_n") as Texture2D;
        mLJoyStick.backTex = Resources.Load("ui/joystick_back") as Texture2D;
        // Rector.scaleRect takes design-unit offsets and sizes plus anchors, either to the screen
        // or to another rect, so a widget anchored to another's rect must be laid out after it.
        mLJoyStick.setLayout(Rector.bigSquareRect(Rector.scaleRect(10,-10,240,240,GUIAlign.LeftBottom),GUIAlign.LeftBottom));
        
        mScoreFrame = new ScoreFrame();
        mScoreFrame.visible = false;
        mScoreFrame.onBtnClicked += onBtnClicked;
        mScoreFrame.setLayout(0,0,Screen.width,Screen.height*0.7f,GUIAlign.Center);
        
        mOptionMenu = new OptionMenu();
        mOptionMenu.visible = false;
        mOptionMenu.onBtnClicked += onBtnClicked;
        mOptionMenu.setLayout(DataMgr.screenRect);

        // Action buttons are 0.9 * 80 = 72 design units before bigSquareRect adjusts them.
        float buttonSize = 80;
        mAction1Rect = Rector.bigSquareRect(Rector.scaleRect(-10,-10,buttonSize*0.9f, buttonSize*0.9f, GUIAlign.RightBottom), GUIAlign.RightBottom);
        mAction1Btn = new SimpleButton();
        mAction1Btn.visible = true;
        mAction1Btn.onClickedCallback += onActionBtn1Clicked;
        mAction1Btn.setLayout(mAction1Rect);

		// Anchored to mAction1Btn.rect, so mAction1Btn.setLayout must already have run.
		rJoystickRect = Rector.scaleRect(0, 12, 128, 128, mAction1Btn.rect, 
												GUIAlign.RightBottom, GUIAlign.LeftTop);
		rJoystickRect = Rector.bigSquareRect(rJoystickRect, GUIAlign.Right);
        
        mSniperOpenBtn = new SimpleButton();
        mSniperOpenBtn.eventWhenDown = false;
        mSniperOpenBtn.normalTex = Resources.Load("ui/btn_scope_n") as Texture2D;
        mSniperOpenBtn.hoverTex = mSniperOpenBtn.normalTex;
        mSniperOpenBtn.pressedTex = mSniperOpenBtn.hoverTex;
        mSniperOpenBtn.disabledTex = mSniperOpenBtn.normalTex;
        mSniperOpenBtn.onClickedCallback += onSniperOpenBtnClicked;
        mSniperOpenBtn.setLayout(rJoystickRect);

        mSniperShutBtn = new SimpleButton();
        mSniperShutBtn.visible = true;
        mSniperShutBtn.normalTex = Resources.Load("ui/blackclose_n") as Texture2D;
        mSniperShutBtn.hoverTex = Resources.Load("ui/blackclose_h") as Texture2D;
        mSniperShutBtn.pressedTex = mSniperShutBtn.hoverTex;
        mSniperShutBtn.disabledTex = mSniperShutBtn.normalTex;
        mSniperShutBtn.onClickedCallback += onSniperShutBtnClicked;

        // Action 2 hangs off the fire area and action 3 off action 2, forming a chain that fixes
        // the order of these blocks.
        mAction2Rect = Rector.scaleRect(12, -12, buttonSize*0.9f, buttonSize*0.9f, rJoystickRect, GUIAlign.RightTop, GUIAlign.LeftBottom);
		mAction2Rect = Rector.bigSquareRect(mAction2Rect, GUIAlign.LeftBottom);
        mAction2Btn = new SimpleButton();
        mAction2Btn.visible = true;
        mAction2Btn.textColor = Color.red;
        mAction2Btn.onClickedCallback += onActionBtn2Clicked;
        mAction2Btn.setLayout(mAction2Rect);
        
        mAction3Rect = Rector.scaleRect(-20,0,buttonSize*0.9f, buttonSize*0.9f, mAction2Rect, GUIAlign.Right, GUIAlign.Left);
		mAction3Rect = Rector.bigSquareRect(mAction3Rect, GUIAlign.Right);
        mAction3Btn = new SimpleButton();
        mAction3Btn.visible = true;
        mAction3Btn.textColor = Color.red;
        mAction3Btn.onClickedCallback += onActionBtn3Clicked;
        mAction3Btn.setLayout(mAction3Rect);
        
        mGameInfoPanel = new GameInfoPanel();
        mGameInfoPanel.visible = true;
        mGameInfoPanel.onBtnClicked += onBtnClicked;
        mGameInfoPanel.setLayout(0,0, Screen.width, Screen.height,GUIAlign.Center);

        mPauseBtn = new SimpleButton();
        mPauseBtn.normalTex = Resources.Load("ui/btn_pause_n") as Texture2D;
        mPauseBtn.hoverTex = Resources.Load("ui/btn_pause_n") as Texture2D;
        mPauseBtn.pressedTex = mPauseBtn.hoverTex;
        mPauseBtn.onClickedCallback += onPauseBtnClicked;
        mPauseBtn.setLayout(Rector.bigSquareRect(Rector.scaleRect(5, 5, 72, 72, GUIAlign.LeftTop), GUIAlign.LeftTop));

        mPingFrame = new PingFrame();
        // The ping frame sits left of the pause button and the chat button left of the ping frame,
        // each anchored to the rect before it.
        mPingFrame.setLayout(Rector.bigSquareRect(Rector.scaleRect(-5, 0, 72, 72, mPauseBtn.rect, GUIAlign.Left, GUIAlign.Right), GUIAlign.Left));

        mChatBtn = new SimpleButton();
        mChatBtn.normalTex = Resources.Load("ui/btn_chat_n") as Texture2D;
        mChatBtn.hoverTex = mChatBtn.normalTex;
        mChatBtn.pressedTex = mChatBtn.hoverTex;
        mChatBtn.onClickedCallback += onChatBtnClicked;
        mChatBtn.setLayout(Rector.bigSquareRect(Rector.scaleRect(-5, 0, 72, 72, mPingFrame.rect, GUIAlign.Left, GUIAlign.Right), GUIAlign.Left));
        
        mStatusPanel = new StatusPanel();
        mStatusPanel.visible  = true;
        mStatusPanel.onBtnClicked += onBtnClicked;
        // Placed beside the left joystick's rect, using that rect's bottom edge.
        mStatusPanel.setLayout(Rector.scaleRect(0, 0, 240, 108, mLJoyStick.rect, GUIAlign.LeftBottom, GUIAlign.RightBottom) );
        
        mKillsFrame = new KillsInfoFrame();
        mKillsFrame.visible = true;
        mKillsFrame.setLayout(0, 128*Rector.yscale, Screen.width, 32, GUIAlign.Center);

        mRichMsgFrame = new RichMsgFrame();
        mRichMsgFrame.visible = true;
        mRichMsgFrame.onBtnClicked += onBtnClicked;
        // The message frame is laid out under the pause button, spanning the screen width.
        mRichMsgFrame.setLayout(0, 10, Screen.width, 120, mPauseBtn, GUIAlign.LeftTop, GUIAlign.LeftBottom);
                
        mMiniMap = new MiniMap();
        mMiniMap.setLayout(Rector.bigSquareRect(Rector.scaleRect(-5, 5, 100, 100, GUIAlign.RightTop), GUIAlign.RightTop));
        mMiniMap.visible = true;
        
        mAuraFrame = new AuraFrame();
        // Spans from the game info panel's kill2Rect to the minimap rect, so both must be laid out
        // first.
        mAuraFrame.rect = Rector.scaleRect(5, 0, -5, 0, mGameInfoPanel.kill2Rect, mMiniMap.rect, GUIAlign.RightTop, GUIAlign.LeftBottom);
        mAuraFrame.visible = true;
        
        // The close button sits on a circle around the screen centre, 30 degrees above horizontal.
        // The radius is half the button width plus half the glass width. E.g. a 918 glass and a
        // 64-wide button give dist 491, so the offset is (425, -245.5); the negative y moves it up
        // in GUI space.
        float dist = (mSniperShutBtn.normalTex.width + mSniperGlassRect.width)*0.5f;
        float angle = 30.0f * Mathf.Deg2Rad;
        Rect rr = new Rect(0,0,mSniperShutBtn.normalTex.width, mSniperShutBtn.normalTex.height);
        rr.center = DataMgr.screenRect.center;
        rr.center = rr.center + new Vector2(dist*Mathf.Cos(angle), -dist*Mathf.Sin(angle));
        mSniperShutBtn.setLayout(rr);
        
        mReleaseShootRect = Rector.scaleRect(0,40,300, 20,GUIAlign.Center);        
        // Shares the click sound so other UI code can play it through DataMgr.
        DataMgr.btnClickedSound = btnClick;
    }
    
    /// <summary>
    /// Blanks every widget and also clears the action-panel and scope flags; callers then switch on
    /// the single screen they want, e.g. the score frame.
    /// </summary>
    private void hideAll()
    {
    	mScoreFrame.visible = false;
    	mOptionMenu.visible = false;
    	mGameInfoPanel.visible = false;
    	mRichMsgFrame.visible = false;
    	mKillsFrame.visible = false;
		mStatusPanel.visible = false;
		mPingFrame.visible = false;
		mAuraFrame.visible = false;
		mMiniMap.visible = false;
		mActionPanelVisible = false;
		mSniperGlassVisible = false;
		mLJoyStick.visible = false;
		mChatBtn.visible = false;
		mPauseBtn.visible = false;
    }
    
    /// <summary>
    /// Switches on everything, including the score frame, option menu and chat button. Callers
    /// therefore hide the two menus and reapply cfg.showChat themselves; the scope flag is left as
    /// is.
    /// </summary>
    private void showAll()
    {
    	mScoreFrame.visible = true;
    	mOptionMenu.visible = true;
		mGameInfoPanel.visible = true;
		mRichMsgFrame.visible = true;
		mKillsFrame.visible = true;
		mStatusPanel.visible = true;
		mPingFrame.visible = true;
		mAuraFrame.visible = true;
		mMiniMap.visible = true;
		mActionPanelVisible = true;
		mLJoyStick.visible = true;
		mChatBtn.visible = true;
		mPauseBtn.visible = true;
    }
    
	/// <summary>
	/// Hides the scope and cancels any delayed scope opening, so the scope cannot pop up after
	/// death; only the alive-only controls follow the flag.
	/// </summary>
	private void showUIMainPlayerAlive(bool alive)
	{
		hideSniperGlass();
		CancelInvoke("toggleSniperGlassImpl");
		mActionPanelVisible = alive;
		mLJoyStick.visible = alive;
		mStatusPanel.visible = alive;
		mAuraFrame.visible = alive;
	}
    
    #region GameServer ui notifications here!
    /// <summary>
    /// Ignored when offline or before a main player exists; any popup is closed before the score
    /// frame reloads relations.
    /// </summary>
    public override void onRelationChanged(string str)
    {
    	if(!DataMgr.gameServer.online || DataMgr.mainPlayer == null)
			return;
    	
    	DataMgr.pop.hide();
    	mScoreFrame.refreshRelations();
    }
    
    public override void onGameServerConnectionLost(string msg)
    {
    	// game scene variable is null if you had not logined the game.
    	DataMgr.mainPlayer = null;
        // make the main menu reconnect to the cached server
        DataMgr.gameServer.mode = GameServer.GAME_MODE_ONLINE;
        // Pressing OK routes through reconnect to autoReconnect, while closing the popup any other
        // way goes to returnMainMenu; both end at the main menu.
        DataMgr.pop.showOK(reconnect);
        DataMgr.pop.onClose = returnMainMenu;
    	DataMgr.pop.contentText = DataMgr.localString("connectionlostreconnect?");
    }

	/// <summary>
	/// Forces online mode and hides the popup before leaving, so the main menu opens with no dialog
	/// and reconnects.
	/// </summary>
	private void autoReconnect()
	{
		// goto room list
		DataMgr.gameServer.mode = GameServer.GAME_MODE_ONLINE;
		DataMgr.pop.hide();
        GameMaster.Instance.returnMainMenu();
	}

	/// <summary>
	/// The back key opens the pause menu only when no option menu, popup or score frame is up;
	/// otherwise it is swallowed.
	/// </summary>
	public override void onDeviceBackKeyEvent()
	{
		if(mOptionMenu.visible){
			return;
		}
		else if(DataMgr.pop.isVisible){
			return;
		}
		else if(mScoreFrame.visible){
			return;
		}
		else{
			onPauseBtnClicked();
		}
	}
    #endregion
    
	void	Update()
	{
		// Before a main player exists, neither the idle check nor the widget updates run.
		if(DataMgr.mainPlayer == null){
			return;
		}
		// if there was no input for a while, auto exit room.
		if((DateTime.Now - mLastInputTime).TotalMilliseconds >= DataMgr.idleMaxTime && !singleGame
			&& DataMgr.gameServer.myPlyData.room.status == Room.Status.game)
		{
            // The timeout applies only in multiplayer and while the room status is game. It
            // returns to the room list, tells the server the player left, and skips the rest of
            // this frame.
            Debug.Log("onIdleTimeout");
            GameMaster.Instance.returnRoomList();
            DataMgr.gameServer.onPlayerExitedGame();
            return;
		}
        // Touch steering runs only when mainPlayer.ba is non-null and reports isPlayerCtrled.
        if(DataMgr.mainPlayer.ba !=  null && DataMgr.mainPlayer.ba.isPlayerCtrled)
            updateMultiTouch();
        
        // Widgets tick here even while they are hidden, so cooldowns and message timers keep
        // running behind menus.
        mAction1Btn.update();
        mAction2Btn.update();
        mAction3Btn.update();
        mKillsFrame.update();
	    mStatusPanel.update();
	    mGameInfoPanel.update();
	}    

    void OnGUI()
    {     
        // With a popup open, the HUD is drawn only on Repaint, so it shows behind the popup
        // without taking input; the popup draws last and receives the events.
        if(DataMgr.pop.isVisible){
            if(Event.current.type == EventType.Repaint)
                drawUIElements();
            DataMgr.pop.draw();
            return;
        }
        drawUIElements();
    }
    
	private	void	drawUIElements()
	{
        // Draw order is the flash overlay first, then the HUD or the menus, then the hurt blood on
        // top.
        drawFlashWhite();
	    if(mOptionMenu.visible || mScoreFrame.visible){
	    	//if in eventMul touch, you must to ensure the joytick stop;
	    	if(Event.current.type != EventType.Repaint && Input.touches.Length > 1)
	    		return;
        	// Zeroing the stick stops the player moving while a menu covers the joystick, since
        	// the joystick's onGUI is not called in this branch.
        	mLJoyStick.touchMoved = Vector2.zero;
        	
        	mOptionMenu.onGUI();
        	mScoreFrame.onGUI();
		}
		else{
			mRichMsgFrame.onGUI();
			mAuraFrame.onGUI();
			drawSniperUI();
        	mPauseBtn.onGUI();
        	mChatBtn.onGUI();
			mLJoyStick.onGUI();
			mPingFrame.onGUI();
        	mGameInfoPanel.onGUI();
        	mKillsFrame.draw();
        	mMiniMap.draw();
	    	mStatusPanel.onGUI();
		    drawActionPanel();
        } // these guys would not draw if we are in the eventMul touch mode.
        drawHurtBlood();
	}    
    
    /// <summary>
    /// Gives the left joystick's current displacement; the menu branch of drawUIElements zeroes it
    /// on each GUI pass.
    /// </summary>
    public Vector2 LeftStickPosition()
    {
    	return mLJoyStick.touchMoved;
    }
    
    public bool isSniperGlassVisible()
    {
    	return mSniperGlassVisible;
    }
    #endregion
    
	#region UI相关的响应函数
    public void		onGameInited()
    {
		#region 同步游戏参数...让目标的各种ui看起来正常些
		// Copies the stored config into the live audio, sensitivity and graphics values at match
		// start, and fixes the LOD factor at 1.
		AudioListener.volume = DataMgr.cfg.soundVolume;
		LodChecker.factor = 1;
		DataMgr.sensitivity = DataMgr.cfg.sensitivity;
		DataMgr.graphicRank = DataMgr.cfg.graphicRank;
		#endregion
    	
        // The score frame title is the localized word for Room followed by the room id.
        mScoreFrame.text = DataMgr.localString("Room")+DataMgr.gameServer.myPlyData.room.id;
        mGameInfoPanel.setGameWaiting("Waiting...");
		mChatBtn.visible = DataMgr.cfg.showChat;
		
		// Cached here for the idle check in Update.
		singleGame = GameMaster.Instance.singleGame;
		
        GameMaster.Instance.refreshCharNames();
    }
	
	public void onMyItemsChanged()
	{
	}
	
	/// <summary>
	/// Self, friend and enemy get blue, green and red; any other team value falls through to white.
	/// </summary>
	private Color playerTeamTextColor(PlayerTeam pt)
	{
		if(pt == PlayerTeam.Self)
			return DataMgr.selfBlue;
		else if(pt == PlayerTeam.Friend)
			return Color.green;
		else if(pt == PlayerTeam.Enemy)
			return Color.red;
		return Color.white;
	}
	
    /// <summary>
    /// Adds a score row, then posts a line built from the country flag, a cyan rank tag and the
    /// bracketed name in team colour. Before the closing bracket goes a GM icon for vip -1 or a
    /// tier icon for vip 1-3. The rank key is built from the number, e.g. rank 3 looks up
    /// "level3name".
    /// </summary>
    public void		onPlayerJoined(Player ply)
    {
    	PlayerTeam pt = GameMaster.Instance.checkPlayerTeam(ply);
    	mScoreFrame.addScoreItem(ply, pt);
    	
        Color txtcol = playerTeamTextColor(pt);
        string rankName = DataMgr.localString(string.Format("level{0}name", ply.rank)); 
		RichMsgFrame.Message rm = mRichMsgFrame.addMessage();
		// A player named demo_player is shown with the "us" flag regardless of ply.ctry.
		rm.addTexSector(DataMgr.ctryFlag(ply.name.Equals("demo_player")?"us":ply.ctry) );
        rm.addStrSector("[" + rankName + "]", Color.cyan);
		rm.addStrSector("[" + ply.name, txtcol);
		if(ply.vip == -1)
			rm.addTexSector(DataMgr.gmIcon);
		else if(ply.vip == 1)
			rm.addTexSector(DataMgr.vip1Icon);
		else if(ply.vip == 2)
			rm.addTexSector(DataMgr.vip2Icon);
		else if(ply.vip == 3)
			rm.addTexSector(DataMgr.vip3Icon);
		rm.addStrSector("]", txtcol);
		rm.addStrSector(DataMgr.localString("joingame"), Color.white);
    }
    
    /// <summary>
    /// Uses the same message layout as a join, but with the "leftgame" text and with the score row
    /// removed by player id.
    /// </summary>
    public void		onPlayerExited(Player ply)
    {
		PlayerTeam pt = GameMaster.Instance.checkPlayerTeam(ply);
    	mScoreFrame.removeScoreItem(ply.id);
    	
        Color txtcol = playerTeamTextColor(pt);
        string rankName = DataMgr.localString(string.Format("level{0}name", ply.rank)); 
		RichMsgFrame.Message rm = mRichMsgFrame.addMessage();
		rm.addTexSector(DataMgr.ctryFlag(ply.ctry));
        rm.addStrSector("[" + rankName + "]", Color.cyan);
		rm.addStrSector("[" + ply.name, txtcol);
		if(ply.vip == -1)
			rm.addTexSector(DataMgr.gmIcon);
		else if(ply.vip == 1)
			rm.addTexSector(DataMgr.vip1Icon);
		else if(ply.vip == 2)
			rm.addTexSector(DataMgr.vip2Icon);
		else if(ply.vip == 3)
			rm.addTexSector(DataMgr.vip3Icon);
		rm.addStrSector("]", txtcol);
		rm.addStrSector(DataMgr.localString("leftgame"), Color.white);

		// If the leaving player was the whisper target, the chat target drops to all players (id 0).
		if(mRichMsgFrame.chatTarget.id == ply.id)
			mRichMsgFrame.chatTarget = new ChatTarget();
    }
    
    public void		receChatMsg(Player ply, Player tar, string msg)
    {
        // Messages from blocked senders are dropped before anything is added.
        if(ply.blocked)
            return;
		// A null target means a public message. Otherwise it is a whisper showing sender and
		// target, each in their own team colour with their own badge.
		if(tar == null){
			PlayerTeam pt = GameMaster.Instance.checkPlayerTeam(ply);
			Color txtcol = playerTeamTextColor(pt);
			RichMsgFrame.Message rm = mRichMsgFrame.addMessage();
			rm.addStrSector("[" + ply.name, txtcol);
			if(ply.vip == -1)
				rm.addTexSector(DataMgr.gmIcon);
			else if(ply.vip == 1)
				rm.addTexSector(DataMgr.vip1Icon);
			else if(ply.vip == 2)
				rm.addTexSector(DataMgr.vip2Icon);
			else if(ply.vip == 3)
				rm.addTexSector(DataMgr.vip3Icon);
			rm.addStrSector("]", txtcol);
			rm.addTexSector(DataMgr.chatIcon);
			rm.addStrSector(msg);
		}else{
			PlayerTeam pt;
			pt = GameMaster.Instance.checkPlayerTeam(ply);
			Color txtcol = playerTeamTextColor(pt);
			pt = GameMaster.Instance.checkPlayerTeam(tar);
			Color tarcol = playerTeamTextColor(pt);
			RichMsgFrame.Message rm = mRichMsgFrame.addMessage();
			rm.addStrSector("[" + ply.name, txtcol);
			if(ply.vip == -1)
				rm.addTexSector(DataMgr.gmIcon);
			else if(ply.vip == 1)
				rm.addTexSector(DataMgr.vip1Icon);
			else if(ply.vip == 2)
				rm.addTexSector(DataMgr.vip2Icon);
			else if(ply.vip == 3)
				rm.addTexSector(DataMgr.vip3Icon);
				
			rm.addStrSector("]", txtcol);
			rm.addTexSector(DataMgr.chatIcon);
			rm.addStrSector("[" + tar.name, tarcol);
			if(tar.vip == -1)
				rm.addTexSector(DataMgr.gmIcon);
			else if(tar.vip == 1)
				rm.addTexSector(DataMgr.vip1Icon);
			else if(tar.vip == 2)
				rm.addTexSector(DataMgr.vip2Icon);
			else if(tar.vip == 3)
				rm.addTexSector(DataMgr.vip3Icon);
				
			rm.addStrSector("]", tarcol);
			rm.addStrSector(msg);
		}
    }
    
	/// <summary>
	/// Reports a chat target that could not be found, as the bracketed name plus the localized
	/// notice.
	/// </summary>
	public void		onChatTarMiss(ChatTarget ct)
	{
		mRichMsgFrame.addMessage().
				addStrSector("["+ct.name+"]"+DataMgr.localString("can'tbefound"));
	}
	
	public void		onFlagAuraRemoved(Player ply)
	{
		mMiniMap.clearFlagHolder(ply);
	}
	
	/// <summary>
	/// Status codes: 0 returned, 1 caught, 2 dropped, 3 captured. Caught adds the player to the
	/// minimap as flag holder; dropped and captured clear it. Any other status leaves only the icon
	/// and name. The group argument is not read here.
	/// </summary>
	public void		onFlagStatusChanged(Player ply, int status, int group)
	{
		PlayerTeam pt = GameMaster.Instance.checkPlayerTeam(ply);
		Color txtcol = playerTeamTextColor(pt);
		
		RichMsgFrame.Message rm = mRichMsgFrame.addMessage();
        	rm.addTexSector(DataMgr.flagIcon, txtcol);
        	rm.addStrSector("["+ply.name+"]", txtcol);
        if(status == 0){
        	rm.addStrSector(DataMgr.localString("returnedtheflag"), Color.white);
        }
        else if(status == 1){
        	rm.addStrSector(DataMgr.localString("caughttheflag"), Color.white);
        	if(ply.id == DataMgr.mainPlayer.id){
        		// The sound plays only for the local player, through the click source at listener
        		// volume; the clip is loaded in Start only in flag mode.
        		btnClick.PlayOneShot(this.mFlagNormalSound, AudioListener.volume);
        	}
        	mMiniMap.addFlagHolder(ply);
        }else if(status == 2)
        {
        	rm.addStrSector(DataMgr.localString("droppedtheflag"), Color.white);
			mMiniMap.clearFlagHolder(ply);
        }else if(status == 3){
        	rm.addStrSector(DataMgr.localString("capturedtheflag"), Color.yellow);
        	if(ply.id == DataMgr.mainPlayer.id){
        		btnClick.PlayOneShot(this.mFlagSucceedSound, AudioListener.volume);
        	}
			mMiniMap.clearFlagHolder(ply);
        }
	}
	
	public void		onCreateSceneObject(SceneObject so)
	{
		mMiniMap.addSceneObject(so);
	}
	
	public void		onDeleteSceneObject(SceneObject so)
	{
		mMiniMap.clearSceneObject(so);
	}
    
    /// <summary>
    /// Forwards the aura id and template number to the aura frame.
    /// </summary>
    public void		onPlayerAddAura(int id, int tmpl)
    {
        mAuraFrame.addAura(id, tmpl);
    }

    public void		onPlayerDelAura(int id)
    {
        mAuraFrame.removeAura(id);
    }

    public void		onPlyKillDeathByLM(Player k, Player d)
    {
    }
    
    public void		onShowKillInfo(Player k, int num, int mny)
    {
    }

	public void		updateScoreFrame(Player ply)
	{
		PlayerTeam pt = GameMaster.Instance.checkPlayerTeam(ply);
		mScoreFrame.updateScoreItem(ply, pt);
	}

	#region KillInfo callback functions
	/// <summary>
	/// Builds one kill-feed line with each name in its team colour. A serial kill count above 10 is
	/// capped, e.g. 14 shows as 10.
	/// </summary>
	public void		addKillInfo(Player pk, Player pd, HurtType ht, int wp, bool hs, int serialkill)
	{
		PlayerTeam pt_killer = GameMaster.Instance.checkPlayerTeam(pk);
		PlayerTeam pt_deader = GameMaster.Instance.checkPlayerTeam(pd);
		
		KillInfo ki = new KillInfo();
		ki.kname = pk.name;
		ki.dname = pd.name;
		
		ki.type = ht;
		ki.headshot = hs;
		ki.weapon = wp;
		ki.serialkill = Mathf.Min(10, serialkill);
		ki.kcolor = playerTeamTextColor(pt_killer);
		ki.dcolor = playerTeamTextColor(pt_deader);
		mKillsFrame.addLine(ki);
		// The victim's death count is incremented here, before both score rows refresh, so each
		// kill must be reported exactly once.
		pd.death++;
		// The headshot sound plays only when the killer's team check returns Self.
		if(hs && pt_killer == PlayerTeam.Self){
			headshotSound.Play();
		}
		mScoreFrame.updateScoreItem(pk, pt_killer);
		mScoreFrame.updateScoreItem(pd, pt_deader);
	}
	#endregion
    
	/// <summary>
	/// Handles both death and relive: it toggles the alive-only controls, clears auras, and resets
	/// cooldown and state on all three action buttons. A relive also plays its sound, posts a red
	/// message, resets the scope button and restores the fire-area texture.
	/// </summary>
	public void		onMainPlayerDieOrRelive(bool relive)
	{
		showUIMainPlayerAlive(relive);
		mAuraFrame.clear();
		mAction1Btn.resetCD();
		mAction1Btn.resetState();
		mAction2Btn.resetCD();
		mAction2Btn.resetState();
		mAction3Btn.resetCD();
		mAction3Btn.resetState();
		if(relive){
			reliveSound.Play();
			mGameInfoPanel.addSysMsg(DataMgr.localString("OK! Let's GO!"), Color.red);
			mSniperOpenBtn.resetState();
			mRightJoystickTex = mRightJoystickNor;
		}	
	}
	
	#region Add Message Here.
	public void		addMessage(string t)
	{
		// Shorthand for a white message at priority 0.
		addMessage(t, Color.white, 0);
	}

	public void 	addMessage(string t, Color col, int priority)
	{
		// Null or empty text is ignored, so callers may pass unchecked strings.
		if(string.IsNullOrEmpty(t))
			return;
			
		mRichMsgFrame.addMessage(priority).
				addStrSector(t, col);
	}

	/// <summary>
	/// Notifications go to the game info panel rather than the chat frame, in white.
	/// </summary>
	public void		addNotify(string t)
	{
		if(string.IsNullOrEmpty(t))
			return;
		mGameInfoPanel.addSysMsg(t, Color.white);
	}
	
	public void		addSysMsg(string t, Color col)
	{
		if(string.IsNullOrEmpty(t))
			return;
		mGameInfoPanel.addSysMsg(t, col);
	}
	#endregion
	
	#region Action Button Here.
	public void		updateActionPanel()
	{
		// Template prop slots 5, 8 and 9 feed buttons 1, 2 and 3. A slot value of 0 means empty
		// and yields a null texture; button 1 uses icon1, the others icon2.
		PlayerTmpl pt = DataMgr.gameServer.myPlyData.tmpl;
		
		PropData prop1 = pt.props[5]==0? null: DataMgr.prop(pt.props[5]);
		mAction1Btn.normalTex = (prop1==null? null: prop1.icon1);
		
		PropData prop2 = pt.props[8]==0? null: DataMgr.prop(pt.props[8]);
		mAction2Btn.normalTex = (prop2==null? null: prop2.icon2);
		
		PropData prop3 = pt.props[9]==0? null: DataMgr.prop(pt.props[9]);
		mAction3Btn.normalTex = (prop3==null? null: prop3.icon2);
	}
	#endregion
	
	private	void	drawHurtBlood()
	{
        // Fading only on Repaint keeps the subtraction to one step per drawn frame, since OnGUI
        // receives several events per frame.
        if(Event.current.type != EventType.Repaint)
            return;
        if(DataMgr.mainPlayer == null || mHurtBloodCol.a <= 0.1f)
            return;
        // Starting from alpha 1, the overlay fades over about 0.9 s; below 0.1 it snaps to 0 and
        // drawing stops.
        mHurtBloodCol.a -= Time.deltaTime;
        mHurtBloodCol.a = mHurtBloodCol.a<0.1f? 0: mHurtBloodCol.a;
        mHurtBloodMat.color = mHurtBloodCol;
        Graphics.DrawTexture(DataMgr.screenRect, mHurtBloodTex, mHurtBloodMat);
    }
    
    private void	drawFlashWhite()
    {
        if(Event.current.type != EventType.Repaint)
            return;
        if(DataMgr.mainPlayer == null || mFlashWhiteCol.a <= 0.1f)
            return;
        // showFlashEfx sets alpha 5, so the flash takes about 4.9 s to fall to the 0.1 cutoff.
        mFlashWhiteCol.a -= Time.deltaTime;
        mFlashWhiteCol.a = mFlashWhiteCol.a<0.1f?0:mFlashWhiteCol.a;
        mFlashWhiteMat.color = mFlashWhiteCol;
        Graphics.DrawTexture(DataMgr.screenRect, mFlashWhiteTex, mFlashWhiteMat);
    }
    
	// draw actionpanel, it included actionButton with icon and label and sniperopenButton
	private	void	drawActionPanel()
	{	
		// Hidden when the panel flag is off or before a main player exists.
		if(mActionPanelVisible == false)
			return;
		if(DataMgr.mainPlayer == null)
			return;

		// Slot backgrounds are drawn first so the button icons sit on top of them.
		GUI.DrawTexture(mAction1Rect, DataMgr.slotTex, ScaleMode.ScaleToFit);
		GUI.DrawTexture(mAction2Rect, DataMgr.slotTex, ScaleMode.ScaleToFit);
		GUI.DrawTexture(mAction3Rect, DataMgr.slotTex, ScaleMode.ScaleToFit);
		
		mAction1Btn.onGUI();
		mAction2Btn.onGUI();
		mAction3Btn.onGUI();
		
		// The right-hand control is the scope-open button only while holding an AWP with the scope
		// closed; otherwise it is the fire-area texture.
		if(DataMgr.isMainPlayerUsingAWP() && mSniperGlassVisible == false){
			mSniperOpenBtn.onGUI();			
		}else{
			GUI.DrawTexture(rJoystickRect, mRightJoystickTex);
		}
	}
	
	#region Sniper associated function here. 
	private void	drawSniperUI()
	{
		if(mSniperGlassVisible == false)
			return;
		if(DataMgr.mainPlayer == null)
			return;
		
		// The glass image is drawn only on Repaint, while the shut button gets every event so it
		// can receive clicks.
		if(Event.current.type == EventType.Repaint){
			GUI.DrawTexture(mSniperGlassRect, mSniperGlassTex);
		}
		mSniperShutBtn.onGUI();
        if(mReleaseShoot && Event.current.type == EventType.Repaint)
        {
            DataMgr.labelStyle.font = DataMgr.sysFont;
            DataMgr.labelStyle.fontSize = Rector.fontSize(20);
            DataMgr.labelStyle.normal.textColor = Color.white;
            GUI.Label(mReleaseShootRect, DataMgr.localString("ReleaseToShoot"), DataMgr.labelStyle);
            // DataMgr.labelStyle is shared, so it is reset after the label to keep this font, size
            // and colour from leaking into other drawing.
            DataMgr.resetLabelStyle();
        }
	}
	#endregion
	
	#region CrossStar else
	private void	drawCrossStarAndCenterName()
	{
		if(Event.current.type != EventType.Repaint)
			return;
		if(DataMgr.mainPlayer == null)
			return;
		if(DataMgr.mainPlayer.gd.dead == true)
			return;
		// The crosshair rect is centred on screen, shifted by 60 design units, and squared by
		// bigSquareRect.
		Rect r = Rector.scaleRect(60,0,80,80, GUIAlign.Center);
		r = Rector.bigSquareRect(r);
		GUI.color = Color.white;
		GUI.DrawTexture(r, mCrosshair);

		Rect bar = Rector.scaleRect(0,0,16,4, r, GUIAlign.Center);
		// The green bar drops by mainPlayer.fc.cannonRotationRate times half the crosshair height,
		// e.g. 0.5 on an 80-pixel rect moves it 20 pixels.
		bar.y += DataMgr.mainPlayer.fc.cannonRotationRate* r.height*0.5f;
		GUI.color = Color.green;
		GUI.DrawTexture(bar, Texture2D.whiteTexture);
		
		// GUI.color is global GUI state, so it is put back to white for whatever draws next.
		GUI.color = Color.white;
	}
	#endregion
    #endregion

	#region 可在这里调用UI系的效果们
    //    这个函数是注册被调用的接口
    public void		showInvinciBar(bool show, float time)
    {
        // Forwards to the status panel, which shows or hides the invincibility bar for the given
        // time.
        mStatusPanel.setInvincible(show, time);
    }
    
    //打开或收起聊天窗口
    public	void	onChatBtnClicked()
    {
    	btnClick.Play();
    	hideSniperGlass();
    	// Closes the scope first, then flips the chat box open or shut.
    	mRichMsgFrame.chatShow = !mRichMsgFrame.chatShow;
    }

	private	void 	onPauseBtnClicked()
	{
		btnClick.Play();
		hideSniperGlass();
		mOptionMenu.visible = true;
		// With the option menu visible, drawUIElements takes the menu branch from the next GUI
		// pass; mode 0 is the menu's starting page.
		mOptionMenu.mode = 0;
	}

    public void     onShopBtnClicked()
    {
    	btnClick.Play();
	    // Hides every widget; nothing in this method shows them again.
	    hideAll();
	}

    public void     onShootBtnClicked()
    {
		// NotUsed.
    }
    
    public	void	onSniperOpenBtnClicked()//在移动平台就是点击开关镜
    {
    	// Ignored when the scope is already open or the player is dead; any delayed opening is
    	// cancelled before the scope opens now.
    	if(mSniperGlassVisible || DataMgr.mainPlayer.gd.dead)
    		return;
    	CancelInvoke("toggleSniperGlassImpl");
    	awpzoomSound.Play();
    	showSniperGlass();
    }
    
    public	void	onSniperShutBtnClicked()
    {
    	if(!mSniperGlassVisible)
    		return;
    	CancelInvoke("toggleSniperGlassImpl");
    	hideSniperGlass();
    }

    #region three actionbutton callback
    // 技能按键的响应
    public	void	onActionBtn1Clicked()
    {
    }

	public	void	onActionBtn2Clicked()
	{
		// Disabled or hidden buttons return silently. Outside the game status, a red notice
		// replaces the use; otherwise prop slot 8 is used with its prop id.
		if(mAction2Btn.disabled || !mActionPanelVisible)
			return;
    	btnClick.Play();

		if(DataMgr.gameServer.myPlyData.room.status != Room.Status.game){
			addSysMsg(DataMgr.localString("GameNoStartedYet"), Color.red);
			return;
		}
		DataMgr.gameServer.useProp(DataMgr.mainPlayer, 8, DataMgr.gameServer.myPlyData.tmpl.props[8]);
	}
	
	public	void	onActionBtn3Clicked()
	{
		if(mAction3Btn.disabled || !mActionPanelVisible)
			return;
		// Slot 9 must also hold a prop id of at least 1, or the click is ignored without a sound.
		if(DataMgr.gameServer.myPlyData.tmpl.props[9] < 1){
			return;
		}
		btnClick.Play();

		if(DataMgr.gameServer.myPlyData.room.status != Room.Status.game){
			addSysMsg(DataMgr.localString("GameNoStartedYet"), Color.red);
			return;
		}
		DataMgr.gameServer.useProp(DataMgr.mainPlayer, 9, DataMgr.gameServer.myPlyData.tmpl.props[9]);
	}

    #endregion
    
    public	void	cdActionBtn1(float time)
    {
    	// Starts the cooldown display on action button 1 for the given time.
    	mAction1Btn.startCD(time);
    }

    public	void	cdActionBtn2(float time)
    {
    	mAction2Btn.startCD(time);
    }

    public	void	cdActionBtn3(float time)
    {
    	mAction3Btn.startCD(time);
    }
    
    public	void	onTurnBtnClicked()
    {
    	// Delegates to mainPlayer.mc.onTurn180Degree.
    	DataMgr.mainPlayer.mc.onTurn180Degree();
    }

	public	void	onGameStarted()
	{
		// showAll turns on the menus too, so they are hidden again below; alive-only controls
		// follow the main player's dead flag.
		showAll();
		mAction1Btn.resetCD();
		mAction2Btn.resetCD();
		mAction3Btn.resetCD();
		if(DataMgr.mainPlayer != null)
			showUIMainPlayerAlive(DataMgr.mainPlayer.gd.dead? false: true);
			
		mScoreFrame.visible = false;
		mOptionMenu.visible = false;
		mGameInfoPanel.visible = true;
		mGameInfoPanel.setGameStart("Game Start");
		
		// Resets the idle clock so time spent waiting before the start does not count toward the
		// timeout.
		mLastInputTime = DateTime.Now;
	}    
    
    /// <summary>
    /// Matches the popup's onClose signature; used when the connection-lost dialog is dismissed.
    /// </summary>
    private	void returnMainMenu(PopFrame box)
    {
    	DataMgr.pop.hide();
    	GameMaster.Instance.returnMainMenu();
    }
    
    /// <summary>
    /// Confirm handler for leaving the match: it goes back to the room list and notifies the
    /// server.
    /// </summary>
    private	void returnRoomList(PopFrame.Button btn)
    {
    	DataMgr.pop.hide();
    	GameMaster.Instance.returnRoomList();

		//send quit game
		DataMgr.gameServer.onPlayerExitedGame();
    }
    
    private void reconnect(PopFrame.Button btn){
    	autoReconnect();
    }
    
    public	void	onGameDrop()
    {
    	// Shows the same reconnect dialog as onGameServerConnectionLost, but leaves mainPlayer and
    	// the game mode unchanged.
    	DataMgr.pop.showOK(reconnect);
        DataMgr.pop.onClose = returnMainMenu;
    	DataMgr.pop.contentText = DataMgr.localString("connectionlostreconnect?");
    }
    
    public	void	onQuitRoom()
    {
         // Reuses the RoundOver branch, so the click sound plays and the player returns to the
         // room list.
         onBtnClicked("RoundOver");
    }
    
    public	void	onGameOver(int winner, int rewardMoney, int rewardExp, bool levelup)
    {
    	string txt=DataMgr.localString("Game Over");
    	Color col = Color.yellow;
    	// Team matches compare the winner with the player's team, e.g. team 2 with winner 1 shows
    	// LOSE in black, and winner 0 or less is a draw. Other matches keep a yellow Game Over.
    	if(DataMgr.gameServer.myPlyData.room.isTeamMatch())
    	{
	    	if(winner <= 0){
	    		txt = DataMgr.localString("DRAW");
	    		col = Color.cyan;
	    	}else if(winner == DataMgr.gameServer.myPlyData.team){
	    		txt = DataMgr.localString("WIN");
	    		col = Color.yellow;
	    	}else{
	    		txt = DataMgr.localString("LOSE");
	    		col = Color.black;
	    	}
    	}
    	
		// Everything else is hidden so the score frame shows alone with the rewards.
		hideAll();
		mScoreFrame.text = txt;
		mScoreFrame.textCol = col;
		mScoreFrame.visible = true;
		mScoreFrame.onGameOver(rewardMoney, rewardExp, levelup);
	}

    public	void	onUpdateStatus(Player ply)
    {
		// A null player or null gd is ignored; armor and damage pass the same value as both
		// current and maximum.
		if(ply == null || ply.gd == null)
			return;
    	mStatusPanel.setHealth(ply.gd.template.health, ply.gd.template.maxHealth);
    	mStatusPanel.setArmor(ply.gd.template.armor, ply.gd.template.armor);
    	mStatusPanel.setDamage(ply.gd.template.damage, ply.gd.template.damage);
    }
    
    #region three bottuns for state switching
    public	void	initStateSwitcher(int wp1, int wp2)
    {
    }
    
    /// <summary>
    /// Target of Invoke and CancelInvoke by name string, so renaming it breaks those calls. It does
    /// nothing if the scope is already open.
    /// </summary>
    private	void	toggleSniperGlassImpl()
    {
    	if(mSniperGlassVisible)
    		return;
    	showSniperGlass();
    }
    
    public	void	hideSniperGlass()
    {
    }
    
    public	void	showSniperGlass()
    {
    }
    /// <summary>
    /// Closes an open scope, hides the open button, and schedules the scope to open after 0.9 s,
    /// replacing any pending schedule.
    /// </summary>
    public	void	toggleSniperGlass()
    {
    	if(mSniperGlassVisible){
			hideSniperGlass();
		}
		CancelInvoke("toggleSniperGlassImpl");
		mSniperOpenBtn.visible = false;
		Invoke("toggleSniperGlassImpl", 0.9f);
    }

    public  void    onUpdatePlayerWeapons()
    {
        // Weapon data is refreshed first; the scope controls change only when the main player's
        // weapon check returns true.
        DataMgr.checkWeaponDatas();
        if(DataMgr.mainPlayer == null)
            return;
        if(DataMgr.mainPlayer.fc.checkWeapons() == false)
            return;
		hideSniperGlass();
    	// The scope-open button is visible only while the main player holds an AWP.
    	mSniperOpenBtn.visible = DataMgr.isMainPlayerUsingAWP();
    	CancelInvoke("toggleSniperGlassImpl");
    }
    #endregion

    public  void    onRestartNotification(int time)
    {
        RichMsgFrame.Message rm = mRichMsgFrame.addMessage();
        // Any whole-second count of 1 or more shows the yellow countdown; 0 or less shows a red
        // Game Start line.
        if(time > 0.1f)
            rm.addStrSector(string.Format(DataMgr.localString("gamewillrestartin{0}seconds"), time), Color.yellow);
        else
            rm.addStrSector(string.Format(DataMgr.localString("Game Start"), time), Color.red);
    }
    
    public  void    onCDEnd(TimerBar tb)
    {
        Debug.Log("onCDEnd");
        // Plays the cooldown-over sound whenever a timer bar finishes.
        cdOverSound.Play();
	}
    
    public  void    playMultiKillSound(int kills)
    {
    }
    
	public	void	showHurtEfx()
	{
		// Ignored while the main player is dead; full red alpha starts the fade in drawHurtBlood.
		if(DataMgr.mainPlayer.gd.dead)
			return;
		mHurtBloodCol = Color.red;
		mHurtBloodCol.a = 1;
	}

	public	void 	showFlashEfx(Player ply, bool visible)
	{
		// Only flashes aimed at the living main player count; visible false clears the flash at
		// once.
		if(DataMgr.mainPlayer.gd.dead || DataMgr.mainPlayer.id != ply.id)
			return;
		mFlashWhiteCol = Color.white;
		mFlashWhiteCol.a = visible?5:0;
	}

    #endregion



    #region UI回调函数们
	public void onBtnClicked(string btnName, params object[] objs)
	{
		// Any non-empty name plays the click before dispatching, so every branch below is audible.
		if(btnName.Length > 0)
			btnClick.Play();
		
		if(btnName == "ScoreFrame_Closed")
		{
			// Closing the score frame mid-match restores the HUD; once the room has ended, it
			// returns to the room list instead.
			if(DataMgr.gameServer.myPlyData.room.status != Room.Status.end){
				showAll();
				mScoreFrame.visible = false;
				mOptionMenu.visible = false;
				showUIMainPlayerAlive(DataMgr.mainPlayer.gd.dead? false: true);
				GameMaster.Instance.refreshCharNames();
			}
			else{
				GameMaster.Instance.returnRoomList();
			}
		}
		else if(btnName == "ScoreFrame_PlayAgain")
		{
			GameMaster.Instance.returnRoomListAndAutoJoin();
				return;
		}
        else if(btnName == "OptionMenu_ExitGame")
        {
            // The confirm button leads to returnRoomList.
            DataMgr.pop.showOKNO(returnRoomList);
            DataMgr.pop.contentText = DataMgr.localString("ReturnRoomList?");
        }
        else if(btnName == "CtrlPanel_Prev")
        {
        	// false steps to the previous watched player and true to the next.
        	GameMaster.Instance.toggleWatchedPlayer(false);
        }
        else if(btnName == "CtrlPanel_Next")
        {
        	GameMaster.Instance.toggleWatchedPlayer(true);
        }        
        else if(btnName == "OptionMenu_ShowRank")
        {
			// Hides the HUD and shows the score frame titled with the room id.
			hideAll();
			mScoreFrame.text = DataMgr.localString("Room")+DataMgr.gameServer.myPlyData.room.id;
			mScoreFrame.visible = true;
        }
        else if(btnName == "OptionMenu_Resume")
        {
			showAll();
			// Reapplied after showAll, which had forced the chat button on.
			mChatBtn.visible = DataMgr.cfg.showChat;
			mScoreFrame.visible = false;
			mOptionMenu.visible = false;
			showUIMainPlayerAlive(DataMgr.mainPlayer.gd.dead? false: true);
			GameMaster.Instance.refreshCharNames();
        }
        else if(btnName == "OptionMenu_Option")
        {
        	// Pushes the config values into the live settings.
        	DataMgr.sensitivity = DataMgr.cfg.sensitivity;
        	AudioListener.volume = DataMgr.cfg.soundVolume;
        	DataMgr.graphicRank = DataMgr.cfg.graphicRank;
        }
        else if(btnName == "OptionMenu_Back")
        {
        	// The graphics rank is compared before the config is overwritten. If it changed, a
        	// restart prompt offers exitApplication. The config is written either way and the HUD
        	// is restored.
        	bool levelChanged = !(DataMgr.cfg.graphicRank == DataMgr.graphicRank);
			DataMgr.cfg.soundVolume = AudioListener.volume;
			DataMgr.cfg.sensitivity = DataMgr.sensitivity;
			DataMgr.cfg.graphicRank = DataMgr.graphicRank;
			if(levelChanged){
				GameMaster.Instance.onGraphicLevelChanged();
				DataMgr.pop.showOKNO(exitApplication);
				DataMgr.pop.contentText = DataMgr.localString("needrelunchgame");
			}
			DataMgr.cfg.write();

			showAll();
			mChatBtn.visible = DataMgr.cfg.showChat;
			mScoreFrame.visible = false;
			mOptionMenu.visible = false;
			showUIMainPlayerAlive(DataMgr.mainPlayer.gd.dead? false: true);
			GameMaster.Instance.refreshCharNames();
        }
        else if (btnName == "ConnectionLost")
        {
            // Loads the MainMenu scene directly, without going through GameMaster.
            SceneManager.LoadScene("MainMenu");
        }
        else if (btnName == "RoundOver_ShowRank")
        {
				hideAll();
				mScoreFrame.visible = true;
        }
        else if (btnName == "RoundOver")
        {
			GameMaster.Instance.returnRoomList();
        }
		else if(btnName == "ChatBox_Send")
		{
			// An empty chat message is ignored; otherwise the frame's current target and text are
			// sent.
			if(mRichMsgFrame.chatMsg.Length <= 0)
				return;
			GameMaster.Instance.sendChatMessage(mRichMsgFrame.chatTarget, mRichMsgFrame.chatMsg);
			return;
		}
		else if(btnName == "ChatBox_Next")
		{
			// Passed by ref so GameMaster can replace the frame's chat target with the next one.
			GameMaster.Instance.nextChatTarget(ref mRichMsgFrame.chatTarget);
			return;
		}
        else if (btnName == "money_relive")
        {
        	GameMaster.Instance.reqMoneyRelive();
        }
	}
	
	private	void	exitApplication(PopFrame.Button btn)
	{
		// Applies the graphics change before the application quits.
		DataMgr.onGraphicLevelChanged();
		Application.Quit();
	}
	
	private	bool	inRightJoystick(Vector3 sp)
	{
        // Touch positions use a bottom-left origin and GUI rects a top-left one, so y is flipped.
        // E.g. on a 1080-high screen, touch y 100 becomes 980. The hit area is a circle of radius
        // fontSize(64).
        float dz = Rector.fontSize(64);
		return (new Vector2(sp.x, Screen.height-sp.y)-rJoystickRect.center).sqrMagnitude <= dz*dz;
	}
	
	// ps: rect should be in Mobile's coordination.
	private	bool	anyBtnWasClicked(Vector3 sp)
	{
		// Checks the chat, joystick, pause and three action buttons; a touch on any of them claims
		// neither the steering nor the fire finger.
		if(mChatBtn.contains(sp) || mLJoyStick.contains(sp) || mPauseBtn.contains(sp) || mAction1Btn.contains(sp)
			|| mAction2Btn.contains(sp) || mAction3Btn.contains(sp) )
		{
			return true;
		}
		return false;
	}
	
	public	Vector3	slipOffset()
	{
		// Returns the current GUI event's delta, which only has meaning while an OnGUI event is
		// being handled.
		return Event.current.delta;
	}

	private	void	updateMultiTouch()
	{
		// Whenever input is not allowed, finger ownership and the release-to-shoot flag are
		// cleared, so no stale finger survives into the next round of touches.
		if(!mLJoyStick.visible || DataMgr.mainPlayer == null 
			|| Input.touchCount == 0 || DataMgr.gameServer.myPlyData.room.status == Room.Status.end
			|| mOptionMenu.visible)
		{
			mPressedFinger = -1;
			mFireFinger = -1;
			mReleaseShoot = false;
			return;
		}
		foreach(Touch t in Input.touches){
			// 没点过任何按钮
			if(t.phase == TouchPhase.Began){
				// Every touch phase refreshes the idle clock, even on buttons.
				mLastInputTime = DateTime.Now;
				if(!anyBtnWasClicked(t.position))
				{
					// The first off-button touch becomes the steering finger; later ones are
					// ignored until it lifts, and the same finger may also hold fire.
					if(mPressedFinger == -1) mPressedFinger = t.fingerId;
					// Without an AWP, fire starts repeating at once. With an AWP, the touch only
					// arms release-to-shoot, and only while the scope is open; an AWP with the
					// scope closed takes no fire finger.
					if(inRightJoystick(t.position) && mFireFinger == -1){
						if(!DataMgr.isMainPlayerUsingAWP()){
							mFireFinger = t.fingerId;
							mRightJoystickTex = mRightJoystickHov;
							DataMgr.mainPlayer.fc.repeatShoot();
						}
						else if(mSniperGlassVisible){
							mFireFinger = t.fingerId;
							mReleaseShoot = true;
						}
					}
				}
			}
			// 拖拽
			else if(t.phase == TouchPhase.Moved){
				mLastInputTime = DateTime.Now;
				if(mPressedFinger != -1 && t.fingerId == mPressedFinger)
				{
					// press on left
					DataMgr.mainPlayer.fc.adjustAimDirection(t.deltaPosition.x* Rector.dscale);
					DataMgr.mainPlayer.fc.adjustCannonDirection(t.deltaPosition.y* Rector.dscale);
				}
				if(mFireFinger != -1 && t.fingerId == mFireFinger)
				{
					// Dragging the fire finger onto a button disarms the scoped shot, and dragging
					// it back off re-arms it.
					mReleaseShoot = (mSniperGlassVisible && !anyBtnWasClicked(t.position));
				}
			}
			// stop moving
			else if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled){
				mLastInputTime = DateTime.Now;
				if(mPressedFinger != -1 && t.fingerId == mPressedFinger){
					mPressedFinger = -1;
				}
				// Lifting the fire finger stops repeat fire for ordinary weapons. For a scoped AWP
				// released off every button, it calls repeatShoot once to take the shot.
				if(mFireFinger != -1 && t.fingerId == mFireFinger){
					mFireFinger = -1;
					mReleaseShoot = false;
					if(!DataMgr.isMainPlayerUsingAWP()){
						mRightJoystickTex = mRightJoystickNor;
						DataMgr.mainPlayer.fc.cancelRepeatShoot();
					}
					else if(mSniperGlassVisible && !anyBtnWasClicked(t.position))
					{
						DataMgr.mainPlayer.fc.repeatShoot();
					}
				}
			}
		}
	}
    #endregion
}
