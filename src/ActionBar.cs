/*
 * Shows a bar of three item slots, each with a use count and a cooldown, plus a money label.
 * setLayout places the slots at the bar's left, center and right. enable fills a slot with
 * textures, an item template and a count. update must be called every frame to run down the
 * cooldowns that startCD and startCDByItem begin. onGUI draws the bar, and a click on a slot that
 * is not cooling down calls onActionBtn with that slot's template.
 */
using UnityEngine;

public class ActionBar : UIElement
{
	/// <summary>
	/// Holds the state of one slot: its count, button, cooldown flag and remaining seconds, rects,
	/// and item template.
	/// </summary>
	public class ActionBtn
	{
		public int num;

		public SimpleButton btn;

		public bool cding;

		public Rect numRect;

		public Rect cdRect;

		public float cdTimer;

		public int tmpl;
	}

	public delegate void OnActionBtn(int index);

	public OnActionBtn onActionBtn;

	public PlayerNetData plyData;

	/// <summary>
	/// The number of slots is fixed at three; setLayout and the click handlers address indices 0 to
	/// 2 directly.
	/// </summary>
	protected ActionBtn[] actBtns = new ActionBtn[3];

	protected Rect moneyRect;

	protected Vector2 btnSize = new Vector2(72f, 72f);

	public Texture2D labelTex;

	/// <summary>
	/// Every slot starts disabled until enable is called for it.
	/// </summary>
	public ActionBar()
	{
		for (int i = 0; i < actBtns.Length; i++)
		{
			actBtns[i] = new ActionBtn();
			actBtns[i].btn = new SimpleButton();
			actBtns[i].btn.disabled = true;
		}
		actBtns[0].btn.onClickedCallback += btn0Clicked;
		actBtns[1].btn.onClickedCallback += btn1Clicked;
		actBtns[2].btn.onClickedCallback += btn2Clicked;
	}

	/// <summary>
	/// x, y and h are scaled here while w is passed unchanged. btnSize is scaled in place, so each
	/// call multiplies it again by the current scale.
	/// </summary>
	public override void setLayout(float x, float y, float w, float h, GUIAlign a)
	{
		x *= Rector.xscale;
		y *= Rector.yscale;
		h *= Rector.yscale;
		btnSize.x *= Rector.xscale;
		btnSize.y *= Rector.yscale;
		base.setLayout(x, y, w, h, a);
		moneyRect = base.rector(-10f, -100f * Rector.yscale, 200f, 72f, GUIAlign.RightBottom);
		actBtns[0].btn.setLayout(0f, 0f, btnSize.x, btnSize.y, GUIAlign.Left, this);
		actBtns[1].btn.setLayout(0f, 0f, btnSize.x, btnSize.y, GUIAlign.Center, this);
		actBtns[2].btn.setLayout(0f, 0f, btnSize.x, btnSize.y, GUIAlign.Right, this);
		actBtns[0].cdRect = base.rector(0f, 0f, btnSize.x, btnSize.y, GUIAlign.Left, this);
		actBtns[1].cdRect = base.rector(0f, 0f, btnSize.x, btnSize.y, GUIAlign.Center, this);
		actBtns[2].cdRect = base.rector(0f, 0f, btnSize.x, btnSize.y, GUIAlign.Right, this);
		// Each slot's count badge is 32 by 32 scaled units, placed at its button's bottom-right
		// corner.
		for (int i = 0; i < 3; i++)
		{
			actBtns[i].numRect = base.rector(0f, 0f, 32f * Rector.xscale, 32f * Rector.yscale, GUIAlign.RightBottom, actBtns[i].btn);
		}
	}

	public void update()
	{
		foreach (ActionBtn actionBtn in actBtns)
		{
			// A disabled slot keeps its remaining time. A cooldown ends on the update after the
			// timer reaches zero: for example, 0.05 s left with a 0.1 s frame becomes -0.05, and
			// the next update clears it.
			if (!actionBtn.btn.disabled && actionBtn.cding)
			{
				if (actionBtn.cdTimer <= 0f)
				{
					actionBtn.cding = false;
				}
				else
				{
					actionBtn.cdTimer -= Time.deltaTime;
				}
			}
		}
	}

