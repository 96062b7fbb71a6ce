/*
 * Shows an item panel with IMGUI: a camera renders a 3D object and its attached child into the
 * left half, and the right half holds either a two-column GridView or a wrapped detail text, with
 * up to three action buttons and four bottom toggles. setLayout should run before setItem, because
 * setItem copies the item rectangle into the camera's pixelRect. addChild needs setItem first,
 * because it parents the child under that object. onGUI runs on every GUI event while visible: it
 * routes touches to turn the object, renders the camera and slots on repaint, and fires the
 * callbacks stored by the setButton and setBottomBtn methods. clear and reset return the panel to
 * an empty state between items.
 */
using System;
using UnityEngine;

public class ItemView
{
    /// <summary>
    /// -1 means no finger is tracked; only the finger whose touch began inside the item rectangle
    /// turns the object.
    /// </summary>
    int mPressedFinger = -1; //跟踪的手指
    Camera mCamera;
    Transform mObject;
    Transform mChild;
    bool mVisible;
    bool mListVisible = true;
    bool mSlotsVisible = true;

    Rect mRect;
    Rect mItemRect;
    Rect mCloseRect;
    Rect mBtn1Rect;
    Rect mBtn2Rect;
    Rect mBtn3Rect;
    Rect mBottomRect;

    /// <summary>
    /// Five slots are stacked beside the 3D view, each with a texture and a level drawn as stars;
    /// any index outside 0 to 4 throws IndexOutOfRangeException.
    /// </summary>
    Rect[] mSlotRects = new Rect[5];
	Rect[] mSlotLevelRects = new Rect[5];
	Texture2D[] mSlotTexs = new Texture2D[5];
	int[]  mSlotLevels = new int[5];

    bool mChildRotateable;
    
	/// <summary>
	/// The four bottom toggles act as a radio group: mFlags marks the selected index, and a toggle
	/// is only drawn when both its text and its callback are set.
	/// </summary>
	Rect[] mBotBtnRects = new Rect[4];
    bool[] mFlags = new bool[4];
    string[] mBotBtnTexts = new string[4];
    Action<int>[] mBotBtnCallbacks = new Action<int>[4];

	string mBtn1Txt = string.Empty;
	string mBtn2Txt = string.Empty;
    string mBtn3Txt = string.Empty;
    string mDetailText = string.Empty;
    public Action<ItemView> onClose;
	public Action<ItemView> onButton1;
	public Action<ItemView> onButton2;
    public Action<ItemView> onButton3;
    public object userData;

    GridView mDataView = new GridView();
	GUIStyle mBotBtnStyle = new GUIStyle();
    GUIStyle mDetailStyle = new GUIStyle();
	public ItemView()
	{
        mCamera = null;
        mDataView.name = "mDataView";
        mDataView.titleHeight = 44 * Rector.yscale;
        mDataView.rowHeight = 44 * Rector.yscale;
        mDataView.autoWidth = true;
        mDataView.titleVisible = false;
        // Two untitled columns: a label and a value, which is either a string or a texture
        // depending on the addData overload.
        mDataView.addColumn(string.Empty, TextAnchor.MiddleCenter);
        mDataView.addColumn(string.Empty, TextAnchor.MiddleCenter);

        mBotBtnStyle.border = new RectOffset(6,6,6,6);
        mBotBtnStyle.margin = new RectOffset(4,4,4,4);
        mBotBtnStyle.padding = new RectOffset(4,4,4,4);
        mBotBtnStyle.normal.textColor = Color.gray;
        mBotBtnStyle.onNormal.textColor = Color.white;
        mBotBtnStyle.normal.background = Resources.Load("ui/box_btn_nor") as Texture2D;
        mBotBtnStyle.onNormal.background = Resources.Load("ui/box_btn_hov") as Texture2D;
        mBotBtnStyle.alignment = TextAnchor.MiddleCenter;
        mBotBtnStyle.font = DataMgr.sysFont;
        mBotBtnStyle.fontSize = Rector.fontSize(20);

        mDetailStyle.font = DataMgr.sysFont;
        mDetailStyle.alignment = TextAnchor.UpperLeft;
        mDetailStyle.normal.background = null;
        mDetailStyle.normal.textColor = Color.white;
        mDetailStyle.border = new RectOffset(5, 5, 5, 5);
        mDetailStyle.wordWrap = true;
		mDetailStyle.fontSize = Rector.fontSize(10);
        mDetailStyle.richText = true;
        mDetailStyle.contentOffset = new Vector2(10*Rector.xscale, 10*Rector.yscale);

		// Because every flag starts false, the first usable bottom toggle counts as selected on
		// its first draw, and its callback fires with no click.
		mFlags[0] = mFlags[1] = mFlags[2] = mFlags[3] = false;
	}

