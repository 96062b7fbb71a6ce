/*
 * Builds a ribbon-like trail mesh. Each frame, MotionTailRender clears its buffers and its mesh
 * and lets every MotionTail segment append vertices, normals, UVs, colours and triangle indices
 * into those shared lists. It then writes the lists into one mesh. A segment keeps a growing list
 * of vertex pairs, with a top vertex at firstVertexPos and a bottom one height below it. It adds a
 * new pair on each update and emits a quad for every two consecutive pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("SpecialEfx/MotionTailRender")]
public class MotionTailRender : MonoBehaviour
{
    private MeshFilter mMeshFilter;
    private MeshRenderer mMeshRenderer;

    private List<int> mTriangles = new List<int>();
    private List<Vector2> mUVs = new List<Vector2>();
    private List<Color32> mColors = new List<Color32>();
    private List<Vector3> mVertexs = new List<Vector3>();
    private List<Vector3> mNormals = new List<Vector3>();

    /// <summary>
    /// Segments are drawn in list order. addSegment returns the new segment so the caller can move
    /// it or remove it later.
    /// </summary>
    private List<MotionTail> mSegments = new List<MotionTail>(5);

    public MotionTail addSegment(Vector3 pos)
    {
        var segment = new MotionTail(pos);
        mSegments.Add(segment);
        return segment;
    }

    public void removeSegment(MotionTail segment)
    {
        mSegments.Remove(segment);
    }

    void Start()
    {
        mMeshFilter = GetComponent<MeshFilter>();
        mMeshFilter.mesh = new Mesh();
        this.gameObject.isStatic = false;
    }

    void Update()
    {
        mTriangles.Clear();
        mNormals.Clear();
        mVertexs.Clear();
        mColors.Clear();
        mUVs.Clear();
        // Everything is rebuilt every frame, so a removed segment disappears on the next frame.
        mMeshFilter.mesh.Clear();

        updateVertexs();

        // With no triangles, the mesh stays empty.
        if (mTriangles.Count < 1)
            return;

        mMeshFilter.mesh.vertices = mVertexs.ToArray();
        mMeshFilter.mesh.normals = mNormals.ToArray();
        mMeshFilter.mesh.triangles = mTriangles.ToArray();
        mMeshFilter.mesh.colors32 = mColors.ToArray();
        mMeshFilter.mesh.uv = mUVs.ToArray();
        // The recalculated normals replace the ones just assigned.
        mMeshFilter.mesh.RecalculateNormals();
        mMeshFilter.mesh.RecalculateBounds();
    }

    private void updateVertexs()
    {
        for (var i = 0; i < mSegments.Count; i++)
        {
            mSegments[i].update(ref mTriangles, ref mVertexs, ref mNormals, ref mColors, ref mUVs);
        }
    }
}

public class MotionTail
{
    public class Vertex
    {
        public Vector3 v;
        public Vector3 n;
        public Vector2 u;
        public Color32 c;

        public Vertex(Vector3 pos, Vector3 normal, Vector2 uv, Color32 color)
        {
            v = pos;
            n = normal;
            u = uv;
            c = color;
        }
    }

    public bool visible = true;
    public float height = 0.1f;
    public Vector3 firstVertexPos = Vector3.zero;

    /// <summary>
    /// Grows by two vertices per update. When the count is a multiple of 4 the next pair gets u 0,
    /// otherwise u 1.
    /// </summary>
    private List<Vertex> mVertexs = new List<Vertex>(18);

    public MotionTail(Vector3 pos)
    {
        firstVertexPos = pos;
        mVertexs.Add(new Vertex(firstVertexPos, Vector3.up, new Vector2(0, 0), Color.white));
        mVertexs.Add(new Vertex(firstVertexPos + Vector3.down * height, Vector3.down, new Vector2(0, 1), Color.white));
    }

    public void update(ref List<int> ts, ref List<Vector3> vs, ref List<Vector3> ns, ref List<Color32> cs, ref List<Vector2> us)
    {
        // Trace: the constructor leaves 2 vertices, so the first update adds a u=1 pair to reach 4
        // and emits the quad at i=0. The next update sees 4, adds a u=0 pair to reach 6, and emits
        // quads at i=0 and i=2.
        if (mVertexs.Count % 4 == 0)
        {
            mVertexs.Add(new Vertex(firstVertexPos, Vector3.up, new Vector2(0, 0), Color.white));
            mVertexs.Add(new Vertex(firstVertexPos + Vector3.down * height, Vector3.down, new Vector2(0, 1), Color.white));
        }
        else
        {
            mVertexs.Add(new Vertex(firstVertexPos, Vector3.up, new Vector2(1, 0), Color.white));
            mVertexs.Add(new Vertex(firstVertexPos + Vector3.down * height, Vector3.down, new Vector2(1, 1), Color.white));
        }
        // A quad needs two pairs; thanks to the constructor's pair, this holds from the first
        // update on.
        if (mVertexs.Count < 4) return;

        // Each quad copies its four vertices afresh, so the shared buffers gain 4 vertices and 6
        // indices per quad, with no vertices shared between quads.
        for (var i = 0; i < mVertexs.Count - 2; i += 2)
        {
            // This quad's first vertex in the shared list, past earlier quads and segments.
            var b = vs.Count;
            vs.Add(mVertexs[i].v);
            vs.Add(mVertexs[i + 1].v);
            vs.Add(mVertexs[i + 2].v);
            vs.Add(mVertexs[i + 3].v);

            ns.Add(mVertexs[i].n);
            ns.Add(mVertexs[i + 1].n);
            ns.Add(mVertexs[i + 2].n);
            ns.Add(mVertexs[i + 3].n);

            us.Add(mVertexs[i].u);
            us.Add(mVertexs[i + 1].u);
            us.Add(mVertexs[i + 2].u);
            us.Add(mVertexs[i + 3].u);

            cs.Add(mVertexs[i].c);
            cs.Add(mVertexs[i + 1].c);
            cs.Add(mVertexs[i + 2].c);
            cs.Add(mVertexs[i + 3].c);

            // Two triangles, (1,0,3) and (0,2,3) relative to b, cover the quad between pair i and
            // pair i+2.
            ts.Add(1 + b);
            ts.Add(b);
            ts.Add(3 + b);
            ts.Add(b);
            ts.Add(2 + b);
            ts.Add(3 + b);
        }
    }
}
