/*
 * Draws a loading overlay: a half-dark screen fill, a spinner that steps 30 degrees every ten
 * frames, and a text line below it. Every 150 frames that text switches to a random localized tip.
 * setLayout must run first to place the spinner square at the frame center and the text strip
 * under it.
 */
using UnityEngine;

public class LoadFrame : UIElement
{
	protected Rect gifRect;
	protected Rect strRect;
	protected int index;
	protected float timer;
	private float mLoadingAngle;
	
	public string text = "LOADING";

	private GUIStyle mTextStyle = new GUIStyle();

	public LoadFrame()
	{
		mTextStyle.font = DataMgr.sysFont;
		mTextStyle.fontSize =Rector.fontSize(25);
		mTextStyle.alignment = TextAnchor.MiddleCenter;
        mTextStyle.wordWrap = true;
		mTextStyle.normal.textColor = Color.white;
	}


	public override void setLayout(float x,float y,float w,float h,GUIAlign a)
	{
		base.setLayout(x,y,w,h,a);
		gifRect = Rector.scaleRect(0,0,32,32,rect,GUIAlign.Center);
        gifRect = Rector.bigSquareRect(gifRect);
        // The text strip spans the screen width and is 36 high, with its top edge on the spinner's
        // bottom.
        strRect = rector(0, 0, Screen.width, 36, gifRect, GUIAlign.Bottom, GUIAlign.Top);
	}

    
    
    public void update()
	{
    

	}

	public void onGUI()
	{
		if (!visible)
        {
            return;
        }

        if (Event.current.type != EventType.Repaint)
        {
            return;
        }
       
        // randomText and setText leave the text empty when no localized string exists for the key,
        // and this check falls back to the default label.
        if (text.Length <= 0)
        {
            text = "LOADING";
        }
        GUI.color = DataMgr.halfDark;
        GUI.DrawTexture(DataMgr.screenRect, DataMgr.blackBack);
        GUI.color = Color.white;
		if (Time.frameCount % 10 == 0)
        {
            mLoadingAngle += 30;
        }
        if (Time.frameCount % 150== 0)
        {
            text = DataMgr.localString("LoadingText" + Random.Range(0, DataMgr.loadingTextNum));
        }
         Utility.drawRotatedTexture(gifRect, DataMgr.loadingTex, 
             gifRect.center, mLoadingAngle, ScaleMode.ScaleAndCrop);
        Utility.outlineLabel(strRect, text, mTextStyle);

    }

    public void randomText()
    {
        // Random.Range with ints excludes the upper bound, so indices run from 0 to loadingTextNum
        // - 1.
        text = "LoadingText" + Random.Range(0, DataMgr.loadingTextNum);
        text = DataMgr.localString(text);
        // A result that still contains the key is treated as an untranslated key.
        if (text.Contains("LoadingText"))
        {
            text = string.Empty;
        }

    }
    /// <summary>
    /// start 0
    /// </summary>
    public void setText(int index)
    {
        text = "LoadingText" + index;
        text = DataMgr.localString(text);
        if (text.Contains("LoadingText"))
        {
            text = string.Empty;
        }

    }
}
