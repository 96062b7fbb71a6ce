/*
 * Fades every skinned-mesh material's alpha from 1 toward 0.5 at 0.5 per second, then snaps back
 * to 1, blinking about once a second.
 */
using UnityEngine;

public class InvinciAnimation : MonoBehaviour {
	private float mAlpha=1;
	// Use this for initialization
	void Start () {
		mAlpha = 1;
	}
	
	// Update is called once per frame
	void Update () {
		if (!enabled)return;
		Material[] mats=GetComponent<SkinnedMeshRenderer>().materials;
		mAlpha -= Time.deltaTime*0.5f;
		if (mAlpha < 0.5f) mAlpha = 1.0f; 
		foreach (Material mat in mats)
		{
			Color col = mat.color; col.a = mAlpha;
			mat.color = col;
		}
	}
}
