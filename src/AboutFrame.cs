using System;
using System.Text;
using UnityEngine;

public class AboutFrame : UIElement
{
	/// <summary>
	/// btnName identifies the action, and objs carries extra data such as the report text.
	/// </summary>
	public delegate void OnBtnClicked(string btnName, params object[] objs);

	/// <summary>
	/// 0 draws the buttons and 1 draws the mail form; any other value draws only the footer.
	/// </summary>
	public int mode;

	private GUIStyle mMailBoxStyle = new GUIStyle();

	private GUIStyle mMailBodyStyle = new GUIStyle();

	private GUIStyle mMailSendStyle = new GUIStyle();

	/// <summary>
	/// Text bound to the message field; until the user types, it holds the localized placeholder
	/// prompt.
	/// </summary>
	public string mailStr = string.Empty;

	/// <summary>
	/// Text bound to the address field; it holds a localized prompt when no usable stored address
	/// exists.
	/// </summary>
	public string mailAdd = string.Empty;

	private Rect btn1Rect;

	private Rect btn2Rect;

	private Rect btn3Rect;

	private Rect btn4Rect;

	private Rect copyrightRect;

	private Texture2D copyrightBack;

	public event OnBtnClicked onBtnClicked;

	/// <summary>
	/// Builds the styles once from DataMgr textures and fonts, with sizes scaled by Rector, so both
	/// must be ready before this frame is constructed.
	/// </summary>
	public AboutFrame()
	{
		copyrightBack = (Resources.Load("ui/msgback") as Texture2D);
		mMailBoxStyle.normal.background = DataMgr.tooltipBack;
		mMailBoxStyle.border = new RectOffset(5, 5, 5, 5);
		mMailBoxStyle.alignment = TextAnchor.UpperLeft;
		mMailBoxStyle.font = DataMgr.sysFont;
		mMailBoxStyle.normal.textColor = Color.white;
		mMailBoxStyle.fontSize = Rector.fontSize(30);
		mMailBoxStyle.contentOffset = new Vector2(10f * Rector.xscale, 10f * Rector.yscale);
		mMailBodyStyle.normal.background = DataMgr.tooltipBack;
		mMailBodyStyle.border = new RectOffset(5, 5, 5, 5);
		mMailBodyStyle.alignment = TextAnchor.UpperLeft;
		mMailBodyStyle.fontSize = Rector.fontSize(20);
		mMailBodyStyle.normal.textColor = Color.white;
		mMailBodyStyle.contentOffset = new Vector2(5f * Rector.xscale, 0f);
		mMailBodyStyle.wordWrap = true;
		mMailSendStyle.font = DataMgr.sysFont;
		mMailSendStyle.fontSize = Rector.fontSize(30);
		mMailSendStyle.border = new RectOffset(9, 9, 9, 9);
		mMailSendStyle.alignment = TextAnchor.MiddleCenter;
		mMailSendStyle.normal.textColor = Color.white;
		mMailSendStyle.normal.background = DataMgr.uiTexture("btn_nor");
		mMailSendStyle.hover.textColor = Color.white;
		mMailSendStyle.hover.background = DataMgr.uiTexture("btn_hov");
	}

	/// <summary>
	/// Stacks the buttons vertically: the first sits at 15% of the frame width and 120 scaled units
	/// from the top, and each next one is placed 15 scaled units below the previous one. The footer
	/// spans the screen width and is 24 scaled units tall at the bottom.
	/// </summary>
	public override void setLayout(float x, float y, float w, float h, GUIAlign a)
	{
		base.setLayout(x, y, w, h, a);
		float width = 220f * Rector.xscale;
		float height = 64f * Rector.yscale;
		btn1Rect = rector(rect.width * 0.15f, 120f * Rector.yscale, width, height, GUIAlign.LeftTop, this);
		btn2Rect = rector(0f, 15f * Rector.yscale, btn1Rect.width, btn1Rect.height, btn1Rect, GUIAlign.Top, GUIAlign.Bottom);
		btn3Rect = rector(0f, 15f * Rector.yscale, btn2Rect.width, btn2Rect.height, btn2Rect, GUIAlign.Top, GUIAlign.Bottom);
		btn4Rect = rector(0f, 15f * Rector.yscale, btn3Rect.width, btn3Rect.height, btn3Rect, GUIAlign.Top, GUIAlign.Bottom);
		copyrightRect = Rector.rect(0f, 0f, Screen.width, 24f * Rector.yscale, GUIAlign.Bottom);
	}

