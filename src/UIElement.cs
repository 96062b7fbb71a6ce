using UnityEngine;

/// <summary>
/// Base of the HUD and menu widgets: a rect in GUI coordinates (y down) and a visibility flag.
/// setLayout/rector place rects as Rector.rect does, in pixels.
/// </summary>
public class UIElement
{
	protected Rect mRect;
	protected bool mVisible = true;

	public UIElement()
	{
	}

	public Rect rect
	{
		get { return mRect; }
	}

	/// <summary>onVisible runs before the value is stored, so it can compare with mVisible.</summary>
	public bool visible
	{
		get { return mVisible; }
		set
		{
			onVisible(value);
			mVisible = value;
		}
	}

	protected virtual void onVisible(bool v)
	{
	}

	/// <summary>Hit test of a point in screen coordinates (y up, as touches and the mouse give it).</summary>
	public bool contains(Vector2 screenPos)
	{
		float y = Screen.height - screenPos.y;
		return screenPos.x >= mRect.x && screenPos.x < mRect.x + mRect.width && y >= mRect.y && y < mRect.y + mRect.height;
	}

	public virtual void setLayout(float x, float y, float w, float h, GUIAlign a)
	{
		mRect = Rector.rect(x, y, w, h, a);
	}

	public virtual void setLayout(float x, float y, float w, float h, GUIAlign a, UIElement parent)
	{
		mRect = rector(x, y, w, h, a, parent);
	}

	public virtual void setLayout(Rect r)
	{
		mRect = r;
	}

	public virtual void setLayout(float x, float y, float w, float h, UIElement parent, GUIAlign al, GUIAlign alp)
	{
		mRect = Rector.rect(x, y, w, h, parent.rect, al, alp);
	}

	protected Rect rector(float x, float y, float w, float h, GUIAlign a)
	{
		return Rector.rect(x, y, w, h, a);
	}

	/// <summary>Placed in parent's rect; a null parent is the screen.</summary>
	protected Rect rector(float x, float y, float w, float h, GUIAlign a, UIElement parent)
	{
		return parent == null ? Rector.rect(x, y, w, h, a) : Rector.rect(x, y, w, h, parent.rect, a);
	}

	protected Rect rector(float x, float y, float w, float h, GUIAlign a, Rect parent)
	{
		return Rector.rect(x, y, w, h, parent, a);
	}

	protected Rect rector(float x, float y, float w, float h, Rect parent, GUIAlign a, GUIAlign ap)
	{
		return Rector.rect(x, y, w, h, parent, a, ap);
	}
}
