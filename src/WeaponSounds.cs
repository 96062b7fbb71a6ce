/// <summary>
/// Holds fire and dry-fire audio sources and plays a passed source; playWhenNotPlaying also skips
/// it while already playing, and both ignore an unassigned source.
/// </summary>
public class WeaponSounds : UnityEngine.MonoBehaviour {

	public UnityEngine.AudioSource fire;
	public UnityEngine.AudioSource dryfire;
	
	// Use this for initialization
	void Start () {
	
	}

	public void play(ref UnityEngine.AudioSource au)
	{
		if (!au) {
			return;
		}
		au.Play();
	}

	public void playWhenNotPlaying(ref UnityEngine.AudioSource au)
	{
		if (!au) {
			return;
		}

		if (au.isPlaying) {
			return;
		}

		au.Play();
	}
}
