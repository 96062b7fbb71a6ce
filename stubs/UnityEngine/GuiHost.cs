// Unity stand-in: the IMGUI pass machinery (GuiPass, for the frame loop) and the host API (Gui, DrawnControl) to read the screen and inject input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace UnityStandIn
{
	/// <summary>One thing the last Repaint pass drew, in screen (GUI, top-left origin) coordinates, clipped by groups.</summary>
	public sealed class DrawnControl
	{
		/// <summary>Label, Box, Button, Toggle, TextField, PasswordField, TextArea, Slider or Texture.</summary>
		public string Kind { get; internal set; }
		public Rect Rect { get; internal set; }
		/// <summary>The text shown (a password field shows its mask characters).</summary>
		public string Text { get; internal set; }
		/// <summary>Name of the texture drawn, or of the style's background.</summary>
		public string Image { get; internal set; }
		/// <summary>Toggle: 1 on, 0 off. Slider: its value.</summary>
		public float Value { get; internal set; }
		/// <summary>A text control that has keyboard focus.</summary>
		public bool Focused { get; internal set; }

		public override string ToString()
		{
			var sb = new StringBuilder(Kind);
			if (!string.IsNullOrEmpty(Text)) sb.Append(" \"").Append(Text.Replace("\n", "\\n")).Append('"');
			if (!string.IsNullOrEmpty(Image)) sb.Append(" img=").Append(Image);
			if (Kind == "Toggle" || Kind == "Slider") sb.Append(" value=").Append(Value.ToString("0.###", CultureInfo.InvariantCulture));
			if (Focused) sb.Append(" focused");
			sb.Append(string.Format(CultureInfo.InvariantCulture, " [{0:0},{1:0} {2:0}x{3:0}]", Rect.x, Rect.y, Rect.width, Rect.height));
			return sb.ToString();
		}
	}

	/// <summary>Host side of the GUI and input: what was drawn, and input to inject. Coordinates are GUI
	/// coordinates (top-left origin, pixels). Injected input takes effect in the next frame the engine steps.</summary>
	public static class Gui
	{
		static readonly string[] Clickables = { "Button", "Toggle", "TextField", "PasswordField", "TextArea", "Slider" };

		/// <summary>What the last Repaint pass drew, in drawing order (later is on top).</summary>
		public static IReadOnlyList<DrawnControl> Drawn => GuiPass.LastDrawn;

		/// <summary>The last-drawn control with this text (a clickable one first), or null.</summary>
		public static DrawnControl Find(string text)
		{
			var all = GuiPass.LastDrawn;
			for (int i = all.Count - 1; i >= 0; i--)
				if (all[i].Text == text && Array.IndexOf(Clickables, all[i].Kind) >= 0) return all[i];
			for (int i = all.Count - 1; i >= 0; i--)
				if (all[i].Text == text) return all[i];
			return null;
		}

		/// <summary>Clicks the centre of Find(text); false if nothing with that text was drawn.</summary>
		public static bool Click(string text)
		{
			DrawnControl c = Find(text);
			if (c == null) return false;
			ClickAt(c.Rect.x + c.Rect.width / 2f, c.Rect.y + c.Rect.height / 2f);
			return true;
		}

		public static void ClickAt(float x, float y) { MouseDown(x, y); MouseUp(x, y); }
		public static void MouseDown(float x, float y, int button = 0) => InputState.Queue(InputState.Act.MouseDown, x, y, button);
		public static void MouseUp(float x, float y, int button = 0) => InputState.Queue(InputState.Act.MouseUp, x, y, button);
		/// <summary>Moves the mouse: a MouseDrag event while a button is down, else MouseMove.</summary>
		public static void MouseDrag(float x, float y) => InputState.Queue(InputState.Act.MouseMove, x, y, 0);

		/// <summary>Types characters into the focused text control ('\b' is Backspace, '\n' Return).</summary>
		public static void Type(string text)
		{
			foreach (char c in text) InputState.Queue(InputState.Act.Char, 0, 0, 0, KeyCode.None, c);
		}

		public static void KeyDown(KeyCode key) => InputState.Queue(InputState.Act.KeyDown, 0, 0, 0, key);
		public static void KeyUp(KeyCode key) => InputState.Queue(InputState.Act.KeyUp, 0, 0, 0, key);
		/// <summary>Key down in the next frame, up in the one after.</summary>
		public static void PressKey(KeyCode key) { KeyDown(key); KeyUp(key); }

		/// <summary>Touches; one change per finger per frame (later ones wait for the next frame). Each also
		/// sends the matching mouse event to the GUI, as a touch screen does.</summary>
		public static void TouchBegin(int finger, float x, float y) => InputState.Queue(InputState.Act.TouchBegin, x, y, finger);
		public static void TouchMove(int finger, float x, float y) => InputState.Queue(InputState.Act.TouchMove, x, y, finger);
		public static void TouchEnd(int finger, float x, float y) => InputState.Queue(InputState.Act.TouchEnd, x, y, finger);

		/// <summary>Screen size in pixels; Engine.Reset() restores the default 1280x720.</summary>
		public static void SetScreen(int width, int height) { Screen.SetSize(width, height); }

		/// <summary>One line per drawn control: kind, text, image, value, rect.</summary>
		public static string Describe()
		{
			var sb = new StringBuilder();
			foreach (DrawnControl c in GuiPass.LastDrawn) sb.Append(c).Append('\n');
			return sb.ToString();
		}
	}

	/// <summary>The IMGUI passes of a frame, and the state the GUI controls share.</summary>
	internal static class GuiPass
	{
		internal static GUISkin Skin = new GUISkin();
		internal static IReadOnlyList<DrawnControl> LastDrawn = new List<DrawnControl>();
		static List<DrawnControl> drawing;
		static readonly List<UnityEngine.Event> queue = new List<UnityEngine.Event>();

		// GUI.matrix as a 2D affine map: screen = [a b; c d] * p + (tx, ty).
		static float a = 1f, b, c, d = 1f, tx, ty;
		// Group offset and clip (in GUI space, before the matrix).
		static float ox, oy;
		static Rect clip = NoClip;
		static readonly Stack<(float, float, Rect)> groups = new Stack<(float, float, Rect)>();
		static Rect NoClip => new Rect(-1e6f, -1e6f, 2e6f, 2e6f);

		// The control the mouse went down on (kind + GUI-space rect), and keyboard focus.
		static string hotKind;
		static Rect hotRect;
		static Rect focusRect;
		static bool hasFocus, focusClaimed;
		static EventType passType;
		static string focusName = "";
		static int cursor;
		internal static string NextName;

		internal static string FocusedName => hasFocus ? focusName : "";

		internal static void Enqueue(UnityEngine.Event e) => queue.Add(e);

		/// <summary>Layout, then Layout + each input event queued since the last frame, then Layout + Repaint.</summary>
		internal static IEnumerable<UnityEngine.Event> FrameEvents()
		{
			var list = new List<UnityEngine.Event> { new UnityEngine.Event(EventType.Layout) };
			foreach (UnityEngine.Event e in queue)
			{
				list.Add(new UnityEngine.Event(EventType.Layout));
				list.Add(e);
			}
			queue.Clear();
			list.Add(new UnityEngine.Event(EventType.Layout));
			list.Add(new UnityEngine.Event(EventType.Repaint));
			return list;
		}

		internal static void Begin(UnityEngine.Event e)
		{
			UnityEngine.Event.current = e;
			passType = e.type;
			GUI.color = new Color(1f, 1f, 1f, 1f);
			GUI.backgroundColor = new Color(1f, 1f, 1f, 1f);
			a = d = 1f; b = c = tx = ty = 0f;
			ox = oy = 0f;
			clip = NoClip;
			groups.Clear();
			NextName = null;
			focusClaimed = false;
			drawing = e.type == EventType.Repaint ? new List<DrawnControl>() : null;
		}

		internal static void End(UnityEngine.Event e)
		{
			if (drawing != null) LastDrawn = drawing;
			drawing = null;
			// A mouse-down that no text control took drops keyboard focus; a mouse-up ends any press.
			if (passType == EventType.MouseDown && !focusClaimed) hasFocus = false;
			if (passType == EventType.MouseUp) hotKind = null;
			UnityEngine.Event.current = new UnityEngine.Event(EventType.Layout);
		}

		internal static void Reset()
		{
			queue.Clear();
			LastDrawn = new List<DrawnControl>();
			drawing = null;
			hotKind = null;
			hasFocus = false;
			focusName = "";
			NextName = null;
			Skin = new GUISkin();
			Screen.SetSize(1280, 720);
			Screen.sleepTimeout = -2;
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			UnityEngine.Event.current = new UnityEngine.Event(EventType.Layout);
		}

		// ---- coordinates

		internal static Matrix4x4 GetMatrix()
		{
			var m = new Matrix4x4();
			m.m00 = a; m.m01 = b; m.m03 = tx;
			m.m10 = c; m.m11 = d; m.m13 = ty;
			m.m22 = 1f; m.m33 = 1f;
			return m;
		}

		internal static void SetMatrix(Matrix4x4 m)
		{
			a = m.m00; b = m.m01; tx = m.m03;
			c = m.m10; d = m.m11; ty = m.m13;
		}

		// Unity's RotateAroundPivot: matrix = T(p) R(angle) T(-p) * matrix, p the pivot un-clipped by the group.
		internal static void Rotate(float angle, Vector2 pivot)
		{
			double r = angle * Math.PI / 180.0;
			float cs = (float)Math.Cos(r), sn = (float)Math.Sin(r);
			float px = pivot.x + ox, py = pivot.y + oy;
			float na = cs * a - sn * c, nb = cs * b - sn * d, nc = sn * a + cs * c, nd = sn * b + cs * d;
			float ntx = cs * (tx - px) - sn * (ty - py) + px, nty = sn * (tx - px) + cs * (ty - py) + py;
			a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
		}

		// Screen point -> the current group's space.
		internal static Vector2 ToLocal(Vector2 s)
		{
			float det = a * d - b * c;
			if (det == 0f) det = 1f;
			float x = s.x - tx, y = s.y - ty;
			return new Vector2((d * x - b * y) / det - ox, (a * y - c * x) / det - oy);
		}

		static Rect ToGuiSpace(Rect r) => new Rect(r.x + ox, r.y + oy, r.width, r.height);

		static bool Intersect(Rect p, Rect q, out Rect o)
		{
			float x0 = Math.Max(p.x, q.x), y0 = Math.Max(p.y, q.y);
			float x1 = Math.Min(p.x + p.width, q.x + q.width), y1 = Math.Min(p.y + p.height, q.y + q.height);
			o = new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
			return x1 > x0 && y1 > y0;
		}

		// The visible part of a local rect, as the bounding box on screen.
		static bool ToScreen(Rect r, out Rect s)
		{
			s = default;
			if (!Intersect(ToGuiSpace(r), clip, out Rect g)) return false;
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			for (int i = 0; i < 4; i++)
			{
				float x = (i & 1) == 0 ? g.x : g.x + g.width, y = (i & 2) == 0 ? g.y : g.y + g.height;
				float sx = a * x + b * y + tx, sy = c * x + d * y + ty;
				minX = Math.Min(minX, sx); maxX = Math.Max(maxX, sx);
				minY = Math.Min(minY, sy); maxY = Math.Max(maxY, sy);
			}
			s = new Rect(minX, minY, maxX - minX, maxY - minY);
			return true;
		}

		static bool Hit(Rect r)
		{
			Vector2 p = UnityEngine.Event.current.mousePosition;
			float gx = p.x + ox, gy = p.y + oy;
			return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height
				&& gx >= clip.x && gx < clip.x + clip.width && gy >= clip.y && gy < clip.y + clip.height;
		}

		static bool Same(Rect p, Rect q) => p.x == q.x && p.y == q.y && p.width == q.width && p.height == q.height;

		internal static void BeginGroup(Rect r)
		{
			groups.Push((ox, oy, clip));
			Rect g = ToGuiSpace(r);
			Intersect(g, clip, out clip);
			ox = g.x; oy = g.y;
		}

		internal static void EndGroup()
		{
			if (groups.Count == 0) return;
			(ox, oy, clip) = groups.Pop();
		}

		// ---- drawing and controls

		static void Record(string kind, Rect r, string text, string image, float value = 0f, bool focused = false)
		{
			if (drawing == null || GUI.color.a <= 0.01f || !ToScreen(r, out Rect s)) return;
			drawing.Add(new DrawnControl { Kind = kind, Rect = s, Text = text ?? "", Image = image, Value = value, Focused = focused });
		}

		static string BackgroundName(GUIStyle style)
		{
			Texture2D t = style?.normal?.background;
			return t == null ? null : t.name;
		}

		internal static void Draw(string kind, Rect r, string text, GUIStyle style)
		{
			if (UnityEngine.Event.current.type == EventType.Repaint) Record(kind, r, text, BackgroundName(style));
		}

		internal static void DrawImage(Rect r, Texture image)
		{
			if (UnityEngine.Event.current.type == EventType.Repaint && image != null) Record("Texture", r, "", image.name);
		}

		// Button and Toggle: true on the MouseUp inside the rect whose MouseDown was on this control.
		internal static bool Clickable(string kind, Rect r, string text, GUIStyle style, float value)
		{
			UnityEngine.Event e = UnityEngine.Event.current;
			NextName = null;
			switch (e.type)
			{
				case EventType.MouseDown:
					if (Hit(r)) { hotKind = kind; hotRect = ToGuiSpace(r); e.Use(); }
					break;
				case EventType.MouseUp:
					if (hotKind == kind && Same(hotRect, ToGuiSpace(r)))
					{
						hotKind = null;
						bool inside = Hit(r);
						e.Use();
						return inside;
					}
					break;
				case EventType.Repaint:
					Record(kind, r, text, BackgroundName(style), value);
					break;
			}
			return false;
		}

		internal static float Slider(Rect r, float value, float left, float right, GUIStyle style)
		{
			UnityEngine.Event e = UnityEngine.Event.current;
			NextName = null;
			bool hot = hotKind == "Slider" && Same(hotRect, ToGuiSpace(r));
			switch (e.type)
			{
				case EventType.MouseDown:
					if (!Hit(r)) break;
					hotKind = "Slider"; hotRect = ToGuiSpace(r);
					e.Use();
					return ValueAt(r, left, right);
				case EventType.MouseDrag:
					if (!hot) break;
					e.Use();
					return ValueAt(r, left, right);
				case EventType.MouseUp:
					if (hot) { hotKind = null; e.Use(); }
					break;
				case EventType.Repaint:
					Record("Slider", r, "", BackgroundName(style), value);
					break;
			}
			return value;
		}

		static float ValueAt(Rect r, float left, float right)
		{
			float t = r.width > 0f ? (UnityEngine.Event.current.mousePosition.x - r.x) / r.width : 0f;
			t = Math.Max(0f, Math.Min(1f, t));
			return left + t * (right - left);
		}

		// TextField / PasswordField / TextArea: a MouseDown inside takes keyboard focus; KeyDown events edit
		// the focused one at its cursor.
		internal static string TextControl(string kind, Rect r, string text, int maxLength, GUIStyle style, char mask, bool multiline)
		{
			UnityEngine.Event e = UnityEngine.Event.current;
			text = text ?? "";
			string name = NextName ?? "";
			NextName = null;
			Rect g = ToGuiSpace(r);
			bool focused = hasFocus && Same(focusRect, g);
			if (focused) focusName = name;
			switch (e.type)
			{
				case EventType.MouseDown:
					if (!Hit(r)) break;
					hasFocus = focusClaimed = true;
					focusRect = g;
					focusName = name;
					cursor = text.Length;
					e.Use();
					break;
				case EventType.KeyDown:
					if (focused && Edit(e, ref text, maxLength, multiline)) e.Use();
					break;
				case EventType.Repaint:
					Record(kind, r, mask != '\0' ? new string(mask, text.Length) : text, BackgroundName(style), 0f, focused);
					break;
			}
			return text;
		}

		static bool Edit(UnityEngine.Event e, ref string text, int maxLength, bool multiline)
		{
			cursor = Math.Max(0, Math.Min(cursor, text.Length));
			switch (e.keyCode)
			{
				case KeyCode.Backspace:
					if (cursor > 0) { text = text.Remove(cursor - 1, 1); cursor--; }
					return true;
				case KeyCode.Delete:
					if (cursor < text.Length) text = text.Remove(cursor, 1);
					return true;
				case KeyCode.LeftArrow: cursor = Math.Max(0, cursor - 1); return true;
				case KeyCode.RightArrow: cursor = Math.Min(text.Length, cursor + 1); return true;
				case KeyCode.Home: cursor = 0; return true;
				case KeyCode.End: cursor = text.Length; return true;
			}
			char ch = e.character;
			if (ch == '\0' || ch == '\t' || (ch == '\n' && !multiline) || (ch < ' ' && ch != '\n')) return false;
			if (maxLength < 0 || text.Length < maxLength)
			{
				text = text.Insert(cursor, ch.ToString());
				cursor++;
			}
			return true;
		}
	}
}