	/// <summary>
	/// Like the other disable overloads, this one zeroes the counts; it also sets the texture drawn
	/// behind and over each slot.
	/// </summary>
	public void disable(Texture2D tex)
	{
		foreach (ActionBtn actionBtn in actBtns)
		{
			actionBtn.btn.disabled = true;
			actionBtn.btn.disabledTex = tex;
			actionBtn.num = 0;
		}
	}

	public void disable()
	{
		foreach (ActionBtn actionBtn in actBtns)
		{
			actionBtn.btn.disabled = true;
			actionBtn.num = 0;
		}
	}

	public void disable(int index)
	{
		actBtns[index].btn.disabled = true;
		actBtns[index].num = 0;
	}

	public void enable(int index, Texture2D nor, Texture2D pre, int tmpl, int num)
	{
		actBtns[index].btn.disabled = false;
		actBtns[index].btn.normalTex = nor;
		// Hover reuses the normal texture.
		actBtns[index].btn.hoverTex = nor;
		actBtns[index].btn.pressedTex = pre;
		actBtns[index].tmpl = tmpl;
		actBtns[index].num = num;
	}

	public void startCD(int index, float time)
	{
		actBtns[index].cdTimer = time;
		actBtns[index].cding = true;
	}

	/// <summary>
	/// Every slot that holds this template starts the cooldown.
	/// </summary>
	public void startCDByItem(int tmpl, float time)
	{
		for (int i = 0; i < actBtns.Length; i++)
		{
			if (actBtns[i].tmpl == tmpl)
			{
				actBtns[i].cdTimer = time;
				actBtns[i].cding = true;
			}
		}
	}

	/// <summary>
	/// Returns true when the point lies inside any slot's button, including disabled ones, but only
	/// while the bar is visible.
	/// </summary>
	public bool isClicked(Vector3 p)
	{
		if (!visible)
		{
			return false;
		}
		bool result = false;
		foreach (ActionBtn actionBtn in actBtns)
		{
			result |= actionBtn.btn.contains(p);
		}
		return result;
	}

	public void onGUI(GUISkin skin)
	{
		if (visible)
		{
			TextAnchor alignment = skin.label.alignment;
			skin.label.alignment = TextAnchor.MiddleRight;
			GUI.Label(moneyRect, plyData.money + " $", skin.label);
			skin.label.alignment = alignment;
			foreach (ActionBtn actionBtn in actBtns)
			{
				// disabledTex serves as each slot's backdrop. Enabled slots also get a count
				// badge, and while cooling down they get a second overlay with the whole seconds
				// left ("f0" turns 2.6 into "3").
				GUI.DrawTexture(actionBtn.cdRect, actionBtn.btn.disabledTex);
				actionBtn.btn.onGUI();
				if (!actionBtn.btn.disabled)
				{
					skin.customStyles[5].normal.background = labelTex;
					GUI.Label(actionBtn.numRect, $"{actionBtn.num}", skin.customStyles[5]);
					if (actionBtn.cding)
					{
						GUI.DrawTexture(actionBtn.cdRect, actionBtn.btn.disabledTex);
						GUI.Label(actionBtn.cdRect, actionBtn.cdTimer.ToString("f0"), skin.label);
					}
				}
			}
		}
	}

	private void btn0Clicked()
	{
		// Clicks are ignored while this slot is cooling down.
		if (!actBtns[0].cding && onActionBtn != null)
		{
			onActionBtn(actBtns[0].tmpl);
		}
	}

	private void btn1Clicked()
	{
		if (!actBtns[1].cding && onActionBtn != null)
		{
			onActionBtn(actBtns[1].tmpl);
		}
	}

	private void btn2Clicked()
	{
		if (!actBtns[2].cding && onActionBtn != null)
		{
			onActionBtn(actBtns[2].tmpl);
		}
	}
}
