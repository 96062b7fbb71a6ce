// Unity stand-in: IMGUI styles (GUIStyle, GUIStyleState, GUIContent, GUISkin, RectOffset, TextAnchor, ScaleMode) with a fixed text metric.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal => left + right;
		public int vertical => top + bottom;

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left; this.right = right; this.top = top; this.bottom = bottom;
		}
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
		public Texture2D background { get; set; }
	}

	public class GUIContent
	{
		public string text { get; set; }

		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState onNormal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public Font font { get; set; }
		public RectOffset border { get; set; } = new RectOffset(0, 0, 0, 0);
		public RectOffset margin { get; set; } = new RectOffset(0, 0, 0, 0);
		public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		public Vector2 contentOffset { get; set; }

		// The text metric: a character is 0.55 em wide (a wide CJK character 1 em), a line 1.2 em high;
		// fontSize 0 means the default 14.
		internal float Em => fontSize > 0 ? fontSize : 14f;
		internal static float CharWidth(char c, float em) => c >= '\u2e80' ? em : em * 0.55f;

		internal string Plain(string text)
		{
			text = text ?? "";
			return richText ? Regex.Replace(text, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "") : text;
		}

		/// <summary>
		/// Unlike Unity, which measures with the glyphs of the style's font, sizes here come only
		/// from the fixed metric, so font never changes a result.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = Plain(content?.text).Split('\n');
			float w = 0f;
			foreach (string line in lines)
				w = System.Math.Max(w, LineWidth(line, Em));
			return new Vector2(w + padding.horizontal, lines.Length * Em * 1.2f + padding.vertical);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			int n = 0;
			foreach (string line in Plain(content?.text).Split('\n'))
				n += wordWrap ? WrappedLines(line, width - padding.horizontal, Em) : 1;
			return n * Em * 1.2f + padding.vertical;
		}

		static float LineWidth(string s, float em)
		{
			float w = 0f;
			foreach (char c in s) w += CharWidth(c, em);
			return w;
		}

		// Greedy wrap: a word (with its trailing spaces) or a single wide character moves to the next line
		// when it does not fit.
		static int WrappedLines(string line, float maxWidth, float em)
		{
			var words = new List<string>();
			int start = 0;
			for (int i = 0; i < line.Length; i++)
			{
				bool wide = line[i] >= '\u2e80';
				bool end = wide || i + 1 == line.Length || (line[i] == ' ' && line[i + 1] != ' ') || line[i + 1] >= '\u2e80';
				if (end) { words.Add(line.Substring(start, i + 1 - start)); start = i + 1; }
			}
			int lines = 1;
			float w = 0f;
			foreach (string word in words)
			{
				float ww = LineWidth(word, em);
				float ink = LineWidth(word.TrimEnd(' '), em);
				if (w > 0f && w + ink > maxWidth) { lines++; w = 0f; }
				w += ww;
			}
			return lines;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
		public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true };
		public GUIStyle textField { get; set; } = new GUIStyle();
		public GUIStyle[] customStyles { get; set; }

		public GUISkin()
		{
			customStyles = new GUIStyle[8];
			for (int i = 0; i < customStyles.Length; i++) customStyles[i] = new GUIStyle();
		}
	}
}
