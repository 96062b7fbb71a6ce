/*
 * Updates a player's wall-contact counts for one sensor, chosen by index. Triggers from layers 8
 * and 9 add to or subtract from ply.collisions at that index and set or clear that slot in the
 * collider's flag array. Contacts with an object named ground are ignored, as are contacts while
 * this sensor is disabled.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
	public Player ply;
	public int index;
		
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	void OnTriggerEnter(Collider col)
	{
		if (col.transform.name == "ground" || !enabled) return;
		if (col.transform.gameObject.layer != 8 && col.transform.gameObject.layer != 9)
			return;
		++ply.collisions[index];
		int[] v;
		if (!ply.colliders.TryGetValue(col, out v))
		{
			ply.colliders[col] = v = new int[(int)WallCollision.Max];
		}
		v[index] = 1;
	}

	void OnTriggerExit(Collider col)
	{
		if (col.transform.name == "ground" || !enabled) return;
		if (col.transform.gameObject.layer != 8 && col.transform.gameObject.layer != 9)
			return;
		--ply.collisions[index];
		int[] v;
		if (ply.colliders.TryGetValue(col, out v))
		{
			v[index] = 0;
		}
	}
}
