/*
 * Draws a radar around the main player during Repaint, with each marker a colored text glyph:
 * other players, tracked scene objects, flag holders, the boss and a north marker. Each position
 * is the world offset from the main player, turned into camera-local space, flattened to the
 * ground plane and placed at the self marker plus (x, -z). One world unit therefore maps to one
 * GUI pixel, and camera-forward points up. Flag holders and scene objects come from the add and
 * clear methods, and setLayout must set the rect before draw.
 */
using System.Collections.Generic;
using UnityEngine;


public class MiniMap
{

    public class Sign
    {
        public string sign = string.Empty;
        public Color col = Color.white;
    }
    
   
    /// <summary>
    /// These players are drawn with the flag marker, so the normal player loop skips them.
    /// </summary>
    List<Player> mFlagHolders = new List<Player>(4);
    List<SceneObject> mSceneObjs = new List<SceneObject>(4);

    private Rect mRect;
	private Rect mSelfRect;
    private Rect mOtherRect;
    private Rect mNorthRect;

    private bool mVisible;

    public MiniMap()
    {

    }

    public bool visible
    {
        set { mVisible = value; }
        get { return mVisible;  }
    }

    public Rect rect { get { return mRect; } }

    public void setLayout(Rect r)
	{
        mRect = r;

		mSelfRect = Rector.scaleRect(0, 0, 10, 10, mRect, GUIAlign.Center);
       // One 10x10 rect is reused for every marker by moving its center.
       mOtherRect = Rector.scaleRect(0, 0, 10, 10, mRect, GUIAlign.Center);
        mNorthRect = Rector.scaleRect(0, 0, 10, 10, mRect, GUIAlign.Center, GUIAlign.Top);


    }
	public void draw()
	{
        if (!mVisible || DataMgr.mainPlayer == null)
        {
            return;
        }
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

       
        GUI.DrawTexture(mRect, DataMgr.radarTex,ScaleMode.ScaleAndCrop);

        DataMgr.labelStyle.fontSize = Rector.fontSize(12);
        DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
        DataMgr.labelStyle.normal.textColor = Color.white;
        Room r = DataMgr.gameServer.myPlyData.room;
        Transform cam = Camera.main.transform;
       
        for (int i = 0; i < DataMgr.players.Count; i++)
        {
            Player ply = DataMgr.players[i];
            if (ply.id == DataMgr.mainPlayer.id)
            {
                continue;
            }
            if (r.mode == Room.Mode.personal)
            {
                // In personal mode no other players are shown, so the loop stops at the first
                // player who is not the main player.
                break;
            }
            if (mFlagHolders.Contains(ply))
            {
                continue;
            }
            Vector3 pos = cam.InverseTransformVector(ply.ts.position- DataMgr.mainPlayer.ts.position);
            pos.y = 0;
            // Skips anything farther than half the rect width; for example, a width of 200 hides
            // offsets of 100 or more.
            if (pos.sqrMagnitude >= (mRect.width*mRect.width)*0.25f)
            {
                continue;
            }
            mOtherRect.center = mSelfRect.center + new Vector2(pos.x, -pos.z);
            // Enemies are red and teammates green; dead players get a hollow circle, living ones a
            // filled circle.
            DataMgr.labelStyle.normal.textColor = (ply.teamid != DataMgr.mainPlayer.teamid )? Color.red : Color.green;
            if (ply.gd.dead)
            {
                GUI.Label(mOtherRect, "○", DataMgr.labelStyle);
            }
            else
            {
                GUI.Label(mOtherRect, "●", DataMgr.labelStyle);

            }

        }
        for (int i = 0; i < mSceneObjs.Count; i++)
        {
            SceneObject so = mSceneObjs[i];
            Vector3 pos = cam.InverseTransformVector(so.ts.position - DataMgr.mainPlayer.ts.position);
            pos.y = 0;
            if (pos.sqrMagnitude >= (mRect.width * mRect.width) * 0.25f)
            {
                continue;
            }
            mOtherRect.center = mSelfRect.center + new Vector2(pos.x, -pos.z);
            // Template 8 is green only for the main player's own group in team matches, and red
            // otherwise. Template 7 is yellow, and other templates are not drawn.
            if (so.tmpl == 8)
            {
                DataMgr.labelStyle.normal.textColor = (r.isTeamMatch() && DataMgr.mainPlayer.teamid == so.group) ? Color.green : Color.red;
                GUI.Label(mOtherRect, "■", DataMgr.labelStyle);
            }else if (so.tmpl == 7)
            {
                DataMgr.labelStyle.normal.textColor = Color.yellow;
                GUI.Label(mOtherRect, "□", DataMgr.labelStyle);
            }
           

        }
        // The self marker is a red bar when carrying a flag and a blue dot otherwise.
        bool isSelfFlagHolder= mFlagHolders.Contains(DataMgr.mainPlayer);
        DataMgr.labelStyle.normal.textColor = (isSelfFlagHolder) ? Color.red : Color.blue;
        GUI.Label(mSelfRect, isSelfFlagHolder ? "▅" : "●", DataMgr.labelStyle);

        for (int i = 0; i < mFlagHolders.Count; i++)
        {
            Player ply = mFlagHolders[i];
            if (ply.id == DataMgr.mainPlayer.id)
            {
                continue;
            }
            Vector3 pos = cam.InverseTransformVector(ply.ts.position - DataMgr.mainPlayer.ts.position);
            pos.y = 0;
            if (pos.sqrMagnitude >= (mRect.width * mRect.width) * 0.25f)
            {
                continue;
            }
            mOtherRect.center = mSelfRect.center + new Vector2(pos.x, -pos.z);
            // Outside team matches every other flag holder is red, and dead holders are tinted
            // gray.
            DataMgr.labelStyle.normal.textColor = (r.isTeamMatch() && (ply.teamid == DataMgr.mainPlayer.teamid) )? Color.green : Color.red;
            if (ply.gd.dead)
            {
                DataMgr.labelStyle.normal.textColor = GUI.color* Color.gray;
            }
            GUI.Label(mOtherRect, "▅", DataMgr.labelStyle);

            

        }
        // A player who is the boss sees no extra boss marker.
        if (r.mode == Room.Mode.boss &&DataMgr.mainPlayer.id != r.boss)
        {
            for (int i = 0; i < DataMgr.players.Count; i++)
            {
                Player ply = DataMgr.players[i];
                if (ply.id == r.boss)
                {
                    Vector3 pos = cam.InverseTransformVector(ply.ts.position - DataMgr.mainPlayer.ts.position);
                    pos.y = 0;
                    if (pos.sqrMagnitude >= (mRect.width * mRect.width) * 0.25f)
                    {
                        continue;
                    }
                    mOtherRect.center = mSelfRect.center + new Vector2(pos.x, -pos.z);
                    DataMgr.labelStyle.normal.textColor = Color.red;
                    GUI.Label(mOtherRect, "●", DataMgr.labelStyle);
                }
            }
        }
        // Projects world forward, scaled to half the rect height, into camera space, so N moves
        // around the rect center as the camera turns.
        Vector3 dir = cam.InverseTransformVector(Vector3.forward * mRect.height * 0.5f);
        DataMgr.labelStyle.normal.textColor = Color.white;
        mNorthRect.center = mRect.center + new Vector2(dir.x, -dir.z);
        GUI.Label(mNorthRect, "N", DataMgr.labelStyle);
        // Restores the shared label style after the many color and size changes above.
        DataMgr.resetLabelStyle();
    }

    public void addFlagHolder(Player ply)
    {
        mFlagHolders.Add(ply);
    } 
    public void clearFlagHolder(Player ply)
    {
        mFlagHolders.Remove(ply);

    }
    public void addSceneObject(SceneObject obj)
    {
        mSceneObjs.Add(obj);
    }
    public void clearSceneObject(SceneObject obj)
    {
        mSceneObjs.Remove(obj);
    }

}
