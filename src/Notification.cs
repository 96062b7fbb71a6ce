/*
 * Shows one line of localized text in a bar across the bottom of the screen, tinted by msgColor
 * and fading out. The show methods set text, color and fade mode. update lowers alpha by 0.6 per
 * second while fading and clears the text at zero. draw paints it during Repaint, then resets GUI
 * alpha and background tint.
 */
using UnityEngine;


public class Notification
{
    public string text
    {
        get { return mText; }
        // Assigning text here does not localize it: non-empty text restarts at the configured
        // alpha, and empty text hides the bar.
        set {
            mText = value;
            if (mText.Length > 0)
            {
                alpha= DataMgr.notificationTextAlpha;
            }
            else
            {
                alpha = 0;
            }

        }
    }


    private Rect mRect;

	public float alpha = DataMgr.notificationTextAlpha;
	public Color msgColor= Color.red;

    public bool fadeOut = true;

    string mText = string.Empty;
    bool mFadeOut = true;
    GUIStyle mTextStyle = new GUIStyle();

    public Notification()
    {
        // The default rect is full screen width, 24 high, at the bottom; setLayout can replace it.
        mRect = Rector.rect(0, 0, Screen.width, 24, GUIAlign.Bottom);

        mTextStyle.font = DataMgr.sysFont;
        mTextStyle.fontSize = Rector.fontSize(20);
        mTextStyle.alignment = TextAnchor.MiddleCenter;

        mTextStyle.normal.textColor = Color.white;

        // This background texture is tinted by msgColor in draw, while the text stays white.
        mTextStyle.normal.background = Resources.Load("ui/msgback") as Texture2D;



    }


	public void setLayout(Rect r)
    {
        mRect = r;
        mTextStyle.normal.textColor = Color.white;

        mTextStyle.font = DataMgr.sysFont;
        mTextStyle.fontSize = Rector.fontSize(20);
        mTextStyle.alignment = TextAnchor.MiddleCenter;
    }
   
    public void showError(string t)
    {
        mText = DataMgr.localString(t);
        alpha = DataMgr.notificationTextAlpha;
        msgColor = Color.red;
        mFadeOut = true;
    }
    public void showOK(string t)
    {
        mText = DataMgr.localString(t);
        alpha = DataMgr.notificationTextAlpha;
        msgColor = Color.green;
        mFadeOut =true;
    }

    public void show(string t, Color col)
    {
        mText = DataMgr.localString(t);
        alpha = DataMgr.notificationTextAlpha;
        msgColor = col;
        mFadeOut = true;
    }
    /// <summary>
    /// Only this overload can turn fading off; with fade false, the text stays until it is replaced
    /// or set empty.
    /// </summary>
    public void show(string t, Color col, bool fade)
    {
        mText = DataMgr.localString(t);
        alpha = DataMgr.notificationTextAlpha;
        msgColor = col;
        fadeOut = fade;
        mFadeOut = fade;
    }

    public void update()
    {

        if (mText.Length <= 0)
        {
            return;
        }
        
        if (!mFadeOut)
        {
            return;
        }

        // For example, a starting alpha of 1.2 reaches zero and clears the text after 2 seconds.
        alpha -= Time.deltaTime *0.6f;
        if (alpha <= 0)
        {
            alpha = 0;
            mText = string.Empty;
        }
    }
    public void draw()
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }
        if (mText.Length <= 0)
        {
            return;
        }
        Utility.setGUIAlpha(alpha);
        GUI.backgroundColor = msgColor;
        Utility.outlineLabel(mRect, mText, mTextStyle);
        GUI.backgroundColor = Color.white;
        Utility.setGUIAlpha(1.0f);
    }

}
