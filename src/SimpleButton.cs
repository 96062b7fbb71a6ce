/*
 * Draws a textured button whose look follows a Disabled, Normal, Hover or Pressed state, and
 * raises onClickedCallback from touch input. onGUI sends repaint events to draw and mouse down/up
 * events to onPressedDown and onPressedUp, which read Input.touches rather than the mouse. draw
 * also calls onTouchMoved, so a finger sliding off cancels the press. A cooldown is started with
 * startCD and counted down by update, which must run each frame and shows the remaining seconds as
 * the button text.
 */
using UnityEngine;

public class SimpleButton : UIElement
{
	public enum State{Disabled=0,Normal=1,Hover=2,Pressed=3}
	public delegate void OnClickedScreenEvent();

	public Texture2D normalTex;
	public Texture2D hoverTex;
	public Texture2D pressedTex;
	public Texture2D disabledTex;

	public string text;
	public Color textColor;

	public bool eventWhenDown;

	State mState = State.Normal;
	GUIStyle mTextStyle = new GUIStyle();
	/// <summary>
	/// Finger id of the touch that began the current press, or -1 when none; only one finger is
	/// tracked at a time.
	/// </summary>
	int mLastPressedFinger;
	float mCDTime;

	public event OnClickedScreenEvent onClickedCallback;

	public SimpleButton()
	{
		normalTex = null;
		hoverTex = null;
		pressedTex = null;
		disabledTex = null;

		text = string.Empty;
		textColor = Color.white;
		eventWhenDown = true;
		disabled = false;

		mRect = new Rect(0, 0, 1, 1);

		mCDTime = 0.0f;

		mTextStyle.alignment = TextAnchor.MiddleCenter;

		mLastPressedFinger = -1;
	}
	
	public bool disabled
	{
		get { return mState == State.Disabled; }
		set { mState = value ? State.Disabled : State.Normal; }
	}

	/// <summary>
	/// 更新CD时间
	/// </summary>
	public void update()
	{
		// Whenever no cooldown remains this re-enables the button and clears text, so disabling
		// through the property, or text set from outside, lasts only until the next call.
		if( mCDTime <= 0.0f )
		{
			mCDTime = 0.0f;
			disabled = false;
			text = string.Empty;
		}
		else
		{	
			mCDTime -= Time.deltaTime;
			// f0 rounds to whole seconds, e.g. 2.6 shows as 3 and 0.4 as 0.
			text = mCDTime.ToString("f0");
		}
	}

	public void onGUI()
	{
		if (!visible) return;

		if( Event.current.type==EventType.Repaint )
		{
			draw();
		}
		else if( Event.current.type==EventType.MouseDown)
		{
			onPressedDown(Event.current.button);
		}
		else if( Event.current.type==EventType.MouseUp )
		{
			onPressedUp(Event.current.button);
		}
	}
	
	/// <summary>
	/// 按下鼠标、手指
	/// </summary>
	public void onPressedDown(int btn)
	{
		if( disabled )return;
		
		for(int i=0; i<Input.touchCount; i++)
		{
			Touch tch = Input.touches[i];
			if( -1==mLastPressedFinger &&
				tch.phase == TouchPhase.Began &&
				contains(tch.position) )
			{
				mState = State.Pressed;
				mLastPressedFinger  = tch.fingerId;
				
				if( null!=onClickedCallback && eventWhenDown) onClickedCallback();
				break;
			}
		}
	}
	
	/// <summary>
	/// 松开鼠标、手指
	/// </summary>
	public void onPressedUp(int btn)
	{
		if(disabled)return;

		// With no touches left, the release counts as a click wherever it happened and moves to
		// Hover; with touches present, only the tracked finger ending inside the rect counts.
		if( Input.touchCount<=0 )
		{
			mState = State.Hover;
			mLastPressedFinger  = -1;
			
			if( null!=onClickedCallback && !eventWhenDown) onClickedCallback();
		}
		else
		{
			for(int i=0; i<Input.touchCount; i++)
			{
				Touch tch = Input.touches[i];
				if( tch.fingerId == mLastPressedFinger &&
					TouchPhase.Ended == tch.phase &&
					contains(tch.position) )
				{
					mState = State.Hover;
					mLastPressedFinger  = -1;
					
					if( null!=onClickedCallback && !eventWhenDown) onClickedCallback();
					break;
				}
			}
		}
	}
		    
	/// <summary>
	/// 手指移动时
	/// </summary>
	private void onTouchMoved()
	{
		if( disabled )return;

		if( Input.touchCount<=0 )
		{
			mState = State.Normal;
			mLastPressedFinger  = -1;
			return;
		}

		bool isInRect	= false;
		for( int i=0; i<Input.touchCount; i++ )
		{
			Touch tch = Input.touches[i];
			if( tch.fingerId==mLastPressedFinger && 
				tch.phase==TouchPhase.Moved &&
				!contains(tch.position) )
			{
				mState = State.Normal;
				mLastPressedFinger  = -1;
				break;
			}
			
			// If no current touch lies inside the rect, the press is dropped even when the tracked
			// finger did not report Moved.
			isInRect |= contains(tch.position);
		}
		
		if( !isInRect )
		{
			mState = State.Normal;
			mLastPressedFinger  = -1;
		}
	}

	/// <summary>
	/// 重置按钮状态
	/// </summary>
	public void resetState()
	{
		mState = State.Normal;
		mLastPressedFinger = -1;
	}

	public void startCD( float cd )
	{
		mCDTime = cd;
		// A zero or negative cd leaves the button enabled, and update clears the value on its next
		// call.
		if( mCDTime>0.0f )
			disabled = true;
	}

	public void resetCD()
	{
		mCDTime = 0.0f;
		disabled = false;
	}

	public bool isCDing()
	{
		return mCDTime > 0.0f;
	}

	public void draw()
	{
		onTouchMoved();

		Texture2D tex = normalTex;
		if( State.Disabled==mState )
		{
			// A missing state texture falls back to normalTex, and each state tints through
			// GUI.color, which is set back to white before the label is drawn.
			tex = disabledTex ? disabledTex : normalTex;
			GUI.color = DataMgr.halfWhiteSolid;
		}
		else if( State.Hover==mState )
		{
			tex = hoverTex ? hoverTex : normalTex;
			GUI.color = Color.green;
		}
		else if( State.Pressed==mState )
		{
			tex = pressedTex ? pressedTex : normalTex;
			GUI.color = DataMgr.darkGrayAlpha;
		}
		
		if( tex )
		{
			GUI.DrawTexture(rect, tex, ScaleMode.ScaleToFit);
		}

		GUI.color = Color.white;
		if( text.Length>0 )
		{
			mTextStyle.alignment = TextAnchor.MiddleCenter;
			mTextStyle.normal.textColor = textColor;
			mTextStyle.font = DataMgr.enFont;
	
			GUI.Label(rect, text, mTextStyle);
		}
	}
}
