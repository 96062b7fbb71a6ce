/*
 * Draws a modal account panel with Unity's immediate-mode GUI, switching by the integer mode field
 * between a sign-in screen, a register screen, a password-recovery choice and two recovery forms,
 * one by nickname and one by email. Each frame onGUI picks one draw method. Text fields write
 * their filtered text back into public fields such as userName, userMail, password, regName and
 * regMail. Buttons either change mode locally, or validate input and then raise onBtnClicked with
 * a name like "Login_OK", "Register_OK" or "FindPass_Mail" for outside code to act on. Validation
 * failures put a localized text in msg, which update ticks and onGUI draws. setLayout must run
 * before drawing, because every rectangle is computed there.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class ProfileFrame : UIElement
{
	/// <summary>
	/// Prepares three button styles from textures under Resources/ui; rectBtnStyle gets white,
	/// word-wrapped, centred text with a green normal background and a white hover background.
	/// </summary>
	public ProfileFrame()
	{
		this.fbBtnStyle.normal.background = (Resources.Load("ui/fb_login") as Texture2D);
		this.qqtBtnStyle.normal.background = (Resources.Load("ui/qqt_login") as Texture2D);
		this.rectBtnStyle.font = DataMgr.sysFont;
		this.rectBtnStyle.fontSize = Rector.fontSize(20);
		this.rectBtnStyle.wordWrap = true;
		this.rectBtnStyle.alignment = TextAnchor.MiddleCenter;
		this.rectBtnStyle.normal.textColor = Color.white;
		this.rectBtnStyle.hover.textColor = Color.white;
		this.rectBtnStyle.normal.background = (Resources.Load("ui/greenrect") as Texture2D);
		this.rectBtnStyle.hover.background = (Resources.Load("ui/whiterect") as Texture2D);
	}

	/// <summary>
	/// Lays out the panel. mRegBox is centred at 60% of the screen's width and height. mRegRect1 to
	/// mRegRect4 each take 80% of its width and 12% of its height, and each hangs 10 scaled units
	/// below the previous one. The sign-in controls chain off nameRect and passRect.
	/// </summary>
	public override void setLayout(float x, float y, float w, float h, GUIAlign a)
	{
		base.setLayout(x, y, w, h, a);
		this.mRegBox = Rector.rect(0f, 0f, Screen.width * 0.6f, Screen.height * 0.6f, GUIAlign.Center);
		this.mRegRect1 = Rector.rect(0f, 64f * Rector.yscale, this.mRegBox.width * 0.8f, this.mRegBox.height * 0.12f, this.mRegBox, GUIAlign.Top);
		this.mRegRect2 = Rector.rect(0f, 10f * Rector.yscale, this.mRegRect1.width, this.mRegRect1.height, this.mRegRect1, GUIAlign.Top, GUIAlign.Bottom);
		this.mRegRect3 = Rector.rect(0f, 10f * Rector.yscale, this.mRegRect1.width, this.mRegRect1.height, this.mRegRect2, GUIAlign.Top, GUIAlign.Bottom);
		this.mRegRect4 = Rector.rect(0f, 10f * Rector.yscale, this.mRegRect1.width, this.mRegRect1.height, this.mRegRect3, GUIAlign.Top, GUIAlign.Bottom);
		this.nameRect = Rector.rect(0f, 60f * Rector.yscale, this.mRegBox.width * 0.5f, 40f * Rector.yscale, this.mRegBox, GUIAlign.LeftTop);
		this.inputNameRect = Rector.rect(0f, 0f, this.nameRect.width * 0.7f, this.nameRect.height, this.nameRect, GUIAlign.Left, GUIAlign.Right);
		this.passRect = Rector.rect(0f, 20f * Rector.yscale, this.nameRect.width, this.nameRect.height, this.nameRect, GUIAlign.Top, GUIAlign.Bottom);
		this.inputPassRect = Rector.rect(0f, 0f, this.nameRect.width * 0.7f, this.nameRect.height, this.passRect, GUIAlign.Left, GUIAlign.Right);
		this.mRegNORect = Rector.scaleRect(10f, -10f, 128f, 44f, this.mRegBox, GUIAlign.LeftBottom);
		this.mRegOKRect = Rector.scaleRect(-10f, -10f, 128f, 44f, this.mRegBox, GUIAlign.RightBottom);
		// submitRect is centred under a copy of passRect widened to the whole box width, which
		// puts it at the box's horizontal middle. The four side buttons are then anchored to its
		// corners: register and agreement by their left corners to its right corners, forget and
		// back by their right corners to its left corners.
		Rect r = this.passRect;
		r.width = this.mRegBox.width;
		this.submitRect = Rector.scaleRect(0f, 20f, 100f, 100f, r, GUIAlign.Top, GUIAlign.Bottom);
		this.registerRect = Rector.scaleRect(10f, 0f, 128f, 45f, this.submitRect, GUIAlign.LeftTop, GUIAlign.RightTop);
		this.agreementRect = Rector.scaleRect(10f, 0f, 128f, 45f, this.submitRect, GUIAlign.LeftBottom, GUIAlign.RightBottom);
		this.forgetRect = Rector.scaleRect(-10f, 0f, 128f, 45f, this.submitRect, GUIAlign.RightTop, GUIAlign.LeftTop);
		this.btnBackRect = Rector.scaleRect(-10f, 0f, 128f, 45f, this.submitRect, GUIAlign.RightBottom, GUIAlign.LeftBottom);
		this.gcLoginRect = Rector.scaleRect(0f, 20f, 256f, 64f, this.submitRect, GUIAlign.Top, GUIAlign.Bottom);
		// This step must come last. The label rects shrink to 40% of their width and shift right
		// by that new width only after inputNameRect, inputPassRect and submitRect were derived
		// from their full size; doing it earlier would shrink those too. Example: a 300-wide
		// nameRect becomes 120 wide and moves 120 to the right.
		this.nameRect.width = this.nameRect.width * 0.4f;
		this.nameRect.x = this.nameRect.x + this.nameRect.width;
		this.passRect.width = this.passRect.width * 0.4f;
		this.passRect.x = this.passRect.x + this.passRect.width;
	}

	public void update()
	{
		if (!this.visible)
		{
			return;
		}
		this.msg.update();
	}

	public void onGUI()
	{
		if (!this.visible)
		{
			return;
		}
		this.msg.draw();
		// The skin is shared by all GUI code, so its text field look is set again every frame; the
		// draw methods then override the font size before their own fields.
		GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
		GUI.skin.textField.font = DataMgr.sysFont;
		GUI.skin.textField.fontSize = Rector.fontSize(40);
		// Mode values are 0 for sign-in, 1 for register, 2 for the recovery choice, 3 for recovery
		// by nickname and 4 for recovery by email; any other value draws only msg.
		switch (this.mode)
		{
			case Mode.LOGIN_OR_REG:
				this.drawLogin();
				break;
			case 1:
				this.drawRegister();
				break;
			case Mode.FIND_PWD:
				this.drawFindPassSelection();
				break;
			case 3:
				this.drawFindPassWithName();
				break;
			case 4:
				this.drawFindPassWithMail();
				return;
			default:
				return;
		}
	}

	private void drawLogin()
	{
		// A darkened backdrop goes under a box whose background is made transparent, so only its
		// title and style frame show.
		GUI.color = DataMgr.halfDark;
		GUI.DrawTexture(this.mRegBox, DataMgr.blackBack);
		GUI.color = Color.white;
		GUI.backgroundColor = Color.clear;
		GUI.Box(this.mRegBox, DataMgr.localString("signin"), DataMgr.boxStyle);
		GUI.backgroundColor = Color.white;
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		DataMgr.labelStyle.normal.textColor = Color.white;
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		// mailSign chooses email sign-in with userMail over nickname sign-in with userName. The
		// agreementRect button flips it, and the other branch appears from the next frame, since
		// this frame's branch is already running.
		if (this.mailSign)
		{
			GUI.Label(this.nameRect, DataMgr.localString("ID Email") + ":", DataMgr.labelStyle);
			GUI.Label(this.passRect, DataMgr.localString("Password") + ":", DataMgr.labelStyle);
			if (GUI.Button(this.agreementRect, DataMgr.localString("namesignin"), DataMgr.smallbtnStyle))
			{
				this.mailSign = !this.mailSign;
			}
			GUI.skin.textField.font = DataMgr.sysFont;
			GUI.skin.textField.fontSize = Rector.fontSize(20);
			this.userMail = GUI.TextField(this.inputNameRect, this.userMail);
			// Whitespace and anything matching DataMgr.regularPass are stripped on every
			// keystroke, so the stored address never holds those characters.
			this.userMail = Regex.Replace(this.userMail, "\\s", string.Empty);
			this.userMail = Regex.Replace(this.userMail, DataMgr.regularPass, string.Empty);
		}
		else
		{
			GUI.Label(this.nameRect, DataMgr.localString("Nickname") + ":", DataMgr.labelStyle);
			GUI.Label(this.passRect, DataMgr.localString("Password") + ":", DataMgr.labelStyle);
			if (GUI.Button(this.agreementRect, DataMgr.localString("emailsignin"), DataMgr.smallbtnStyle))
			{
				this.mailSign = !this.mailSign;
			}
			GUI.skin.textField.font = DataMgr.sysFont;
			GUI.skin.textField.fontSize = Rector.fontSize(20);
			// The field caps typing at 16 characters. The trimmed result is kept only if it still
			// fits in 16; otherwise userName keeps its previous value.
			this.mAutoName = GUI.TextField(this.inputNameRect, this.userName, 16);
			this.mAutoName = Utility.trimAccountName(this.mAutoName);
			if (this.mAutoName.Length <= 16)
			{
				this.userName = this.mAutoName;
			}
			// Register from this screen needs a valid nickname and a password of at least 8
			// characters before it raises Register_OK. A failure sets msg and returns, which also
			// skips drawing the rest of this frame's controls.
			if (GUI.Button(this.registerRect, DataMgr.localString("Register"), DataMgr.smallbtnStyle))
			{
				if (!this.isValidUserName(this.userName))
				{
					return;
				}
				if (this.password == null || this.password.Length < 8)
				{
					this._setErrorMessage(DataMgr.localString("Password8chars"));
					return;
				}
				this.onBtnClicked("Register_OK", new object[0]);
			}
		}
		// Both sign-in branches share this password field; it is filtered with the same pattern as
		// the email field and is capped at 16 characters.
		this.mPassword = GUI.PasswordField(this.inputPassRect, this.password, '*', 16);
		this.mPassword = Regex.Replace(this.mPassword, DataMgr.regularPass, string.Empty);
		if (this.mPassword != this.password)
		{
			this.password = this.mPassword;
		}
		// Sign-in needs a valid email in email mode, or a non-empty nickname otherwise, and then a
		// non-empty password. No minimum password length is checked on this path.
		if (GUI.Button(this.submitRect, DataMgr.localString("signin"), DataMgr.smallbtnStyle))
		{
			if (this.mailSign)
			{
				if (!Utility.isValidEmail(this.userMail))
				{
					this._setErrorMessage(DataMgr.localString("InvalidEmail"));
					return;
				}
			}
			else if (string.IsNullOrEmpty(this.userName))
			{
				this._setErrorMessage(DataMgr.localString("Please Enter More Than 2 Chars."));
				return;
			}
			if (string.IsNullOrEmpty(this.password))
			{
				this._setErrorMessage(DataMgr.localString("Password8chars"));
				return;
			}
			this.onBtnClicked("Login_OK", new object[0]);
		}
		if (GUI.Button(this.btnBackRect, DataMgr.localString("Cancel"), DataMgr.smallbtnStyle))
		{
			this.onBtnClicked("Login_NO", new object[0]);
		}
		// Clears any pending message, switches to the recovery choice screen and raises the
		// "sound_only" event name along with the change.
		if (GUI.Button(this.forgetRect, DataMgr.localString("FindPassword"), DataMgr.smallbtnStyle))
		{
			this.msg.text = string.Empty;
			this.mode = Mode.FIND_PWD;
			this.onBtnClicked("sound_only", new object[0]);
		}
	}

	/// <summary>
	/// Opens the register screen, mode 1, with a cleared message; nothing else in this class enters
	/// mode 1.
	/// </summary>
	public void showRegisterBox()
	{
		this.msg.text = string.Empty;
		this.mode = 1;
	}

	private void drawRegister()
	{
		GUI.color = DataMgr.halfDark;
		GUI.DrawTexture(this.mRegBox, DataMgr.blackBack);
		GUI.color = Color.white;
		GUI.backgroundColor = Color.clear;
		GUI.Box(this.mRegBox, DataMgr.localString("Register"), DataMgr.boxStyle);
		GUI.backgroundColor = Color.white;
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		DataMgr.labelStyle.normal.textColor = Color.white;
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(this.nameRect, DataMgr.localString("Nickname") + ":", DataMgr.labelStyle);
		GUI.Label(this.passRect, DataMgr.localString("Password") + ":", DataMgr.labelStyle);
		GUI.skin.textField.font = DataMgr.sysFont;
		GUI.skin.textField.fontSize = Rector.fontSize(20);
		// userName and password are the same fields the sign-in screen edits, so values carry
		// between the two screens. Here the nickname is capped at 10 characters instead of 16,
		// with the same keep-only-if-it-fits rule.
		this.mAutoName = GUI.TextField(this.inputNameRect, this.userName, 10);
		this.mAutoName = Utility.trimAccountName(this.mAutoName);
		if (this.mAutoName.Length <= 10)
		{
			this.userName = this.mAutoName;
		}
		this.mPassword = GUI.PasswordField(this.inputPassRect, this.password, '*', 16);
		this.mPassword = Regex.Replace(this.mPassword, DataMgr.regularPass, string.Empty);
		if (this.mPassword != this.password)
		{
			this.password = this.mPassword;
		}
		if (GUI.Button(this.submitRect, DataMgr.localString("Register"), DataMgr.smallbtnStyle))
		{
			// This screen shows only the nickname, whatever mailSign the login screen left, so the
			// nickname is checked as the login screen's Register checks it.
			if (!this.isValidUserName(this.userName))
			{
				return;
			}
			// Only emptiness is checked for the password on this screen.
			if (string.IsNullOrEmpty(this.password))
			{
				this._setErrorMessage(DataMgr.localString("Password8chars"));
				return;
			}
			this.onBtnClicked("Register_OK", new object[0]);
		}
		// Cancel returns to sign-in, mode 0, and keeps whatever was typed.
		if (GUI.Button(this.btnBackRect, DataMgr.localString("Cancel"), DataMgr.smallbtnStyle))
		{
			this.msg.text = string.Empty;
			this.mode = Mode.LOGIN_OR_REG;
			this.onBtnClicked("sound_only", new object[0]);
		}
	}

	private void drawFindPassSelection()
	{
		GUI.color = DataMgr.halfDark;
		GUI.DrawTexture(this.mRegBox, DataMgr.blackBack);
		GUI.color = Color.white;
		GUI.backgroundColor = Color.clear;
		GUI.Box(this.mRegBox, DataMgr.localString("FindPwdSelection"), DataMgr.boxStyle);
		GUI.backgroundColor = Color.white;
		// regName is seeded from the sign-in nickname, so the recovery form opens already filled
		// in.
		if (GUI.Button(this.mRegRect1, DataMgr.localString("FindPasswordWithName"), DataMgr.smallbtnStyle))
		{
			this.regName = this.userName;
			this.msg.text = string.Empty;
			this.mode = 3;
			this.onBtnClicked("sound_only", new object[0]);
		}
		// mRegRect3 is used here, which leaves the mRegRect2 row as space between the two choices.
		if (GUI.Button(this.mRegRect3, DataMgr.localString("FindPasswordWithMail"), DataMgr.smallbtnStyle))
		{
			this.msg.text = string.Empty;
			this.mode = 4;
			this.onBtnClicked("sound_only", new object[0]);
		}
		if (GUI.Button(this.mRegNORect, DataMgr.localString("Back"), DataMgr.smallbtnStyle))
		{
			this.msg.text = string.Empty;
			this.mode = Mode.LOGIN_OR_REG;
			this.onBtnClicked("sound_only", new object[0]);
		}
	}

	private void drawFindPassWithName()
	{
		GUI.color = DataMgr.halfDark;
		GUI.DrawTexture(this.mRegBox, DataMgr.blackBack);
		GUI.color = Color.white;
		GUI.backgroundColor = Color.clear;
		GUI.Box(this.mRegBox, DataMgr.localString("EnterYourName"), DataMgr.boxStyle);
		GUI.backgroundColor = Color.white;
		// mRegRect1 is split into a 40% label part, with a 60% text field placed to its right.
		Rect r = Rector.rect(0f, 0f, this.mRegRect1.width * 0.4f, this.mRegRect1.height, this.mRegRect1, GUIAlign.Left);
		string typedName = string.Empty;
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		GUI.Label(r, DataMgr.localString("Nickname") + ":", DataMgr.labelStyle);
		// Called right after the one label whose font size was changed.
		DataMgr.resetLabelStyle();
		GUI.skin.textField.fontSize = Rector.fontSize(25);
		r = Rector.rect(0f, 0f, this.mRegRect1.width * 0.6f, this.mRegRect1.height, r, GUIAlign.Left, GUIAlign.Right);
		typedName = GUI.TextField(r, this.regName, GUI.skin.textField);
		typedName = Utility.trimAccountName(typedName);
		if (typedName != this.regName)
		{
			this.regName = typedName;
		}
		// OK runs checkName on regName before it raises FindPass_Name; a failure leaves its text
		// in msg.
		if (GUI.Button(this.mRegOKRect, DataMgr.localString("OK"), DataMgr.smallbtnStyle))
		{
			if (!this.checkName())
			{
				return;
			}
			if (this.onBtnClicked != null)
			{
				this.onBtnClicked("FindPass_Name", new object[0]);
			}
		}
		// Back leads to the recovery choice, mode 2, not to sign-in.
		if (GUI.Button(this.mRegNORect, DataMgr.localString("Back"), DataMgr.smallbtnStyle))
		{
			this.msg.text = string.Empty;
			this.mode = Mode.FIND_PWD;
			this.onBtnClicked("sound_only", new object[0]);
		}
	}

	private void drawFindPassWithMail()
	{
		GUI.color = DataMgr.halfDark;
		GUI.DrawTexture(this.mRegBox, DataMgr.blackBack);
		GUI.color = Color.white;
		GUI.backgroundColor = Color.clear;
		GUI.Box(this.mRegBox, DataMgr.localString("EnterYourEMail"), DataMgr.boxStyle);
		GUI.backgroundColor = Color.white;
		Rect r = Rector.rect(0f, 0f, this.mRegRect1.width * 0.4f, this.mRegRect1.height, this.mRegRect1, GUIAlign.Left);
		string typedMail = string.Empty;
		DataMgr.labelStyle.fontSize = Rector.fontSize(30);
		GUI.Label(r, DataMgr.localString("Email") + ":", DataMgr.labelStyle);
		DataMgr.resetLabelStyle();
		GUI.skin.textField.fontSize = Rector.fontSize(25);
		r = Rector.rect(0f, 0f, this.mRegRect1.width * 0.6f, this.mRegRect1.height, r, GUIAlign.Left, GUIAlign.Right);
		// Filtered the same way as the sign-in email field; regMail is overwritten every frame.
		typedMail = GUI.TextField(r, this.regMail, GUI.skin.textField);
		typedMail = Regex.Replace(typedMail, "\\s", string.Empty);
		typedMail = Regex.Replace(typedMail, DataMgr.regularPass, string.Empty);
		this.regMail = typedMail;
		if (GUI.Button(this.mRegOKRect, DataMgr.localString("OK"), DataMgr.smallbtnStyle))
		{
			// Only Utility.isValidEmail is checked here; the blocked-address list in checkMail is
			// not used on this path.
			if (!Utility.isValidEmail(this.regMail))
			{
				this._setErrorMessage(DataMgr.localString("InvalidEmail"));
				return;
			}
			if (this.onBtnClicked != null)
			{
				this.onBtnClicked("FindPass_Mail", new object[0]);
			}
		}
		if (GUI.Button(this.mRegNORect, DataMgr.localString("Back"), DataMgr.smallbtnStyle))
		{
			this.msg.text = string.Empty;
			this.mode = Mode.FIND_PWD;
			this.onBtnClicked("sound_only", new object[0]);
		}
	}

	/// <summary>
	/// Always returns false, so a validator can write "return _setErrorMessage(...)" or "ok ||
	/// _setErrorMessage(...)" to report and fail in one expression.
	/// </summary>
	private bool _setErrorMessage(string str)
	{
		this.msg.text = str;
		return false;
	}

	/// <summary>
	/// Rejects a null name, names shorter than 3 characters, and any name containing a reserved
	/// substring once lowercased. For example, "Kenny" fails because "kenny" contains "ken".
	/// </summary>
	private bool isValidUserName(string strName)
	{
		if (strName == null || strName.Length < 3)
		{
			return this._setErrorMessage(DataMgr.localString("Please Enter More Than 2 Chars."));
		}
		string[] reservedWords = new string[]
		{
			"waroftank",
			"garvotia",
			"melvavan",
			"5550123",
			"itank",
			"nettest",
			"ken",
			"tankman"
		};
		string lowerName = strName.ToLower();
		foreach (string word in reservedWords)
		{
			if (lowerName.Contains(word))
			{
				return this._setErrorMessage("[" + strName + "] " + DataMgr.localString("ACCT_PASSWORD"));
			}
		}
		return true;
	}

	/// <summary>
	/// Applies the same rules as isValidUserName to regName, so the recovery form and the sign-in
	/// screen reject the same names.
	/// </summary>
	protected bool checkName()
	{
		if (this.regName == null || this.regName.Length < 3)
		{
			return this._setErrorMessage(DataMgr.localString("Please Enter More Than 2 Chars."));
		}
		string[] reservedWords = new string[]
		{
			"waroftank",
			"garvotia",
			"melvavan",
			"5550123",
			"itank",
			"nettest",
			"ken",
			"tankman"
		};
		string lowerName = this.regName.ToLower();
		foreach (string word in reservedWords)
		{
			if (lowerName.Contains(word))
			{
				return this._setErrorMessage("[" + this.regName + "] " + DataMgr.localString("ACCT_PASSWORD"));
			}
		}
		return true;
	}

	/// <summary>
	/// Checks regPass in order: empty, shorter than 8, then equal to regPass2. A 7-character
	/// password reports Password8chars before the match is tested. regPass must not be null.
	/// </summary>
	protected bool checkPass()
	{
		if (this.regPass.Length <= 0)
		{
			return this._setErrorMessage(DataMgr.localString("Passwordempty"));
		}
		if (this.regPass.Length <= 7)
		{
			return this._setErrorMessage(DataMgr.localString("Password8chars"));
		}
		return this.regPass.Equals(this.regPass2) || this._setErrorMessage(DataMgr.localString("Passwordsarenotsame"));
	}

	protected bool checkMail()
	{
		string[] blockedMails = new string[]
		{
			"player2003@mail.example",
			"studio@mail.example"
		};
		string lowerMail = this.regMail.ToLower();
		foreach (string blockedMail in blockedMails)
		{
			if (lowerMail.Contains(blockedMail))
			{
				return this._setErrorMessage(DataMgr.localString("InvalidEmail"));
			}
		}
		if (this.regMail.Length <= 0)
		{
			return this._setErrorMessage(DataMgr.localString("Emailempty"));
		}
		return Utility.isValidEmail(this.regMail) || this._setErrorMessage(DataMgr.localString("InvalidEmail"));
	}

	/// <summary>
	/// Selects which screen onGUI draws; only 0 and 2 have names in Mode.
	/// </summary>
	public int mode;
	public static class Mode { public const int LOGIN_OR_REG = 0, FIND_PWD = 2; }

	/// <summary>
	/// Raised with a button name; every call in this class passes an empty argument array.
	/// </summary>
	public event ProfileFrame.OnBtnClicked onBtnClicked;

	public Notification msg = new Notification();

	/// <summary>
	/// True for email sign-in, false for nickname sign-in; it persists across mode changes.
	/// </summary>
	public bool mailSign;

	public string userName = string.Empty;

	public string userMail = string.Empty;

	public string password = string.Empty;

	/// <summary>
	/// Nickname on the recovery-by-name screen, kept apart from userName once it has been seeded.
	/// </summary>
	public string regName = string.Empty;

	/// <summary>
	/// Read only by checkPass, together with regPass2.
	/// </summary>
	public string regPass = string.Empty;

	public string regPass2 = string.Empty;

	public string regMail = string.Empty;

	protected Rect nameRect;

	protected Rect inputNameRect;

	protected Rect passRect;

	protected Rect inputPassRect;

	protected Rect submitRect;

	protected GUIStyle fbBtnStyle = new GUIStyle();

	protected GUIStyle qqtBtnStyle = new GUIStyle();

	protected Rect btnBackRect;

	protected Rect registerRect;

	protected Rect agreementRect;

	protected Rect forgetRect;

	protected Rect gcLoginRect;

	protected Rect qqtLoginRect;

	protected Rect mRegBox;

	protected Rect mRegRect1;

	protected Rect mRegRect2;

	protected Rect mRegRect3;

	protected Rect mRegRect4;

	protected Rect mRegOKRect;

	protected Rect mRegNORect;

	/// <summary>
	/// Holds the raw field text for one frame before it is filtered and copied into userName or
	/// password.
	/// </summary>
	protected string mAutoName = string.Empty;

	protected string mPassword = string.Empty;

	private GUIStyle rectBtnStyle = new GUIStyle();

	public delegate void OnBtnClicked(string btnName, params object[] objs);
}
