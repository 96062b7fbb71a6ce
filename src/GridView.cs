/*
 * Draws a scrollable IMGUI table: a title bar of column headers, rows of cells clipped inside the
 * area below it, and an optional spinning loading overlay. Columns come first (addColumn), then
 * setLayout places the headers centred in the given rect, then addRow copies each header's rect
 * into new cells and setGrid fills them. Every row and cell y position is recomputed from the
 * row's index, rowHeight, gridPads.y and the shared scroll offset mGridsRectOffset whenever the
 * view scrolls, sorts or deletes. Clicking a header sorts the rows by that column's Data, and a
 * touch drag inside the cell area scrolls the rows.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GridView {
	/// <summary>
	/// Holds a sortable cell value. Each constructor sets one field and leaves the others at their
	/// defaults, so compare can walk the fields in a fixed order.
	/// </summary>
	public class Data {
		public int iValue = 0;
		public long lValue = 0;
		public float fValue = 0.0f;
		public string sValue = string.Empty;
		public object data = null;

		public Data(int i) {
			iValue = i;
		}
		public Data(long l) {
			lValue = l;
		}
		public Data(float f) {
			fValue = f;
		}
		public Data(string s) {
			sValue = s;
		}
		public Data (object obj)
		{
			data = obj;
		}

		/// <summary>
		/// Returns the first nonzero difference in the order int, long, float, string; data is
		/// never compared. Example: Data(3) against Data(5) returns -1 at iValue, while Data("b")
		/// against Data("a") has equal numbers and returns 1 from the string.
		/// </summary>
		public int compare(Data t) {
			if(iValue != t.iValue) {
				return iValue.CompareTo(t.iValue);
			}
			else if(lValue != t.lValue) {
				return lValue.CompareTo(t.lValue);
			}
			else if(fValue != t.fValue) {
				return fValue.CompareTo(t.fValue);
			}
			else if(sValue != t.sValue) {
				return sValue.CompareTo(t.sValue);
			}
			return 0;
		}
	}

	/// <summary>
	/// When text is empty, the grid draws style.normal.background as an image in the corner instead
	/// of a label.
	/// </summary>
	public class Corner {
		public string text = string.Empty;
		public GUIStyle style = new GUIStyle();

		public Corner() {
			style.font = DataMgr.sysFont;
			style.fontSize = Rector.fontSize(12);
		}
	}

	/// <summary>
	/// rect is relative to the grid group (mGridsRect), not the screen, because rows are drawn
	/// inside GUI.BeginGroup.
	/// </summary>
	public class Grid {
		public GridView.Row parent;
		public string text = string.Empty;
		public Data data = null;
		public GUIStyle style = new GUIStyle();
		public Texture2D texture = null;
		public Texture2D maskTex = null;
		public Rect rect = new Rect();
		/// <summary>
		/// Hit and button area: 80% of rect's height for clickable cells, Utility.bestRect for
		/// textured ones. Its centre follows rect's centre whenever rows move.
		/// </summary>
		public Rect bestRect = new Rect();
		public bool disabled = false;
		public Color col = Color.white;
		public Mode mode = Mode.normal;

		public Corner corner_lt = null;
		public Corner corner_lb = null;
		public Corner corner_rt = null;
		public Corner corner_rb = null;

		//发生点击事件的时候将会被调用
		//方法参数是自身
		public Action<Grid> onClicked = null;
		
		public Grid(Row r) {
			parent = r;
			style.alignment = TextAnchor.MiddleCenter;
			style.normal.textColor = Color.white;
			style.wordWrap = true;
			style.fontSize = (int)(20 * Rector.yscale);
		}

		/// <summary>
		/// Picks one of three looks: a clickable cell becomes a big button that calls onClicked; a
		/// masked cell draws texture and mask in 95% of rect (100x50 gives 95x47.5, same centre);
		/// otherwise texture and text.
		/// </summary>
		private void drawNormal() {
			if (onClicked != null) {
				if (Utility.bigButton (bestRect, rect, text, DataMgr.smallbtnStyle)) {
					onClicked(this);
				}
			} else {
				if (maskTex) {
					Rect nr = rect;
					nr.width *= 0.95f;
					nr.height *= 0.95f;
					nr.center = rect.center;
					if (texture) {
						GUI.DrawTexture (nr, texture, ScaleMode.ScaleToFit);
					}
					// The mask is tinted with the row colour, and GUI.color is restored so the
					// tint reaches only the mask.
					Color c = GUI.color;
					GUI.color = parent.col;
					GUI.DrawTexture (nr, maskTex, ScaleMode.ScaleToFit);
					GUI.color = c;
				} else {
					if (texture) {
						GUI.DrawTexture (rect, texture, ScaleMode.ScaleToFit);
					}
					if (text.Length > 0) {
						// The result is not used, so a plain text cell shows its text with button
						// styling but reacts to nothing.
						GUI.Button (rect, text, style);
					}
				}
			}
		}

		/// <summary>
		/// A disabled cell is drawn gray and only on Repaint, so it never sees layout or mouse
		/// events and its buttons cannot fire.
		/// </summary>
		public void draw() {
			GUI.color = col;

			if (disabled) {
				if (Event.current.type != EventType.Repaint) {
					return;
				}
				GUI.color = Color.gray;
			}

			// Button modes draw into bestRect with DataMgr.smallbtnStyle and call onClicked
			// directly; label modes draw into rect with the cell's own style.
			switch(mode) {
			case Mode.normal:
				drawNormal ();
				break;
			case Mode.miBtn:
				if(Utility.priceButton(bestRect, text, DataMgr.smallbtnStyle)) {
					onClicked(this);
				}
				break;
			case Mode.miLabel:
				Utility.priceLabel(rect, text, style);
				break;
			case Mode.moneyBtn:
				if(Utility.priceButton(bestRect, text, DataMgr.smallbtnStyle)) {
					onClicked(this);
				}
				break;
			case Mode.moneyLabel:
				Utility.priceLabel(rect, text, style);
				break;
			case Mode.imageBtn:
				if(Utility.imageBigButton(bestRect, rect, text, DataMgr.smallbtnStyle, texture)) {
				onClicked(this);
				}
				break;
			}

			// Each corner takes 30% of the cell's width and height, aligned to its corner: a
			// 200x60 cell gets a 60x18 corner box.
			if (corner_lt != null) {
				Rect r = Rector.rect(0.0f, 0.0f, rect.width * 0.3f, rect.height * 0.3f, rect, GUIAlign.LeftTop);
				if (string.IsNullOrEmpty (corner_lt.text)) {
					GUI.DrawTexture (r, corner_lt.style.normal.background, ScaleMode.ScaleToFit);
				} else {
					GUI.Label (r, corner_lt.text, corner_lt.style);
				}
			}
			if (corner_lb != null) {
				Rect r = Rector.rect(0.0f, 0.0f, rect.width * 0.3f, rect.height * 0.3f, rect, GUIAlign.LeftBottom);
				if (string.IsNullOrEmpty (corner_lb.text)) {
					GUI.DrawTexture (r, corner_lb.style.normal.background, ScaleMode.ScaleToFit);
				} else {
					GUI.Label (r, corner_lb.text, corner_lb.style);
				}
			}
			if (corner_rt != null) {
				Rect r = Rector.rect(0.0f, 0.0f, rect.width * 0.3f, rect.height * 0.3f, rect, GUIAlign.RightTop);
				if (string.IsNullOrEmpty (corner_rt.text)) {
					GUI.DrawTexture (r, corner_rt.style.normal.background, ScaleMode.ScaleToFit);
				} else {
					GUI.Label (r, corner_rt.text, corner_rt.style);
				}
			}
			if (corner_rb != null) {
				Rect r = Rector.rect(0.0f, 0.0f, rect.width * 0.3f, rect.height * 0.3f, rect, GUIAlign.RightBottom);
				if (string.IsNullOrEmpty (corner_rb.text)) {
					GUI.DrawTexture (r, corner_rb.style.normal.background, ScaleMode.ScaleToFit);
				} else {
					GUI.Label (r, corner_rb.text, corner_rb.style);
				}
			}

			// Resets the tint so the next cell or row starts from white.
			GUI.color = Color.white;

		}
	}

	/// <summary>
	/// data holds the sort column's Data, copied here by setSortIndex before sorting.
	/// </summary>
	public class Row {
		public Rect rect = new Rect();

		public Color col = DataMgr.darkGray;
		public GUIStyle style = DataMgr.boxStyle;

		public Data data = null;

		public List<GridView.Grid> grids = new List<GridView.Grid>(10);
		
		public void draw(){
			GUI.color = col;
			GUI.Box(rect, string.Empty, style);
			GUI.color = Color.white;

			for (int i = 0; i < grids.Count; ++i) {
				grids[i].draw ();
			}
		}
	}

	/// <summary>
	/// Sorts largest first by comparing rb against ra: values 1, 3, 2 become 3, 2, 1. A row with
	/// null data compares equal to any row.
	/// </summary>
	public class RowSorter : IComparer<GridView.Row>{
		public int Compare(Row ra, Row rb)
		{
			if (ra.data == null || rb.data == null) {
				return 0;
			}
			return rb.data.compare (ra.data);
		}
	}
	/// <summary>
	/// Same as RowSorter with the operands swapped, giving smallest first.
	/// </summary>
	public class RowSorterInverse : IComparer<GridView.Row>{
		public int Compare(Row ra, Row rb)
		{
			if (ra.data == null || rb.data == null) {
				return 0;
			}
			return ra.data.compare (rb.data);
		}
	}

	public class Title {
		public Rect rect = new Rect();
		public string text = string.Empty;
		public TextAnchor align = TextAnchor.MiddleCenter;
		
		/// <summary>
		/// rect keeps the width given here; setLayout later sets its x and y in screen coordinates.
		/// </summary>
		public Title(string s, float w, float h, TextAnchor a = TextAnchor.MiddleCenter){
			text = s;
			rect = new Rect(0.0f, 0.0f, w, h);
			align = a;
		}
	}
	
	/// <summary>
	/// mRect is the whole view, mTitleRect the header band, and mGridsRect the rest, which becomes
	/// the group origin for row and cell rects.
	/// </summary>
	private Rect mRect = new Rect();
	private Rect mTitleRect = new Rect();
	private Rect mGridsRect = new Rect();
	
	private Rect mTitleRBtnRect = new Rect();
	private Rect mTitleLBtnRect = new Rect();
	
	private float mLoadingAngle = 0.0f;
	private bool mInverseSort = false;
	
	private List<GridView.Row> mRows = new List<GridView.Row>(50);
	private List<GridView.Title> mColumnTitles = new List<GridView.Title>(10);
	
	private GUIStyle mTitleStyle = new GUIStyle();
	private GUIStyle mTitleLBtnStyle = new GUIStyle();
	private GUIStyle mTitleRBtnStyle = new GUIStyle();
	
	/// <summary>
	/// Accumulated scroll. Only y is used, because scrollTo zeroes x; a negative y moves rows up.
	/// </summary>
	private Vector2 mGridsRectOffset = Vector2.zero;
	
	/// <summary>
	/// mSortIndex is the column sort() reuses; mTitleSortIndex is the last header clicked for a
	/// normal sort, or -1 when the next click sorts normally.
	/// </summary>
	private int mSortIndex = -1;
	private int mTitleSortIndex = -1;
	
	public string name = string.Empty;
	
	public float rowHeight = 64 * Rector.yscale;
	public float titleHeight = 64 * Rector.yscale;

	/// <summary>
	/// x is the gap between columns; y is the gap between rows and above the first row.
	/// </summary>
	public Vector2 gridPads = Vector2.zero;
	
	public bool autoWidth = false;
	public bool titleSortEnabled = true;
	public bool titleVisible = true;
	/// <summary>
	/// When false, the title band still takes its space in setLayout but is not drawn.
	/// </summary>
	public bool titleRenderable = true;
	public bool loading = false;
	public Font gridFont = DataMgr.sysFont;
	
	public bool mouseDisabled = false;
	
	public bool titleRBtnVisible = false;
	public bool titleLBtnVisible = false;

	public event Action<int> onTitleClicked = null;

	public event Action onTitleLBtnClicked = null;
	public event Action onTitleRBtnClicked = null;
	
	public GridView() {
		mTitleStyle.alignment = TextAnchor.MiddleCenter;
		mTitleStyle.normal.textColor = Color.white;
		mTitleStyle.font = DataMgr.sysFont;
		
		mTitleLBtnStyle.normal.background = Resources.Load ("ui/filterbtn_n") as Texture2D;
		mTitleLBtnStyle.hover.background = Resources.Load ("ui/filterbtn_h") as Texture2D;
		
		mTitleRBtnStyle.normal.background = Resources.Load ("ui/editbtn_n") as Texture2D;
		mTitleRBtnStyle.hover.background = Resources.Load ("ui/editbtn_h") as Texture2D;
	}

	public Rect titleRect {
		get{ return mTitleRect;}
	}

	public Rect rect {
		get { return mRect;}
	}

	public int rowCount {
		get { return mRows.Count; }
	}

	public int columnCount {
		get { return mColumnTitles.Count; }
	}

	public Row row(int index) {
		if(index < 0 || index >= mRows.Count) {
			return null;
		}
		return mRows[index];
	}

	/// <summary>
	/// fingerId of the touch that began inside the cell area, or -1. Only this finger scrolls.
	/// </summary>
	private int mPressedFinger = -1;

	public void setSortIndex(int columnIndex) {
		setSortIndex (columnIndex, mInverseSort);
	}
	/// <summary>
	/// An index at or past the column count is ignored and changes nothing. A negative index is
	/// stored, which turns sorting off. Every row must have a cell at the chosen column.
	/// </summary>
	public void setSortIndex(int columnIndex, bool inverse) {
		if (columnIndex >= mColumnTitles.Count) {
			return;
		}

		//设置排序一列，所有的排序都会通过下面数据的大小排序产生结果
		mSortIndex = columnIndex;
		if (mSortIndex < 0) {
			return;
		}
		
		Data first = null;
		bool anyDiffers = false;
		
		//把这列所有的数据保存在row.data中，并要排序的数据类型必须是每列检查的结果保持一致的
		//或者你可以在这里将mRow的其他属性也为排序结果服务，只要修改到comparer的代码部分
		for (int i = 0; i < mRows.Count; ++i) {
			Row r = mRows [i];
			Grid g = r.grids [mSortIndex];
			r.data = g.data;
			
			// A row with null data leaves first unset, so the next row's data becomes the
			// reference; a null after that counts as equal.
			if (first == null) {
				first = r.data;
			} else {
				// anyDiffers becomes true as soon as any row differs from the first. When all
				// values are equal, sorting and relayout are skipped.
				anyDiffers = anyDiffers || (r.data != null && first.compare (r.data) != 0);
			}
		}
		
		//如果每个row的grid列数据全部相等的话，无需进行任何数据的重建和布局也不需要重设数据
		if (!anyDiffers) {
			return;
		}
		
		//排序可能会产生倒序的结果
		if (inverse) {
			// List.Sort is not stable, so rows with equal values may swap places.
			mRows.Sort (new RowSorterInverse ());
		} else {
			mRows.Sort (new RowSorter ());
		}
		// Re-sorting changes each row's list index, and positions are derived from that index, so
		// rows must be laid out again.
		refreshLayout ();
	}

	public void addColumn(string str, float width, TextAnchor a = TextAnchor.MiddleCenter) {
		str = DataMgr.localString (str);
		// Width is scaled by Rector.xscale; the height is the current titleHeight.
		mColumnTitles.Add (new Title (str, width * Rector.xscale, titleHeight, a));
	}
	public void addColumn(string str, TextAnchor a = TextAnchor.MiddleCenter) {
		str = DataMgr.localString (str);
		mTitleStyle.fontSize = Rector.fontSize(20);
		// The width is measured from the localised title at the scaled size-20 font, so the column
		// just fits its header.
		float w = mTitleStyle.CalcSize (new GUIContent(str)).x;
		mColumnTitles.Add (new Title (str, w, titleHeight, a));
	}
	public void addColumn(string str, string sample, TextAnchor a = TextAnchor.MiddleCenter) {
		str = DataMgr.localString (str);
		mTitleStyle.fontSize = Rector.fontSize(20);
		// The width comes from the sample text, so a column can be sized for its widest expected
		// content rather than its header.
		float w = mTitleStyle.CalcSize (new GUIContent(sample)).x;
		mColumnTitles.Add (new Title (str, w, titleHeight, a));
	}

	public Row addRow() {
		return addRow (new Color (0.2f, 0.2f, 0.2f, 1.0f));
	}
	/// <summary>
	/// The row's y is its index times (pad + height) plus one pad and the scroll offset: with
	/// rowHeight 64, pad 4, two rows already and no scroll, y = 2*68+4 = 140. Cells copy the header
	/// rects now, so columns and setLayout must come before this call.
	/// </summary>
	public Row addRow(Color backCol) {
		Row r = new Row ();
		r.col = backCol;
		
		r.rect = new Rect(0.0f, 0.0f, mRect.width, rowHeight);
		r.rect.x = mGridsRectOffset.x;
		r.rect.y = mRows.Count * (gridPads.y + rowHeight) + gridPads.y + mGridsRectOffset.y;
		for(int i = 0; i < mColumnTitles.Count; ++i) {
			Title t = mColumnTitles[i];
			Grid g = new GridView.Grid(r);
			g.rect = t.rect;
			// Subtracting mRect.x turns the header's screen x into a group-relative x.
			g.rect.x = t.rect.x - mRect.x + mGridsRectOffset.x;
			g.rect.y = r.rect.y;
			// Only the centre is set here; bestRect keeps zero size until setGrid gives it one.
			g.bestRect.center = g.rect.center;
			g.onClicked = null;
			r.grids.Add(g);
		}
		
		mRows.Add(r);
		
		return r;
	}

	public void deleteRow(int index) {
		if(index < 0 || index >= mRows.Count) {
			return;
		}
		deleteRow(mRows[index]);
	}

	/// <summary>
	/// The remaining rows are laid out again by index, then fixScroll clamps the view in case the
	/// list is now shorter than the visible area.
	/// </summary>
	public void deleteRow(Row r) {
		if (!mRows.Contains (r)) {
			return;
		}

		mRows.Remove (r);

		for (int i = 0; i < mRows.Count; ++i) {
			r = mRows[i];

			//行矩阵的定位，y也会对应修正
			r.rect.x += mGridsRectOffset.x;
			r.rect.y = i * (gridPads.y + rowHeight) + gridPads.y + mGridsRectOffset.y;
			
			//行内每个格子矩阵的定位修正
			for(int j = 0; j < r.grids.Count; ++j) {
				Grid g = r.grids[j];
				g.rect.x += mGridsRectOffset.x;
				g.rect.y = r.rect.y;
				
				g.bestRect.center = g.rect.center;
			}
		}

		fixScroll ();
	}
	
	public void setRowBackColor(Row r, Color col){
		r.col = col;
	}

	public Grid setGrid(Row r, int columnIndex, string text, Data data) {
		return setGrid (r, columnIndex, text, null, null, data, Mode.normal);
	}
	public Grid setGrid(Row r, int columnIndex, string text, Action<Grid> onClicked, Data data) {
		return setGrid (r, columnIndex, text, null, onClicked, data, Mode.normal);
	}
	public Grid setGrid(Row r, int columnIndex, Texture2D tex, Data data) {
		return setGrid (r, columnIndex, string.Empty, tex, null, data, Mode.normal);
	}

	public Grid setGrid(Row r, int columnIndex, string text, Data data, Mode m) {
		return setGrid (r, columnIndex, text, null, null, data, m);
	}
	public Grid setGrid(Row r, int columnIndex, string text, Action<Grid> onClicked, Data data, Mode m) {
		return setGrid (r, columnIndex, text, null, onClicked, data, m);
	}
	/// <summary>
	/// columnIndex indexes both the headers and the row's cells, so it must lie in range or the
	/// list indexer throws. Text is localised, and alignment comes from the column.
	/// </summary>
	public Grid setGrid(Row r, int columnIndex, string text, Texture2D tex, Action<Grid> onClicked, Data data, Mode m) {
		Title t = mColumnTitles[columnIndex];
		Grid g = r.grids[columnIndex];
		g.text = DataMgr.localString (text);
		g.texture = tex;

		g.style.font = gridFont;
		g.style.normal.textColor = Color.white;
		g.style.alignment = t.align;

		g.data = data;
		g.onClicked = onClicked;
		g.mode = m;
		
		if (g.texture) {
			g.bestRect = Utility.bestRect(g.rect, g.texture);
		}
		// Checked after the texture case, so a clickable textured cell uses rect at 80% height: a
		// 60-high cell gets a 48-high bestRect on the same centre.
		if (g.onClicked != null) {
			g.bestRect = g.rect;
			g.bestRect.height *= 0.8f;
			g.bestRect.center = g.rect.center;
		}
		return g;
	}

	/// <summary>
	/// Reuses the stored column; when it is -1, nothing happens.
	/// </summary>
	public void sort() {
		setSortIndex (mSortIndex);
	}
	public void sortInverse() {
		setSortIndex (mSortIndex, true);
	}
	/// <summary>
	/// A zero offset adds nothing; it only recomputes every row and cell position from the current
	/// offset.
	/// </summary>
	public void refreshLayout() {
		scrollTo (Vector2.zero);
	}
	
	/// <summary>
	/// Columns and mSortIndex are kept; rows, scroll and header toggle state are reset.
	/// </summary>
	public void clear() {
		mTitleSortIndex = -1;
		mInverseSort = false;
		mGridsRectOffset = Vector2.zero;
		mRows.Clear ();
	}

	public void onInvisible() {
		mTitleSortIndex = -1;
		mInverseSort = false;
		scrollTop ();
	}
	
	public void scrollTop() {
		mGridsRectOffset = Vector2.zero;
		scrollTo (Vector2.zero);
	}
	/// <summary>
	/// Offset = min(0, visible height - content height). With a 300-high area and 10 rows of 64+4,
	/// that gives -380; content shorter than the area gives 0, which keeps it top-aligned.
	/// </summary>
	public void scrollBottom() {
		mGridsRectOffset = Vector2.zero;
		mGridsRectOffset.y = Mathf.Min (0.0f, mGridsRect.height - mRows.Count * (rowHeight + gridPads.y));
		scrollTo (Vector2.zero);
	}


	/// <summary>
	/// Without a title, all three rects equal re. Existing rows are not moved; their cells keep the
	/// header rects copied in addRow.
	/// </summary>
	public void setLayout(Rect re) {
		mRect = re;
		mTitleRect = re;
		mGridsRect = re;

		if (titleVisible) {
			mTitleRect = new Rect (mRect.x, mRect.y, mRect.width, titleHeight);
			mGridsRect = new Rect (mRect.x, mRect.y + titleHeight, mRect.width, mRect.height - titleHeight);
			
			mTitleLBtnRect = mTitleRect;
			// The left title button is a square of the band's height at its left end; the right
			// one is the same square aligned right.
			mTitleLBtnRect.width = mTitleLBtnRect.height;
			
			mTitleRBtnRect = Rector.rect (0, 0, mTitleLBtnRect.width, mTitleLBtnRect.height, mTitleRect, GUIAlign.Right);
		}

		if (mColumnTitles.Count == 0) {
			return;
		}

		if(autoWidth) {
			// Splits the width evenly after the gaps: 600 wide, 3 columns and pad 10 give
			// (600-20)/3 ≈ 193.3 each.
			float w = (mRect.width - gridPads.x * (mColumnTitles.Count - 1)) / mColumnTitles.Count;
			for(int i = 0; i < mColumnTitles.Count; ++i) {
				mColumnTitles[i].rect.width = w;
			}
		}

		float totalWidth = 0;
		for(int i = 0; i < mColumnTitles.Count; ++i) {
			totalWidth += mColumnTitles[i].rect.width;
		}
		totalWidth += gridPads.x * (mColumnTitles.Count - 1);

		// Centres the block of columns: widths 100 and 150 with pad 10 in 400 give a total of 260,
		// so starts at 70 and 180, plus mRect.x.
		float x = (re.width - totalWidth) * 0.5f;
		for(int i = 0; i < mColumnTitles.Count; ++i) {
			Title t = mColumnTitles[i];
			t.rect.x = x;
			x += t.rect.width + gridPads.x;
			t.rect.x += mRect.x;
			t.rect.y = mRect.y;
		}
	}

	private void drawTitleBar() {
		if (!titleVisible || !titleRenderable) {
			return;
		}

		GUI.color = DataMgr.darkGrayAlpha;
		GUI.Box (mTitleRect, string.Empty, DataMgr.boxStyle);
		GUI.color = Color.white;

		for (int i = 0; i < mColumnTitles.Count; ++i) {
			Title t = mColumnTitles[i];
			mTitleStyle.alignment = t.align;
			mTitleStyle.fontSize = Rector.fontSize(20);

			// Each header is a price button; a click goes through onClickedTitle, which sorts and
			// raises onTitleClicked.
			if (Utility.priceButton (t.rect, t.text, mTitleStyle)) {
				onClickedTitle(i);
			}
		}
		if(titleLBtnVisible && GUI.Button (mTitleLBtnRect, string.Empty, mTitleLBtnStyle)) {
			onClickedTitleBtn(true);
		}
		if (titleRBtnVisible && GUI.Button (mTitleRBtnRect, string.Empty, mTitleRBtnStyle)) {
			onClickedTitleBtn(false);
		}
	}

	private void drawRows() {
		GUI.BeginGroup (mGridsRect);
		for (int i = 0; i < mRows.Count; ++i) {
			Row r = mRows [i];
			// Rows more than two row heights above the area or one below it are skipped; rows
			// partly inside are still drawn and clipped by the group.
			if (r.rect.y < rowHeight * -2) {
				continue;
			}
			if (r.rect.y > mGridsRect.height + rowHeight) {
				continue;
			}
			r.draw ();
		}
		GUI.EndGroup ();
	}

	/// <summary>
	/// Drawn only on Repaint. The angle steps 30 degrees on every tenth frame, so the spinner turns
	/// in steps.
	/// </summary>
	private void drawLoading() {
		if (!loading) {
			return;
		}
		if (Event.current.type != EventType.Repaint) {
			return;
		}
		
		GUI.color = DataMgr.darkGrayAlpha;
		GUI.Box (mRect, string.Empty, DataMgr.boxStyle);
		GUI.color = Color.white;

		Rect r = Rector.rect(0, -50, 32, 32, mGridsRect, GUIAlign.Center);
		if (Time.frameCount % 10 == 0) {
			mLoadingAngle += 30;
		}
		Utility.drawRotatedTexture (r, DataMgr.loadingTex, r.center, mLoadingAngle, ScaleMode.ScaleToFit);

	}
	
	public void onGUI() {
		if(!Utility.isUsefulUIEvent()) {
			return;
		}
		// Touch handling runs before drawing, so an event it consumes is already used when the
		// cell buttons see it.
		if(Utility.isMouseEvent()) {
			updateMultiTouch();
		}
		// When Utility reports a mouse event and mouse input is disabled, nothing is drawn for
		// that event, so no cell or header can be pressed.
		if(Utility.isMouseEvent() && mouseDisabled) {
			return;
		}

		GUI.color = DataMgr.darkGrayAlpha;
		GUI.Box (mRect, string.Empty, DataMgr.boxStyle);
		GUI.color = Color.white;

		drawTitleBar ();
		drawRows ();
		drawLoading ();
	}

	private bool isMouseInGrids(Vector3 p) {
		// Touch positions start at the bottom left and GUI rects at the top left, so y is flipped
		// by Screen.height.
		if(!mGridsRect.Contains(new Vector2(p.x, Screen.height - p.y))) {
			return false;
		}
	
		return true;
	}
	
	private bool isMouseInTitleBar(Vector3 p) {
		if(!mTitleRect.Contains(p)) {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// A positive touch delta y (finger moving up) arrives negated, so the offset drops and the
	/// rows move up with the finger.
	/// </summary>
	private void scrollTo(Vector2 offset) {
		offset.x = 0;

		mGridsRectOffset += offset;
		
		for(int i = 0; i < mRows.Count; ++i) {
			Row r = mRows[i];
			
			//行矩阵的定位，y也会对应修正
			r.rect.x += mGridsRectOffset.x;
			r.rect.y = i * (gridPads.y + rowHeight) + gridPads.y + mGridsRectOffset.y;
			
			//行内每个格子矩阵的定位修正
			for(int j = 0; j < r.grids.Count; ++j) {
				Grid g = r.grids[j];
				g.rect.x += mGridsRectOffset.x;
				g.rect.y = r.rect.y;
				
				g.bestRect.center = g.rect.center;
			}
		}
	}
	
	/// <summary>
	/// Snaps back after a drag: if the first row sits below its rest position (gridPads.y), jump to
	/// the top; else if the last row's bottom is above the area's bottom, jump to the bottom.
	/// </summary>
	private void fixScroll() {
		if (mRows.Count <= 0) {
			return;
		}
		Row r = mRows [0];
		if (r.rect.y > gridPads.y) {
			scrollTop();
			return;
		}

		r = mRows [mRows.Count-1];
		if (r.rect.y + r.rect.height < mGridsRect.height) {
			scrollBottom();
			return;
		}
	}

	private void onClickedTitleBtn(bool left) {
		if (left && onTitleLBtnClicked != null) {
			onTitleLBtnClicked ();
		} else if (!left && onTitleRBtnClicked != null) {
			onTitleRBtnClicked ();
		}
	}

	private void onClickedTitle(int index) {
		if (index < 0) {
			return;
		}
		if (titleSortEnabled) {
			// The first click on a column sorts largest first and records it; a second click sorts
			// inverse and clears the record, so a third click sorts normally again.
			mInverseSort = (index == mTitleSortIndex);
			setSortIndex(index, mInverseSort);
			mTitleSortIndex = (mInverseSort) ? -1 : index;
		}

		if (onTitleClicked != null) {
			onTitleClicked(index);
		}
	}

	/// <summary>
	/// Only the first touch that begins inside the cell area is tracked; other fingers are ignored
	/// until it ends.
	/// </summary>
	private void updateMultiTouch(){
		if (Input.touchCount == 0 || mouseDisabled) {
			mPressedFinger = -1;
			return;
		}

		for(int i = 0; i < Input.touchCount; ++i) {
			Touch t = Input.GetTouch(i);
			
			if(t.phase == TouchPhase.Began) {
				if(isMouseInGrids(t.position) && mPressedFinger == -1) {
					mPressedFinger = t.fingerId;
				}
				continue;
			}
			
			if(t.phase == TouchPhase.Moved) {
				if(mPressedFinger != -1 && t.fingerId == mPressedFinger && isMouseInGrids(t.position)) {
					// Drag movement is scaled by Rector.dscale; horizontal movement is dropped in
					// scrollTo.
					scrollTo(new Vector2(t.deltaPosition.x, -t.deltaPosition.y) * Rector.dscale);
					Event.current.Use();
				}
				continue;
			}
			
			if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
				if(mPressedFinger != -1 && t.fingerId == mPressedFinger) {
					mPressedFinger = -1;
					// Releasing the drag finger clamps the list back into range before deciding
					// whether the touch also counts as a click.
					fixScroll();

					//滚动的情况下忽略点击事件
					if(Mathf.Abs(t.deltaPosition.y) > 5) {
						Event.current.Use();
					}
				}
				continue;
			}
		}
	}

	/// <summary>
	/// normal uses drawNormal; the Btn modes call onClicked without a check, so a button mode needs
	/// a callback.
	/// </summary>
	public enum Mode { normal, miBtn, miLabel, moneyBtn, moneyLabel, imageBtn };
}