	public bool visible
	{
		get { return mVisible; }
		set { mVisible = value; 
			if(!mVisible) 
			{
				mDataView.onInvisible();//失去焦点置空
			} }
	}
	
	public bool listVisible
	{
		get { return mListVisible;}
		set { mListVisible = value; }
	}
	
	public bool slotsVisible
	{
		get { return mSlotsVisible;}
		set { mSlotsVisible = value; }
    }

    public bool childRotateable
    {
        get { return mChildRotateable; }
        set { mChildRotateable = value; }
    }

    public Transform child
    {
        get { return mChild; }
    }

    public Rect rect
    {
        get { return mRect; }
    }

    public void setLayout(Rect rect) 
	{
		mRect = rect;
		// Example: an 800x400 rect gives a 400x400 item area on the left, and further down a
		// 400x300 data view at the top right, which leaves room for the action buttons below it.
		mItemRect = Rector.rect(0, 0, rect.width * 0.5f, rect.height, mRect, GUIAlign.Left);
        mCloseRect = Rector.scaleRect(-5, 5, 48, 48, mItemRect, GUIAlign.RightTop);
        mCloseRect = Rector.bigSquareRect(mCloseRect);
        // Button 1 is anchored to the panel's bottom right corner; buttons 2 and 3 are each placed
        // relative to the one before, and the bottom toggles and slots are chained the same way.
        mBtn1Rect = Rector.scaleRect(-5, -10, 100, 64, mRect, GUIAlign.RightBottom);
		mBtn2Rect = Rector.scaleRect(-5, 0, 100, 64, mBtn1Rect, GUIAlign.Right, GUIAlign.Left);
        mBtn3Rect = Rector.scaleRect(-5, 0, 100, 64, mBtn2Rect, GUIAlign.Right, GUIAlign.Left);
        mSlotRects[0] = Rector.scaleRect(5, 5, 44, 44, mRect, GUIAlign.LeftTop);
		mSlotRects[1] = Rector.scaleRect(0, 5, 44, 44, mSlotRects[0], GUIAlign.Top, GUIAlign.Bottom);
		mSlotRects[2] = Rector.scaleRect(0, 5, 44, 44, mSlotRects[1], GUIAlign.Top, GUIAlign.Bottom);
		mSlotRects[3] = Rector.scaleRect(0, 5, 44, 44, mSlotRects[2], GUIAlign.Top, GUIAlign.Bottom);
        mSlotRects[4] = Rector.scaleRect(0, 5, 44, 44, mSlotRects[3], GUIAlign.Top, GUIAlign.Bottom);
	
		mSlotLevelRects[0] = Rector.scaleRect(   0,0, 120, 24, mSlotRects[0], GUIAlign.LeftTop, GUIAlign.LeftTop);
		mSlotLevelRects[1] = Rector.scaleRect(   0,0, 120, 24, mSlotRects[1], GUIAlign.LeftTop, GUIAlign.LeftTop);
		mSlotLevelRects[2] = Rector.scaleRect(   0,0, 120, 24, mSlotRects[2], GUIAlign.LeftTop, GUIAlign.LeftTop);
		mSlotLevelRects[3] = Rector.scaleRect(   0,0, 120, 24, mSlotRects[3], GUIAlign.LeftTop, GUIAlign.LeftTop);
        mSlotLevelRects[4] = Rector.scaleRect(0, 0, 120, 24, mSlotRects[4], GUIAlign.LeftTop, GUIAlign.LeftTop);

		mBottomRect =  Rector.rect (0, 0, mRect.width, 48*Rector.yscale, mRect, GUIAlign.Top, GUIAlign.Bottom);
		mBotBtnRects[0] = Rector.rect(0, 0, 100*Rector.xscale, mBottomRect.height, mBottomRect, GUIAlign.Right);
		mBotBtnRects[1] = Rector.rect(0, 0, mBotBtnRects[0].width, mBotBtnRects[0].height, mBotBtnRects[0], GUIAlign.Right, GUIAlign.Left);
        mBotBtnRects[2] = Rector.rect(0, 0, mBotBtnRects[0].width, mBotBtnRects[0].height, mBotBtnRects[1], GUIAlign.Right, GUIAlign.Left);
        mBotBtnRects[3] = Rector.rect(0, 0, mBotBtnRects[0].width, mBotBtnRects[0].height, mBotBtnRects[2], GUIAlign.Right, GUIAlign.Left);
        mDataView.setLayout(Rector.rect(0, 0, rect.width * 0.5f, rect.height * 0.75f, mRect, GUIAlign.RightTop));
	}

