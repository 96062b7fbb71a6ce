/*
 * Draws an in-match heads-up panel with Unity's immediate-mode GUI: a mm:ss countdown, a mode
 * label, two score boxes that also act as buttons, a fading title banner and a fading system
 * message. setLayout works out every rectangle from the current screen scale and reads the room's
 * mode text, so it has to run before onGUI draws. update lowers the alpha of the title and the
 * message each frame and clears their text once alpha reaches zero. onGUI reads that shared state
 * to draw. A click on either score box leaves the panel through the onBtnClicked event.
 */
using UnityEngine;
using System;

public class GameInfoPanel : UIElement
{
	protected Rect plyRect;
	protected Rect rect1;
	protected Rect rect2;
	protected Rect rect3;
	protected Rect rect4;
	protected Rect startRect;
	protected Rect btnRect;
	protected Rect btn2Rect;
	protected Rect sysMsgRect;
	private Rect mTimeRect;
	private Rect mModeRect;
	private Rect mKill1Rect;
	private Rect mKill2Rect;
	private SimpleButton mKill1Btn;
	private SimpleButton mKill2Btn;
	protected Color startColor = Color.white;
	protected string sysMsg = string.Empty;
	protected Color sysColor = Color.red;
	/// <summary>
	/// Drains at 0.5 per second in update, so the value 2 set by addSysMsg reaches zero and clears
	/// the message after 4 seconds.
	/// </summary>
	private float mSysAlpha = 3;
	private string mTitleText = string.Empty;
	private string mTimeText = string.Empty;
	private string mModeText = string.Empty;
	private Color mTitleCol = Color.white;
	private Color mTitleOutCol = Color.black;
	/// <summary>
	/// Drops only while mTitleFade is true, so a title set by setGameWaiting stays until another
	/// call replaces it.
	/// </summary>
	private float mTitleGUIAlpha = 3;
	private bool mTitleFade = false;
	private GUIStyle mTimeStyle = new GUIStyle();
	private GUIStyle mModeStyle = new GUIStyle();

	/// <summary>
	/// objs is optional; the score buttons pass only a name.
	/// </summary>
	public delegate void OnBtnClicked(string btnName, params object[] objs);
	public event OnBtnClicked onBtnClicked;

	public GameInfoPanel()
	{
		mKill1Btn = new SimpleButton();
		mKill1Btn.normalTex = Resources.Load("ui/frame_green") as Texture2D;
		mKill1Btn.hoverTex = Resources.Load("ui/frame_white") as Texture2D;
		mKill1Btn.pressedTex = mKill1Btn.hoverTex;
		// Both buttons share this handler, so clicking either box raises the same request.
		mKill1Btn.onClickedCallback += onKillButtonClicked;

		mKill2Btn = new SimpleButton();
		mKill2Btn.normalTex = Resources.Load("ui/frame_red") as Texture2D;
		mKill2Btn.hoverTex = mKill1Btn.hoverTex;
		mKill2Btn.pressedTex = mKill1Btn.hoverTex;
		mKill2Btn.onClickedCallback += onKillButtonClicked;

		mTimeStyle.font = DataMgr.enFont;
		mTimeStyle.fontSize = Rector.fontSize(40);
		mTimeStyle.alignment = TextAnchor.MiddleCenter;
		mTimeStyle.normal.textColor = Color.white;

		mModeStyle.font = DataMgr.cnFont;
		mModeStyle.fontSize = Rector.fontSize(16);
		mModeStyle.alignment = TextAnchor.UpperCenter;
		mModeStyle.normal.textColor = Color.blue;
	}
	
