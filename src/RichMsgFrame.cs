using System.Collections;
using UnityEngine;

/// <summary>
/// The default target is index -2 with a localized 'all players' name.
/// </summary>
public class ChatTarget
{
	public int id;

	public int index = -2;

	public string name = DataMgr.localString("allplayers");
}

// Token: 0x02000053 RID: 83
public class MsgSector
{
	public MsgSector()
	{
		this.style.normal.textColor = this.col;
		this.style.alignment = TextAnchor.MiddleLeft;
		this.style.font = DataMgr.sysFont;
	}

	/// <summary>
	/// a replaces the sector's alpha, so each fade step overwrites col.a rather than multiplying
	/// it.
	/// </summary>
	public void draw(Rect rect, float a)
	{
		this.col.a = a;
		this.style.normal.textColor = this.col;
		if (this.tex != null)
		{
			// Centres an icon vertically within the line.
			rect.y += 0.5f * (rect.height - this.height);
			GUI.color = this.col;
			GUI.DrawTexture(new Rect(rect.x, rect.y, this.width, this.height), this.tex);
			GUI.color = Color.white;
			return;
		}
		// Zero-width or empty text sectors are skipped.
		if (this.str.Length > 0 && this.width > 0f)
		{
			this.style.normal.textColor = this.col;
			GUI.Label(rect, this.str, this.style);
		}
	}

	// Token: 0x040000E0 RID: 224
	public Texture tex;

	// Token: 0x040000E1 RID: 225
	public float width;

	// Token: 0x040000E2 RID: 226
	public float height;

	// Token: 0x040000E3 RID: 227
	public string str = string.Empty;

	// Token: 0x040000E4 RID: 228
	public Color col = Color.white;

	// Token: 0x040000E5 RID: 229
	public GUIStyle style = new GUIStyle();
}

// Token: 0x02000056 RID: 86
public class RichMsgFrame : UIElement
{
	// Token: 0x06000166 RID: 358 RVA: 0x000090AC File Offset: 0x000072AC
	public RichMsgFrame()
	{
		// The line count is fixed at construction. Changing maxLine afterwards does not resize the
		// array.
		this.mMsgs = new RichMsgFrame.Message[this.maxLine];
		for (int i = 0; i < this.mMsgs.Length; i++)
		{
			this.mMsgs[i] = new RichMsgFrame.Message();
		}
	}

	// Token: 0x06000167 RID: 359 RVA: 0x00009120 File Offset: 0x00007320
	public void update()
	{
	}

	// Token: 0x06000168 RID: 360 RVA: 0x00009124 File Offset: 0x00007324
	public override void setLayout(float x, float y, float w, float h, UIElement parent, GUIAlign al, GUIAlign alp)
	{
		base.setLayout(x, y, w, h, parent, al, alp);
		this.inputRect = Rector.scaleRect(0f, 0f, 640f, 32f, GUIAlign.Center);
		this.chatSendRect = Rector.scaleRect(5f, 0f, 128f, 36f, this.inputRect, GUIAlign.Left, GUIAlign.Right);
		this.chatNameRect = Rector.scaleRect(-5f, 0f, 128f, 36f, this.inputRect, GUIAlign.Right, GUIAlign.Left);
	}

	// Token: 0x06000169 RID: 361 RVA: 0x000091B4 File Offset: 0x000073B4
	public void onGUI()
	{
		if (!this.visible)
		{
			return;
		}
		this.drawChatBox();
		// The chat box handles input on every event, but messages are drawn and faded only on
		// Repaint. This keeps the fade from running faster when extra input events arrive.
		if (Event.current.type != EventType.Repaint)
		{
			return;
		}
		for (int i = 0; i < this.mMsgs.Length; i++)
		{
			if (!this.mMsgs[i].empty)
			{
				this.mMsgs[i].draw(new Rect(this.rect.x, this.rect.y + this.lineHeight * (float)i, this.rect.width, this.lineHeight));
				RichMsgFrame.Message message = this.mMsgs[i];
				// Fades by 0.001 per repaint, so a fully opaque line clears after about 1000
				// repaints, which depends on frame rate.
				message.color.a = message.color.a - 0.001f;
				if (this.mMsgs[i].color.a <= 0f)
				{
					this.mMsgs[i].clear();
				}
			}
		}
	}

	// Token: 0x0600016A RID: 362 RVA: 0x000092B8 File Offset: 0x000074B8
	private void drawChatBox()
	{
		if (!this.chatShow)
		{
			return;
		}
		GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
		GUI.skin.textField.font = DataMgr.sysFont;
		GUI.skin.textField.fontSize = Rector.fontSize(20);
		string text = GUI.TextField(this.inputRect, this.chatMsg);
		// An edit is rejected if its rendered width exceeds 120% of the field, which caps message
		// length by pixel width.
		if (text != this.chatMsg && GUI.skin.textField.CalcSize(new GUIContent(text)).x <= this.inputRect.width * 1.2f)
		{
			this.chatMsg = text;
		}
		if (GUI.Button(this.chatSendRect, DataMgr.localString("Send"), DataMgr.smallbtnStyle))
		{
			if (this.onBtnClicked != null)
			{
				this.onBtnClicked("ChatBox_Send", new object[0]);
			}
			// The message is cleared after the event fires, so the listener must read chatMsg
			// synchronously.
			this.chatMsg = string.Empty;
			this.chatShow = false;
		}
		if (GUI.Button(this.chatNameRect, this.chatTarget.name, DataMgr.smallbtnStyle) && this.onBtnClicked != null)
		{
			this.onBtnClicked("ChatBox_Next", new object[0]);
		}
	}

