/*
 * Swaps a renderer's shader for a fade-out or invincibility effect and can put the original state
 * back. Both start methods save the renderer's shader, main texture, color and shadow settings
 * before switching, and reset restores them. Only startFadeOut turns on the per-frame fade, which
 * lowers the alpha of _FadeColor until it drops below zero and then disables this component.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ShaderEffect : MonoBehaviour
{
	public Renderer render;
	public float alpha=1.0f;

	private Shader mShader;
	private Material mMaterial;
	private Texture mMainTexture;
	private Color mColor = Color.white;
	private Color mFadeColor = Color.white;

	private ShadowCastingMode		mShadowMode;
	private bool mRecvShadow;
	private bool mUpdateFadeOut;
	
	void Update()
	{
		if(!enabled)return;
		if(mUpdateFadeOut) updateFadeOut();
	}

	void updateFadeOut()
	{
		// Alpha falls by a fixed 0.005 per frame, not per second, so starting from 1 it takes
		// about 200 frames to go below zero.
		mFadeColor.a -= 0.005f;
		mMaterial.SetColor("_FadeColor",mFadeColor);

		if(mFadeColor.a<0f) {
			enabled = false;
		}
	}

	public void reset()
	{
		if(render==null)return;
		
		render.shadowCastingMode = mShadowMode;
		render.receiveShadows = mRecvShadow;
		// Fetches render.material again and applies the state saved by an earlier start call.
		mMaterial = render.material;
		mMaterial.shader = mShader;
		mMaterial.color = mColor;

		mUpdateFadeOut = false;
	}

	public void startFadeOut(Shader shader)
	{
		render = GetComponent<Renderer>();
		mMaterial = render.material;
		mColor =  mMaterial.HasProperty("_Color") ? mMaterial.GetColor("_Color") : Color.white;
		mShadowMode = render.shadowCastingMode;
		mRecvShadow = render.receiveShadows;

		mShader = mMaterial.shader;
		mMainTexture = mMaterial.mainTexture;
		mUpdateFadeOut = true;

		mFadeColor = mColor;
		// Changing mColor's alpha after it has been copied into mFadeColor means reset restores
		// the color with the alpha field's value as its alpha.
		mColor.a = alpha;
		render.shadowCastingMode = ShadowCastingMode.Off;
		render.receiveShadows = false;

		mMaterial.shader = shader;
		// Puts the saved main texture back after the shader swap.
		mMaterial.mainTexture = mMainTexture;
		mMaterial.SetColor("_FadeColor",mFadeColor);
	}

	public void startInvincible(Shader shader, Color col)
	{
		// Saves the same state as startFadeOut but leaves the fade off, so the effect stays until
		// reset is called.
		render = GetComponent<Renderer>();
		mMaterial = render.material;
		mShader = mMaterial.shader;
		mMainTexture = mMaterial.mainTexture;
		mColor =  mMaterial.HasProperty("_Color") ? mMaterial.GetColor("_Color") : Color.white;
		mShadowMode = render.shadowCastingMode;
		mRecvShadow = render.receiveShadows;

		mMaterial.shader = shader;
		mMaterial.mainTexture = mMainTexture;
		mMaterial.SetColor("_Color",mColor);
		mMaterial.SetColor("_InvinColor",col);
	}
}