	public override void setLayout(float x, float y, float w, float h, GUIAlign a = GUIAlign.None)
	{
		base.setLayout(x, y, w, h, a);
		
		plyRect = rector(0,  5*Rector.xscale, 200*Rector.xscale, 72*Rector.yscale, GUIAlign.Top, this);
		// The widest two-digit text is measured so the time rect fits any mm:ss value without
		// resizing.
		Vector2 vs = Utility.stringRenderSize("99:99", mTimeStyle);
		mTimeRect = Rector.rect(0, 10*Rector.yscale, vs.x, vs.y, GUIAlign.Top);
		// The mode label and both score boxes are positioned from mTimeRect, so moving the timer
		// moves all of them.
		mModeRect = Rector.scaleRect(0, -5, 64, 16, mTimeRect, GUIAlign.Top, GUIAlign.Bottom);
		mKill1Rect = Rector.scaleRect(-5, 0, 64, 64, mTimeRect, GUIAlign.RightTop, GUIAlign.LeftTop);
		mKill2Rect = Rector.scaleRect(5, 0, 64, 64, mTimeRect, GUIAlign.LeftTop, GUIAlign.RightTop);
		mKill1Btn.setLayout(mKill1Rect);
		mKill2Btn.setLayout(mKill2Rect);
		
		// rect3 takes the middle 40% of plyRect, and rect1 and rect2 take 30% each on either side
		// of it.
		rect3 = rector(0, 0, plyRect.width*0.4f, plyRect.height, GUIAlign.Center, plyRect);
		rect1 = rector(-1, 0, plyRect.width*0.3f, plyRect.height, rect3, GUIAlign.Right, GUIAlign.Left);
		rect2 = rector(1, 0, plyRect.width*0.3f, plyRect.height, rect3, GUIAlign.Left, GUIAlign.Right);
		rect4 = rector(0, 0, plyRect.width, plyRect.height, GUIAlign.Top, plyRect);

		startRect = rector(0, rect.height*-0.2f, 240, 72, GUIAlign.Center, this);
		btnRect = rector(0, startRect.height*0.5f, startRect.width*0.8f, startRect.height, startRect, GUIAlign.Top, GUIAlign.Bottom);
		btn2Rect = rector(0, startRect.height*0.5f, btnRect.width, btnRect.height, btnRect, GUIAlign.Top, GUIAlign.Bottom);
		sysMsgRect = rector(0, -40, Screen.width, 30, GUIAlign.Center, null);
		// Relayout drops any message still showing.
		sysMsg = string.Empty;
		// The mode text is read only here, so a room mode change appears only after the next
		// setLayout.
		mModeText = DataMgr.localString("mapmode_" + DataMgr.gameServer.myPlyData.room.mode);
	}

	public Rect kill1Rect { get { return mKill1Rect; } }
	public Rect kill2Rect { get { return mKill2Rect; } }

	void onKillButtonClicked()
	{
		onBtnClicked("OptionMenu_ShowRank");
	}

	public void onGUI()
	{
		// The system message is drawn before the visibility check, so it still shows while the
		// panel is hidden.
		drawSysMsg(GUI.skin);
		
		if(!visible) return;
		
		Room room = DataMgr.gameServer.myPlyData.room;
		// A mode not listed draws no time or scores, but the title banner is still drawn.
		switch(room.mode)
		{
		case Room.Mode.team: drawTeamGameInfo(); break;
		case Room.Mode.clan: drawClanGameInfo(); break;
		case Room.Mode.personal: drawPersonalGameInfo();  break;
		case Room.Mode.boss: drawBossGameInfo();  break;
		}
		drawGameStatus();
	}

