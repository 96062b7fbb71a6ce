// Unity stand-in: Font and CharacterInfo, with fixed glyph metrics (8x14 pixels, a wide character 16) in a 16x16-cell atlas.
using System;

namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int glyphWidth { get; set; }
		public int glyphHeight { get; set; }
		public int maxY { get; set; }
		public Vector2 uvBottomLeft { get; set; }
		public Vector2 uvBottomRight { get; set; }
		public Vector2 uvTopLeft { get; set; }
		public Vector2 uvTopRight { get; set; }
	}

	public class Font : Object
	{
		public static event Action<Font> textureRebuilt;

		Material m_Material;

		public Material material => m_Material ?? (m_Material = new Material((Shader)null));

		public void RequestCharactersInTexture(string characters) { }

		public bool GetCharacterInfo(char ch, out CharacterInfo info)
		{
			float u = (ch % 16) / 16f, v = (ch / 16 % 16) / 16f, s = 1f / 16f;
			info = new CharacterInfo
			{
				glyphWidth = ch >= '\u2e80' ? 16 : 8,
				glyphHeight = 14,
				maxY = 11,
				uvBottomLeft = new Vector2(u, v),
				uvBottomRight = new Vector2(u + s, v),
				uvTopLeft = new Vector2(u, v + s),
				uvTopRight = new Vector2(u + s, v + s),
			};
			return true;
		}

		// Keeps the event referenced; the stand-in never rebuilds a font texture.
		internal static void RaiseTextureRebuilt(Font font) => textureRebuilt?.Invoke(font);
	}
}
