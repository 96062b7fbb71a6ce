/// <summary>
/// Plays legacy Animation clips by name for each gameplay event, cross-fading between them. Several
/// events share clips: attack and start fire both use shot, while stop fire, respawn and jump end
/// all return to idle.
/// </summary>
public class ZombieAnimPlayer : AnimationPlayer {

	void Awake()
	{
		// Finds the neck bone by its full hierarchy path; if the path does not exist, neck is left
		// null.
		neck = transform.Find ("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Neck");
	}
	
	public void resetStates()
	{
		// Halts every playing clip rather than fading out.
		GetComponent<UnityEngine.Animation>().Stop();
	}

	public void playIdle()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("idle");
	}
	
	public override void playAttack()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("shot");
	}

	void playRun()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("run");
	}

	void playStartFire()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("shot");
	}
	
	void playStopFire()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("idle");
	}

	void playOnDeath1()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("die1");
	}

	void playOnDeath2()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("die2");
	}

	void playOnRespawn()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("idle");
	}
	
	void playHurt()
	{		
		GetComponent<UnityEngine.Animation>().CrossFade("hurt");
	}

	// Fake event
	void onHurtEnd()
	{
	}
		
	void playJumpStart()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("jump");
	}

	void playJumpEnd()
	{
		GetComponent<UnityEngine.Animation>().CrossFade("idle");
	}

	void onRespawn_AnimationPlayer()
	{
	}
}
