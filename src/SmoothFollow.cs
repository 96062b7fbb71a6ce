/*
 * Moves a camera. Each frame it runs an optional shake, then places the camera 8 units toward
 * world −z from the target at a fixed height of 18 and looks at the target. smoothFollow eases the
 * camera toward a camera transform after a delay, and moveBackward sets a target that smoothMove
 * eases toward.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		Camera.main.fieldOfView = 60.0f;
		mTarget = null;
		mTargetCamTrans = null;
		mFollowDelay = 0.0f;
		mFollowEnd = true;
		mFollowOffset = new Vector3(0, 18, -8f);
	}

	// Update is called once per frame
	void Update ()
	{
		Shaking();
		dotaFollow();
	}

	public Transform getFollowTarget()
	{
		return mTarget;
	}

	public void setFollowTarget(Transform trans)
	{
		mTarget = trans;
		mTargetCamTrans = null;
		if (!mTarget)
		{
			// Clearing the target also detaches the camera from any parent that fixFollow gave it.
			transform.parent = null;
		}
	}

	protected void dotaFollow()
	{
		if (mTarget == null) return;
		
		Vector3 dir = Vector3.forward;
		
		dir.y = 0.0f;

		Vector3 pos;
		// dir is always world forward, so the offset z of −8 places the camera toward −z. Height
		// is absolute, not relative to the target.
		pos = mTarget.position + dir.normalized * mFollowOffset.z;
		pos.y = mFollowOffset.y;
		transform.position = pos;

		transform.LookAt(mTarget.position);
	}

	protected void fixFollow()
	{
		if (!mTargetCamTrans2nd || !mTargetCamTrans) return;
		if (transform.parent == mTargetCamTrans) return;
		transform.parent = mTargetCamTrans;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}

	protected void smoothFollow()
	{
		if (mTargetCamTrans == null) return;

		Vector3 belowTargetPos = mTargetCamTrans.position;
		RaycastHit hit;
		// When the camera point is at or below the surface straight under it, it is lifted 1 above
		// ground, or moved to the camera transform's first child if the surface is not ground.
		if (Physics.Raycast(belowTargetPos + Vector3.up * 1000.0f, Vector3.down, out hit,
			3000.0f, 1) && belowTargetPos.y <= hit.point.y)
		{
			if (hit.transform.tag.StartsWith("ground"))
			{
				belowTargetPos.y = hit.point.y + 1.0f;
			}
			else
			{
				belowTargetPos = mTargetCamTrans.GetChild(0).position;
			}
		}

		// A non-ground object between the camera point and the target also sends the camera to the
		// first child.
		if (mTarget && Physics.Linecast(belowTargetPos, mTarget.position, out hit, 
			1) && hit.transform &&
			!hit.transform.tag.StartsWith("ground"))
		{
			belowTargetPos = mTargetCamTrans.GetChild(0).position;
		}

		if (transform.position != belowTargetPos && mFollowDelay <= followDelay)
		{
			mFollowEnd = false;
		}

		if (mFollowEnd) return;

		// The camera first waits followDelay seconds, then covers 10% of the remaining gap each
		// frame. Unity's approximate Vector3 equality ends the move.
		if (mFollowDelay >= followDelay)
		{
			transform.position = Vector3.Lerp(transform.position, belowTargetPos, followSpeed);
			transform.rotation = Quaternion.Lerp(transform.rotation, mTargetCamTrans.rotation, followSpeed);

			if (transform.position == belowTargetPos)
			{
				mFollowEnd = true;
				mFollowDelay = 0.0f;
				return;
			}
		}
		mFollowDelay += Time.deltaTime;
	}

	void smoothMove()
	{
		if (transform.position != mSmoothMoveTarget)
		{
			transform.position = Vector3.Lerp(transform.position, mSmoothMoveTarget, followSpeed * 2);
		}
	}

	public void shake()
	{
		originPosition = transform.position;
		originRotation = transform.rotation;
		// At 0.1 intensity minus 0.002 per frame, a shake lasts 50 frames.
		shake_intensity = .1f;
		shake_decay = 0.002f;
	}

	void Shaking()
	{
		if (shake_intensity > 0)
		{
			// The origin is read again every frame, so each jitter starts from the pose left by
			// the previous frame.
			originPosition = transform.position;
			originRotation = transform.rotation;
			transform.position = originPosition + Random.insideUnitSphere * shake_intensity;
			transform.rotation = new Quaternion(
				originRotation.x + Random.Range(-shake_intensity, shake_intensity) * .2f,
				originRotation.y + Random.Range(-shake_intensity, shake_intensity) * .2f,
				originRotation.z + Random.Range(-shake_intensity, shake_intensity) * .2f,
				originRotation.w + Random.Range(-shake_intensity, shake_intensity) * .2f);
			shake_intensity -= shake_decay;
		}
	}

	public void moveBackward()
	{
		Vector3 backward = transform.forward * -1.0f;
		backward.y = 0;
		RaycastHit hit;
		// Aims up to 3 units straight back on the horizontal plane, stopping at anything hit. The
		// ray starts 0.2 ahead of the camera.
		if (Physics.Raycast(transform.position + transform.forward * 0.2f, backward.normalized, out hit, 3.0f))
		{
			mSmoothMoveTarget = hit.point;
		}
		else
		{
			mSmoothMoveTarget = transform.position + backward.normalized * 3;
		}
	}

	public void lookAt(Vector3 pos)
	{
		transform.LookAt(pos);
	}

	///Params///
	public float followSpeed = 0.1f;
	public float followDelay = 0.2f;

	protected Transform mTarget;			//target.transform
	protected Transform mTargetCamTrans;
	protected Transform mTargetCamTrans2nd;
	protected float		mFollowDelay;		//时差
	protected bool		mFollowEnd = true;
	private Vector3 mFollowOffset = Vector3.zero;
	private float shake_decay;
	private float shake_intensity;
	private Vector3 originPosition = Vector3.zero;
	private Quaternion originRotation = Quaternion.identity;
	private Vector3 mSmoothMoveTarget = Vector3.zero;
}
