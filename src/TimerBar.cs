/*
 * A countdown bar UI element. setLength starts it, update lowers the remaining time by frame time
 * while visible, and draw renders the back texture, a front texture scaled to the remaining
 * fraction, and the whole seconds left. On reaching zero the bar hides itself and raises
 * onTimeEnd.
 */
using System;
using UnityEngine;

public class TimerBar : UIElement
{
	public event Action<TimerBar> onTimeEnd;

	public Texture2D frontTex;
	public Texture2D backTex;

	protected float mTimer;
	protected float mLength;

	protected GUIStyle mTextStyle;

	protected Rect backTexUV;
	protected Rect frontTexUV;

	public TimerBar()
	{
		this.frontTex = null;
		this.backTex = null;
		this.mTimer = 0f;
		this.mLength = 0f;

		mTextStyle = new GUIStyle();
		mTextStyle.alignment = TextAnchor.MiddleCenter;

		float uvH = 36f / 256f;

		backTexUV = new Rect(0, 1 - uvH, 1, uvH);
		frontTexUV = new Rect(0, 1 - uvH * 2, 1, uvH);
	}

	public void update()
	{
		if (mTimer <= 0f || mLength <= 0f || !visible)
		{
			return;
		}
		mTimer -= Time.deltaTime;
		if (mTimer <= 0f)
		{
			mTimer = 0f;
			visible = false;
			if (onTimeEnd != null)
			{
				onTimeEnd(this);
			}
		}
	}

	public void draw()
	{
		if (!visible)
		{
			return;
		}

		if (backTex)
		{
			GUI.DrawTexture(rect, backTex);
		}
		if (frontTex)
		{
			// Front width is the remaining fraction of the bar; 5 of 20 seconds fills a quarter.
			GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width * mTimer / mLength, rect.height), frontTex);
		}

		GUI.Label(rect, mTimer.ToString("f0"), mTextStyle);
	}

	public void setLength(float l)
	{
		this.mLength = l;
		this.mTimer = l;
	}
}
