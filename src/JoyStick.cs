/*
 * Runs a touch joystick in IMGUI. A finger that begins inside the element is captured, the knob
 * follows it within a circle, and touchMoved gives the knob's offset from the center, with a dead
 * zone. onGUI sends MouseDown to onPressedDown to capture the finger, Repaint to draw, which first
 * updates the knob through onDraw, and MouseUp to onPressedUp to release it. Hiding the element or
 * lifting all fingers returns it to rest. setLayout must run to set the center and radius.
 */
using UnityEngine;

public class JoyStick : UIElement
{
	public Texture normalTex;
	public Texture hoverTex;
	public Texture backTex;

	/// <summary>
	/// This offset is in GUI pixels, with y positive downward, and each axis reads zero while it is
	/// within a fifth of the radius.
	/// </summary>
	public Vector2 touchMoved = Vector2.zero;

	protected Texture mFrontTex;					//code dynamic assignment

	protected Vector2 mCenter = Vector2.zero;
	protected Vector2 mFrontCenter = Vector2.zero;

	protected bool 	  mHasTouched;
	protected int	  mHasTouchedFinger;

	protected float mRadius;

	public JoyStick()
	{
		normalTex = null;
		hoverTex = null;
		backTex = null;

		mRect = new Rect(0, 0, 1, 1);
		touchMoved = Vector2.zero;
		// normalTex is still null here, and setLayout copies it again, so textures should be set
		// before setLayout or the resting knob stays blank until the next release.
		mFrontTex = normalTex;

		mCenter = Vector2.zero;
		mFrontCenter = Vector2.zero;
		mHasTouched = false;
		mRadius = 0;
		mHasTouchedFinger = -1;
	}

	public override void setLayout(Rect r)
	{
		mRect = r;

		mCenter.x = rect.x + rect.width * 0.5f;
		mCenter.y = rect.y + rect.height * 0.5f;

		mFrontTex = normalTex;
		mFrontCenter = mCenter;

		// The radius is half the shorter side: a 200x150 rect gives 75.
		mRadius = rect.width > rect.height ? rect.height : rect.width;
		mRadius *= 0.5f;
	}

	public int usedID()
	{
		return mHasTouchedFinger;
	}

	public void onGUI()
	{
		if(!visible) 
		{ 
			// Hiding the element during a drag releases the finger, so no stale offset remains.
			if(mHasTouched)
			{
				mHasTouched = false;
				mHasTouchedFinger = -1;
				mFrontTex = normalTex;
				mFrontCenter = mCenter;
				touchMoved = Vector2.zero;
			}
			return; 
		}
		
        if(UnityEngine.Event.current.type == EventType.Repaint)
		{
			draw();
		}
		else if(UnityEngine.Event.current.type == EventType.MouseDown)
		{
			onPressedDown(UnityEngine.Event.current.button);
		}
		else if(UnityEngine.Event.current.type == EventType.MouseUp)
        {
        	onPressedUp(UnityEngine.Event.current.button);
		}
    }

