/*
 * A fading text panel drawn with immediate-mode GUI. show and hide only set a per-call alpha step,
 * and update must be called repeatedly to move alpha up to 1 or below 0. draw then paints the
 * label at that alpha. An alpha of -1 marks the panel hidden, and the text appears only once alpha
 * passes 0.8.
 */
using System;
using UnityEngine;

public class ToolTip
{
	public enum Type
	{
		none,
		system,
		news,
		tooltip
	}
	private ToolTip.Type mType = ToolTip.Type.none;
	private GUIStyle mStyle = new GUIStyle();
	private string mText = string.Empty;
	private float mFadeInTime;
	private float mFadeOutTime = 1f;
	/// <summary>
	/// -1 means hidden, and draw skips everything while alpha is below zero.
	/// </summary>
	private float mAlpha = -1f;
	private Rect mRect;
	private float mFadeInRate;
	private float mFadeOutRate;
	public ToolTip.Type type
	{
		get
		{
			return this.mType;
		}
		set
		{
			this.mType = value;
		}
	}
	public float fadeInTime
	{
		get
		{
			return this.mFadeInTime;
		}
		set
		{
			this.mFadeInTime = value;
		}
	}
	public float fadeOutTime
	{
		get
		{
			return this.mFadeOutTime;
		}
		set
		{
			this.mFadeOutTime = value;
		}
	}
	public float alpha
	{
		get
		{
			return this.mAlpha;
		}
		set
		{
			this.mAlpha = value;
		}
	}
	public string text
	{
		get
		{
			return this.mText;
		}
		set
		{
			this.mText = value;
		}
	}
	public Rect rect
	{
		get
		{
			return this.mRect;
		}
		set
		{
			this.mRect = value;
		}
	}
	public ToolTip()
	{
		this.init();
	}
	/// <summary>
	/// Only Type.tooltip is applied here, with a half-second fade-in and a centred rect of 70% by
	/// 50% of the screen. Any other argument leaves the type as none and keeps the full-screen rect
	/// from init.
	/// </summary>
	public ToolTip(ToolTip.Type type)
	{
		this.init();
		if (type == ToolTip.Type.tooltip)
		{
			this.mType = type;
			this.mFadeInTime = 0.5f;
			this.mRect = Rector.rect(0f, 0f, Screen.width * 0.7f, Screen.height * 0.5f, GUIAlign.Center);
		}
	}
	private void init()
	{
		this.mRect = DataMgr.screenRect;

		int cbOffset = (int)(5 * Rector.xscale);
		int tbOffset = (int)(5 * Rector.yscale);

		this.mStyle.normal.background = DataMgr.tooltipBack;
		this.mStyle.alignment = TextAnchor.UpperLeft;
		this.mStyle.font = DataMgr.sysFont;
		this.mStyle.wordWrap = true;
		this.mStyle.fontSize = Rector.fontSize(10);
		this.mStyle.richText = true;
		this.mStyle.contentOffset = new Vector2(5 * Rector.xscale, 5 * Rector.yscale);
		this.mStyle.border = new RectOffset(cbOffset, cbOffset, tbOffset, tbOffset);
	}

	public void onResolutionChanged()
	{
		this.mRect = Rector.rect(0f, 0f, Screen.width * 0.7f, Screen.height * 0.5f, GUIAlign.Center);

		int cbOffset = (int)(5 * Rector.xscale);
		int tbOffset = (int)(5 * Rector.yscale);
		
		this.mStyle.fontSize = Rector.fontSize(10);
		this.mStyle.contentOffset = new Vector2(5 * Rector.xscale, 5 * Rector.yscale);
		this.mStyle.border = new RectOffset(cbOffset, cbOffset, tbOffset, tbOffset);
	}
	/// <summary>
	/// Sizes the panel to the text wrapped at the current width plus the vertical content offset,
	/// then recentres it, so the width must be set before calling.
	/// </summary>
	public void calculateRect()
	{
		float height = this.mStyle.CalcHeight(new GUIContent(this.text), this.mRect.width);
		this.mRect.height = height + this.mStyle.contentOffset.y;
		this.mRect.center = DataMgr.screenCenter;
	}
	public void draw()
	{
		if (this.alpha < 0f)
		{
			return;
		}
		// A mouse-down outside the panel starts hiding it.
		if (Event.current.type == EventType.MouseDown && !this.mRect.Contains(Input.mousePosition))
		{
			this.hide();
		}
		if (Event.current.type == EventType.Repaint)
		{
			Utility.setGUIAlpha(this.alpha);
			GUI.Label(this.mRect, this.alpha > 0.8f ? this.text : string.Empty, this.mStyle);
			Utility.setGUIAlpha(1f);
		}
	}
	public void update()
	{
		if (this.mFadeInRate > 0f)
		{
			this.fadein();
			return;
		}
		if (this.mFadeOutRate > 0f)
		{
			this.fadeout();
		}
	}
	public void show()
	{
		this.mAlpha = 0f;
		this.mFadeInRate = 0f;
		this.mFadeOutRate = 0f;
		if (this.mFadeInTime > 0f)
		{
			// The step is 0.1 divided by the fade-in time and is applied per update call, not per
			// second. With no fade-in time the panel appears at once.
			this.mFadeInRate = 0.1f / this.mFadeInTime;
			return;
		}
		this.showImpl();
	}
	public void hide()
	{
		this.mFadeInRate = 0f;
		this.mFadeOutRate = 0f;
		if (this.mFadeOutTime > 0f)
		{
			// A fadeOutTime of 1 gives 0.1 per update call, so fading out takes about ten calls. A
			// zero time hides the panel at once.
			this.mFadeOutRate = 0.1f / this.mFadeOutTime;
			return;
		}
		this.hideImpl();
	}
	private void fadein()
	{
		this.mAlpha += this.mFadeInRate;
		if (this.mAlpha > 1f)
		{
			this.showImpl();
		}
	}
	private void fadeout()
	{
		this.mAlpha -= this.mFadeOutRate;
		if (this.mAlpha < 0f)
		{
			this.hideImpl();
		}
	}
	private void showImpl()
	{
		this.mAlpha = 1f;
		this.mFadeInRate = 0f;
		this.mFadeOutRate = 0f;
	}
	private void hideImpl()
	{
		this.mAlpha = -1f;
		this.mFadeInRate = 0f;
		this.mFadeOutRate = 0f;
	}
}
