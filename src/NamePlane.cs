/*
 * Draws screen-space labels and health bars as one combined mesh that is rebuilt every frame.
 * Planes are kept by name, and each frame Update asks every plane to rebuild its own vertex,
 * triangle, normal and UV lists from its world anchor. Update then appends those lists to shared
 * buffers and uploads the result. Each plane projects its anchor to screen space, lays out pixel
 * rectangles around it, and maps them back to world points with ScreenToWorldPoint so the quads
 * face the camera. A running index offset passes through every plane and glyph update so that
 * triangle indices point into the combined vertex list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class NamePlane : MonoBehaviour
{
	private MeshFilter mMeshFilter;
	private MeshRenderer mMeshRenderer;

	public Camera rendererCamera;
	public Font font;

	/// <summary>
	/// Per-frame buffers for the combined mesh; Update clears them first and refills them only from
	/// planes that produced geometry.
	/// </summary>
	public ClearFastList<int> trs = new ClearFastList<int>(128);
	public ClearFastList<Vector2> uvs = new ClearFastList<Vector2>(128);
	public ClearFastList<Vector3> vers = new ClearFastList<Vector3>(128);
	public ClearFastList<Vector3> nors = new ClearFastList<Vector3>(128);
	public ClearFastList<Color32> cols = new ClearFastList<Color32>(128);

	/// <summary>
	/// Plane names must be unique; both add methods return null for a name that is already taken.
	/// </summary>
	private Dictionary<string, Plane> mPlanes = new Dictionary<string, Plane>();

	void Awake()
	{
		mMeshFilter = GetComponent<MeshFilter>();
		mMeshRenderer = GetComponent<MeshRenderer>();
		// Gives this component its own mesh, which Update clears and refills every frame.
		mMeshFilter.mesh = new Mesh();
		this.gameObject.isStatic = true;
	}

	public TextPlane addStringPlane(string planename, string str, Vector3 c, Font ft)
	{
		// Also returns null when ft is not this component's font, because every plane shares the
		// one renderer material, whose texture is set from this font below.
		if(mPlanes.ContainsKey(planename)) return null;
		if(font!=ft)return null;

		mMeshRenderer.material.mainTexture = ft.material.mainTexture;
		// Falls back to the main camera when none was assigned; Update projects every plane with
		// this camera.
		if(!rendererCamera) rendererCamera = Camera.main;

		TextPlane tp = new TextPlane(str,font);
		tp.name=planename;
		tp.visible = true;
		tp.center = c;
		tp.parent = this;
		mPlanes.Add(planename,tp);
		return tp;
	}

	public HPPlane addHPPlane(string planename, Vector3 c, Vector4 uv)
	{
		if(mPlanes.ContainsKey(planename)) {
			Debug.Log(string.Format("addHPPlane failed due to duplicated plane name {0}",planename));
			return null;
		}

		if(!rendererCamera) 
			rendererCamera = Camera.main;

		HPPlane hp = new HPPlane();
		hp.name = planename;
		hp.visible = true;
		hp.center = c;
		hp.uv = uv;
		hp.parent = this;
		// The bar size is DataMgr.healthbarSize, the same size the HPPlane constructor uses to
		// work out its alignment offset.
		hp.size = DataMgr.healthbarSize;
		mPlanes.Add(planename,hp);
		return hp;

	}

	public Plane namePlane(string planename)
	{
		// Indexes the dictionary directly, so an unknown name throws KeyNotFoundException instead
		// of returning null.
		return mPlanes[planename];
	}

	public void removePlane(string planename)
	{
		if(mPlanes.ContainsKey(planename)) {
			mPlanes.Remove(planename);
		}
	}

	void Update()
	{
		vers.Clear();
		trs.Clear();
		nors.Clear();
		uvs.Clear();
		cols.Clear();
		mMeshFilter.mesh.Clear();
		int indexoffset = 0;
		// indexoffset counts the vertices already emitted; each plane offsets its triangle indices
		// by it and advances it by its own vertex count, so indices stay valid in the combined
		// arrays. A plane that returns false adds nothing and leaves the offset unchanged.
		foreach( KeyValuePair<string,Plane> kvp in mPlanes) {
			if(kvp.Value.update(ref indexoffset, rendererCamera)) {
				uvs.AddRange(kvp.Value.uvs);
				trs.AddRange(kvp.Value.trs);
				vers.AddRange(kvp.Value.vers);
				nors.AddRange(kvp.Value.nors);
				// One color per vertex, taken from the plane's color32, keeps the colors array the
				// same length as the vertices.
				for(int i=0;i<kvp.Value.vers.Count;++i) {
					cols.Add(kvp.Value.color32);
				}
			}
		}

		// With nothing visible, the mesh stays empty after the Clear above.
		if(vers.Count<=0)return;

		mMeshFilter.mesh.vertices = vers.ToArray();
		mMeshFilter.mesh.normals = nors.ToArray();
		mMeshFilter.mesh.triangles = trs.ToArray();
		mMeshFilter.mesh.colors32 = cols.ToArray();
		mMeshFilter.mesh.uv = uvs.ToArray();

		mMeshFilter.mesh.RecalculateBounds();
	}

	public enum Align
	{
		center,
		top,
		bottom,
		left,
		right,
		right_top,
		left_top,
		right_bottom,
		left_bottom
	}

	/// <summary>
	/// One glyph quad of a TextPlane; xOffset and yoffset place it inside the text block, and ci
	/// supplies its glyph size and UVs.
	/// </summary>
	public class Element
	{
		public char cha;
		public float xOffset;
		public float yoffset;
		public Vector2 leftTop;
		public CharacterInfo ci;

		public int[] trs=new int[6];
		public Vector2[] uvs = new Vector2[4];
		public Vector3[] vers = new Vector3[4];
		public Vector3[] nors = new Vector3[4];

		/// <summary>
		/// Rounds half away from zero to a whole pixel: 2.5 gives 3, -2.5 gives -3 and 1.4 gives 1,
		/// so quad edges land on pixel boundaries.
		/// </summary>
		float pixelAligned(float f)
		{
			return (int)(f+ (f>0 ? 0.5f : -0.5f));
		}

		public bool update(ref int indexoffset, Font ft, Vector3 p, Camera ca)
		{
			// p is the plane's screen anchor. x moves right by the glyph offset plus the block's
			// left edge, and y subtracts leftTop.y, so the zero or negative y values from
			// leftTopPosition raise the glyph.
			p.x += xOffset+leftTop.x;
			p.y -= leftTop.y+yoffset;
			float lx = pixelAligned(p.x);
			float rx = pixelAligned(p.x+ci.glyphWidth*Rector.xscale);
			float ty = pixelAligned(p.y);
			float by = pixelAligned(p.y-ci.glyphHeight*Rector.yscale);
			float z = pixelAligned(p.z);
			// Vertices run bottom-left, bottom-right, top-left, top-right; the triangles (0,2,1)
			// and (2,3,1) below depend on that order.
			vers[0] = ca.ScreenToWorldPoint(new Vector3(lx,by,z));
			vers[1] = ca.ScreenToWorldPoint(new Vector3(rx,by,z));
			vers[2] = ca.ScreenToWorldPoint(new Vector3(lx,ty,z));
			vers[3] = ca.ScreenToWorldPoint(new Vector3(rx,ty,z));

			trs[0] = indexoffset;	trs[1] = 2+indexoffset;	trs[2] = 1+indexoffset;
			trs[3] = 2+indexoffset; trs[4] = 3+indexoffset; trs[5] = 1+indexoffset;

			// Each normal points diagonally outward from its corner in the camera's right/up
			// plane.
			nors[0] = -ca.transform.right-ca.transform.up;
			nors[1] = ca.transform.right-ca.transform.up;
			nors[2] = -ca.transform.right+ca.transform.up;
			nors[3] = ca.transform.right+ca.transform.up;

			uvs[0] = ci.uvBottomLeft;
			uvs[1] = ci.uvBottomRight;
			uvs[2] = ci.uvTopLeft;
			uvs[3] = ci.uvTopRight;

			// Each glyph uses four vertices, so the next glyph receives the advanced offset.
			indexoffset+=4;
			return true;
		}
	};

	/// <summary>
	/// Base for everything NamePlane draws: center is the world anchor, screenCenter is its
	/// projected screen point, and the subclasses create the four lists, which hold this plane's
	/// geometry for the current frame.
	/// </summary>
	public class Plane
	{
		public NamePlane parent;
		public string name=string.Empty;
		public bool visible=true;
		public Vector4 uv=Vector4.zero;
		public Vector2 size=Vector2.zero;
		public Vector2 leftTop=Vector2.zero;
		public Vector3 center=Vector3.zero;
		public Vector3 screenCenter=Vector3.zero;
		public ClearFastList<int>	trs;
		public ClearFastList<Vector2> uvs;
		public ClearFastList<Vector3> vers;
		public ClearFastList<Vector3> nors;
		public List<Element> elements;
		public Color32 color32 = Color.white;

		public virtual bool update(ref int indexoffset, Camera ca)
		{
			// The lists are cleared before the visibility checks, so a hidden or off-screen plane
			// leaves no geometry from an earlier frame.
			vers.Clear();
			trs.Clear();
			nors.Clear();
			uvs.Clear();

			if(!visible) return false;
			// Utility.inCamera fills screenCenter, which the subclasses build on; returning false
			// here skips the plane without advancing indexoffset.
			if(!Utility.inCamera(ca,center,out screenCenter))return false;

			return true;
		}

		/// <summary>
		/// Returns the screen-pixel offset from the anchor to the block's top-left corner. For size
		/// (100, 20), center gives (-50, -10), bottom gives (-50, -20) and right_top gives (-100,
		/// 0).
		/// </summary>
		public Vector2 leftTopPosition(Vector2 size, Align al)
		{
			Vector2 r=Vector3.zero;
			switch(al)
			{
				case Align.center:
					r.x = -size.x/2; r.y = -size.y/2;
					break;
				case Align.top:
					r.x = -size.x/2; r.y = 0;
					break;
				case Align.bottom:
					r.x = -size.x/2; r.y = -size.y;
					break;
				case Align.left:
					r.x = 0; r.y = -size.y/2;
					break;
				case Align.right:
					r.x = -size.x; r.y = -size.y/2;
					break;
				case Align.left_top:
					r.x = 0; r.y = 0;
					break;
				case Align.left_bottom:
					r.x = 0; r.y = -size.y;
					break;
				case Align.right_top:
					r.x = -size.x; r.y = 0;
					break;
				case Align.right_bottom:
					r.x = -size.x; r.y = -size.y;
					break;
			}
			return r;
		}
	}

	/// <summary>
	/// A health bar made of two quads split at rate times its width; a rate of 1 puts the split at
	/// the right edge.
	/// </summary>
	public class HPPlane : Plane
	{
		public float rate=1.0f;
		public HPPlane()
		{
			// Align.bottom on the health bar size gives (-width/2, -height). With size set to the
			// same value, as addHPPlane does, the bar is centered horizontally and spans from
			// height pixels below the anchor up to the anchor.
			leftTop = leftTopPosition(DataMgr.healthbarSize,Align.bottom);
			elements  = new List<Element>(1);
			trs = new ClearFastList<int>(12);
			uvs = new ClearFastList<Vector2>(6);
			vers = new ClearFastList<Vector3>(6);
			nors = new ClearFastList<Vector3>(6);

		}

		public override bool update(ref int indexoffset, Camera ca)
		{
			if(!base.update(ref indexoffset, ca)) return false;
			screenCenter.x += leftTop.x;
			screenCenter.y += leftTop.y;
			float l = screenCenter.x;
			float r = screenCenter.x+size.x;
			float t = screenCenter.y;
			float b = screenCenter.y+size.y;
			float z = screenCenter.z;
			// With a width of 60 and a rate of 0.75, the split sits 45 pixels right of l.
			float midx = screenCenter.x + size.x*rate;
			// The left quad samples U from uv.x to uv.z*vo and the right quad from uv.z*vo to
			// uv.z, with vo switching from 0.48 to 0.52 once rate is 0.01 or less.
			float vo = rate>0.01f ? 0.48f : 0.52f;
			// Vertex order is left/b, split/b, left/t, split/t, right/t, right/b; vertices 1 and 3
			// are shared by both quads.
			vers.Add(ca.ScreenToWorldPoint(new Vector3(l,b,z)));
			vers.Add(ca.ScreenToWorldPoint(new Vector3(midx,b,z)));
			vers.Add(ca.ScreenToWorldPoint(new Vector3(l,t,z)));
			vers.Add(ca.ScreenToWorldPoint(new Vector3(midx,t,z)));
			vers.Add(ca.ScreenToWorldPoint(new Vector3(r,t,z)));
			vers.Add(ca.ScreenToWorldPoint(new Vector3(r,b,z)));

			nors.Add(-ca.transform.right-ca.transform.up);
			nors.Add(-ca.transform.up);
			nors.Add(-ca.transform.right+ca.transform.up);
			nors.Add(ca.transform.up);
			nors.Add(ca.transform.right+ca.transform.up);
			nors.Add(ca.transform.right-ca.transform.up);

			// The first two triangles form the left quad, (0,2,1) and (2,3,1); the last two form
			// the right quad, (1,3,5) and (4,5,3).
			trs.Add(indexoffset);	trs.Add(2+indexoffset);	trs.Add(1+indexoffset);
			trs.Add(2+indexoffset); trs.Add(3+indexoffset); trs.Add(1+indexoffset);
			trs.Add(1+indexoffset); trs.Add(3+indexoffset); trs.Add(5+indexoffset);
			trs.Add(4+indexoffset); trs.Add(5+indexoffset); trs.Add(3+indexoffset);

			uvs.Add(new Vector2(uv.x,uv.y));
			uvs.Add(new Vector2(uv.z*vo,uv.y));
			uvs.Add(new Vector2(uv.x,uv.w));
			uvs.Add(new Vector2(uv.z*vo,uv.w));
			uvs.Add(new Vector2(uv.z,uv.w));
			uvs.Add(new Vector2(uv.z,uv.y));
			indexoffset+=6;

			return true;
		}
	};

	/// <summary>
	/// A text label laid out once from its string at construction; its quads are rebuilt every
	/// frame from the stored glyph elements.
	/// </summary>
	public class TextPlane : Plane
	{
		public Font font;

		public TextPlane(string str, Font ft, Align al)
		{
			createStringPlane(str,ft,al);
		}
		public TextPlane(string str, Font ft)
		{
			createStringPlane(str,ft,Align.bottom);
		}

		public class CharInfo
		{
			public char cha;
			public CharacterInfo ci;
		}

		void createStringPlane(string str, Font fnt, Align al)
		{
			// A one-pixel gap between glyphs, not multiplied by Rector.xscale.
			int xpad = 1;
			Vector2 gsize = Vector2.zero;
			ArrayList chars = new ArrayList();
			font = fnt;

			for(int i=0;i<str.Length;++i) {
				CharacterInfo c;
				// Characters the font cannot supply are skipped. The width adds up the scaled
				// glyph widths and the pads between them, and the height is the tallest scaled
				// glyph: glyphs 10 and 12 wide with xscale 1 give a width of 23.
				if(fnt.GetCharacterInfo(str[i],out c)) {
					float height = c.glyphHeight*Rector.yscale;
					gsize.x += c.glyphWidth*Rector.xscale + (i<str.Length-1?xpad:0);
					gsize.y = gsize.y<height ? height : gsize.y;
					CharInfo ch = new CharInfo();
					ch.cha = str[i];
					ch.ci = c;
					chars.Add(ch);
				}
			}

			// The block's top-left offset is computed once from the measured size and copied into
			// every element.
			leftTop = leftTopPosition(gsize,al);

			int count = chars.Count;
			elements  = new List<Element>(count);
			trs = new ClearFastList<int>(count*6);
			uvs = new ClearFastList<Vector2>(count*4);
			vers = new ClearFastList<Vector3>(count*4);
			// count*16 is more than the count*4 normals that are actually added; the list only
			// needs to be at least large enough.
			nors = new ClearFastList<Vector3>(count*16);

			float x = 0;
			for(int i=0;i<count;++i)
			{
				CharInfo ch = chars[i] as CharInfo;
				Element e = new Element();
				e.cha = ch.cha;
				e.ci = ch.ci;
				e.xOffset = x;
				e.yoffset = gsize.y-(ch.ci.maxY+3)*Rector.yscale;
				e.leftTop = leftTop;
				elements.Add(e);
				// Advances by the scaled width plus the pad, matching the measuring loop, so in
				// the example above the second glyph starts at x = 11.
				x += ch.ci.glyphWidth*Rector.xscale + xpad;
			}
		}

		public override bool update(ref int indexoffset, Camera ca)
		{
			if(!base.update(ref indexoffset, ca)) return false;

			// Each glyph appends four vertices and advances indexoffset, so glyphs follow one
			// another in the combined mesh.
			for(int i=0;i<elements.Count;++i) {
				Element e = elements[i];
				if(e.update(ref indexoffset, font, screenCenter, ca)) {
					uvs.AddRange(e.uvs);
					trs.AddRange(e.trs);
					vers.AddRange(e.vers);
					nors.AddRange(e.nors);
				}
			}
			return true;
		}
	};
}
