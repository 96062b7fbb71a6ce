/*
 * Animates a tank's tracks and wheels from the speed set through setMoveSpeed. Start collects the
 * renderers of direct children whose names start with "track" in any case, and the "wheel"
 * children of those. Update then turns each wheel and scrolls each track texture in proportion to
 * speed. It does nothing while the owner is not visible or while the speed is below 0.1 in size.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("TankLogic/TankAnimPlayer")]
public class TankAnimPlayer : AnimationPlayer
{
	void Start()
	{
		for(int i=0;i<transform.childCount;++i) {
			Transform tr = transform.GetChild(i);
			// Each matching child needs a Renderer, or this line throws; its texture offset is
			// zeroed so scrolling starts from zero.
			if(tr.name.ToLower().StartsWith("track")) {
				tr.GetComponent<Renderer>().material.mainTextureOffset = Vector2.zero;
				mTrackRenderers.Add(tr.GetComponent<Renderer>());
			}
		}

		for(int i=0;i<mTrackRenderers.Count;++i) {
			Transform trans = mTrackRenderers[i].transform;
			for(int j=0;j<trans.childCount;++j) {
				Transform tr = trans.GetChild(j);
				if(tr.name.ToLower().StartsWith("wheel")) {
					mWheelTransforms.Add(tr);
				}
			}
		}
	}

	void Update()
	{
		if(ply!=null && !ply.visible) return;
		if(Mathf.Abs(mMoveSpeed) < 0.1f) return;
		// At speed 2 and a 0.02 s frame, the wheels turn 3.2 degrees and the track offsets move
		// -0.0072 in U; a negative speed reverses both.
		for(int i=0;i<mWheelTransforms.Count;++i) mWheelTransforms[i].Rotate(Vector3.left*Time.deltaTime*mMoveSpeed*80);
		for(int i=0;i<mTrackRenderers.Count;++i) mTrackRenderers[i].material.mainTextureOffset += new Vector2(Time.deltaTime*mMoveSpeed*-0.18f,0);
	}

	public override void setMoveSpeed(float spd)
	{
		mMoveSpeed = spd;
	}

	public override void setStop()
	{
		mMoveSpeed = 0;
	}

	private float mMoveSpeed;
	
	private List<Renderer> mTrackRenderers = new List<Renderer>(2);
	private List<Transform> mWheelTransforms = new List<Transform>(20);
}
