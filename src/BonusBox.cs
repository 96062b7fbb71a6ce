/*
 * Runs a pickup box that drops onto the surface below it, fades in, and turns slowly while its
 * rendered-count is above zero. createAura fills the shared mAura for the configured aura type and
 * puts the prop template's icon on every mesh material. A touch from layer 8 or 9 hands the
 * toucher, the box and that aura to the callback. makeDying, called directly or by the lifeTime
 * timer, fades the box to zero alpha and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu ("TankLogic/BonusBox")]
public class BonusBox : MonoBehaviour
{
	public delegate void AuraActiveCallBack(Transform user, Transform box, GameAura aura);

	public int id = 0;
	public float lifeTime = 20;
	public bool biggerWhenDestroy = true;
	public GameAura.Type auraType;
	public int propTmpl = 0;
	public AuraActiveCallBack callback;

	protected float curAlpha;
	protected float tarAlpha = 1.0f;
	protected GameAura mAura = new GameAura();
	protected bool mIsDying;
	protected int mRenderCounter;

	void Start ()
	{
		RaycastHit info;
		// Casts down from 1000 above for up to 3000 against layer mask 1 (the Default layer) and
		// rests the box 0.5 above the hit point. On a miss the box stays where it was.
		if (Physics.Raycast(transform.position + Vector3.up * 1000, Vector3.down,
			out info, 3000, 1))
		{
			transform.position = Vector3.up * 0.5f + info.point;
		}
		Renderer[] renders = GetComponentsInChildren<Renderer>();
		foreach (var r in renders)
		{
			r.gameObject.AddComponent<RenderEvent>();
		}
	}

	void Update ()
	{
		// mRenderCounter changes only through rendererVisible and rendererInvisible. At zero or
		// below, the fade is skipped: alpha jumps straight to its target, and a dying box is
		// destroyed at once.
		if (mRenderCounter <= 0)
		{
			if (mIsDying)
			{
				Destroy(gameObject);
			}
			curAlpha = tarAlpha;
			MeshRenderer[] rends = GetComponentsInChildren<MeshRenderer>();
			foreach (var r in rends)
			{
				Color c = r.material.GetColor("_BlendColor");
				c.a = curAlpha;
				r.material.SetColor("_BlendColor", c);
			}
			return;
		}
		// Turns 1 degree per second about world up. Alpha moves 1 per second toward the target, so
		// a full fade takes one second.
		transform.RotateAround(transform.position, Vector3.up, Time.deltaTime * 1.0f);
		if (curAlpha == tarAlpha) { return; }
		if (curAlpha > tarAlpha)
		{
			curAlpha -= Time.deltaTime;
			curAlpha = Mathf.Max(curAlpha, tarAlpha);
			if (biggerWhenDestroy)
			{
				// During a one-second fade-out from alpha 1, this adds 1.6 to each scale axis.
				// autoDestroy clears the flag first, so timed-out boxes shrink away without
				// growing.
				transform.localScale += Vector3.one * Time.deltaTime * 1.6f;
			}
		}
		else if(curAlpha < tarAlpha)
		{
			curAlpha += Time.deltaTime;
			curAlpha = Mathf.Min(curAlpha, tarAlpha);
		}
		if (curAlpha == 0)
		{
			Destroy(gameObject);
		}
		MeshRenderer[] rnds = GetComponentsInChildren<MeshRenderer>();
		foreach (var r in rnds)
		{
			Color c = r.material.GetColor("_BlendColor");
			c.a = curAlpha;
			r.material.SetColor("_BlendColor", c);
		}
	}

	void OnTriggerEnter(Collider col)
	{
		if (col.gameObject.layer == 8 || col.gameObject.layer == 9)
		{
			// With no callback assigned, GameMaster's handler is attached on the first touch and
			// kept for later ones.
			if (callback == null)
				callback += GameMaster.Instance.onBonusBoxUsed;
			callback.Invoke(col.transform, transform, mAura);
			transform.GetComponent<AudioSource>().Play();
		}
	}

	public void createAura(bool autoDstry)
	{
		if (autoDstry)
		{
			StartCoroutine(autoDestroy());
		}
		mAura.type = auraType;
		mAura.caster = transform;
		Debug.Log("createAura type is " + auraType + "; tmpl is " + propTmpl);
		var prop = DataMgr.prop(propTmpl);
		switch (auraType)
		{
		case GameAura.Type.Restore:
			// Restore gets no duration. The other timed aura types last 20, and MySilver and
			// MyGold keep whatever remain mAura already had.
			mAura.remain = 0.0f;
			break;
		case GameAura.Type.Powerful:
			mAura.remain = 20.0f;
			break;
		case GameAura.Type.Invincible:
			mAura.remain = 20.0f;
			break;
		case GameAura.Type.SpeedUp:
			mAura.remain = 20.0f;
			break;
		case GameAura.Type.Shotx3:
			mAura.remain = 20.0f;
			break;
		case GameAura.Type.Stealth:
			mAura.remain = 20.0f;
			break;
		case GameAura.Type.MySilver:
			break;
		case GameAura.Type.MyGold:
			break;
		}

		MeshRenderer[] rends = GetComponentsInChildren<MeshRenderer>();
		foreach (var r in rends)
		{
			Color c = r.material.GetColor("_BlendColor");
			c.a = curAlpha;
			r.material.SetColor("_BlendColor", c);
			r.material.SetTexture("_MainTex", prop.icon1);
		}
	}

	IEnumerator autoDestroy()
	{
		yield return new WaitForSeconds(lifeTime);
		biggerWhenDestroy = false;
		makeDying();
	}

	public void makeDying()
	{
		// Turning off the collider stops any more pickups while the box fades out.
		GetComponent<Collider>().enabled = false;
		mIsDying = true;
		tarAlpha = 0.0f;
	}

	private void rendererVisible(Transform trans)
	{
		mRenderCounter++;
	}

	private void rendererInvisible(Transform trans)
	{
		mRenderCounter--;
	}
}
