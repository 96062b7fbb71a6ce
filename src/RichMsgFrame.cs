/*
 * Shows up to maxLine message rows that fade out, plus an optional chat input bar. Each Message is
 * a row of MsgSector pieces, text or small textures, drawn left to right. addMessage inserts a new
 * empty Message by priority and returns it for the caller to fill with sectors. onGUI draws the
 * input bar when chatShow is set, then on repaint events draws every non-empty row and lowers its
 * alpha until the row is cleared. The bar's buttons raise onBtnClicked with "ChatBox_Send" or
 * "ChatBox_Next".
 */
using System.Collections;
using UnityEngine;

public class ChatTarget
{
	public int id;

	public int index = -2;

	public string name = DataMgr.localString("allplayers");
}

public class MsgSector
{
	public MsgSector()
	{
		this.style.normal.textColor = this.col;
		this.style.alignment = TextAnchor.MiddleLeft;
		this.style.font = DataMgr.sysFont;
	}

	/// <summary>
	/// Applies the row's fading alpha to this sector's colour. A texture sector is centred
	/// vertically in the row and drawn at its own size. A text sector is drawn only when it has
	/// text and a positive measured width.
	/// </summary>
	public void draw(Rect rect, float a)
	{
		this.col.a = a;
		this.style.normal.textColor = this.col;
		if (this.tex != null)
		{
			rect.y += 0.5f * (rect.height - this.height);
			GUI.color = this.col;
			GUI.DrawTexture(new Rect(rect.x, rect.y, this.width, this.height), this.tex);
			GUI.color = Color.white;
			return;
		}
		if (this.str.Length > 0 && this.width > 0f)
		{
			this.style.normal.textColor = this.col;
			GUI.Label(rect, this.str, this.style);
		}
	}

	public Texture tex;

	public float width;

	public float height;

	public string str = string.Empty;

	public Color col = Color.white;

	public GUIStyle style = new GUIStyle();
}

public class RichMsgFrame : UIElement
{
	/// <summary>
	/// Fills every slot with an empty Message. maxLine is read only here, so changing it later does
	/// not resize the array.
	/// </summary>
	public RichMsgFrame()
	{
		this.mMsgs = new RichMsgFrame.Message[this.maxLine];
		for (int i = 0; i < this.mMsgs.Length; i++)
		{
			this.mMsgs[i] = new RichMsgFrame.Message();
		}
	}

	public void update()
	{
	}

	public override void setLayout(float x, float y, float w, float h, UIElement parent, GUIAlign al, GUIAlign alp)
	{
		base.setLayout(x, y, w, h, parent, al, alp);
		this.inputRect = Rector.scaleRect(0f, 0f, 640f, 32f, GUIAlign.Center);
		this.chatSendRect = Rector.scaleRect(5f, 0f, 128f, 36f, this.inputRect, GUIAlign.Left, GUIAlign.Right);
		this.chatNameRect = Rector.scaleRect(-5f, 0f, 128f, 36f, this.inputRect, GUIAlign.Right, GUIAlign.Left);
	}

	public void onGUI()
	{
		if (!this.visible)
		{
			return;
		}
		this.drawChatBox();
		// Rows are drawn and faded only on Repaint events, so the fade advances once per drawn
		// frame, not once per input event. At 0.001 per frame, a fully opaque row is cleared after
		// about 1000 repaints.
		if (Event.current.type != EventType.Repaint)
		{
			return;
		}
		for (int i = 0; i < this.mMsgs.Length; i++)
		{
			if (!this.mMsgs[i].empty)
			{
				this.mMsgs[i].draw(new Rect(this.rect.x, this.rect.y + this.lineHeight * i, this.rect.width, this.lineHeight));
				this.mMsgs[i].color.a -= 0.001f;
				if (this.mMsgs[i].color.a <= 0f)
				{
					this.mMsgs[i].clear();
				}
			}
		}
	}

