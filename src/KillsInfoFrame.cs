/*
 * Shows a kill feed of at most three recent kill lines, each fading out and then removed. addLine
 * builds a Line from a KillInfo. The Line measures its serial-kill text, killer name, weapon icon,
 * headshot icon and victim name into five side-by-side rects centered on the frame rect. addLine
 * then restacks every line vertically with the newest at the top. update lowers each line's alpha
 * every frame and drops lines that reach zero, while draw paints the lines only during Repaint
 * events; hiding the frame clears all lines on the next update.
 */
using System.Collections;
using UnityEngine;

public class KillsInfoFrame: UIElement
{

    ArrayList mLines = new ArrayList(3);
    /// <summary>
    /// Holds lines whose alpha ran out during one update pass, so they are removed after the scan
    /// rather than while mLines is being indexed.
    /// </summary>
    ArrayList mDyings = new ArrayList(3);

    public class Line
    {
        
        /// <summary>
        /// Moves the line and all five segment rects to the given offset below the top of r; x
        /// positions stay as the constructor computed them.
        /// </summary>
        public void calcRect(Rect r, float y)
        {
            rect.y = r.y + y;
            for (int i = 0; i < mRects.Length; i++)
            {
                mRects[i].y = rect.y;
            }
        }

        public Rect rect;
        public Texture2D bgTex;
        public Texture2D wpTex;
        public Texture2D hsTex;
        public KillInfo info;

        /// <summary>
        /// Starts above 1 and drops by 0.6 per second in update, so a line lives about 5 seconds
        /// (3.0 / 0.6) before removal.
        /// </summary>
        public float alpha = 3.0f;
        public GUIStyle sstyle = new GUIStyle();
        public GUIStyle kstyle = new GUIStyle();
        public GUIStyle dstyle = new GUIStyle();

        Rect[] mRects = new Rect[5];//serial kill,killer,weapon {icon,type},headshot {always weapon, grenade}, dname