	// Token: 0x0600016B RID: 363 RVA: 0x000093E0 File Offset: 0x000075E0
	public RichMsgFrame.Message addMessage()
	{
		return this.addMessage(0);
	}

	// Token: 0x0600016C RID: 364 RVA: 0x000093EC File Offset: 0x000075EC
	public RichMsgFrame.Message addMessage(int priority)
	{
		// The new message bubbles down through the slots. It takes the first slot whose priority
		// is no higher than its own, and the displaced messages shift down into the first empty
		// slot; with none, the last one drops off the end.
		RichMsgFrame.Message message = new RichMsgFrame.Message();
		message.empty = false;
		message.priority = priority;
		message.height = this.lineHeight;
		RichMsgFrame.Message message2 = message;
		for (int i = 0; i < this.mMsgs.Length; i++)
		{
			// >= puts a new message above older ones of equal priority. Empty slots have priority
			// 0, so they are always taken.
			if (message2.priority >= this.mMsgs[i].priority)
			{
				RichMsgFrame.Message message3 = this.mMsgs[i];
				this.mMsgs[i] = message2;
				message2 = message3;
				if (message2.empty)
				{
					break;
				}
			}
		}
		return message;
	}

	// Token: 0x04000236 RID: 566
	protected RichMsgFrame.Message[] mMsgs;

	public event RichMsgFrame.OnBtnClicked onBtnClicked;

	// Token: 0x04000237 RID: 567
	public int maxLine = 5;

	// Token: 0x04000238 RID: 568
	public float lineHeight = 22f * Rector.yscale;

	// Token: 0x04000239 RID: 569
	protected Rect inputRect;

	// Token: 0x0400023A RID: 570
	protected Rect chatSendRect;

	// Token: 0x0400023B RID: 571
	protected Rect chatNameRect;

	// Token: 0x0400023C RID: 572
	public ChatTarget chatTarget = new ChatTarget();

	// Token: 0x0400023D RID: 573
	public bool chatShow;

	// Token: 0x0400023E RID: 574
	public string chatMsg = string.Empty;

	// Token: 0x02000058 RID: 88
	public class Message
	{
		// Token: 0x06000172 RID: 370 RVA: 0x000094BB File Offset: 0x000076BB
		public void clear()
		{
			this.priority = 0;
			this.empty = true;
			this.mss.Clear();
		}

		// Token: 0x06000173 RID: 371 RVA: 0x000094D8 File Offset: 0x000076D8
		public void addStrSector(string str)
		{
			this.addStrSector(str, Color.white);
		}

		// Token: 0x06000174 RID: 372 RVA: 0x000094E8 File Offset: 0x000076E8
		public void addStrSector(string str, Color col)
		{
			MsgSector msgSector = new MsgSector();
			msgSector.str = str;
			msgSector.col = col;
			// The font size follows the line height in pixels.
			msgSector.style.fontSize = (int)this.height;
			msgSector.width = msgSector.style.CalcSize(new GUIContent(str)).x;
			msgSector.height = this.height;
			this.mss.Add(msgSector);
		}

		// Token: 0x06000175 RID: 373 RVA: 0x00009557 File Offset: 0x00007757
		public void addTexSector(Texture tex)
		{
			this.addTexSector(tex, Color.white);
		}

		// Token: 0x06000176 RID: 374 RVA: 0x00009568 File Offset: 0x00007768
		public void addTexSector(Texture tex, Color col)
		{
			if (tex == null)
			{
				return;
			}
			float num = (float)tex.width;
			float num2 = (float)tex.height;
			// Icons taller than the line are scaled down with their aspect ratio kept. For
			// example, 64x32 at a height of 22 becomes about 44x22. Smaller icons keep their size.
			if ((float)tex.height > this.height)
			{
				num = this.height * (float)tex.width / (float)tex.height;
				num2 = this.height;
			}
			MsgSector msgSector = new MsgSector();
			msgSector.str = string.Empty;
			msgSector.tex = tex;
			msgSector.width = num;
			msgSector.height = num2;
			msgSector.col = col;
			this.mss.Add(msgSector);
		}

		// Token: 0x06000177 RID: 375 RVA: 0x00009600 File Offset: 0x00007800
		public void addTexSector(string texName)
		{
			this.addTexSector(Resources.Load("ui/" + texName) as Texture);
		}

		// Token: 0x06000178 RID: 376 RVA: 0x00009620 File Offset: 0x00007820
		public void draw(Rect rect)
		{
			for (int i = 0; i < this.mss.Count; i++)
			{
				MsgSector msgSector = this.mss[i] as MsgSector;
				msgSector.draw(rect, this.color.a);
				// Sectors are laid out left to right by each one's measured width.
				rect.x = rect.x + msgSector.width;
			}
		}

		// Token: 0x040000E8 RID: 232
		public bool empty = true;

		// Token: 0x040000E9 RID: 233
		public int priority;

		// Token: 0x040000EA RID: 234
		public Color color = Color.white;

		// Token: 0x040000EB RID: 235
		public ArrayList mss = new ArrayList();

		// Token: 0x040000EC RID: 236
		public float height = 32f * Rector.yscale;
	}

	// Token: 0x02000059 RID: 89
	// (Invoke) Token: 0x0600017A RID: 378
	public delegate void OnBtnClicked(string btnName, params object[] objs);
}
