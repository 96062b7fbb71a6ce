/*
 * Shows aura icons keyed by id in a grid of 32-unit scaled cells that starts at the rect's
 * top-left and wraps to a new row at its right edge. addAura and removeAura only mark the layout
 * dirty, and it is recomputed at the next draw; changing rect recomputes it immediately. Each icon
 * is tinted by DataMgr.energyColor for its template.
 */
using System.Collections.Generic;
using UnityEngine;

public class AuraFrame
{
	private class Aura
	{
		public int id;

		public int tmpl;

		public Rect rect;

		public Texture2D icon;

		public Color col = Color.white;
	}

	private Rect mRect;

	private bool mNeedRecalcRects;

	private Dictionary<int, Aura> mAuras = new Dictionary<int, Aura>(5);

	private bool mVisible = true;

	public Rect rect
	{
		get
		{
			return mRect;
		}
		set
		{
			if (mRect != value)
			{
				mRect = value;
				calcRects();
			}
		}
	}

	public bool visible
	{
		get
		{
			return mVisible;
		}
		set
		{
			mVisible = value;
		}
	}

	public void onGUI()
	{
		if (mVisible)
		{
			drawAuras();
		}
	}

	private void drawAuras()
	{
		if (mNeedRecalcRects)
		{
			calcRects();
		}
		foreach (KeyValuePair<int, Aura> entry in mAuras)
		{
			if (entry.Value != null && entry.Value.icon != null)
			{
				GUI.color = entry.Value.col;
				GUI.DrawTexture(entry.Value.rect, entry.Value.icon, ScaleMode.ScaleToFit);
				GUI.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Places entries left to right and moves one to the next row when it would overrun the right
	/// edge. For example, with an 80-wide rect and 32-wide cells, entries go at x 0 and 32, and the
	/// third (ending at 96) drops to row 1 at x 0.
	/// </summary>
	private void calcRects()
	{
		int column = 0;
		int row = 0;
		Rect rt = Rector.scaleRect(0f, 0f, 32f, 32f, mRect, GUIAlign.LeftTop);
		mNeedRecalcRects = false;
		foreach (KeyValuePair<int, Aura> entry in mAuras)
		{
			if (entry.Value != null)
			{
				entry.Value.rect = rt;
				entry.Value.rect.x += rt.width * column++;
				entry.Value.rect.y += rt.height * row;
				if (entry.Value.rect.x + entry.Value.rect.width > mRect.x + mRect.width)
				{
					column = 0;
					row++;
					entry.Value.rect = rt;
					entry.Value.rect.x += rt.width * column++;
					entry.Value.rect.y += rt.height * row;
				}
			}
		}
	}

	/// <summary>
	/// Templates unknown to DataMgr.aura are ignored; an existing id is replaced.
	/// </summary>
	public void addAura(int id, int tmpl)
	{
		AuraData auraData = DataMgr.aura(tmpl);
		if (auraData != null)
		{
			Aura aura = new Aura();
			aura.id = id;
			aura.tmpl = tmpl;
			aura.col = DataMgr.energyColor(aura.tmpl);
			aura.icon = auraData.icon;
			mAuras[id] = aura;
			mNeedRecalcRects = true;
		}
	}

	public void removeAura(int id)
	{
		// The key stays with a null value, which drawing and layout skip.
		mAuras[id] = null;
		mNeedRecalcRects = true;
	}

	public void clear()
	{
		mAuras.Clear();
	}
}