  public Line(KillInfo ki, Rect r, Texture2D  bg)
        {
            

            sstyle.font = kstyle.font = dstyle.font = DataMgr.sysFont;
            sstyle.fontSize = kstyle.fontSize = dstyle.fontSize = Rector.fontSize(20);
            sstyle.alignment = kstyle.alignment = dstyle.alignment = TextAnchor.MiddleLeft;

            sstyle.normal.textColor = Color.white;
            kstyle.normal.textColor = ki.kcolor;
            dstyle.normal.textColor = ki.dcolor;

            rect = r;
            bgTex = bg;
            
            info = ki;
            for (int i=0;i<mRects.Length; i ++)
            {
                mRects[i] = new Rect(0, 0, 0, 0);
            }
            Vector2 sz=Vector2.zero, maxsz=Vector2.zero;
            // Serial-kill text only appears for streaks of three or more, and any measured text
            // makes the row at least 32 scaled pixels high.
            if (info.serialkill > 2)
            {
                sz = Utility.stringRenderSize(DataMgr.localString("serialkill" + info.serialkill), sstyle);
                maxsz.y = Mathf.Max(sz.y, 32 * Rector.yscale); 
                mRects[0].width = sz.x;
                maxsz.x += sz.x;
            }
            if (info.kname.Length > 0)
            {
                sz = Utility.stringRenderSize(info.kname, kstyle);
                maxsz.y = Mathf.Max(sz.y, 32 * Rector.yscale);
                mRects[1].width = sz.x;
                maxsz.x += sz.x;
            }
            if (ki.type == HurtType.Weapon)
            {
                wpTex = DataMgr.prop(ki.weapon).icon2;
            }
            else if (ki.type == HurtType.Grenade)
            {
                wpTex = DataMgr.prop(ki.weapon).icon2;
            }
            // Icons never grow the row: height is clamped to the texture height and width keeps
            // the aspect ratio. For example, a 128x32 icon in a 40-high row gets height 32 and
            // width 128.
            if (wpTex)
            {
                maxsz.y = Mathf.Min(maxsz.y, wpTex.height);
                mRects[2].width = wpTex.width * maxsz.y/wpTex.height;
                maxsz.x += mRects[2].width;
            }
           
            
            if (ki.headshot)
            {
                hsTex = DataMgr.headshotTex;
                maxsz.y = Mathf.Min(maxsz.y, hsTex.height);
                mRects[3].width = hsTex.width * maxsz.y / hsTex.height;
                maxsz.x += mRects[3].width;
            }


            // The victim name is always measured and can raise the row height again after the
            // icons.
            sz = Utility.stringRenderSize(info.dname, dstyle);
            maxsz.y = Mathf.Max(maxsz.y, sz.y);
            mRects[4].width = sz.x;    
            maxsz.x += sz.x;

            // Segments left at zero width take no space, so the visible parts sit next to each
            // other, centered as a block on the incoming rect.
            Vector2 pos=rect.center - maxsz*0.5f;
            float pw = 0;
           for (int j = 0;j < mRects.Length; j ++)
            {
                mRects[j].height = maxsz.y;
                mRects[j].x = pos.x + pw;
                mRects[j].y = pos.y;
                pw += mRects[j].width;
            }
            rect.width = maxsz.x;
            rect.height = maxsz.y;


        }
        public void draw()
        {
            Utility.setGUIAlpha(alpha);
            if (bgTex)
            {
                GUI.DrawTexture(rect, bgTex);
            }
            // Streaks of ten or more are outlined yellow and three to nine cyan, matching the
            // constructor's measuring threshold of three.
            if (info.serialkill > 9)
            { 
                Utility.outlineLabel(mRects[0], DataMgr.localString("serialkill" + info.serialkill), sstyle, Color.yellow);
            }else if ( info.serialkill > 2)
            {
                Utility.outlineLabel(mRects[0], DataMgr.localString("serialkill" + info.serialkill), sstyle, Color.cyan);
            }
            if (info.kname.Length > 0)
            { 
                GUI.Label(mRects[1], info.kname, kstyle);

            }
            if (wpTex)
            { 
                GUI.DrawTexture(mRects[2], wpTex);
            }
            if (hsTex)
            { 
                GUI.DrawTexture(mRects[3], hsTex);
            }
            GUI.Label(mRects[4], info.dname, dstyle);
            Utility.setGUIAlpha(1.0f);
        }
    }
    public Line addLine(KillInfo ki)
    {
        // Kills without a victim name produce no line, and the method returns null.
        if (ki.dname.Length <= 0)
        {
            return null;
        }
        // Drops the oldest line so that at most three stay listed.
        if (mLines.Count >= 3)
        {
            mLines.RemoveAt(0);
        }
        Line line = new Line(ki, rect,null);
        mLines.Add(line);
        float yp = 0;
        // Walks from newest to oldest, stacking each line below the previous one with a
        // 3-scaled-pixel gap, so the newest line is on top.
        for (int i = mLines.Count - 1; i >= 0; i--)
        {
            Line l = mLines[i] as Line;
            l.calcRect(rect, yp);
            yp += l.rect.height + (3 * Rector.yscale);
        }
        return line;
    }

    public void draw()
    { 
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }
        foreach(Line l in mLines)
        {
            l.draw();
        }

    }

    public void update()
    {
        // A hidden frame discards its lines rather than pausing their fade.
        if (!visible)
        {
            mLines.Clear();
            mDyings.Clear();
            return;

        }
        for (int i = 0; i < mLines.Count; i++)
        {
            Line l = mLines[i] as Line;
            l.alpha -= Time.deltaTime *0.6f;
            if (l.alpha <= 0)
            {
                mDyings.Add(l);
            }
        }
        foreach (Line l in mDyings)
        {
            mLines.Remove(l);
        }
        mDyings.Clear();

    }
}
