// Unity stand-in: Texture and Texture2D with a real RGBA32 pixel buffer (the game composites clan flags per pixel).
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int mWidth;
		internal int mHeight;

		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
	}

	public class Texture2D : Texture
	{
		// Row-major from the bottom-left pixel, as Unity's GetPixels32 returns them.
		internal Color32[] mPixels;
		static Texture2D sWhite;

		public Texture2D(int width, int height)
		{
			mWidth = Math.Max(width, 0);
			mHeight = Math.Max(height, 0);
			mPixels = new Color32[mWidth * mHeight];
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (sWhite == null) {
					sWhite = new Texture2D(4, 4);
					for (int i = 0; i < sWhite.mPixels.Length; i++) sWhite.mPixels[i] = new Color32(255, 255, 255, 255);
				}
				return sWhite;
			}
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])mPixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length < mPixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			Color32[] pixels = new Color32[mPixels.Length];
			Array.Copy(colors, pixels, pixels.Length);
			mPixels = pixels;
		}

		// The pixel buffer is the texture; there is no GPU copy to upload.
		public void Apply()
		{
		}
	}
}
