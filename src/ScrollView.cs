/*
 * Shows a vertical, touch-scrolled list of fixed-size items, one page at a time. mRawItems holds
 * every item, and mScrollItems holds the subset whose filter equals the active filter, or every
 * item when the filter is empty. Drawing, hit testing and scroll limits use only that subset.
 * onGUI must receive each IMGUI event so it can track drags and taps and draw on repaint. update
 * must run once per frame to tick the items and play the fling that continues after a quick swipe.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base for list entries. id is the key used by scrollItem and removeScrollItem, and filter is
/// compared exactly against the view's filter.
/// </summary>
public class ScrollItem
{
    public int id;
    public Vector2 size;
    public string filter = "";

    public virtual void draw(Rect rect, GUISkin skin)
    { }
    public virtual void update()
    { }
    /// <summary>
    /// Receives the item's slot rectangle and a point already converted to GUI coordinates, with
    /// the origin at the top left.
    /// </summary>
    public virtual bool mouseClickedIn(Rect rect, Vector3 p)
    {
        return rect.Contains(p);
    }
}
public class ScrollItemSorter : IComparer<ScrollItem>
{
    public int Compare(ScrollItem a, ScrollItem b)
    {
        return 0;
    }
}
public class ScrollView
{
    protected List<ScrollItem> mRawItems;
    protected List<ScrollItem> mScrollItems;

    public Vector2 itemSize = new Vector2(256, 64);
    public int pageSize = 9;
    /// <summary>
    /// Index in mScrollItems of the first visible item.
    /// </summary>
    protected int mShowIndex;

    //just for touch
    public int autoMoveSize = 4;

    /// <summary>
    /// Holds -1 while no finger is tracked; otherwise it holds the fingerId that started the drag.
    /// </summary>
    protected int mLastPressedFinger = -1;
    protected bool mMoveStarted;
    protected float mMoveStartedY;

    /// <summary>
    /// Fling state: once started, update moves one item per step in mAutoMoveDirection, for up to
    /// autoMoveSize steps. mAutoMoveTimer holds the press time from realtimeSinceStartup during a
    /// drag, and then accumulates frame time between fling steps.
    /// </summary>
    protected bool mAutoMoveStarted;
    protected int mAutoMoveDirection = 1;
    protected float mAutoMoveTimer;
    protected float mAutoMoveStartedY;
    protected int mAutoMoveCounter;
    /// <summary>
    /// A swipe released within this many seconds of the press starts a fling.
    /// </summary>
    protected float mAutoMoveOpenTime = 0.6f;

    protected Vector2 mPressedPos = Vector2.zero;

    protected Rect mListRect;

    protected string mFilter = "";

    public event System.Action<ScrollItem> onItemClicked;

    public ScrollView()
    {
        mRawItems = new List<ScrollItem>();
        mScrollItems = new List<ScrollItem>();
        mShowIndex = 0;

        mMoveStarted = false;
        mLastPressedFinger = -1;
    }
    /// <summary>
    /// Rebuilds the visible subset from mRawItems in insertion order; an unchanged filter returns
    /// early.
    /// </summary>
    public void setFilter(string str)
    {
        if (str == mFilter)
            return;

        mFilter = str;
        mScrollItems.Clear();
        foreach (ScrollItem item in mRawItems)
        {
            if (item.filter == str || mFilter.Length == 0)
            {
                mScrollItems.Add(item);
            }
        }
    }
    /// <summary>
    /// A new item joins the visible subset only if it passes the current filter.
    /// </summary>
    public void addScrollItem(ScrollItem item)
    {
        mRawItems.Add(item);
        if (item.filter == mFilter || mFilter.Length == 0)
        {
            mScrollItems.Add(item);
        }
    }
    /// <summary>
    /// Searches every item, including those hidden by the filter, and returns null when no id
    /// matches.
    /// </summary>
    public ScrollItem scrollItem(int id)
    {
        foreach (ScrollItem item in mRawItems)
        {
            if (item.id == id)
                return item;
        }
        return null;
    }
    /// <summary>
    /// Removes only the first item with the id. The break also matters, because changing mRawItems
    /// inside its own foreach would throw on the next iteration.
    /// </summary>
    public void removeScrollItem(int id)
    {
        foreach (ScrollItem item in mRawItems)
        {
            if (item.id == id)
            {
                if (item.filter == mFilter || mFilter.Length == 0)
                {
                    mScrollItems.Remove(item);
                }
                mRawItems.Remove(item);
                break;
            }
        }
    }
    public void clear()
    {
        mMoveStarted = false;
        mLastPressedFinger = -1;
        mRawItems.Clear();
        mScrollItems.Clear();
    }
    /// <summary>
    /// pageSize is the number of whole items that fit; for example, a list 300 high with items 64
    /// high gives 4.
    /// </summary>
    public void setListRect(Rect rect)
    {
        mListRect = rect;
        pageSize = (int)(mListRect.height / itemSize.y);
    }
    /// <summary>
    /// Mouse events only trigger the handlers, and those handlers read Input.touches themselves.
    /// Items are drawn only on Repaint.
    /// </summary>
    public void onGUI(GUISkin skin)
    {
        if (Event.current.type == EventType.MouseDown)
        {
            onScrollStart(Event.current.button);
        }
        else if (Event.current.type == EventType.MouseUp)
        {
            onScrollEnd(Event.current.button);
        }
        else if (Event.current.type == EventType.MouseDrag)
        {
            onScrolling(0);
        }

        if (Event.current.type == EventType.Repaint)
        {
            drawScrollItems(skin);
        }
    }
    /// <summary>
    /// Items update every frame, even when filtered out. A fling runs only when no drag is in
    /// progress. It moves one item each time 0.06 s of frame time has built up and stops after
    /// autoMoveSize steps. While the next step would leave the range 0 to Count-pageSize, it does
    /// nothing.
    /// </summary>
    public void update()
    {
        foreach (ScrollItem item in mRawItems)
        {
            item.update();
        }

        if (mMoveStarted)
            return;

        if (!mAutoMoveStarted)
            return;

        if (mAutoMoveCounter >= autoMoveSize)
        {
            mAutoMoveTimer = 0.0f;
            mAutoMoveCounter = 0;
            mAutoMoveStarted = false;
            return;
        }
        if (mShowIndex + mAutoMoveDirection < 0 || mShowIndex + mAutoMoveDirection > mScrollItems.Count - pageSize)
        {
            return;
        }

        if (mAutoMoveTimer >= 0.06f)
        {
            mAutoMoveTimer = 0.0f;
            mAutoMoveCounter++;
            mShowIndex += mAutoMoveDirection;
        }
        else
        {
            mAutoMoveTimer += Time.deltaTime;
        }
    }
    //private///////////////////////////////////////////////////////////////////////////
    void drawScrollItems(GUISkin skin)
    {
        Rect rt = mListRect;
        rt.width = itemSize.x;
        rt.height = itemSize.y;

        mShowIndex = Mathf.Max(0, mShowIndex);
        for (int i = mShowIndex; i < mShowIndex + pageSize; i++)
        {
            if (i >= mScrollItems.Count)
                return;

            mScrollItems[i].draw(rt, skin);
            rt.x = mListRect.x;
            rt.y += itemSize.y;
        }
    }
    /// <summary>
    /// Converts the screen point, whose origin is at the bottom left, to GUI coordinates. It then
    /// tests the same visible slots as drawScrollItems, and each item that reports a hit raises
    /// onItemClicked.
    /// </summary>
    void pressScrollItem(Vector2 p)
    {
        if (onItemClicked == null)
            return;

        p.y = Screen.height - p.y;
        Rect rt = mListRect;
        rt.width = itemSize.x;
        rt.height = itemSize.y;

        mShowIndex = Mathf.Max(0, mShowIndex);
        for (int i = mShowIndex; i < mShowIndex + pageSize; i++)
        {
            if (i >= mScrollItems.Count)
                return;

            ScrollItem item = mScrollItems[i];
            if (item.mouseClickedIn(rt, p))
            {
                onItemClicked(item);
            }
            rt.x = mListRect.x;
            rt.y += itemSize.y;
        }
    }
    /// <summary>
    /// A drag starts only for a touch that has just begun inside the list while no finger is
    /// tracked, so the first qualifying finger wins and mouse-only input starts none.
    /// </summary>
    void onScrollStart(int btn)
    {
        mPressedPos = Vector2.zero;

        if (Input.touches.Length > 0)
        {
            foreach (Touch finger in Input.touches)
            {
                if (-1 == mLastPressedFinger && finger.phase == TouchPhase.Began && mListRect.Contains(new Vector2(finger.position.x, Screen.height - finger.position.y)))
                {
                    mMoveStarted = true;
                    mLastPressedFinger = finger.fingerId;
                    mMoveStartedY = finger.position.y;
                    mAutoMoveStartedY = mMoveStartedY;
                    mAutoMoveStarted = false;
                    mAutoMoveTimer = Time.realtimeSinceStartup;
                    mAutoMoveCounter = 0;
                    mPressedPos.x = Input.mousePosition.x;
                    mPressedPos.y = Input.mousePosition.y;
                }
            }
        }
    }
    /// <summary>
    /// Each Moved event of the tracked finger shifts the list by one item once the finger has moved
    /// at least 0.5 units vertically since the last shift. Moving up, toward larger screen y,
    /// advances the index.
    /// </summary>
    void onScrolling(int btn)
    {
        if (!mMoveStarted)
            return;

        if (Input.touchCount > 0)
        {
            foreach (Touch ch in Input.touches)
            {
                if (ch.fingerId == mLastPressedFinger && ch.phase == TouchPhase.Moved)
                {
                    if (mListRect.Contains(new Vector2(ch.position.x, Screen.height - ch.position.y)))
                    {
                        if (ch.position.y - mMoveStartedY >= 0.5f)
                        {
                            mShowIndex++;
                            mMoveStartedY = ch.position.y;
                            mAutoMoveDirection = 1;
                        }
                        else if (ch.position.y - mMoveStartedY <= -0.5f)
                        {
                            mShowIndex--;
                            mMoveStartedY = ch.position.y;
                            mAutoMoveDirection = -1;
                        }

                        // The index is clamped to the range 0 to Count-pageSize. When Count is
                        // below pageSize the upper limit is negative, and drawing clamps it back
                        // to 0.
                        if (mShowIndex >= mScrollItems.Count - pageSize)
                        {
                            mShowIndex = mScrollItems.Count - pageSize;
                            return;
                        }
                        else if (mShowIndex <= 0)
                        {
                            mShowIndex = 0;
                            return;
                        }
                    }
                    else
                    {
                        // A finger leaving the list ends the drag. The drag turns into a fling if
                        // the finger moved vertically and less than mAutoMoveOpenTime has passed
                        // since the press.
                        mMoveStarted = false;
                        mLastPressedFinger = -1;
                        mMoveStartedY = 0;

                        if (ch.position.y != mAutoMoveStartedY && (Time.realtimeSinceStartup - mAutoMoveTimer) < mAutoMoveOpenTime)
                        {
                            mAutoMoveStarted = true;
                            mAutoMoveDirection = ch.position.y > mAutoMoveStartedY ? 1 : -1;
                        }
                        mAutoMoveTimer = 0.0f;
                    }
                    break;
                }
            }
        }
        else
        {
            // With no touches, a drag in progress ends here and may start a fling in the direction
            // of the mouse position.
            Vector2 p = Input.mousePosition;
            mMoveStarted = false;
            mLastPressedFinger = -1;
            mMoveStartedY = 0;

            if (p.y != mAutoMoveStartedY && (Time.realtimeSinceStartup - mAutoMoveTimer) < mAutoMoveOpenTime)
            {
                mAutoMoveStarted = true;
                mAutoMoveDirection = p.y > mAutoMoveStartedY ? 1 : -1;
            }
            mAutoMoveTimer = 0.0f;
        }
    }
    /// <summary>
    /// A release of the tracked finger inside the list counts as a tap when it is within a squared
    /// distance of 300, about 17 units, of the press point and within 0.2 s of the press. The same
    /// release can also start a fling.
    /// </summary>
    void onScrollEnd(int btn)
    {
        float curTime = Time.realtimeSinceStartup;
        float fMoveTime = curTime - mAutoMoveTimer;

        if (Input.touchCount > 0)
        {
            foreach (Touch ch in Input.touches)
            {
                if (ch.fingerId == mLastPressedFinger)
                {
                    if (mListRect.Contains(new Vector2(ch.position.x, Screen.height - ch.position.y)))
                    {
                        float sqrDis = (ch.position - mPressedPos).sqrMagnitude;
                        if (sqrDis <= 300 && fMoveTime <= 0.2f)
                            pressScrollItem(ch.position);

                        mPressedPos = Vector2.zero;
                        mMoveStarted = false;
                        mLastPressedFinger = -1;
                        mMoveStartedY = 0;

                        if (ch.position.y != mAutoMoveStartedY && fMoveTime < mAutoMoveOpenTime)
                        {
                            mAutoMoveStarted = true;
                            mAutoMoveDirection = ch.position.y > mAutoMoveStartedY ? 1 : -1;
                        }
                        mAutoMoveTimer = 0.0f;
                    }
                    break;
                }
            }
        }
    }
}