	public void onDraw()
	{
		if(!mHasTouched) return;
		// If every finger is gone, the stick resets even without a MouseUp.
		if(!(Input.touchCount > 0)) 
		{
			mHasTouched = false;
			mHasTouchedFinger = -1;
			mFrontTex = normalTex;
			mFrontCenter = mCenter;
			touchMoved = Vector2.zero;
			return;
		}
		Vector2 newPos = Vector2.zero;
		bool hasNewPos = false;
		foreach(Touch t in Input.touches)
		{
			// Only Moved touches of the captured finger update the knob; a stationary finger
			// leaves it where it is.
			if (t.fingerId == mHasTouchedFinger && t.phase == TouchPhase.Moved)
			{
				hasNewPos = true;
				newPos = t.position;
			}
		}
		
		if(!hasNewPos) return;

		mHasTouched = true;
		mFrontTex = hoverTex;
		mFrontCenter.x = newPos.x;
		mFrontCenter.y = Screen.height - newPos.y;
		// Knob clamp example: center (100,100), radius 50, touch at GUI (200,100) gives distance
		// 100, so the knob moves to (150,100) and touchMoved becomes (50,0).
		if((mFrontCenter - mCenter).sqrMagnitude > mRadius * mRadius)
		{
			mFrontCenter = mCenter + (mFrontCenter - mCenter).normalized * mRadius;
		}
		touchMoved.x = mFrontCenter.x - mCenter.x;
		touchMoved.y = mFrontCenter.y - mCenter.y;

		// Dead zone: with radius 50, any axis offset of magnitude 10 or less becomes 0.
		touchMoved.x = Mathf.Abs(touchMoved.x*5) <= mRadius ? 0 : touchMoved.x;
		touchMoved.y = Mathf.Abs(touchMoved.y*5) <= mRadius ? 0 : touchMoved.y;
	}

	public void onPressedDown(int btn)
	{
		bool hasTouch = false;
		Vector2 newPos = (Vector2)Vector3.zero;
				
		foreach(Touch t in Input.touches)
		{
			// Only the first touch that begins inside the element is captured, and only while no
			// finger is held.
			if(t.phase == TouchPhase.Began && !mHasTouched && !hasTouch && contains(t.position))
			{
				mHasTouchedFinger = t.fingerId;//keep track of record
				hasTouch = true;
				newPos  = t.position;
			}
		}
		
		if(hasTouch)
		{
			mHasTouched = true;
			mFrontTex = hoverTex;
			mFrontCenter.x = newPos.x;
			mFrontCenter.y = Screen.height - newPos.y;
			if((mFrontCenter - mCenter).sqrMagnitude > mRadius * mRadius)
			{
				mFrontCenter = mCenter + (mFrontCenter - mCenter).normalized * mRadius;
			}
			touchMoved.x = mFrontCenter.x - mCenter.x;
			touchMoved.y = mFrontCenter.y - mCenter.y;

			touchMoved.x = Mathf.Abs(touchMoved.x*5) <= mRadius ? 0 : touchMoved.x;
			touchMoved.y = Mathf.Abs(touchMoved.y*5) <= mRadius ? 0 : touchMoved.y;
		}
	}

	public void onPressedUp(int btn)
	{
		// The stick releases when no touches remain or when the captured finger has ended or been
		// canceled.
		bool hasUp = (Input.touchCount == 0);
		foreach(Touch t in Input.touches)
		{
			if(t.fingerId == mHasTouchedFinger)
			{
				if(t.phase == TouchPhase.Canceled||t.phase == TouchPhase.Ended)
				{
					hasUp = true;
					break;
				}
			}
		}
		
		if(!hasUp) return;
		mHasTouched = false;
		mHasTouchedFinger = -1;
		mFrontTex = normalTex;
		mFrontCenter = mCenter;
		touchMoved = Vector2.zero;
	}
	
	public void draw()
	{
		onDraw();

		if(backTex)
		{
			// Both textures are drawn at their scaled size, the base centered on the stick's
			// center and the knob on its current position.
			Rect backR = Rector.scaleRect(0,0, backTex.width, backTex.height, GUIAlign.Center);
			backR = new Rect(mCenter.x - backR.width*0.5f, mCenter.y - backR.height*0.5f, backR.width, backR.height);
			GUI.DrawTexture(backR, backTex, ScaleMode.ScaleToFit);
		}

		if(mFrontTex)
		{
			Rect frontR = Rector.scaleRect(0, 0, mFrontTex.width, mFrontTex.height, GUIAlign.Center);
			frontR = new Rect(mFrontCenter.x - frontR.width*0.5f, mFrontCenter.y - frontR.height*0.5f, frontR.width, frontR.height);
			GUI.DrawTexture(frontR, mFrontTex, ScaleMode.ScaleToFit);
		}
	}
}
