/// <summary>
/// Scrolls a material's texture offset every frame at uvAnimationRate units per second, wrapping
/// each axis back to zero. It skips the update while the object is beyond distance from the main
/// camera or its renderer is disabled.
/// </summary>
[UnityEngine.AddComponentMenu("TankLogic/TexAnimation")]
public class TexAnimation : UnityEngine.MonoBehaviour 
{
	public int materialIndex = 0;
	public UnityEngine.Vector2 uvAnimationRate;
	public string textureName = "_MainTex";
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

		// With a rate of 0.5 on x, the offset reaches 1 after two seconds and snaps to 0.
		if (UnityEngine.Mathf.Abs (uvOffset.x) >= 1) {
			uvOffset.x = 0;
		}
		if (UnityEngine.Mathf.Abs (uvOffset.y) >= 1) {
			uvOffset.y = 0;
		}
		this.GetComponent<UnityEngine.Renderer>().materials[materialIndex].SetTextureOffset(textureName, uvOffset);
	}
}
