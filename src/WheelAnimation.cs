/// <summary>
/// Scrolls a wheel texture like a tread, using the same camera-distance and renderer checks and
/// wrap-at-one rule as the per-frame texture scroll. The private helpers only change the horizontal
/// scroll rate or clear the drawn offset.
/// </summary>
[UnityEngine.AddComponentMenu("TankLogic/WheelAnimation")]
public class WheelAnimation : UnityEngine.MonoBehaviour 
{
	public int materialIndex = 0;
	public UnityEngine.Vector2 uvAnimationRate;
	public string textureName = "_MainTex";
	public float speed = -0.5f;
	UnityEngine.Vector2 uvOffset = UnityEngine.Vector2.zero;
	public float distance = 50f;

	void LateUpdate()
	{

		UnityEngine.Vector3 fromCamera = this.transform.position - UnityEngine.Camera.main.transform.position;
		// Squared lengths are compared, so the default distance of 50 becomes a 2500 threshold.
		if (fromCamera.sqrMagnitude > UnityEngine.Mathf.Pow(distance, 2f)) {//优化属性，当动画物体和摄像机距离超过一定距离，强制不进行uv动画。
			return;
		}
		if (this.GetComponent<UnityEngine.Renderer> ().enabled == false) {
			return;
		}



		uvOffset += (uvAnimationRate * UnityEngine.Time.deltaTime);

		if (UnityEngine.Mathf.Abs (uvOffset.x) >= 1) {
			uvOffset.x = 0;
		}
		if (UnityEngine.Mathf.Abs (uvOffset.y) >= 1) {
			uvOffset.y = 0;
		}
		this.GetComponent<UnityEngine.Renderer>().materials[materialIndex].SetTextureOffset(textureName, uvOffset);
	}


	private void stopWheel()
	{
		uvAnimationRate.x = 0;
	}

	/// <summary>
	/// Move speed is scaled by speed, so with the default -0.5 a move speed of 4 scrolls at -2 per
	/// second.
	/// </summary>
	private void startWheel(float moveSpd)
	{
		uvAnimationRate.x = moveSpd * speed;
	}

	/// <summary>
	/// Unlike startWheel, the value is used as the rate directly, without scaling.
	/// </summary>
	private void setWheelSpeed(float spd)
	{
		uvAnimationRate.x = spd;
	}

	private void resetWheelTex()
	{
		// Only the material is reset; the stored uvOffset keeps its value, so the next scrolled
		// frame resumes from it.
		this.GetComponent<UnityEngine.Renderer>().materials[materialIndex].SetTextureOffset(textureName, UnityEngine.Vector2.zero);
	}

}
