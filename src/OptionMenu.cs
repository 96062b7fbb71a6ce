/*
 * Draws an immediate-mode pause menu and settings panel on top of the game, with onGUI choosing
 * between them by mode (0 for the pause menu, 1 for settings). setLayout must run before the first
 * onGUI call, because it builds every rectangle and creates the tab control that drawSettings
 * reads. Button presses are reported to listeners through onBtnClicked as name strings. Settings
 * values are written straight into AudioListener.volume, DataMgr and DataMgr.cfg on every frame
 * the controls are drawn.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class OptionMenu
{
	/// <summary>
	/// Every call in this class passes only the button name, so listeners receive an empty objs
	/// array.
	/// </summary>
	public delegate void OnBtnClicked(string btnName, params object[] objs);

	/// <summary>
	/// onGUI compares this against the literals 0 and 1; any other value draws nothing.
	/// </summary>
	public int mode;
	public static class Mode { public const int SHARE = 1; }

	private Rect mBoxRect;

	private Rect btn1Rect;

	private Rect btn2Rect;

	private Rect btn3Rect;

	private Rect btn4Rect;

	private Rect mCloseRect;

	private IndexPage mIndexPage;

	public float sensitivity = 1f;

	private Rect[] mLanBtnRects = new Rect[4];

	private Rect[] mLanTxtRects = new Rect[4];

	/// <summary>
	/// Style for GUI.Toggle: the off state uses the normal textures and colours and the on state
	/// uses onNormal, so the two states look different.
	/// </summary>
	private GUIStyle mCheckBtnStyle = new GUIStyle();

	private bool mVisible = true;

	public bool visible
	{
		get
		{
			return mVisible;
		}
		set
		{
			mVisible = value;
		}
	}

	public event OnBtnClicked onBtnClicked;

	public OptionMenu()
	{
		mCheckBtnStyle.border = new RectOffset(6, 6, 6, 6);
		mCheckBtnStyle.normal.textColor = Color.gray;
		mCheckBtnStyle.onNormal.textColor = Color.white;
		mCheckBtnStyle.normal.background = Resources.Load("ui/btn_inact") as Texture2D;
		mCheckBtnStyle.onNormal.background = Resources.Load("ui/btn_act") as Texture2D;
		mCheckBtnStyle.alignment = TextAnchor.MiddleCenter;
		mCheckBtnStyle.font = DataMgr.sysFont;
		mCheckBtnStyle.fontSize = Rector.fontSize(20);
	}

	/// <summary>
	/// All rectangles are derived from Screen.width, Screen.height and Rector scaling at the time
	/// of the call, and they do not update by themselves. Each call also creates a new IndexPage
	/// and subscribes to it again.
	/// </summary>
	public void setLayout(Rect r)
	{
		mBoxRect = Rector.rect(0f, -15f * Rector.yscale, Screen.width * 0.9f, Screen.height * 0.66f, GUIAlign.Center);
		// The first button is anchored to the top of the box; each following button is chained to
		// the bottom of the previous one with a 10-unit gap.
		btn1Rect = Rector.rect(0f, 10f * Rector.yscale, mBoxRect.width * 0.8f, mBoxRect.height * 0.1f, mBoxRect, GUIAlign.Top);
		btn2Rect = Rector.rect(0f, 10f * Rector.yscale, btn1Rect.width, btn1Rect.height, btn1Rect, GUIAlign.Top, GUIAlign.Bottom);
		btn3Rect = Rector.rect(0f, 10f * Rector.yscale, btn2Rect.width, btn2Rect.height, btn2Rect, GUIAlign.Top, GUIAlign.Bottom);
		// Resume gets a 30-unit gap instead of 10, so it sits apart from the other three buttons.
		btn4Rect = Rector.rect(0f, 30f * Rector.yscale, btn3Rect.width, btn3Rect.height, btn3Rect, GUIAlign.Top, GUIAlign.Bottom);
		mCloseRect = Rector.scaleRect(10f, -10f, 72f, 72f, GUIAlign.LeftBottom);
		// Refits the scaled close-button area to the proportions of the close style's background
		// texture.
		mCloseRect = Utility.bestRect(mCloseRect, DataMgr.btnCloseStyle.normal.background);
		mLanBtnRects[0] = Rector.scaleRect(10f, 100f, 48f, 48f, GUIAlign.LeftTop);
		mLanTxtRects[0] = Rector.scaleRect(10f, 0f, 128f, 48f, mLanBtnRects[0], GUIAlign.Left, GUIAlign.Right);
		mLanBtnRects[1] = Rector.scaleRect(0f, 10f, 48f, 48f, mLanBtnRects[0], GUIAlign.Top, GUIAlign.Bottom);
		mLanBtnRects[2] = Rector.scaleRect(0f, 10f, 48f, 48f, mLanBtnRects[1], GUIAlign.Top, GUIAlign.Bottom);
		mLanBtnRects[3] = Rector.scaleRect(0f, 10f, 48f, 48f, mLanBtnRects[2], GUIAlign.Top, GUIAlign.Bottom);
		mLanTxtRects[1] = Rector.scaleRect(0f, 10f, 128f, 48f, mLanTxtRects[0], GUIAlign.Top, GUIAlign.Bottom);
		mLanTxtRects[2] = Rector.scaleRect(0f, 10f, 128f, 48f, mLanTxtRects[1], GUIAlign.Top, GUIAlign.Bottom);
		mLanTxtRects[3] = Rector.scaleRect(0f, 10f, 128f, 48f, mLanTxtRects[2], GUIAlign.Top, GUIAlign.Bottom);
		mIndexPage = new IndexPage(2);
		mIndexPage.visible = true;
		mIndexPage.resize(2);
		mIndexPage.setPage(0, "Misc");
		mIndexPage.setPage(1, "Keys");
		mIndexPage.rect = Rector.rect(mIndexPage.rect, mBoxRect, GUIAlign.RightTop, GUIAlign.RightBottom);
		// The handler is empty: switching tabs still takes effect because drawSettings reads
		// mIndexPage.index on every pass.
		mIndexPage.indexChanged += indexPageChanged;
	}

	private void indexPageChanged(int index)
	{
	}

	public void onGUI()
	{
		if (mVisible)
		{
			switch (mode)
			{
			case 0:
				drawPauseMenu();
				break;
			case 1:
				drawSettings();
				break;
			}
		}
	}

	private void drawSettings()
	{
		// The box is drawn with a dark translucent tint, and the colour is reset to white so the
		// widgets drawn after it are not tinted.
		GUI.color = DataMgr.darkGrayAlpha;
		GUI.Box(mBoxRect, string.Empty, DataMgr.boxStyle);
		GUI.color = Color.white;
		// Tab 0 shows the misc settings and tab 1 the key bindings, which currently draw nothing.
		if (mIndexPage.index == 0)
		{
			drawMiscSettings();
		}
		else if (mIndexPage.index == 1)
		{
			drawKeyBindings();
		}
		// GUI.Button is evaluated first, so the close button is still drawn when no listener is
		// attached. This only raises the event and leaves mode at 1, so returning to the pause
		// menu is left to the listener.
		if (GUI.Button(mCloseRect, string.Empty, DataMgr.btnBackStyle) && this.onBtnClicked != null)
		{
			this.onBtnClicked("OptionMenu_Back");
		}
	}

	private void drawPauseMenu()
	{
		GUI.color = DataMgr.darkGrayAlpha;
		GUI.Box(mBoxRect, string.Empty, DataMgr.boxStyle);
		GUI.color = Color.white;
		if (GUI.Button(btn1Rect, DataMgr.localString("Option"), DataMgr.btnStyle))
		{
			// Setting mode here means the settings panel is drawn from the next GUI pass on,
			// whatever the listener does.
			mode = 1;
			if (this.onBtnClicked != null)
			{
				this.onBtnClicked("OptionMenu_Option");
			}
		}
		if (GUI.Button(btn2Rect, DataMgr.localString("PlayerList"), DataMgr.btnStyle) && this.onBtnClicked != null)
		{
			this.onBtnClicked("OptionMenu_ShowRank");
		}
		if (GUI.Button(btn3Rect, DataMgr.localString("Exit"), DataMgr.btnStyle) && this.onBtnClicked != null)
		{
			this.onBtnClicked("OptionMenu_ExitGame");
		}
		if (GUI.Button(btn4Rect, DataMgr.localString("Resume"), DataMgr.btnStyle) && this.onBtnClicked != null)
		{
			this.onBtnClicked("OptionMenu_Resume");
		}
	}

	private void drawKeyBindings()
	{
	}

	private void drawMiscSettings()
	{
		// The left column stacks rows of a label and a Reset button, each followed by a slider.
		// The rect variable is moved down after every slider so the next row starts under it.
		Rect rect = Rector.scaleRect(5f, 5f, 300f, 44f, mBoxRect, GUIAlign.LeftTop);
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(rect, DataMgr.localString("Volume"), DataMgr.labelStyle);
		Rect volumeValueRect = Rector.scaleRect(0f, 0f, 100f, 30f, rect, GUIAlign.Center);
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
		// Two decimals are shown, for example 0.5 is displayed as "0.50".
		GUI.Label(volumeValueRect, AudioListener.volume.ToString("f2"), DataMgr.labelStyle);
		if (GUI.Button(Rector.scaleRect(0f, 0f, 90f, 44f, rect, GUIAlign.Right), DataMgr.localString("Reset"), DataMgr.smallbtnStyle))
		{
			AudioListener.volume = 1f;
		}
		Rect sliderRect = Rector.scaleRect(0f, 5f, 300f, 44f, rect, GUIAlign.Top, GUIAlign.Bottom);
		// The slider result is written back on every pass, which keeps the volume within 0 to 1.
		AudioListener.volume = GUI.HorizontalSlider(sliderRect, AudioListener.volume, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);
		rect = Rector.scaleRect(0f, 10f, 300f, 44f, sliderRect, GUIAlign.Top, GUIAlign.Bottom);
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(rect, DataMgr.localString("Sensitivity"), DataMgr.labelStyle);
		Rect sensitivityFieldRect = Rector.scaleRect(0f, 0f, 60f, 30f, rect, GUIAlign.Center);
		GUI.skin.textField.font = DataMgr.sysFont;
		GUI.skin.textField.fontSize = Rector.fontSize(30);
		GUI.skin.textField.alignment = TextAnchor.MiddleCenter;
		// The field shows the current value in invariant "f2" form, limited to 6 characters.
		// Anything other than digits and dots is removed, so typing "1,5x" gives "15". If parsing
		// fails, as with "" or "1.2.3", TryParse writes 0, which the clamp below turns into 0.1.
		float.TryParse(Regex.Replace(GUI.TextField(sensitivityFieldRect, DataMgr.sensitivity.ToString("f2", CultureInfo.InvariantCulture), 6), "[^.0-9]", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out DataMgr.sensitivity);
		// Clamps to the same 0.1 to 10 range as the slider below, so a typed 50 becomes 10.
		DataMgr.sensitivity = Mathf.Max(0.1f, DataMgr.sensitivity);
		DataMgr.sensitivity = Mathf.Min(10f, DataMgr.sensitivity);
		if (GUI.Button(Rector.scaleRect(0f, 0f, 90f, 44f, rect, GUIAlign.Right), DataMgr.localString("Reset"), DataMgr.smallbtnStyle))
		{
			DataMgr.sensitivity = 1f;
		}
		sliderRect = Rector.scaleRect(0f, 5f, 300f, 44f, rect, GUIAlign.Top, GUIAlign.Bottom);
		DataMgr.sensitivity = GUI.HorizontalSlider(sliderRect, DataMgr.sensitivity, 0.1f, 10f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);
		rect = Rector.scaleRect(0f, 10f, 300f, 44f, sliderRect, GUIAlign.Top, GUIAlign.Bottom);
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(rect, DataMgr.localString("graphiclvl"), DataMgr.labelStyle);
		Rect graphicLevelRect = Rector.scaleRect(0f, 0f, 100f, 30f, rect, GUIAlign.Center);
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
		// Maps the 0 to 1 rank to a displayed level: 0 gives 1, 0.5 gives 3 (int of 2.5 is 2, plus
		// 1), 0.99 gives 5, and exactly 1 gives 6.
		GUI.Label(graphicLevelRect, ((int)(DataMgr.graphicRank * 5f) + 1).ToString(), DataMgr.labelStyle);
		if (GUI.Button(Rector.scaleRect(0f, 0f, 90f, 44f, rect, GUIAlign.Right), DataMgr.localString("Reset"), DataMgr.smallbtnStyle))
		{
			DataMgr.cfg.setDefaultGraphicLevel();
		}
		sliderRect = Rector.scaleRect(0f, 5f, 300f, 44f, rect, GUIAlign.Top, GUIAlign.Bottom);
		DataMgr.graphicRank = GUI.HorizontalSlider(sliderRect, DataMgr.graphicRank, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);
		// Goes back to the top-left of the box, so the toggles form a second column that starts 10
		// units to the right of the 300-wide settings column.
		rect = Rector.scaleRect(5f, 5f, 300f, 44f, mBoxRect, GUIAlign.LeftTop);
		Rect toggleRect = Rector.scaleRect(10f, 0f, 44f, 44f, rect, GUIAlign.Left, GUIAlign.Right);
		DataMgr.cfg.showBlood = GUI.Toggle(toggleRect, DataMgr.cfg.showBlood, string.Empty, mCheckBtnStyle);
		Rect bloodLabelRect = Rector.scaleRect(5f, 0f, 44f, 44f, toggleRect, GUIAlign.Left, GUIAlign.Right);
		DataMgr.labelStyle.fontSize = Rector.fontSize(20);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(bloodLabelRect, DataMgr.localString("showbloodwhenplayerdie"), DataMgr.labelStyle);
		toggleRect = Rector.scaleRect(0f, 10f, 44f, 44f, toggleRect, GUIAlign.Top, GUIAlign.Bottom);
		DataMgr.cfg.showChat = GUI.Toggle(toggleRect, DataMgr.cfg.showChat, string.Empty, mCheckBtnStyle);
		Rect chatLabelRect = Rector.scaleRect(5f, 0f, 44f, 44f, toggleRect, GUIAlign.Left, GUIAlign.Right);
		DataMgr.labelStyle.fontSize = Rector.fontSize(20);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(chatLabelRect, DataMgr.localString("showchatmessage"), DataMgr.labelStyle);
		// Buttons change only this local copy. setLanIndex is called just once, when the copy
		// differs from the stored index.
		int lanIndex = DataMgr.cfg.lanIndex;
		DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
		// The shared label style borrows the small button's hover background and border, so the
		// selected language looks like a highlighted, non-clickable button.
		DataMgr.labelStyle.normal.background = DataMgr.smallbtnStyle.hover.background;
		DataMgr.labelStyle.border = DataMgr.smallbtnStyle.border;
		Rect lanRect = Rector.scaleRect(-5f, 5f, 128f, 44f, mBoxRect, GUIAlign.RightTop);
		// The current language is drawn as a label and the others as buttons, so clicking the
		// active language does nothing.
		if (lanIndex == 0)
		{
			GUI.Label(lanRect, "English", DataMgr.labelStyle);
		}
		else if (GUI.Button(lanRect, "English", DataMgr.smallbtnStyle))
		{
			lanIndex = 0;
		}
		lanRect = Rector.scaleRect(0f, 5f, 128f, 44f, lanRect, GUIAlign.Top, GUIAlign.Bottom);
		if (lanIndex == 1)
		{
			GUI.Label(lanRect, "繁體中文", DataMgr.labelStyle);
		}
		else if (GUI.Button(lanRect, "繁體中文", DataMgr.smallbtnStyle))
		{
			lanIndex = 1;
		}
		lanRect = Rector.scaleRect(0f, 5f, 128f, 44f, lanRect, GUIAlign.Top, GUIAlign.Bottom);
		if (lanIndex == 2)
		{
			GUI.Label(lanRect, "简体中文", DataMgr.labelStyle);
		}
		else if (GUI.Button(lanRect, "简体中文", DataMgr.smallbtnStyle))
		{
			lanIndex = 2;
		}
		lanRect = Rector.scaleRect(0f, 5f, 128f, 44f, lanRect, GUIAlign.Top, GUIAlign.Bottom);
		if (lanIndex == 3)
		{
			GUI.Label(lanRect, "한국의", DataMgr.labelStyle);
		}
		else if (GUI.Button(lanRect, "한국의", DataMgr.smallbtnStyle))
		{
			lanIndex = 3;
		}
		if (lanIndex != DataMgr.cfg.lanIndex)
		{
			DataMgr.cfg.setLanIndex(lanIndex);
		}
		// The shared labelStyle was given a background and border above, and this call comes last
		// so that every label in this pass has already been drawn.
		DataMgr.resetLabelStyle();
	}
}
