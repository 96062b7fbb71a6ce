using UnityEngine;

[AddComponentMenu ("TankLogic/Billboardable")]
public class Billboardable : MonoBehaviour {

	public bool horizontal = true;
	public bool scaleable = true;
	public float depth = 12.0f;
	public bool reversed;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		if (GetComponent<Renderer>() && !GetComponent<Renderer>().enabled) return;

		// Negating the camera forward makes the front face the camera. reversed skips that, and
		// horizontal keeps the sprite upright.
		Vector3 dir = Camera.main.transform.forward;

		if (horizontal) dir.y = 0.0f;

		if (!reversed) dir *= -1;
		transform.forward = dir;
		if (!scaleable)
		{
			Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
			// Scale grows with distance beyond depth and never drops below 1. Example: depth 12 at
			// distance 24 gives scale 2.
			float scaleFactor = Mathf.Max(1.0f, screenPos.z / depth);
			// Children move by the change from last frame's scale, so their offsets do not compound.
			float change = scaleFactor / transform.localScale.x;
			transform.localScale = new Vector3(scaleFactor, scaleFactor, 0);
			for (int i = 0; i < transform.childCount; ++i)
			{
				transform.GetChild(i).transform.localPosition *= change;
			}
		}
	}
}