	void drawBossGameInfo()
	{
		Room room = DataMgr.gameServer.myPlyData.room;
		// Labels are drawn only on Repaint events. The buttons are called for every event so they
		// also receive the mouse events.
		if(Event.current.type == EventType.Repaint)
		{
			mTimeStyle.fontSize = Rector.fontSize(40);
			// The seconds left are turned into a time of day and formatted as mm:ss, so 125 gives
			// "02:05". Hours are dropped, so 3725 also gives "02:05".
			mTimeText = new DateTime(TimeSpan.FromSeconds(room.timeleft).Ticks).ToString("mm:ss");
			Utility.outlineLabel(mTimeRect, mTimeText, mTimeStyle, Color.cyan);
			Utility.outlineLabel(mModeRect, mModeText, mModeStyle, Color.white);
			// The shared style is shrunk for the scores. The next repaint sets it back to 40
			// before the timer is drawn.
			mTimeStyle.fontSize = Rector.fontSize(30);
			// On team 1, score1 goes in the green box. On any other team the scores swap, so the
			// player's own team always shows in green.
			if(DataMgr.gameServer.myPlyData.team == 1)
			{
				Utility.outlineLabel(mKill1Rect, room.score1.ToString(), mTimeStyle, Color.green);
				Utility.outlineLabel(mKill2Rect, room.score2.ToString(), mTimeStyle, Color.red);
			}
			else
			{
				Utility.outlineLabel(mKill1Rect, room.score2.ToString(), mTimeStyle, Color.green);
				Utility.outlineLabel(mKill2Rect, room.score1.ToString(), mTimeStyle, Color.red);
			}
		}
		mKill1Btn.onGUI();
		mKill2Btn.onGUI();
	}

	void drawTeamGameInfo()
	{
		Room room = DataMgr.gameServer.myPlyData.room;
		if(Event.current.type == EventType.Repaint)
		{
			mTimeStyle.fontSize = Rector.fontSize(40);
			mTimeText = new DateTime(TimeSpan.FromSeconds(room.timeleft).Ticks).ToString("mm:ss");
			Utility.outlineLabel(mTimeRect, mTimeText, mTimeStyle, Color.cyan);
			Utility.outlineLabel(mModeRect, mModeText, mModeStyle, Color.white);
			mTimeStyle.fontSize = Rector.fontSize(30);
			if(DataMgr.gameServer.myPlyData.team == 1)
			{
				Utility.outlineLabel(mKill1Rect, room.score1.ToString(), mTimeStyle, Color.green);
				Utility.outlineLabel(mKill2Rect, room.score2.ToString(), mTimeStyle, Color.red);
			}
			else
			{
				Utility.outlineLabel(mKill1Rect, room.score2.ToString(), mTimeStyle, Color.green);
				Utility.outlineLabel(mKill2Rect, room.score1.ToString(), mTimeStyle, Color.red);
			}
		}
		mKill1Btn.onGUI();
		mKill2Btn.onGUI();
	}

	void drawClanGameInfo()
	{
		Room room = DataMgr.gameServer.myPlyData.room;
		if(Event.current.type == EventType.Repaint)
		{
			mTimeStyle.fontSize = Rector.fontSize(40);
			mTimeText = new DateTime(TimeSpan.FromSeconds(room.timeleft).Ticks).ToString("mm:ss");
			Utility.outlineLabel(mTimeRect, mTimeText, mTimeStyle, Color.cyan);
			Utility.outlineLabel(mModeRect, mModeText, mModeStyle, Color.white);
			mTimeStyle.fontSize = Rector.fontSize(30);
			if(DataMgr.gameServer.myPlyData.team == 1)
			{
				Utility.outlineLabel(mKill1Rect, room.score1.ToString(), mTimeStyle, Color.green);
				Utility.outlineLabel(mKill2Rect, room.score2.ToString(), mTimeStyle, Color.red);
			}
			else
			{
				Utility.outlineLabel(mKill1Rect, room.score2.ToString(), mTimeStyle, Color.green);
				Utility.outlineLabel(mKill2Rect, room.score1.ToString(), mTimeStyle, Color.red);
			}
		}
		mKill1Btn.onGUI();
		mKill2Btn.onGUI();
	}

