/*
 * Forwards its renderer becoming visible or invisible to ancestors as rendererVisible or
 * rendererInvisible messages carrying its transform, with no error when nothing receives them;
 * objects with a ParticleSystem send nothing. becomeCameraTarget hides the renderer while the
 * object is the target and shows it otherwise.
 */
using UnityEngine;

[AddComponentMenu("TankLogic/RenderEvent")]
public class RenderEvent : MonoBehaviour 
{
	
	void Start()
	{
	
	}
	
	void OnBecameVisible()
	{
		if(transform.GetComponent<ParticleSystem>()!=null) return;
		
		SendMessageUpwards("rendererVisible",transform,SendMessageOptions.DontRequireReceiver); 
	}
	
	void OnBecameInvisible()
	{
		if(transform.GetComponent<ParticleSystem>()!=null) return;
		
		SendMessageUpwards("rendererInvisible",transform,SendMessageOptions.DontRequireReceiver);
	}

	void changeEffectEmitting(bool emit)
	{
	}
	
	void becomeCameraTarget(bool target)
	{
		Debug.Log(this.name+" becomeCameraTarget ");
		GetComponent<Renderer>().enabled = !target;
	}
}
