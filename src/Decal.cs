/*
 * Builds and edits one decal's share of a batched mesh that lies on the terrain. Each decal is a
 * grid of mSegNumX by mSegNumZ quads, with four vertices and six triangle indices per quad, stored
 * in lists that DecalObject owns. setup appends this decal's block and keeps references to the
 * lists, so the position, color and index setters can later rewrite that block in place. The
 * block's start is derived from mIndex, so the index must match the decal's order in the lists.
 * Heights come from DecalObjectManager.terrain, which must be set before setup or position is
 * used.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Little Hit Point decal object
/// </summary>
public class Decal {

    #region Private fields

    /// <summary>
    /// These hold the shared lists passed into setup, not copies of them, so the setters below need
    /// setup to have run first.
    /// </summary>
    private List<int> mTriangles;
    private List<Color32> mColors;
    private List<Vector3> mVertexs;

    #endregion

    #region Public fields

    public bool fadeOut = false;

    #endregion

    #region Private members

    private float mLayer = 0.001f;
    /// <summary>
    /// Each index adds 0.001 of extra lift, so decal 3 sits 0.003 higher than decal 0 and
    /// overlapping decals keep distinct heights.
    /// </summary>
    private float mLayerOffset = 0.001f;
    private Color32 mColor = Color.white;
    private Vector3 mPosition = Vector3.zero;
    private float mWidth = 1.0f;
    private float mLength = 1.0f;
    private int mSegNumX = 1;
    private int mSegNumZ = 1;
    private float mRectWidth = 1.0f;
    private float mRectLength = 1.0f;
    private int mIndex = -1;

    #endregion

    /// <summary>
    /// decal weapon journal mark object
    /// 武器叠前方贴花对象
    /// </summary>
    /// <param name="ind">index of all decal object, must unique number. 在所有该贴花对象中的序号，请保证序号唯一性</param>
    /// <param name="lay">distance with hit ground. 离地面距离</param>
    /// <param name="decalWidth">width of decal object batch objects. 贴花批对象宽度</param>
    /// <param name="decalLength">length of decal object batch objects. 贴花批对象长度</param>
    /// <param name="decalXSegNum">x segment numbers of decal object batch objects. 贴花批对象宽度分割数</param>
    /// <param name="decalZSegNum">z segment numbers of decal object batch objects. 贴花批对象长度分割数</param>
    /// <param name="p">position of decal object. 贴花对象开始位置</param>
    /// <param name="c">color of decal object. 贴花对象颜色</param>
	public Decal(int ind, 
	             float lay,
	             float decalWidth,
	             float decalLength,
	             int decalXSegNum,
	             int decalZSegNum,
				Vector3 p, 
	             Color32 c)
    {
        mIndex = ind;
        mLayer = lay;
        mLayerOffset = mIndex * 0.001f;

        mWidth = decalWidth;
        mLength = decalLength;

        mSegNumX = decalXSegNum;
        mSegNumZ = decalZSegNum;

        // Gives the size of one grid cell: a 2 by 1 decal split into 4 by 2 segments has cells of
        // 0.5 by 0.5.
        mRectWidth = mWidth / mSegNumX;
        mRectLength = mLength / mSegNumZ;

        mPosition = p;
        mColor = c;
    }

    /// <summary>
    /// Appends this decal's vertices, colors, UVs, up normals and triangles quad by quad, rows in z
    /// and then cells in x. Triangle indices start at mIndex times the block size, not at the
    /// current list length, so the lists must already hold exactly mIndex earlier blocks.
    /// </summary>
    public void setup(ref List<int> ts, 
                      ref List<Vector3> vs, 
                      ref List<Vector3> ns, 
                      ref List<Color32> cs,
                      ref List<Vector2> us)
    {
        mColors = cs;
        mVertexs = vs;
        mTriangles = ts;

        // This is the lower-left corner of the footprint. mPosition is its centre in x and z, and
        // its y is ignored because heights come from the terrain.
        float start_x = mPosition.x - mWidth * 0.5f;
        float start_z = mPosition.z - mLength * 0.5f;

        // The reciprocals of the terrain size turn world x and z into the 0..1 coordinates that
        // GetInterpolatedHeight expects, which treats world coordinates as relative to a terrain
        // placed at the origin.
        float td_sx = 1.0f / DecalObjectManager.terrain.terrainData.size.x;
        float td_sz = 1.0f / DecalObjectManager.terrain.terrainData.size.z;

        float f_uv_x = 1.0f / mSegNumX;
        float f_uv_y = 1.0f / mSegNumZ;

        // This is the first vertex of this decal's block: with 2 by 2 segments (16 vertices per
        // decal), index 3 starts at 48.
        int i_vert_ii = mIndex * mSegNumX * mSegNumZ * 4;

        for (int i_z = 0; i_z < mSegNumZ; i_z++)
        {
            for (int i_x = 0; i_x < mSegNumX; i_x++)
            {
                Vector3 start_v = new Vector3();
                start_v.x = start_x + i_x * mRectWidth;
                start_v.z = start_z + i_z * mRectLength;

                //左上顶点
                Vector3 left_top = new Vector3(start_v.x, 0, start_v.z + mRectLength);
                //右上顶点
                Vector3 right_top = new Vector3(start_v.x + mRectWidth, 0, start_v.z + mRectLength);
                //左下顶点
                Vector3 left_bottom = new Vector3(start_v.x, 0, start_v.z);
                //右下顶点
                Vector3 right_bottom = new Vector3(start_v.x + mRectWidth, 0, start_v.z);

                // Each corner takes the terrain height at its own x and z, so a quad follows
                // slopes, and is then lifted by the layer distance plus the per-index offset.
                left_top.y     = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(left_top.x * td_sx, left_top.z * td_sz);
                right_top.y    = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(right_top.x * td_sx, right_top.z * td_sz);
                left_bottom.y  = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(left_bottom.x * td_sx, left_bottom.z * td_sz);
                right_bottom.y = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(right_bottom.x * td_sx, right_bottom.z * td_sz);

                left_top.y     += mLayer + mLayerOffset;
                right_top.y    += mLayer + mLayerOffset;
                left_bottom.y  += mLayer + mLayerOffset;
                right_bottom.y += mLayer + mLayerOffset;

                vs.Add(left_top);
                vs.Add(right_top);
                vs.Add(left_bottom);
                vs.Add(right_bottom);

                cs.Add(mColor);
                cs.Add(mColor);
                cs.Add(mColor);
                cs.Add(mColor);

                // UVs split 0..1 across the grid. In a 2 by 2 grid, the left-top corner of cell
                // (1,0) gets (0.5, 0.5).
                us.Add(new Vector2(f_uv_x * i_x, f_uv_y * (i_z + 1)));
                us.Add(new Vector2(f_uv_x * (i_x + 1), f_uv_y * (i_z + 1)));
                us.Add(new Vector2(f_uv_x * i_x, f_uv_y * i_z));
                us.Add(new Vector2(f_uv_x * (i_x + 1), f_uv_y * i_z));

                ns.Add(Vector3.up);
                ns.Add(Vector3.up);
                ns.Add(Vector3.up);
                ns.Add(Vector3.up);

                // Two triangles per quad, (lt, rt, lb) and (lb, rt, rb), depend on the vertex add
                // order above. Changing that order changes the winding.
                ts.Add(i_vert_ii);
                ts.Add(i_vert_ii + 1);
                ts.Add(i_vert_ii + 2);
                ts.Add(i_vert_ii + 2);
                ts.Add(i_vert_ii + 1);
                ts.Add(i_vert_ii + 3);

                i_vert_ii += 4;
            }
        }
    }

    #region Getter and Setter

    /// <summary>
    /// Recomputes every corner the same way setup does and overwrites this decal's block in
    /// mVertexs. Nothing reaches the mesh here, so the owner has to upload the vertices through
    /// refreshVertexs or the needRefreshVertexs flag.
    /// </summary>
    public Vector3 position
    {
        set 
        {
            mPosition = value;

            float start_x = mPosition.x - mWidth * 0.5f;
            float start_z = mPosition.z - mLength * 0.5f;

            float td_sx = 1.0f / DecalObjectManager.terrain.terrainData.size.x;
            float td_sz = 1.0f / DecalObjectManager.terrain.terrainData.size.z;

            int i_vert_ii = mIndex * mSegNumX * mSegNumZ * 4;

            for (int i_z = 0; i_z < mSegNumZ; i_z++)
            {
                for (int i_x = 0; i_x < mSegNumX; i_x++)
                {
                    Vector3 start_v = new Vector3();
                    start_v.x = start_x + i_x * mRectWidth;
                    start_v.z = start_z + i_z * mRectLength;

                    //左上顶点
                    Vector3 left_top = new Vector3(start_v.x, 0, start_v.z + mRectLength);
                    //右上顶点
                    Vector3 right_top = new Vector3(start_v.x + mRectWidth, 0, start_v.z + mRectLength);
                    //左下顶点
                    Vector3 left_bottom = new Vector3(start_v.x, 0, start_v.z);
                    //右下顶点
                    Vector3 right_bottom = new Vector3(start_v.x + mRectWidth, 0, start_v.z);

                    left_top.y = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(left_top.x * td_sx, left_top.z * td_sz);
                    right_top.y = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(right_top.x * td_sx, right_top.z * td_sz);
                    left_bottom.y = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(left_bottom.x * td_sx, left_bottom.z * td_sz);
                    right_bottom.y = DecalObjectManager.terrain.terrainData.GetInterpolatedHeight(right_bottom.x * td_sx, right_bottom.z * td_sz);

                    left_top.y += mLayer + mLayerOffset;
                    right_top.y += mLayer + mLayerOffset;
                    left_bottom.y += mLayer + mLayerOffset;
                    right_bottom.y += mLayer + mLayerOffset;

                    mVertexs[i_vert_ii++] = left_top;
                    mVertexs[i_vert_ii++] = right_top;
                    mVertexs[i_vert_ii++] = left_bottom;
                    mVertexs[i_vert_ii++] = right_bottom;
                }
            }
        }
    }

    /// <summary>
    /// The getter widens the stored Color32 to Color, and the setter narrows it back, so alpha
    /// moves in 1/255 steps. The setter overwrites four colors per quad in mColors, and they appear
    /// only after colors32 is reassigned, as refreshAlphas does.
    /// </summary>
    public Color color 
    {
        get 
        {
            return mColor;
        }
        set 
        {
            mColor = value;

            int i_vert_ii = mIndex * mSegNumX * mSegNumZ * 4;
            
            for (int i_z = 0; i_z < mSegNumZ; i_z++)
            {
                for (int i_x = 0; i_x < mSegNumX; i_x++)
                {
                    mColors[i_vert_ii++] = mColor;
                    mColors[i_vert_ii++] = mColor;
                    mColors[i_vert_ii++] = mColor;
                    mColors[i_vert_ii++] = mColor;
                }
            }
        }
    }

    /// <summary>
    /// Re-points this decal's triangle block at its new vertex block. Triangle blocks start at
    /// index times cells times 6, and vertex blocks at index times cells times 4. mLayerOffset
    /// changes as well, but vertex heights pick it up only on the next position set.
    /// DecalObject.remove relies on this to keep the remaining blocks contiguous.
    /// </summary>
    public int index 
    {
        get 
        {
            return mIndex;
        }
        set 
        {
            mIndex = value;                        
            mLayerOffset = mIndex * 0.001f;

            int i_v_index = 0;

            // With one cell per decal, moving from index 2 to 1 rewrites mTriangles[6..11] to 4,
            // 5, 6, 6, 5, 7.
            int i_v_ii = mIndex * mSegNumX * mSegNumZ * 6;

            for (int i_z = 0; i_z < mSegNumZ; i_z++)
            {
                for (int i_x = 0; i_x < mSegNumX; i_x++)
                {
                    mTriangles[i_v_ii++] = mIndex * mSegNumX * mSegNumZ * 4 + i_v_index;
                    mTriangles[i_v_ii++] = mIndex * mSegNumX * mSegNumZ * 4 + 1 + i_v_index;
                    mTriangles[i_v_ii++] = mIndex * mSegNumX * mSegNumZ * 4 + 2 + i_v_index;
                    mTriangles[i_v_ii++] = mIndex * mSegNumX * mSegNumZ * 4 + 2 + i_v_index;
                    mTriangles[i_v_ii++] = mIndex * mSegNumX * mSegNumZ * 4 + 1 + i_v_index;
                    mTriangles[i_v_ii++] = mIndex * mSegNumX * mSegNumZ * 4 + 3 + i_v_index;

                    i_v_index += 4;
                }
            }
        }
    }

    #endregion
}