	public void setItem(Camera ca, Transform obj)
	{
		mObject = obj;
		mCamera = ca;
		// The camera is disabled so that it renders only when onGUI calls Render during a repaint,
		// and not on its own each frame.
		mCamera.enabled = false;
		// Only the object's layer is drawn. For example, layer 8 gives mask 256, so a child must
		// be moved to that layer to be seen.
		mCamera.cullingMask = 1 << mObject.gameObject.layer;
		mCamera.pixelRect = mItemRect;
	}

	public void addChild(Transform obj)
	{
		// Destroy is deferred by Unity, so the old child may still exist until the end of the
		// frame.
		if(mChild) { GameObject.Destroy(mChild.gameObject); }
		mChild = obj;
		mChild.parent = mObject;
		mChild.localPosition = Vector3.zero;
		// Every renderer under the child gets the object's layer, or the culling mask set in
		// setItem would leave it out.
		Renderer[] renderers = mChild.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].gameObject.layer = mObject.gameObject.layer;
        }
        //Report: 3d rendering element layer must be as same as parent object's

	}

	public void setButton1(string txt, Action<ItemView> handler)
	{
		mBtn1Txt = DataMgr.localString(txt);//computed in native language
		onButton1 = handler;
	}

	public void setButton2(string txt, Action<ItemView> handler)
	{
		mBtn2Txt = DataMgr.localString(txt);
		onButton2 = handler;
	}

    public void setButton3(string txt, Action<ItemView> handler)
    {
        mBtn3Txt = DataMgr.localString(txt);
        onButton3 = handler;
    }

    public void setBottomBtn(int index, string text, Action<int> handler)
    {
        mBotBtnTexts[index] = DataMgr.localString(text);
        mBotBtnCallbacks[index] = handler;
    }

    public void setSlotTexture(int index, Texture2D tex)
	{
		// This overload resets the level to 0, so a level left from an earlier item does not carry
		// over.
		mSlotLevels[index] = 0;
        mSlotTexs[index] = tex;
	}
	
	public void setSlotTexture(int index, Texture2D tex, int level)
	{
		mSlotLevels[index] = level;
		mSlotTexs[index] = tex;
	}

	public void addData(string str1, string str2)
	{
		GridView.Row row = mDataView.addRow();
		// The first row leaves column 0 blank, and its value grid takes the row's full rectangle.
		if(mDataView.rowCount == 1)
		{
			mDataView.setGrid(row, 0, string.Empty, null);
			mDataView.setGrid(row, 1, str2, null).rect = row.rect;//single grid width
		}
		else
		{
			mDataView.setGrid(row, 0, str1, null);
			mDataView.setGrid(row, 1, str2, null);
		}
	}

	public void addData(string str,Texture2D tex)
	{
		GridView.Row row = mDataView.addRow();
		mDataView.setGrid(row, 0, str, null);
		mDataView.setGrid(row, 1, tex, null);
	}

	public void setDetail(string str)
	{
		mDetailText = str;
	}

	public void clear()
	{
		// clear also drops the bottom toggles and button 3's handler, neither of which reset
		// clears.
		clearBottomButtons();
		clearButtons();
		clearList();
		reset();
    }

    public void clearBottomButtons()
    {
        for (int i = 0; i < 4; ++i)
        {
			mFlags[i] = false;
            mBotBtnTexts[i] = string.Empty;
            mBotBtnCallbacks[i] = null;
        }
    }

	public void clearButtons()
    {
		mBtn1Txt = mBtn2Txt = mBtn3Txt = string.Empty;//no button
		onButton1 = onButton2 = onButton3 = null;

    }

	public void clearList()
	{
		mDetailText = string.Empty;
        mDataView.clear();
	}

    public void reset3Ds()
    {
        // Only the 3D content and slot textures are cleared; texts, list, handlers and slot levels
        // are kept.
        mChildRotateable = false;
        if (mChild) { GameObject.Destroy(mChild.gameObject); }
        if (mObject) { mObject.rotation = Quaternion.identity; }
        for (int i = 0; i < mSlotTexs.Length; ++i)
        {
            mSlotTexs[i] = null;
        }
    }

	public void reset()
	{
        // Texts are emptied for all three buttons but handlers only for the first two. Button 3
        // stays hidden anyway, because drawList skips any button whose text is empty.
        if (mChild) { GameObject.Destroy(mChild.gameObject); }
        if (mObject) { mObject.rotation = Quaternion.identity; }
		mBtn1Txt = string.Empty;
		mBtn2Txt = string.Empty;
        mBtn3Txt = string.Empty;
        mDetailText = string.Empty;
		mListVisible = true;
		mSlotsVisible = true;
        mChildRotateable = false;

		onButton1 = null;
		onButton2 = null;
		mDataView.clear();
        for (int i = 0; i < mSlotTexs.Length; ++i)
        {
            mSlotTexs[i] = null;
        }
    }
	//details by textstyle display
	private void drawDetails()
	{
        GUI.color = DataMgr.darkGrayAlpha;
        GUI.Box(mDataView.rect, string.Empty, DataMgr.boxStyle);
        // The color goes back to white before the label, so the detail text is not tinted like the
        // box behind it.
        GUI.color = Color.white;
		GUI.Label(mDataView.rect, mDetailText, mDetailStyle);
	}

	public void onGUI() 
	{
		if(!mVisible) return;
		//process mouse drag
		if(Utility.isMouseEvent())
		{
			// Touches are handled first, so a drag can consume the event before any button later
			// in this pass reacts to it.
			updateMultiTouch();
		}
		
        GUI.color = DataMgr.darkGrayAlpha;
		// The background covers the whole panel when the list is shown, and only the item half
		// otherwise.
		GUI.Box(mListVisible ? mRect : mItemRect, string.Empty, DataMgr.boxStyle);
        GUI.color = Color.white;
		// The object renders only once a child is attached, and slots are drawn after it so they
		// appear on top of the 3D image.
		if(Event.current.type == EventType.Repaint && mCamera && mObject && mChild)
		{
			mCamera.Render();
			if(mSlotsVisible) { drawSlots(); }
		}

		if(mListVisible) 
		{
			drawList();
        }
  
        if(Utility.bigButton(mCloseRect, string.Empty, DataMgr.btnCloseStyle))
        {
            this.mVisible = false;
            if(onClose != null) { onClose(this); }
        }
        
        // Auto-spin applies only while a child exists and rotation is enabled.
        if(mChild == null || !mChildRotateable) 
        {
            return;
        }
        // The child turns one degree every third frame, on its repaint, so its spin speed depends
        // on frame rate: at 60 frames per second that is 20 degrees per second.
        if(Time.frameCount % 3 != 0 || Event.current.type != EventType.Repaint) return;
        mChild.Rotate(0, 1, 0);
	} 
	//show the UI elements
	private void drawList()
	{
        // A non-empty detail text replaces the grid in the same rectangle.
        if (string.IsNullOrEmpty(mDetailText))
        {
            mDataView.onGUI();
        }
        else
        {
            drawDetails();
        }

		// A button with empty text is not drawn; a click on a button with no handler does nothing.
		if(mBtn1Txt.Length > 0 && Utility.priceButton(mBtn1Rect, mBtn1Txt, DataMgr.smallbtnStyle) && onButton1 != null)
			onButton1(this);

		if(mBtn2Txt.Length > 0 && Utility.priceButton(mBtn2Rect, mBtn2Txt, DataMgr.smallbtnStyle) && onButton2 != null)
			onButton2(this);

		if(mBtn3Txt.Length > 0 && Utility.priceButton(mBtn3Rect, mBtn3Txt, DataMgr.smallbtnStyle) && onButton3 != null)
			onButton3(this);

		for(int i = 0; i < 4; ++i)
		{
			if(!string.IsNullOrEmpty(mBotBtnTexts[i]) && mBotBtnCallbacks[i] != null)
			{
                // Selected starts true and stays so only if no other toggle is flagged. After a
                // click on toggle 1 while toggle 0 is set, toggle 1's callback fires at once, and
                // on the next pass toggle 0 finds flag 1 set and turns off.
                bool selected = true;
                for (int k = 0; k < 4; ++k)
                {
					selected = k != i ? (selected && (!mFlags[k])) : selected;
                }
                if (selected)
                {
                    // An already selected toggle is drawn on and its result ignored, so clicking
                    // it cannot deselect it.
                    GUI.Toggle(mBotBtnRects[i], true, mBotBtnTexts[i], mBotBtnStyle);
                }
                else
                {
				    selected = GUI.Toggle(mBotBtnRects[i], selected, mBotBtnTexts[i], mBotBtnStyle);
                }

                // The callback fires only on a change from unselected to selected.
                if (mFlags[i] != selected && selected)
                {
                    mBotBtnCallbacks[i](i);
                }
				mFlags[i] = selected;
			}
		}
	}

	private void drawSlots()
	{
		for(int i = 0; i < mSlotRects.Length; ++i)
		{
			GUI.DrawTexture(mSlotRects[i], DataMgr.slotTex, ScaleMode.ScaleToFit);
		}

		for(int i = 0; i < mSlotRects.Length; ++i)
		{
			if(mSlotTexs[i] != null) GUI.DrawTexture(mSlotRects[i], mSlotTexs[i], ScaleMode.ScaleToFit);
		}

		// The shared label style is changed for the star text and then restored, so other users of
		// it are not affected.
		DataMgr.labelStyle.alignment = TextAnchor.UpperLeft;
		DataMgr.labelStyle.fontSize = Rector.fontSize(16);
		DataMgr.labelStyle.normal.textColor = Color.yellow;
		// Levels are drawn for all five slots, including those without a texture.
		for(int i = 0; i < mSlotLevels.Length; ++i)
		{
			GUI.Label(mSlotLevelRects[i], Utility.numToStars(mSlotLevels[i]), DataMgr.labelStyle);
		}
		DataMgr.resetLabelStyle();
	}

	private bool isMouseInItemRect(Vector3 p)
	{
		// Touch positions have their origin at the bottom left and GUI rects at the top left, so y
		// is flipped: with a 1080-pixel screen, touch y 1000 becomes GUI y 80.
		if(!mItemRect.Contains(new Vector2(p.x, Screen.height - p.y)))
		{
			return false;
		}
		return true;
	}

	//rotate the displayed object
	private void scrollTo(Vector2 offset)
	{
		if(!mObject) return;
		// Only the horizontal offset is used: x of 50 turns the object by -20 degrees about the
		// vertical axis through its own position.
		mObject.RotateAround(mObject.position, Vector3.up, -offset.x*0.4f);//left-right turn
	}

	/// <summary>
	/// 多点触控支持
	/// </summary>
	private void updateMultiTouch()
	{
		// With no touches at all, any tracked finger is released.
		if (Input.touchCount == 0)
		{
			mPressedFinger = -1;
			return;
		}

		foreach (Touch hitTouch in Input.touches)
		{
			switch (hitTouch.phase)
			{
				case TouchPhase.Began:
					{
						// A finger is captured only if its touch starts inside the item area and
						// no other finger is already tracked.
						if (isMouseInItemRect(hitTouch.position) && mPressedFinger == -1)
						{
							mPressedFinger = hitTouch.fingerId;
						}
						break;
					}
				case TouchPhase.Moved:
					{
						if(mPressedFinger!=-1 && hitTouch.fingerId == mPressedFinger)
						{
							scrollTo(new Vector2(hitTouch.deltaPosition.x, -hitTouch.deltaPosition.y)*Rector.dscale);
							// Using the event stops later controls in this GUI pass from handling
							// the drag.
							Event.current.Use();
						}
						break;
					}
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					{
						if (mPressedFinger != -1 && hitTouch.fingerId == mPressedFinger)
						{
							mPressedFinger = -1;
                            // A release after a vertical move larger than 5 is consumed, so it
                            // does not reach the buttons.
                            if (Mathf.Abs(hitTouch.deltaPosition.y) > 5)
							    Event.current.Use();
						}
						break;
					}
			}
		}
	}
}
