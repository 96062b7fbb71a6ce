/*
 * Shows a message in a box whose content rect is shifted vertically to scroll. On mouse events
 * during OnGUI, a single touch that began inside the box drags the content. contentSize.y sets the
 * content height and must be set before rect.
 */
using UnityEngine;

public class BarMsgBox
{
	private Rect mRect;

	private Rect mContentRect;

	private int mPressedFinger = -1;

	private Vector2 mGridsRectOffset = Vector2.zero;

	private string mMessage = string.Empty;

	public Vector2 contentSize = Vector2.zero;

	public GUIStyle contentStyle = new GUIStyle();

	public bool mouseDisabled;

	public object userData;

	public Rect rect
	{
		get
		{
			return mRect;
		}
		set
		{
			// Setting rect rebuilds the content rect at y 0 with contentSize.y as its height,
			// which also resets any scroll.
			mRect = value;
			mContentRect = new Rect(0f, 0f, mRect.width, contentSize.y);
		}
	}

	public string msg
	{
		get
		{
			return mMessage;
		}
		set
		{
			mMessage = value;
		}
	}

	public BarMsgBox()
	{
		contentStyle.wordWrap = true;
		contentStyle.alignment = TextAnchor.UpperLeft;
		contentStyle.font = null;
		contentStyle.fontSize = 20;
		contentStyle.normal.textColor = Color.white;
		contentStyle.border = new RectOffset(0, 0, 0, 0);
		contentStyle.margin = new RectOffset(0, 0, 0, 0);
		contentStyle.contentOffset = Vector2.zero;
		contentStyle.padding = new RectOffset(0, 0, 0, 0);
	}

	public void refreshLayout()
	{
		scrollTo(Vector2.zero);
	}

	public void clear()
	{
		mGridsRectOffset = Vector2.zero;
		mMessage = string.Empty;
	}

	public void onInvisible()
	{
		scrollTop();
	}

	public void scrollTop()
	{
		mGridsRectOffset = Vector2.zero;
		mContentRect.y = 0f;
		scrollTo(Vector2.zero);
	}

	public void scrollBottom()
	{
		mGridsRectOffset = Vector2.zero;
		mContentRect.y = 0f;
		scrollTo(Vector2.zero);
	}

	public void onGUI()
	{
		if (Utility.isMouseEvent())
		{
			updateMultiTouch();
		}
		// Drawing is skipped only for mouse events while mouseDisabled is set.
		if (!Utility.isMouseEvent() || !mouseDisabled)
		{
			GUI.Box(mRect, "");
			GUI.BeginGroup(mRect);
			GUI.TextArea(mContentRect, mMessage, contentStyle);
			GUI.EndGroup();
		}
	}

	private bool isMouseInRect(Vector3 p)
	{
		// Touch positions have their origin at the bottom-left, so y is flipped before testing
		// against the GUI-space rect.
		if (!mRect.Contains(new Vector2(p.x, Screen.height - p.y)))
		{
			return false;
		}
		return true;
	}

	private void scrollTo(Vector2 offset)
	{
		// Only vertical motion scrolls; for example, a touch delta y of 10 shifts the content by
		// -10.
		offset.x = 0f;
		mGridsRectOffset += offset;
		mContentRect.y += offset.y;
	}

	private void fixScroll()
	{
	}

	private void updateMultiTouch()
	{
		// With no touches, or with input disabled, the tracked finger is released.
		if (Input.touchCount == 0 || mouseDisabled)
		{
			mPressedFinger = -1;
			return;
		}
		foreach (Touch touch in Input.touches)
		{
			switch (touch.phase)
			{
			case TouchPhase.Began:
				if (isMouseInRect(touch.position))
				{
					// Only the first finger that begins inside the box is tracked; others are
					// ignored until it lifts.
					if (mPressedFinger == -1)
					{
						mPressedFinger = touch.fingerId;
					}
				}
				break;
			case TouchPhase.Moved:
				if (mPressedFinger != -1 && touch.fingerId == mPressedFinger && isMouseInRect(touch.position))
				{
					scrollTo(new Vector2(touch.deltaPosition.x, -touch.deltaPosition.y));
					// Moves are consumed so other controls do not react to the drag.
					Event.current.Use();
				}
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if (mPressedFinger != -1 && touch.fingerId == mPressedFinger)
				{
					mPressedFinger = -1;
					fixScroll();
					// A lift after more than 5 pixels of last movement is consumed, so a drag is
					// not treated as a tap.
					if (Mathf.Abs(touch.deltaPosition.y) > 5f)
					{
						Event.current.Use();
					}
				}
				break;
			}
		}
	}
}
