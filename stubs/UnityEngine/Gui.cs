// Unity stand-in: immediate-mode GUI (GUI, GUIUtility, Event, EventType): hit-tests injected mouse/key events and records every Repaint draw.
using UnityStandIn;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

	public class Event
	{
		public static Event current { get; internal set; } = new Event(EventType.Layout);

		public EventType type { get; set; }
		public int button { get; set; }
		public Vector2 delta { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		// Screen position, GUI coordinates (top-left origin).
		internal Vector2 screenPosition;

		/// <summary>
		/// Only this internal constructor exists, unlike Unity, whose Event has public
		/// constructors, so script code cannot build its own events with this stub.
		/// </summary>
		internal Event(EventType type) { this.type = type; screenPosition = InputState.MouseGui; }

		// In the space of the current group and GUI.matrix, as Unity gives it.
		public Vector2 mousePosition => GuiPass.ToLocal(screenPosition);
		public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;
		public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

		public void Use() { type = EventType.Used; }
	}

	public static class GUI
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static GUISkin skin => GuiPass.Skin;

		public static Matrix4x4 matrix
		{
			get => GuiPass.GetMatrix();
			set => GuiPass.SetMatrix(value);
		}

		public static void Label(Rect position, string text, GUIStyle style) => GuiPass.Draw("Label", position, text, style);

		public static void Box(Rect position, string text) => Box(position, text, skin.box);
		public static void Box(Rect position, string text, GUIStyle style) => GuiPass.Draw("Box", position, text, style);

		public static bool Button(Rect position, string text) => Button(position, text, skin.button);
		public static bool Button(Rect position, string text, GUIStyle style) => GuiPass.Clickable("Button", position, text, style, 0f);

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			return GuiPass.Clickable("Toggle", position, text, style, value ? 1f : 0f) ? !value : value;
		}

		public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);
		/// <summary>
		/// The scale mode is ignored, and every image is recorded as filling position, unlike
		/// Unity, which crops or fits the texture according to scaleMode.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => GuiPass.DrawImage(position, image);
		/// <summary>
		/// texCoords is ignored, and the whole image is recorded at position, unlike Unity, which
		/// draws only the given part of the texture.
		/// </summary>
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => GuiPass.DrawImage(position, image);

		public static string TextField(Rect position, string text) => TextField(position, text, -1, skin.textField);
		public static string TextField(Rect position, string text, int maxLength) => TextField(position, text, maxLength, skin.textField);
		public static string TextField(Rect position, string text, GUIStyle style) => TextField(position, text, -1, style);
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			return GuiPass.TextControl("TextField", position, text, maxLength, style, '\0', false);
		}

		public static string PasswordField(Rect position, string password, char maskChar, int maxLength)
		{
			return GuiPass.TextControl("PasswordField", position, password, maxLength, skin.textField, maskChar, false);
		}

		public static string TextArea(Rect position, string text, GUIStyle style)
		{
			return GuiPass.TextControl("TextArea", position, text, -1, style, '\0', true);
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			// The thumb style is ignored here, unlike Unity, which draws the thumb with it.
			return GuiPass.Slider(position, value, leftValue, rightValue, slider);
		}

		public static void BeginGroup(Rect position) => GuiPass.BeginGroup(position);
		public static void EndGroup() => GuiPass.EndGroup();

		public static void SetNextControlName(string name) { GuiPass.NextName = name; }
		public static string GetNameOfFocusedControl() => GuiPass.FocusedName;
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) => GuiPass.Rotate(angle, pivotPoint);
	}
}
