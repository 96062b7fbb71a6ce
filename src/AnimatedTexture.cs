/*
 * Loops a sprite animation whose frames are loaded from Resources as name0 through name(len-1). It
 * advances one frame every 0.1 s while both playing and visible; update runs per frame and draw
 * runs during OnGUI.
 */
using UnityEngine;

public class AnimatedTexture
{
	private Texture2D[] mTextures;

	private int mIndex;

	private bool mPlaying;

	private float mTimer;

	private float mFrameRate = 0.1f;

	private bool mVisible = true;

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

	public AnimatedTexture(string name, int len)
	{
		mIndex = 0;
		mTimer = 0f;
		mTextures = new Texture2D[len];
		for (int i = 0; i < len; i++)
		{
			mTextures[i] = (Resources.Load(name + i) as Texture2D);
		}
	}

	/// <summary>
	/// The frame index is not reset, so playback resumes from the current frame.
	/// </summary>
	public void play()
	{
		if (!mPlaying)
		{
			mPlaying = true;
			mTimer = 0f;
		}
	}

	public void stop()
	{
		mPlaying = false;
	}

	public void draw(Rect rect)
	{
		if (mVisible)
		{
			GUI.DrawTexture(rect, mTextures[mIndex]);
		}
	}

	public void update()
	{
		if (mVisible && mPlaying)
		{
			mTimer += Time.deltaTime;
			if (!(mTimer < mFrameRate))
			{
				mTimer = 0f;
				// After the last frame the index wraps to 0. Resetting the timer to 0 discards any
				// time beyond the frame interval.
				mIndex = ((mIndex < mTextures.Length - 1) ? (mIndex + 1) : 0);
			}
		}
	}
}