	private void drawButtons()
	{
		if (GUI.Button(btn1Rect, DataMgr.localString("Follow US"), DataMgr.smallbtnStyle))
		{
			onBtnClicked("sound_only");
			Application.OpenURL("https://twitter.com/melvavan2003");
		}
		if (GUI.Button(btn2Rect, DataMgr.localString("BugSuggestions"), DataMgr.smallbtnStyle))
		{
			// Opens the form with the stored address prefilled; an empty address or one without
			// '@' is replaced by a prompt, so "" shows the prompt while "a@b" is kept.
			mode = 1;
			mailAdd = DataMgr.cfg.userMail;
			mailStr = DataMgr.localString("pleaseentermessage");
			mailAdd = ((string.IsNullOrEmpty(mailAdd) || !mailAdd.Contains("@")) ? DataMgr.localString("pleaseenteremail") : mailAdd);
			onBtnClicked("sound_only");
		}
		if (GUI.Button(btn3Rect, DataMgr.localString("ClearCookies"), DataMgr.smallbtnStyle))
		{
			onBtnClicked("sound_only");
			// The popup calls clearCacheData when it is answered; its text is set after it is
			// shown.
			DataMgr.pop.showOKNO(clearCacheData);
			DataMgr.pop.contentText = DataMgr.localString("areyousureclearcachedata");
		}
		if (GUI.Button(btn4Rect, DataMgr.localString("Back"), DataMgr.smallbtnStyle) && this.onBtnClicked != null)
		{
			onBtnClicked("AboutFrame_Back");
		}
	}

