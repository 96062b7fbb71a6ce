// Unity stand-in: AudioSource, AudioClip and AudioListener; nothing is heard, but playing state and volume are kept.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Blank clips stand in for imported ones; they last a second.
		internal float mLength = 1f;

		internal AudioClip()
		{
		}
	}

	public class AudioSource : Behaviour
	{
		AudioClip mClip;
		bool mPlaying;
		float mStartTime;

		public AudioClip clip { get { return mClip; } set { mClip = value; } }

		// Playing from Play until Stop or the end of the clip (game time).
		public bool isPlaying
		{
			get { return mPlaying && mClip != null && Time.time - mStartTime < mClip.mLength; }
		}

		public void Play()
		{
			mPlaying = true;
			mStartTime = Time.time;
		}

		public void Stop()
		{
			mPlaying = false;
		}

		// One-shots are mixed on top and do not make the source playing.
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}

	public class AudioListener : Behaviour
	{
		static float sVolume = 1f;

		public static float volume { get { return sVolume; } set { sVolume = value; } }
	}
}
