using UnityEngine;
using System;

/// <summary>
/// Horizontal strip of toggle tabs; exactly one page is flagged as selected, and indexChanged
/// reports the selection.
/// </summary>
public class IndexPage {
	public class Page {
		public string text = string.Empty;
		public int index = 0;
		public Rect rect = new Rect();
		public Rect texRect = new Rect();
		public Texture2D tex = null;
		public object data = null;
		public bool selected = false;
	}
	
	private Rect mRect = new Rect();
	
	private int mIndex = 0;
	private Page[] mPages;
	private bool mVisible = true;
	
	private GUIStyle mPageStyle = new GUIStyle();
	
	public float pageWidth = 100 * Rector.xscale;
	public float pageHeight = 48 * Rector.yscale;
	
	public Action<int> indexChanged = null; 
	
	public IndexPage(int pageCount) {
		mPages = new Page[pageCount];
		for (int i = 0; i < mPages.Length; ++i) {
			mPages[i] = new Page();
		}
		
		mPageStyle.border = new RectOffset (2, 2, 2, 2);
		mPageStyle.normal.textColor = Color.gray;
		mPageStyle.onNormal.textColor = Color.white;
		mPageStyle.normal.background = Resources.Load("ui/box_btn_nor") as Texture2D;
		mPageStyle.onNormal.background = Resources.Load("ui/box_btn_hov") as Texture2D;
		mPageStyle.alignment = TextAnchor.MiddleCenter;
		mPageStyle.font = DataMgr.sysFont;
		mPageStyle.fontSize = Rector.fontSize(20);
	}

	public int index {
		get {return mIndex;}
		set {
			// No bounds check: value must lie in [0, count).
			if(mIndex == value)
				return;

			for(int i = 0; i < mPages.Length; ++i) {
				mPages[i].selected = false;
			}
			mIndex = value;
			mPages[mIndex].selected = true;
			if(indexChanged != null) {
				indexChanged(mIndex);
			}
		}
	}
	
	public int count {
		get {return mPages.Length;}
	}
	
	public Rect rect {
		get {return mRect;}
		set {
			mRect.x = value.x;
			mRect.y = value.y;
			
			mRect.width = pageWidth * mPages.Length;
			mRect.height = pageHeight;
			
			for(int i = 0; i < mPages.Length; ++i) {
				mPages[i].rect.width = pageWidth;
				mPages[i].rect.height = pageHeight;
				// Pages are laid out right to left, so page 0 is the rightmost tab.
				mPages[i].rect.x = mRect.x + mRect.width - i * pageWidth - pageWidth;
				mPages[i].rect.y = mRect.y;
				
				mPages[i].texRect.width = pageWidth * 0.8f;
				mPages[i].texRect.height = pageHeight * 0.8f;
				mPages[i].texRect.center = mPages[i].rect.center;
			}
		}
	}
	
	public bool visible {
		get {return mVisible;}
		set {mVisible = value;}
	}
	
	public void resize(int pageCount) {
		mIndex = 0;
		// New pages start unselected, so no tab shows as selected until one is clicked or index is
		// set to a value other than 0.
		mPages = new Page[pageCount];
		for (int i = 0; i < mPages.Length; ++i) {
			mPages[i] = new Page();
		}
		
		mRect.x = 0;
		mRect.y = 0;
		mRect.width = pageWidth * mPages.Length;
		mRect.height = pageHeight;
	}
	
	public void setPage(int index, string text) {
		mPages[index].text = DataMgr.localString (text);
	}
	public void setPage(int index, Texture2D tex) {
		mPages[index].tex = tex;
	}
	public void setPage(int index, string text, Texture2D tex) {
		mPages[index].text = DataMgr.localString (text);
		mPages[index].tex = tex;
	}
	
	public void draw() {
		if(!mVisible)
			return;
		
		for(int i = 0; i < mPages.Length; ++i) {
			bool on = true;
			for(int j = 0; j < mPages.Length; ++j) {
				// on is true only when no other page is selected, so with nothing selected every
				// tab is drawn on and cannot be toggled off.
				on = (j != i)? on && !mPages[j].selected : on;
			}
			
			if(on) {
				// The selected tab ignores clicks, so it can't be deselected; it only changes when
				// another tab is clicked.
				GUI.Toggle(mPages[i].rect, true, mPages[i].text, mPageStyle);
			}
			else {
				on = GUI.Toggle(mPages[i].rect, on, mPages[i].text, mPageStyle);
			}
			
			if(mPages[i].tex) {
				GUI.DrawTexture(mPages[i].texRect, mPages[i].tex, ScaleMode.ScaleToFit);
			}
			
			// Only a transition to on changes the index. Several pages may turn on in one pass, and
			// the last one checked wins mIndex.
			if(on != mPages[i].selected && on == true) {
				mIndex = i;
				if(indexChanged != null) {
					indexChanged(i);
				}
			}
			
			mPages[i].selected = on;
		}
	}

}