	void drawPersonalGameInfo()
	{
		Room room = DataMgr.gameServer.myPlyData.room;
		if(Event.current.type == EventType.Repaint)
		{
			mTimeStyle.fontSize = Rector.fontSize(40);
			mTimeText = new DateTime(TimeSpan.FromSeconds(room.timeleft).Ticks).ToString("mm:ss");
			Utility.outlineLabel(mTimeRect, mTimeText, mTimeStyle, Color.cyan);
			Utility.outlineLabel(mModeRect, mModeText, mModeStyle, Color.white);
			mTimeStyle.fontSize = Rector.fontSize(30);
			// Personal mode never swaps, so score1 is always green whatever the player's team.
			Utility.outlineLabel(mKill1Rect, room.score1.ToString(), mTimeStyle, Color.green);
			Utility.outlineLabel(mKill2Rect, room.score2.ToString(), mTimeStyle, Color.red);
		}
		mKill1Btn.onGUI();
		mKill2Btn.onGUI();
	}
	
	public void update()
	{
		// While hidden, neither fade advances, so the title and message keep their alpha until the
		// panel is shown again.
		if(!visible) return;
		
		if(mTitleText.Length > 0 && mTitleGUIAlpha > 0)
		{
			// The title fades only when setGameStart turned fading on.
			if(mTitleFade) mTitleGUIAlpha -= Time.deltaTime*0.5f;
			if(mTitleGUIAlpha <= 0)
			{
				mTitleGUIAlpha = 0;
				mTitleText = string.Empty;
			}
		}
		if(sysMsg.Length > 0 && mSysAlpha > 0)
		{
			// The system message always fades, whatever its color or origin.
			mSysAlpha -= Time.deltaTime*0.5f;
			if(mSysAlpha <= 0)
			{
				mSysAlpha = 0;
				sysMsg = string.Empty;
			}
		}
	}

	private void drawGameStatus()
	{
		// The title is drawn in startRect, centred a little above the middle of the panel.
		if(mTitleText.Length <= 0) return;
		DataMgr.labelStyle.font = DataMgr.sysFont;
		DataMgr.labelStyle.normal.textColor = mTitleCol;
		// The alpha is set only around this label and put back to 1 afterwards, so other GUI
		// drawing stays opaque.
		Utility.setGUIAlpha(mTitleGUIAlpha);
		Utility.outlineLabel(startRect, mTitleText, DataMgr.labelStyle, mTitleOutCol);
		Utility.setGUIAlpha(1);
		DataMgr.resetLabelStyle();
	}

	private void drawSysMsg(GUISkin skin)
	{
		if(sysMsg.Length <= 0) return;
		Utility.setGUIAlpha(mSysAlpha);
		DataMgr.labelStyle.font = DataMgr.sysFont;
		// The shared label style is changed here and reset afterwards, so other users of
		// DataMgr.labelStyle keep their own look.
		DataMgr.labelStyle.fontSize = Rector.fontSize(20);
		DataMgr.labelStyle.normal.textColor = sysColor;
		Utility.outlineLabel(sysMsgRect, sysMsg, DataMgr.labelStyle);
		DataMgr.resetLabelStyle();
		Utility.setGUIAlpha(1);  
	}

	
	/// <summary>
	/// Calling this while a message shows replaces it and restarts the 4-second fade.
	/// </summary>
	public void addSysMsg(string str)
	{
		sysMsg = str;
		sysColor = Color.red;
		
		mSysAlpha = 2;
	}

	/// <summary>
	/// Same as above, but with a chosen color instead of red.
	/// </summary>
	public void addSysMsg(string str, Color col)
	{
		sysMsg = str;
		sysColor = col;
		
		mSysAlpha = 2;
	}
	
	/// <summary>
	/// The key is localized here. Alpha 1 with no fade keeps the banner on screen until it is
	/// replaced.
	/// </summary>
	public void setGameWaiting(string str)
	{
		mTitleText = DataMgr.localString(str);
		mTitleCol = Color.white;
		mTitleGUIAlpha = 1;
		mTitleFade = false;
	}
	
	/// <summary>
	/// A red banner starting at alpha 2 and fading, which update clears about 4 seconds later while
	/// the panel is visible.
	/// </summary>
	public void setGameStart(string str)
	{
		mTitleText = DataMgr.localString(str);
		mTitleCol = Color.red;
		mTitleGUIAlpha = 2;
		mTitleFade = true;
	}
}
