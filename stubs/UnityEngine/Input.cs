// Unity stand-in: Input (keys, axes, mouse position, touches), Touch, TouchPhase, KeyCode, Cursor, fed by input the host injects.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279,
	}

	public enum CursorLockMode { None, Locked, Confined }

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public TouchPhase phase { get; internal set; }
		// Screen pixels, bottom-left origin, as Unity gives them.
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
	}

	public static class Input
	{
		public static int touchCount => InputState.touches.Count;
		public static Touch[] touches => InputState.touches.ToArray();
		public static Touch GetTouch(int index) => InputState.touches[index];

		// Bottom-left origin.
		public static Vector3 mousePosition => new Vector3(InputState.MouseGui.x, Screen.height - InputState.MouseGui.y, 0f);

		public static bool GetKeyDown(KeyCode key) => InputState.down.Contains(key);

		public static float GetAxis(string axisName)
		{
			if (axisName == "Horizontal") return InputState.horizontal;
			if (axisName == "Vertical") return InputState.vertical;
			throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
		}
	}

	public static class Cursor
	{
		/// <summary>
		/// Setting this or lockState only stores the value, unlike Unity, which hides, confines or
		/// locks the system pointer.
		/// </summary>
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}
}

namespace UnityStandIn
{
	using UnityEngine;

	/// <summary>Input state per frame: the host's injected actions are applied at the start of the frame
	/// that follows, and each turns into the matching IMGUI event.</summary>
	internal static class InputState
	{
		internal enum Act { MouseDown, MouseUp, MouseMove, KeyDown, KeyUp, Char, TouchBegin, TouchMove, TouchEnd }

		struct Pending
		{
			public Act act;
			public float x, y;
			public int id;
			public KeyCode key;
			public char ch;
		}

		static readonly List<Pending> pending = new List<Pending>();
		internal static readonly List<Touch> touches = new List<Touch>();
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		internal static Vector2 MouseGui;
		static int buttons;
		internal static float horizontal, vertical;

		internal static void Queue(Act act, float x, float y, int id, KeyCode key = KeyCode.None, char ch = '\0')
		{
			pending.Add(new Pending { act = act, x = x, y = y, id = id, key = key, ch = ch });
		}

		internal static void BeginFrame()
		{
			touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < touches.Count; i++)
			{
				Touch t = touches[i];
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = new Vector2(0f, 0f);
				touches[i] = t;
			}
			down.Clear();

			// Apply queued actions in order, stopping at the second change of one key or finger in this frame.
			var keys = new HashSet<KeyCode>();
			var fingers = new HashSet<int>();
			int n = 0;
			for (; n < pending.Count; n++)
			{
				Pending p = pending[n];
				bool isKey = p.act == Act.KeyDown || p.act == Act.KeyUp;
				bool isTouch = p.act == Act.TouchBegin || p.act == Act.TouchMove || p.act == Act.TouchEnd;
				if (isKey && !keys.Add(p.key) || isTouch && !fingers.Add(p.id)) break;
				Apply(p);
			}
			pending.RemoveRange(0, n);

			float dt = Time.deltaTime > 0f ? Time.deltaTime : 1f / 30f;
			horizontal = Smooth(horizontal, Raw(KeyCode.RightArrow, KeyCode.D) - Raw(KeyCode.LeftArrow, KeyCode.A), dt);
			vertical = Smooth(vertical, Raw(KeyCode.UpArrow, KeyCode.W) - Raw(KeyCode.DownArrow, KeyCode.S), dt);
		}

		internal static void EndFrame() { }

		internal static void Reset()
		{
			pending.Clear();
			touches.Clear();
			held.Clear();
			down.Clear();
			MouseGui = new Vector2(0f, 0f);
			buttons = 0;
			horizontal = vertical = 0f;
		}

		static float Raw(KeyCode k1, KeyCode k2) => held.Contains(k1) || held.Contains(k2) ? 1f : 0f;

		// Unity's default axis: sensitivity 3 and gravity 3 units per second, snapping to 0 on reversal.
		static float Smooth(float value, float target, float dt)
		{
			if (target != 0f && value * target < 0f) value = 0f;
			float step = 3f * dt;
			if (value < target) return System.Math.Min(target, value + step);
			if (value > target) return System.Math.Max(target, value - step);
			return value;
		}

		static void Apply(Pending p)
		{
			var pos = new Vector2(p.x, p.y);
			switch (p.act)
			{
				case Act.MouseDown:
					buttons |= 1 << p.id;
					Mouse(EventType.MouseDown, pos, p.id);
					break;
				case Act.MouseUp:
					buttons &= ~(1 << p.id);
					Mouse(EventType.MouseUp, pos, p.id);
					break;
				case Act.MouseMove:
					Mouse(buttons != 0 ? EventType.MouseDrag : EventType.MouseMove, pos, 0);
					break;
				case Act.KeyDown:
					if (held.Add(p.key)) down.Add(p.key);
					Key(EventType.KeyDown, p.key, '\0');
					break;
				case Act.KeyUp:
					held.Remove(p.key);
					Key(EventType.KeyUp, p.key, '\0');
					break;
				case Act.Char:
					if (p.ch == '\b') Key(EventType.KeyDown, KeyCode.Backspace, '\0');
					else if (p.ch == '\n') Key(EventType.KeyDown, KeyCode.Return, '\n');
					else Key(EventType.KeyDown, CharKey(p.ch), p.ch);
					break;
				case Act.TouchBegin:
					touches.RemoveAll(t => t.fingerId == p.id);
					touches.Add(new Touch { fingerId = p.id, phase = TouchPhase.Began, position = BottomUp(pos) });
					Mouse(EventType.MouseDown, pos, 0);
					break;
				case Act.TouchMove:
				case Act.TouchEnd:
					int i = touches.FindIndex(t => t.fingerId == p.id);
					if (i < 0) break;
					Touch old = touches[i];
					Vector2 np = BottomUp(pos);
					var delta = new Vector2(np.x - old.position.x, np.y - old.position.y);
					bool moved = delta.x != 0f || delta.y != 0f;
					TouchPhase phase = p.act == Act.TouchEnd ? TouchPhase.Ended : moved ? TouchPhase.Moved : TouchPhase.Stationary;
					touches[i] = new Touch { fingerId = p.id, phase = phase, position = np, deltaPosition = delta };
					if (p.act == Act.TouchEnd) Mouse(EventType.MouseUp, pos, 0);
					else if (moved) Mouse(EventType.MouseDrag, pos, 0);
					break;
			}
		}

		static Vector2 BottomUp(Vector2 gui) => new Vector2(gui.x, Screen.height - gui.y);

		static KeyCode CharKey(char c)
		{
			if (c >= 'a' && c <= 'z') return (KeyCode)c;
			if (c >= 'A' && c <= 'Z') return (KeyCode)(c - 'A' + 'a');
			if (c >= '0' && c <= '9') return (KeyCode)c;
			return c == ' ' ? KeyCode.Space : KeyCode.None;
		}

		static void Mouse(EventType type, Vector2 pos, int button)
		{
			var e = new UnityEngine.Event(type) { button = button, delta = new Vector2(pos.x - MouseGui.x, pos.y - MouseGui.y) };
			e.screenPosition = pos;
			MouseGui = pos;
			GuiPass.Enqueue(e);
		}

		static void Key(EventType type, KeyCode key, char ch)
		{
			GuiPass.Enqueue(new UnityEngine.Event(type) { keyCode = key, character = ch });
		}
	}
}