	private void drawChatBox()
	{
		if (!this.chatShow)
		{
			return;
		}
		GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
		GUI.skin.textField.font = DataMgr.sysFont;
		GUI.skin.textField.fontSize = Rector.fontSize(20);
		string edited = GUI.TextField(this.inputRect, this.chatMsg);
		// An edit is kept only while its rendered width stays within 120% of the field's width; a
		// keystroke that would go past that is dropped.
		if (edited != this.chatMsg && GUI.skin.textField.CalcSize(new GUIContent(edited)).x <= this.inputRect.width * 1.2f)
		{
			this.chatMsg = edited;
		}
		if (GUI.Button(this.chatSendRect, DataMgr.localString("Send"), DataMgr.smallbtnStyle))
		{
			if (this.onBtnClicked != null)
			{
				this.onBtnClicked("ChatBox_Send");
			}
			// Listeners see chatMsg during the Send event; it is emptied and the box is hidden
			// only after they return.
			this.chatMsg = string.Empty;
			this.chatShow = false;
		}
		if (GUI.Button(this.chatNameRect, this.chatTarget.name, DataMgr.smallbtnStyle) && this.onBtnClicked != null)
		{
			this.onBtnClicked("ChatBox_Next");
		}
	}

	/// <summary>
	/// Uses priority 0, the same priority a cleared slot resets to.
	/// </summary>
	public RichMsgFrame.Message addMessage()
	{
		return this.addMessage(0);
	}

	public RichMsgFrame.Message addMessage(int priority)
	{
		// The new message bubbles down through the slots. It takes the first slot whose priority
		// is no higher than its own, and the displaced messages shift down into the first empty
		// slot; with none, the last one drops off the end.
		RichMsgFrame.Message message = new RichMsgFrame.Message();
		message.empty = false;
		message.priority = priority;
		// Sectors take their size from height, so it must be set before any sector is added.
		message.height = this.lineHeight;
		// Example: slot priorities are 2, 0 and then an empty slot. A priority-1 message passes
		// slot 0 and takes slot 1, and the old slot-1 message moves into the empty slot 2. If
		// every slot has a higher priority, the message is placed nowhere but is still returned.
		RichMsgFrame.Message carried = message;
		for (int i = 0; i < this.mMsgs.Length; i++)
		{
			if (carried.priority >= this.mMsgs[i].priority)
			{
				RichMsgFrame.Message displaced = this.mMsgs[i];
				this.mMsgs[i] = carried;
				carried = displaced;
				if (carried.empty)
				{
					break;
				}
			}
		}
		return message;
	}

	protected RichMsgFrame.Message[] mMsgs;

	public event RichMsgFrame.OnBtnClicked onBtnClicked;

	public int maxLine = 5;

	public float lineHeight = 22f * Rector.yscale;

	protected Rect inputRect;

	protected Rect chatSendRect;

	protected Rect chatNameRect;

	public ChatTarget chatTarget = new ChatTarget();

	public bool chatShow;

	public string chatMsg = string.Empty;

	public class Message
	{
		public void clear()
		{
			this.priority = 0;
			this.empty = true;
			this.mss.Clear();
		}

		public void addStrSector(string str)
		{
			this.addStrSector(str, Color.white);
		}

		public void addStrSector(string str, Color col)
		{
			MsgSector msgSector = new MsgSector();
			msgSector.str = str;
			msgSector.col = col;
			// The font size equals the row height in pixels, and the measured width lets draw move
			// x past this piece.
			msgSector.style.fontSize = (int)this.height;
			msgSector.width = msgSector.style.CalcSize(new GUIContent(str)).x;
			msgSector.height = this.height;
			this.mss.Add(msgSector);
		}

		public void addTexSector(Texture tex)
		{
			this.addTexSector(tex, Color.white);
		}

		public void addTexSector(Texture tex, Color col)
		{
			if (tex == null)
			{
				return;
			}
			float width = tex.width;
			float height = tex.height;
			// A texture taller than the row is scaled down with its aspect ratio kept; for
			// example, a 64x32 texture in a 16-high row becomes 32x16. A shorter texture keeps its
			// own size.
			if (tex.height > this.height)
			{
				width = this.height * tex.width / tex.height;
				height = this.height;
			}
			MsgSector msgSector = new MsgSector();
			msgSector.str = string.Empty;
			msgSector.tex = tex;
			msgSector.width = width;
			msgSector.height = height;
			msgSector.col = col;
			this.mss.Add(msgSector);
		}

		public void addTexSector(string texName)
		{
			this.addTexSector(Resources.Load("ui/" + texName) as Texture);
		}

		public void draw(Rect rect)
		{
			for (int i = 0; i < this.mss.Count; i++)
			{
				MsgSector msgSector = this.mss[i] as MsgSector;
				msgSector.draw(rect, this.color.a);
				rect.x = rect.x + msgSector.width;
			}
		}

		public bool empty = true;

		public int priority;

		public Color color = Color.white;

		public ArrayList mss = new ArrayList();

		public float height = 32f * Rector.yscale;
	}

	public delegate void OnBtnClicked(string btnName, params object[] objs);
}
