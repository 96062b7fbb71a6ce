/*
 * Draws a horizontal fill bar whose fill eases toward a target fraction, with an optional value
 * label derived from the current fill.
 */
using UnityEngine;

public class ScrollBar : UIElement
{
    public enum TextOption
    {
        none,
        curValue,
        curMaxValue
    }
    public Texture2D frontTex;
    public Texture2D backTex;

    public Color outlineColor = Color.black;

    public float curValue;
    public float maxValue;

    public string text;  
    public TextOption textOption = TextOption.curValue;

    protected float rate;
    protected float tarRate;

    public ScrollBar()
    {
        frontTex = null;
        backTex = null;

        curValue = 1;
        maxValue = 100;

        text = string.Empty;

        mRect = new Rect(0, 0, 1, 1);
        rate = 1;
        tarRate = 1;
    }
    /// <summary>
    /// Moves rate 0.025 toward tarRate on each call and snaps to it once within that step, so going
    /// from 0.5 to 0.75 takes ten calls. The front texture is cropped to the fill width, not
    /// stretched.
    /// </summary>
    public void draw(GUIStyle style)
    {
        if (rate > tarRate + 0.025f)
        {
            rate -= 0.025f;
        }
        else if (rate < tarRate - 0.025f)
        {
            rate += 0.025f;
        }
        else
        {
            rate = tarRate;
        }

        if (backTex)
        {
            GUI.DrawTexture(rect, backTex);
        }
        if (frontTex)
        {
            GUI.DrawTextureWithTexCoords(new Rect(rect.x, rect.y, rect.width * rate, rect.height), frontTex, new Rect(0, 0, rate, 1));
        }
        // The label follows the animated fill, so it counts toward the target along with the bar.
        curValue = maxValue * rate;
        if (textOption == TextOption.curMaxValue)
        {
            Utility.outlineLabel(rect, text + curValue.ToString("f0") + "/" + maxValue.ToString("f0"), style, outlineColor);
        }
        else if(textOption == TextOption.curValue)
        {
            Utility.outlineLabel(rect, text + curValue.ToString("f0"), style, outlineColor);
        }
    }
    /// <summary>
    /// Clamps to 0–1 and jumps there without animation.
    /// </summary>
    public void setFixedRate(float r)
    {
        r = r > 1 ? 1 : r;
        r = r < 0 ? 0 : r;
        tarRate = r;
        rate = r;
    }
    /// <summary>
    /// Clamps to 0–1 and animates from the current fill.
    /// </summary>
    public void setRate(float r)
    {
        r = r > 1 ? 1 : r;
        r = r < 0 ? 0 : r;
        tarRate = r;
    }
    /// <summary>
    /// Clamps both values and restarts the animation from cur.
    /// </summary>
    public void setRate(float cur, float tar)
    {
        tar = tar > 1 ? 1 : tar;
        tar = tar < 0 ? 0 : tar;
        tarRate = tar;
        cur = cur > 1 ? 1 : cur;
        cur = cur < 0 ? 0 : cur;
        rate = cur;
    }
}