	/// <summary>
	/// Draws a centered box 80% by 60% of the screen, with send and close buttons at its top right,
	/// an address field after the title, a message area below, and a byte counter.
	/// </summary>
	private void drawMailBox()
	{
		Rect boxRect = Rector.rect(0f, 0f, Screen.width * 0.8f, Screen.height * 0.6f, GUIAlign.Center);
		Rect sendRect = Rector.scaleRect(-10f, 10f, 100f, 40f, boxRect, GUIAlign.RightTop);
		Rect closeRect = Rector.scaleRect(-10f, 0f, 100f, 40f, sendRect, GUIAlign.Right, GUIAlign.Left);
		string title = DataMgr.localString("email");
		GUI.Box(boxRect, title, mMailBoxStyle);
		// The address field starts after the title's measured width plus padding, so it does not
		// cover the title.
		Rect addressRect = Rector.rect(mMailBoxStyle.CalcSize(new GUIContent(title)).x + 10f + 10f * Rector.xscale, 10f * Rector.yscale, 300f * Rector.xscale, 40f * Rector.yscale, boxRect, GUIAlign.LeftTop);
		mMailBodyStyle.alignment = TextAnchor.MiddleLeft;
		mMailBodyStyle.wordWrap = false;
		string typedAddress = GUI.TextField(addressRect, mailAdd, mMailBodyStyle);
		// An edit that would make the address exceed 30 UTF-8 bytes is dropped and the old value
		// stays; multi-byte characters count more than once.
		if (Encoding.UTF8.GetBytes(typedAddress).Length <= 30)
		{
			mailAdd = typedAddress;
		}
		// msgBytes holds the message byte count from the check below; it is reused later to colour the
		// counter and to validate on send, so the value shown and the value tested always match.
		int msgBytes = 0;
		int minBytes = 90;
		int maxBytes = 900;
		Rect bodyRect = Rector.rect(0f, 10f, boxRect.width, boxRect.height - 50f * Rector.yscale, boxRect, GUIAlign.LeftBottom);
		mMailBodyStyle.alignment = TextAnchor.UpperLeft;
		mMailBodyStyle.wordWrap = true;
		// Naming the control lets the focus check below find the message field.
		GUI.SetNextControlName("mailStr");
		string typedMessage = GUI.TextField(bodyRect, mailStr, mMailBodyStyle);
		// While the field has focus, the placeholder is removed so typing starts blank; when it
		// loses focus empty, the placeholder returns and its bytes are what msgBytes then counts.
		if (GUI.GetNameOfFocusedControl().Equals("mailStr"))
		{
			typedMessage = typedMessage.Replace(DataMgr.localString("pleaseentermessage"), string.Empty);
		}
		else if (string.IsNullOrEmpty(typedMessage))
		{
			typedMessage = DataMgr.localString("pleaseentermessage");
		}
		// msgBytes keeps the measured length even when the edit is rejected for exceeding 900
		// bytes, so the counter can show it in red.
		if ((msgBytes = Encoding.UTF8.GetBytes(typedMessage).Length) <= maxBytes)
		{
			mailStr = typedMessage;
		}
		Rect counterRect = Rector.scaleRect(10f, 0f, 128f, 40f, addressRect, GUIAlign.Left, GUIAlign.Right);
		DataMgr.labelStyle.fontSize = Rector.fontSize(20);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		DataMgr.labelStyle.normal.textColor = ((msgBytes < minBytes || msgBytes > maxBytes) ? Color.red : Color.green);
		// The counter shows the next goal: below 90 bytes it reads, for example, "(40/90)", and
		// from 90 on it reads "(120/900)". It is red outside 90..900 and green inside.
		GUI.Label(counterRect, string.Format("({0}/{1})", msgBytes, (msgBytes >= minBytes) ? maxBytes : minBytes), DataMgr.labelStyle);
		DataMgr.resetLabelStyle();
		// Send is only evaluated when close was not pressed in this pass.
		if (GUI.Button(closeRect, DataMgr.localString("close"), mMailSendStyle))
		{
			onBtnClicked("soundonly");
			mode = 0;
		}
		else
		{
			if (!GUI.Button(sendRect, DataMgr.localString("send"), mMailSendStyle))
			{
				return;
			}
			// The placeholder and surrounding whitespace are stripped here, but the length checks
			// below use msgBytes measured earlier in this pass.
			mailStr = mailStr.Replace(DataMgr.localString("pleaseentermessage"), string.Empty);
			mailAdd = mailAdd.TrimEnd();
			mailAdd = mailAdd.TrimStart();
			mailStr = mailStr.TrimEnd();
			mailStr = mailStr.TrimStart();
			if (msgBytes < minBytes)
			{
				onBtnClicked("soundonly");
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString("messagetooshort");
			}
			else if (msgBytes > maxBytes)
			{
				onBtnClicked("soundonly");
			}
			else if (!Utility.isValidEmail(mailAdd))
			{
				onBtnClicked("soundonly");
				DataMgr.pop.showOK();
				DataMgr.pop.contentText = DataMgr.localString("InvalidEmail");
			}
			else
			{
				// Saving the address to the config lets the next opening of the form prefill it.
				DataMgr.pop.showLoading();
				DataMgr.cfg.userMail = mailAdd;
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine($"Email: {mailAdd}");
				stringBuilder.AppendLine($"Verified: {DataMgr.cfg.verified}");
				stringBuilder.AppendLine($"ID : {DataMgr.cfg.userID}");
				stringBuilder.AppendLine($"Name : {DataMgr.cfg.userName}");
				stringBuilder.AppendLine($"deviceID : {DataMgr.gameServer.deviceID}");
				stringBuilder.AppendLine($"Version : {DataMgr.versionBundle}");
				stringBuilder.AppendLine($"Message :\n{mailStr}");
				// With no HTTP endpoint set, one is built from the game server address, or else
				// from the main host. If neither exists, a failure popup is shown and the method
				// returns without raising the send event.
				if (string.IsNullOrEmpty(HttpServer.url))
				{
					if (!string.IsNullOrEmpty(DataMgr.gameServer.ip))
					{
						HttpServer.url = $"http://{DataMgr.gameServer.ip}:52009";
					}
					else if (!string.IsNullOrEmpty(DataMgr.mainHostIP))
					{
						HttpServer.url = $"http://{DataMgr.mainHostIP}:52009";
					}
					else if (string.IsNullOrEmpty(DataMgr.mainHostIP))
					{
						DataMgr.pop.showOK();
						DataMgr.pop.contentText = DataMgr.localString("opfailed");
						return;
					}
				}
				// The listener receives the report text as the first extra argument.
				onBtnClicked("AboutFrame_SendReport", stringBuilder.ToString());
			}
		}
	}

	public void onGUI()
	{
		if (visible)
		{
			switch (mode)
			{
			case 0:
				drawButtons();
				break;
			case 1:
				drawMailBox();
				break;
			}
			DataMgr.labelStyle.font = DataMgr.sysFont;
			DataMgr.labelStyle.fontSize = Rector.fontSize(20);
			DataMgr.labelStyle.normal.textColor = Color.black;
			GUI.DrawTexture(copyrightRect, copyrightBack);
			GUI.Label(copyrightRect, "Copyright@2013 Garvotia International Limited", DataMgr.labelStyle);
			DataMgr.resetLabelStyle();
			DataMgr.labelStyle.normal.textColor = Color.white;
			DataMgr.labelStyle.fontSize = Rector.fontSize(20);
			DataMgr.labelStyle.alignment = TextAnchor.MiddleRight;
			Utility.outlineLabel(copyrightRect, "TW" + DataMgr.versionBundle, DataMgr.labelStyle, Color.black);
			DataMgr.resetLabelStyle();
		}
	}

	/// <summary>
	/// This is the confirm-popup callback: it clears the stored config and hides the popup.
	/// </summary>
	private void clearCacheData(PopFrame.Button btn)
	{
		DataMgr.cfg.clear();
		DataMgr.pop.hide();
	}
}
