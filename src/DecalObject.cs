/*
 * A MonoBehaviour that owns one mesh holding many decals batched together. setup must run first to
 * cache the mesh components and allocate the shared vertex, color, UV, normal and triangle lists.
 * add builds a Decal that appends its block to those lists and then rewrites the whole mesh.
 * remove cuts a block out and renumbers the decals after it. Decals edit the lists directly, and
 * Update uploads them whenever needRefreshVertexs or needRefreshAlphas is set.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("SpecialEfx/DecalObject")]
public class DecalObject : MonoBehaviour {

	#region Private members

	private MeshFilter mMeshFilter;
	private MeshRenderer mMeshRenderer;

	private float mRenderLayer = 0.001f;
	private float mDecalWidth = 1.0f;
	private float mDecalLength = 1.0f;
	private int mDecalSegNumX = 1;
    private int mDecalSegNumZ = 1;

	#endregion

	#region Private fields

	private List<int> mTriangles;
	private List<Vector2> mUVs;
	private List<Color32> mColors;
	private List<Vector3> mVertexs;
	private List<Vector3> mNormals;

	/// <summary>
	/// Decals are kept in block order, so a decal's position in this list equals its index.
	/// </summary>
	private List<Decal> mDecals;	

	/// <summary>
	/// Callers set these after moving or fading decals, and Update uploads on every frame while
	/// they stay true.
	/// </summary>
	public bool needRefreshVertexs = false;
	public bool needRefreshAlphas = false;

	#endregion

    #region Getters and Setters

    public MeshRenderer render
    {
        get 
        {
            return mMeshRenderer;
        }
    }

    #endregion

    public void Update()
    {
        if (needRefreshVertexs)
        {
            refreshVertexs();
        }

        if (needRefreshAlphas)
        {
            refreshAlphas();
        }
    }

    #region Extension methods

    /// <summary>
	/// This method must be called Immediately after adding component.
	/// </summary>
	/// <param name="rlayer">distance with hit ground. 离地面距离</param>
	/// <param name="decalWidth">width of decal object batch objects. 贴花批对象宽度</param>
	/// <param name="decalLength">length of decal object batch objects. 贴花批对象长度</param>
	/// <param name="decalXSegNum">x segment numbers of decal object batch objects. 贴花批对象宽度分割数</param>
	/// <param name="decalZSegNum">z segment numbers of decal object batch objects. 贴花批对象长度分割数</param>
    /// <param name="capacity">max capacity of object batch. 批对象大小容量</param>
    public void setup(float rlayer,
                      float decalWidth,
                      float decalLength,
                      int decalXSegNum,
                      int decalZSegNum,
                      int capacity)
    {
        mRenderLayer = rlayer;
        mDecalWidth = decalWidth;
        mDecalLength = decalLength;
        mDecalSegNumX = decalXSegNum;
        mDecalSegNumZ = decalZSegNum;

        mMeshFilter = GetComponent<MeshFilter>();
        mMeshRenderer = GetComponent<MeshRenderer>();
        mMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mMeshRenderer.receiveShadows = false;
        mMeshRenderer.useLightProbes = false;

		mDecals = new List<Decal>(capacity);
		// The capacities only preallocate: 20 decals of 2 by 2 cells reserve 480 triangle indices
		// and 320 vertices. The other lists take mVertexs.Count, which is zero at this point.
		mTriangles = new List<int>(capacity * decalXSegNum * decalZSegNum * 6); 
		mVertexs = new List<Vector3>(capacity * decalXSegNum * decalZSegNum * 4);
		mUVs = new List<Vector2>(mVertexs.Count);
		mColors = new List<Color32>(mVertexs.Count);
		mNormals = new List<Vector3>(mVertexs.Count);

		// Reading MeshFilter.mesh gives this filter its own mesh instance, which is emptied and
		// named after the GameObject.
		mMeshFilter.mesh.Clear();
		mMeshFilter.mesh.name = transform.name;
	}

    /// <summary>
    /// 对象池中添加划痕(贴花)
    /// </summary>
    /// <param name="pos">贴花对象添加开始位置</param>
    /// <returns>返回添加的贴花对象</returns>
    public Decal add (Vector3 pos) 
    {
        return add(pos, Color.white, true);
	}

    /// <summary>
    /// 对象池中添加划痕(贴花)
    /// </summary>
    /// <param name="pos">贴花对象添加开始位置</param>
    /// <param name="col">贴花对象颜色</param>
    /// <returns>返回添加的贴花对象</returns>

    public Decal add (Vector3 pos, Color col, bool visible = true) 
    {
		Decal _decal = new Decal(mDecals.Count,
                                 mRenderLayer, 
                                mDecalWidth, 
                                mDecalLength, 
                                mDecalSegNumX, 
                                mDecalSegNumZ, 
                                pos, 
                                col);

		_decal.setup(ref mTriangles, ref mVertexs, ref mNormals, ref mColors, ref mUVs);

		mDecals.Add(_decal);

		// Vertices are assigned before triangles, so the triangle indices never point past the
		// vertex array.
		mMeshFilter.mesh.vertices = mVertexs.ToArray();
		mMeshFilter.mesh.colors32 = mColors.ToArray();
		mMeshFilter.mesh.uv = mUVs.ToArray();
		mMeshFilter.mesh.normals = mNormals.ToArray();
		mMeshFilter.mesh.triangles = mTriangles.ToArray();
		mMeshFilter.mesh.RecalculateBounds();

		return _decal;
	}

    /// <summary>
    /// 对象中移除贴花
    /// </summary>
    /// <param name="decal">贴花对象</param>
	public void remove(Decal decal)
	{
		// Example: removing decal 1 of 3, with one cell each, deletes vertices 4..7 and triangle
		// entries 6..11. Decal 2 then becomes index 1, and its triangles are rewritten to use
		// vertices 4..7.
		int vertexStep = mDecalSegNumX * mDecalSegNumZ * 4;
		int triangleStep = mDecalSegNumX * mDecalSegNumZ * 6;

		mUVs.RemoveRange(decal.index * vertexStep, vertexStep);
		mColors.RemoveRange(decal.index * vertexStep, vertexStep);
		mNormals.RemoveRange(decal.index * vertexStep, vertexStep);
		mVertexs.RemoveRange(decal.index * vertexStep, vertexStep);

		mTriangles.RemoveRange(decal.index * triangleStep, triangleStep);

		mDecals.Remove(decal);

		// The loop starts at the removed decal's old index, which now holds the decal that
		// followed it.
		for (int i = decal.index; i < mDecals.Count; i++) {
			mDecals[i].index = i;
		}

		// The mesh is cleared first because the old triangles may reference vertices beyond the
		// new, shorter vertex array.
		mMeshFilter.mesh.Clear();
		mMeshFilter.mesh.vertices = mVertexs.ToArray();
		mMeshFilter.mesh.colors32 = mColors.ToArray();
		mMeshFilter.mesh.uv = mUVs.ToArray();
		mMeshFilter.mesh.normals = mNormals.ToArray();
		mMeshFilter.mesh.triangles = mTriangles.ToArray();
		mMeshFilter.mesh.RecalculateBounds();

		decal = null;
	}

	public void refreshVertexs()
	{
		mMeshFilter.mesh.vertices = mVertexs.ToArray();
		mMeshFilter.mesh.RecalculateBounds();
	}

	// 检查当前贴花的透明度
	public void refreshAlphas()
	{
		// Each call lowers the alpha of fading decals by 0.01 and uploads all colors. Because of
		// the Color32 rounding, a full alpha goes 255, 252, 249 and so on, so a fade takes about
		// 85 calls. Once alpha is under 0.01 the result is negative, the stored value clamps to 0,
		// and fadeOut is cleared.
		for (int i = 0; i < mDecals.Count; ++i)
		{
			var decal = mDecals[i];
			if (decal.fadeOut) 
			{
				Color c = decal.color;
				c.a -= 0.01f;
				decal.color = c;

				if (c.a < 0)
				{
					decal.fadeOut = false;
				}
			}
		}

		mMeshFilter.mesh.colors32 = mColors.ToArray();
	}

    #endregion
}
