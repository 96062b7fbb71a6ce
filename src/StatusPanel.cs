/*
 * Shows a health icon and bar followed by an armor icon and bar, with the armor side switching
 * between a normal bar, an invincibility countdown and a broken display. setLayout must run before
 * onGUI, because it derives every drawing rect, each from the one before, starting from the HP
 * texture size. The set methods feed values into the bars and pick the armor status, and update
 * counts invincibility down each frame until it returns to Normal. onGUI draws only during repaint
 * events.
 */
using UnityEngine;

public class StatusPanel : UIElement
{
	public enum ArmorStatus{Normal, Invincible, Broken}
	public delegate void OnBtnClicked(string btnName, params object[] objs );

	public event OnBtnClicked onBtnClicked;
	protected Vector2 barSize = new Vector2( 64.0f * Rector.xscale, 64.0f * Rector.yscale );
	protected ScrollBar hpBar;
	protected ScrollBar amBar;
	protected ScrollBar dmBar;

	GUIStyle mTextStyle;
	Texture2D mHPTex;
	Texture2D mAPTex;
	Texture2D mABTex;
	Rect mHPTexRect;
	Rect mHPTextRect;
	Rect mAPTexRect;
	Rect mAPTextRect;

	ArmorStatus mArmorStatus;
	float mInvincibleTime;

	public StatusPanel()
	{
		mTextStyle = new GUIStyle();
		mTextStyle.font = DataMgr.enFont;
		mTextStyle.fontSize = Rector.fontSize(40);
		mTextStyle.alignment = TextAnchor.MiddleLeft;
		mTextStyle.normal.textColor = Color.white;

		hpBar = new ScrollBar();
		amBar = new ScrollBar();
		dmBar = new ScrollBar();

		hpBar.text = string.Empty;
		amBar.text = string.Empty;
		dmBar.text = string.Empty;

		hpBar.outlineColor = Color.cyan;
		amBar.outlineColor = Color.cyan;

		// setLayout reads the sizes of mHPTex and mAPTex, so both of these loads must succeed
		// before it is called.
		mHPTex = Resources.Load( "ui/hp" ) as Texture2D;
		mAPTex = Resources.Load( "ui/am" ) as Texture2D;
		mABTex = Resources.Load( "ui/aura_armorBroken" ) as Texture2D;
	}

	public override void setLayout( Rect r )
	{
		mRect = r;

		mHPTexRect	= Rector.scaleRect( 0.0f, 0.0f, mHPTex.width, mHPTex.height, rect, GUIAlign.Left );
		// The bar rect is three 24-point characters wide and is placed relative to the HP icon
		// rect with a scaled 5-unit offset; the armor rects repeat this chain from it.
		mHPTextRect = Rector.rect( -5.0f * Rector.xscale, 0.0f, Rector.fontSize(24)*3, mHPTexRect.height, mHPTexRect, GUIAlign.Left, GUIAlign.Right );
		hpBar.setLayout(mHPTextRect);

		mAPTexRect	= Rector.rect( 5.0f * Rector.xscale, 0.0f, mAPTex.width * Rector.xscale, mAPTex.height * Rector.yscale, mHPTextRect, GUIAlign.Left, GUIAlign.Right );
		mAPTextRect = Rector.rect( -5.0f * Rector.xscale, 0.0f, Rector.fontSize(24)*3, mAPTexRect.height, mAPTexRect, GUIAlign.Left, GUIAlign.Right );
		amBar.setLayout(mAPTextRect);
	}

	private void drawInvincible()
	{
		DataMgr.labelStyle.font = DataMgr.sysFont;
		DataMgr.labelStyle.fontSize = Rector.fontSize(40);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		DataMgr.labelStyle.normal.textColor = Color.white;
		Utility.outlineLabel(mAPTextRect, DataMgr.localString("Invincible"), DataMgr.labelStyle, Color.yellow);

		DataMgr.labelStyle.font = DataMgr.sysFont;
		DataMgr.labelStyle.fontSize = Rector.fontSize(40);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
		DataMgr.labelStyle.normal.textColor = Color.yellow;
		Utility.outlineLabel(mAPTexRect, mInvincibleTime.ToString("f0"), DataMgr.labelStyle, Color.black);
		// labelStyle is shared through DataMgr and was changed above, so it is reset once both
		// labels are drawn.
		DataMgr.resetLabelStyle();
	}

