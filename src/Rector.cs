using UnityEngine;

/// <summary>
/// Screen scaling and rect placement. Layouts are designed for a 1280x720 screen: xscale and
/// yscale turn those reference units into pixels of the current screen. Offsets are in GUI
/// coordinates (y down) and are added after placing: with one alignment a rect sits at that
/// point of the screen or parent; with two, point a of the rect is put on point ap of the parent.
/// rect() takes pixels, scaleRect() reference units.
/// </summary>
public static class Rector
{
	const float ReferenceWidth = 1280f;
	const float ReferenceHeight = 720f;

	public static float xscale
	{
		get { return Screen.width / ReferenceWidth; }
	}

	public static float yscale
	{
		get { return Screen.height / ReferenceHeight; }
	}

	/// <summary>Touch drag deltas are used as pixels, so content follows the finger.</summary>
	public static float dscale
	{
		get { return 1f; }
	}

	/// <summary>A font size given for the reference screen, scaled so text keeps fitting its boxes.</summary>
	public static int fontSize(int referenceSize)
	{
		return Mathf.Max(1, Mathf.RoundToInt(referenceSize * Mathf.Min(xscale, yscale)));
	}

	static float alignX(GUIAlign a)
	{
		switch (a)
		{
			case GUIAlign.Top:
			case GUIAlign.Bottom:
			case GUIAlign.Center:
				return 0.5f;
			case GUIAlign.Right:
			case GUIAlign.RightTop:
			case GUIAlign.RightBottom:
				return 1f;
			default:
				return 0f;
		}
	}

	static float alignY(GUIAlign a)
	{
		switch (a)
		{
			case GUIAlign.Left:
			case GUIAlign.Right:
			case GUIAlign.Center:
				return 0.5f;
			case GUIAlign.Bottom:
			case GUIAlign.LeftBottom:
			case GUIAlign.RightBottom:
				return 1f;
			default:
				return 0f;
		}
	}

	static Vector2 point(Rect r, GUIAlign a)
	{
		return new Vector2(r.x + r.width * alignX(a), r.y + r.height * alignY(a));
	}

	static Rect screen
	{
		get { return new Rect(0, 0, Screen.width, Screen.height); }
	}

	public static Rect rect(float x, float y, float w, float h, GUIAlign a)
	{
		return rect(x, y, w, h, screen, a, a);
	}

	public static Rect rect(float x, float y, float w, float h, Rect parent, GUIAlign a)
	{
		return rect(x, y, w, h, parent, a, a);
	}

	public static Rect rect(float x, float y, float w, float h, Rect parent, GUIAlign a, GUIAlign ap)
	{
		Vector2 p = point(parent, ap);
		return new Rect(p.x - w * alignX(a) + x, p.y - h * alignY(a) + y, w, h);
	}

	/// <summary>r's size placed anew; its old position is dropped.</summary>
	public static Rect rect(Rect r, Rect parent, GUIAlign a, GUIAlign ap)
	{
		return rect(0, 0, r.width, r.height, parent, a, ap);
	}

	public static Rect scaleRect(float x, float y, float w, float h, GUIAlign a)
	{
		return rect(x * xscale, y * yscale, w * xscale, h * yscale, a);
	}

	public static Rect scaleRect(float x, float y, float w, float h, Rect parent, GUIAlign a)
	{
		return rect(x * xscale, y * yscale, w * xscale, h * yscale, parent, a);
	}

	public static Rect scaleRect(float x, float y, float w, float h, Rect parent, GUIAlign a, GUIAlign ap)
	{
		return rect(x * xscale, y * yscale, w * xscale, h * yscale, parent, a, ap);
	}

	/// <summary>
	/// The rect spanning from point a of from, moved by (x1, y1), to point ap of to, moved by
	/// (x2, y2); offsets in reference units.
	/// </summary>
	public static Rect scaleRect(float x1, float y1, float x2, float y2, Rect from, Rect to, GUIAlign a, GUIAlign ap)
	{
		Vector2 p1 = point(from, a);
		Vector2 p2 = point(to, ap);
		p1.x += x1 * xscale;
		p1.y += y1 * yscale;
		p2.x += x2 * xscale;
		p2.y += y2 * yscale;
		return new Rect(Mathf.Min(p1.x, p2.x), Mathf.Min(p1.y, p2.y), Mathf.Abs(p2.x - p1.x), Mathf.Abs(p2.y - p1.y));
	}

	/// <summary>A square as big as r's longer side, kept on r's point a.</summary>
	public static Rect bigSquareRect(Rect r, GUIAlign a = GUIAlign.Center)
	{
		float s = Mathf.Max(r.width, r.height);
		return rect(0, 0, s, s, r, a);
	}

	/// <summary>A square as big as r's shorter side, on r's centre.</summary>
	public static Rect smallSquareRect(Rect r)
	{
		float s = Mathf.Min(r.width, r.height);
		return rect(0, 0, s, s, r, GUIAlign.Center);
	}
}
