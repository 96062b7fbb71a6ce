/*
 * At start, plays the assigned clip by name through the object's Animation component, if a clip is
 * set.
 */
using UnityEngine;

[AddComponentMenu("Test/TestCharCtrl")]
public class TestCharCtrl : MonoBehaviour
{
	public AnimationClip anim;
	void Start()
	{
		if(anim!=null) {
			GetComponent<Animation>().Play(anim.name);
		}
	}
	
	void Update()
	{
	}
}