	private void drawArmorBroken()
	{
		DataMgr.labelStyle.font = DataMgr.sysFont;
		DataMgr.labelStyle.fontSize = Rector.fontSize(40);
		DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
		DataMgr.labelStyle.normal.textColor = Color.red;
		Utility.outlineLabel(mAPTextRect, amBar.curValue.ToString("f0"), DataMgr.labelStyle, Color.yellow);

		GUI.DrawTexture(mAPTexRect, mABTex, ScaleMode.ScaleToFit);
		DataMgr.resetLabelStyle();
	}

	public void onGUI()
	{
		if (!visible) return;

		if( UnityEngine.Event.current.type!=UnityEngine.EventType.Repaint ) return;

		GUI.DrawTexture(mHPTexRect, mHPTex, ScaleMode.ScaleToFit);
		GUI.DrawTexture(mAPTexRect, mAPTex, ScaleMode.ScaleToFit);

		hpBar.draw(mTextStyle);
		if( ArmorStatus.Invincible == mArmorStatus )
		{
			drawInvincible();
		}
		else if( ArmorStatus.Broken == mArmorStatus )
		{
			drawArmorBroken();
		}
		else
		{
			amBar.draw(mTextStyle);
		}
	}

	public void update()
	{
		if (!visible) return;

		if( ArmorStatus.Invincible != mArmorStatus ) return;

		mInvincibleTime -= Time.deltaTime;
		// Clamping keeps the shown countdown from going negative; e.g. 0.02 left with a 0.03 frame
		// becomes 0, and the status returns to Normal.
		mInvincibleTime = Mathf.Max( 0.0f, mInvincibleTime );
		if( mInvincibleTime <= 0.0f )
		{
			mArmorStatus = ArmorStatus.Normal;
		}
	}

	public void setHealth( float cur, float max )
	{
		// A non-positive max zeroes the bar instead of dividing by it. Otherwise both rates are
		// fractions of max: the bar's previous curValue over max, then the new value, e.g. cur 30
		// and max 120 give 0.25.
		if( max <= 0.0f )
		{
			hpBar.maxValue = 0.0f;
			hpBar.setRate( 0.0f, 0.0f );
		}
		else
		{
			hpBar.maxValue = max;
			hpBar.setRate( hpBar.curValue / max, cur / max );
		}
	}

	public void setArmor( float cur, float max )
	{
		// Every branch sets the status, so any call ends an invincible period early. A negative
		// max marks the armor Broken and stores cur for drawArmorBroken to print; a zero max keeps
		// the old value as the max.
		if( max < 0.0f )
		{
			amBar.curValue = cur;
			amBar.maxValue = max;
			amBar.setRate( 1.0f, 1.0f );
			mArmorStatus = ArmorStatus.Broken;
		}
		else if( 0.0f == max )
		{
			amBar.maxValue = amBar.curValue;
			amBar.setRate( 1.0f, 0.0f );
			mArmorStatus = ArmorStatus.Normal;
		}
		else
		{
			amBar.maxValue = max;
			amBar.setRate( amBar.curValue / max, cur / max );
			mArmorStatus = ArmorStatus.Normal;
		}
	}

	public void setDamage( float cur, float max )
	{
		if( max <= 0.0f )
		{
			dmBar.maxValue = 0.0f;
			dmBar.setRate( 0.0f, 0.0f );
		}
		else
		{
			dmBar.maxValue = max;
			dmBar.setRate( dmBar.curValue / max, cur / max );
		}
	}

	public void setInvincible( bool invincible, float time )
	{
		// Fills the armor bar to 100 of 100 and starts the countdown, which drawInvincible shows
		// in whole seconds.
		amBar.curValue = 100.0f;
		amBar.maxValue = 100.0f;
		mArmorStatus = ArmorStatus.Invincible;
		mInvincibleTime = time;
	}

}
