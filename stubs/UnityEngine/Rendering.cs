// Unity stand-in: renderers, meshes, materials (property bag), shaders, and the inert drawing calls (Graphics, QualitySettings, Projector, ParticleSystem, ScreenCapture).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
	// Which component an instanced material, mesh or animation state belongs to. Kept outside the components'
	// fields so that a component cloned by Instantiate (MemberwiseClone) does not own the original's instances.
	internal static class InstanceOwners
	{
		static readonly ConditionalWeakTable<object, object> sOwners = new ConditionalWeakTable<object, object>();

		internal static bool Owns(object owner, object thing)
		{
			object o;
			return sOwners.TryGetValue(thing, out o) && ReferenceEquals(o, owner);
		}

		internal static void Claim(object owner, object thing)
		{
			sOwners.AddOrUpdate(thing, owner);
		}
	}

	public class Renderer : Component
	{
		bool mEnabled = true;
		Material[] mMaterials = new Material[0];
		ShadowCastingMode mShadowCastingMode = ShadowCastingMode.On;
		bool mReceiveShadows = true;
		bool mUseLightProbes = true;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }
		public ShadowCastingMode shadowCastingMode { get { return mShadowCastingMode; } set { mShadowCastingMode = value; } }
		public bool receiveShadows { get { return mReceiveShadows; } set { mReceiveShadows = value; } }
		public bool useLightProbes { get { return mUseLightProbes; } set { mUseLightProbes = value; } }

		public Material sharedMaterial { get { return mMaterials.Length > 0 ? mMaterials[0] : null; } }

		// Reading material(s) gives this renderer its own copies of the shared materials, as Unity does.
		// The array is replaced, never written in place, because a clone may share it.
		public Material material
		{
			get
			{
				if (mMaterials.Length == 0 || mMaterials[0] == null) return null;
				if (!InstanceOwners.Owns(this, mMaterials[0])) {
					Material[] a = (Material[])mMaterials.Clone();
					a[0] = Instance(a[0]);
					mMaterials = a;
				}
				return mMaterials[0];
			}
			set
			{
				Material[] a = mMaterials.Length > 0 ? (Material[])mMaterials.Clone() : new Material[1];
				a[0] = value;
				mMaterials = a;
			}
		}

		public Material[] materials
		{
			get
			{
				Material[] a = (Material[])mMaterials.Clone();
				for (int i = 0; i < a.Length; i++)
					if (a[i] != null && !InstanceOwners.Owns(this, a[i])) a[i] = Instance(a[i]);
				mMaterials = (Material[])a.Clone();
				return a;
			}
			set { mMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		Material Instance(Material shared)
		{
			Material m = new Material(shared);
			m.name = shared.name + " (Instance)";
			InstanceOwners.Claim(this, m);
			return m;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		Mesh mMesh;

		// Like Renderer.material: reading gives this filter its own copy of a mesh it does not own yet
		// (a new empty one when it has none, as Unity does).
		public Mesh mesh
		{
			get
			{
				if (mMesh == null) {
					mMesh = new Mesh();
					InstanceOwners.Claim(this, mMesh);
				} else if (!InstanceOwners.Owns(this, mMesh)) {
					Mesh m = new Mesh(mMesh);
					m.name = mMesh.name + " Instance";
					mMesh = m;
					InstanceOwners.Claim(this, m);
				}
				return mMesh;
			}
			set
			{
				mMesh = value;
				if (value != null) InstanceOwners.Claim(this, value);
			}
		}
	}

	public class Mesh : Object
	{
		Vector3[] mVertices = new Vector3[0];
		Vector3[] mNormals = new Vector3[0];
		Vector2[] mUv = new Vector2[0];
		Color32[] mColors32 = new Color32[0];
		int[] mTriangles = new int[0];

		public Mesh()
		{
		}

		internal Mesh(Mesh other)
		{
			mVertices = other.mVertices;
			mNormals = other.mNormals;
			mUv = other.mUv;
			mColors32 = other.mColors32;
			mTriangles = other.mTriangles;
		}

		// Arrays are copied in and out, as Unity's are.
		public Vector3[] vertices { get { return (Vector3[])mVertices.Clone(); } set { mVertices = Copy(value); } }
		public Vector3[] normals { get { return (Vector3[])mNormals.Clone(); } set { mNormals = Copy(value); } }
		public Vector2[] uv { get { return (Vector2[])mUv.Clone(); } set { mUv = Copy(value); } }
		public Color32[] colors32 { get { return (Color32[])mColors32.Clone(); } set { mColors32 = Copy(value); } }
		public int[] triangles { get { return (int[])mTriangles.Clone(); } set { mTriangles = Copy(value); } }

		static T[] Copy<T>(T[] a)
		{
			return a == null ? new T[0] : (T[])a.Clone();
		}

		public void Clear()
		{
			mVertices = new Vector3[0];
			mNormals = new Vector3[0];
			mUv = new Vector2[0];
			mColors32 = new Color32[0];
			mTriangles = new int[0];
		}

		// Nothing reads bounds or normals back; they only matter for drawing.
		public void RecalculateBounds()
		{
		}

		public void RecalculateNormals()
		{
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();

		internal Shader()
		{
		}

		// Every name finds a shader; the same name always finds the same one.
		public static Shader Find(string name)
		{
			Shader s;
			if (!sShaders.TryGetValue(name, out s) || s == null) {
				s = new Shader();
				s.name = name;
				sShaders[name] = s;
			}
			return s;
		}

		public bool isSupported { get { return true; } }
	}

	// A property bag: colours, textures and texture offsets by property name.
	public class Material : Object
	{
		Shader mShader;
		Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> mOffsets = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			mShader = shader;
		}

		internal Material(Material source)
		{
			mShader = source.mShader;
			mColors = new Dictionary<string, Color>(source.mColors);
			mTextures = new Dictionary<string, Texture>(source.mTextures);
			mOffsets = new Dictionary<string, Vector2>(source.mOffsets);
			name = source.name;
		}

		public Shader shader { get { return mShader; } set { mShader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Vector2 mainTextureOffset
		{
			get { Vector2 v; return mOffsets.TryGetValue("_MainTex", out v) ? v : Vector2.zero; }
			set { SetTextureOffset("_MainTex", value); }
		}

		// The stand-in has no shader sources: a material has the common _Color and _MainTex and whatever was set.
		public bool HasProperty(string name)
		{
			return name == "_Color" || name == "_MainTex" || mColors.ContainsKey(name) || mTextures.ContainsKey(name) || mOffsets.ContainsKey(name);
		}

		public void SetColor(string name, Color value)
		{
			mColors[name] = value;
		}

		public Color GetColor(string name)
		{
			Color c;
			if (mColors.TryGetValue(name, out c)) return c;
			return name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string name, Texture value)
		{
			mTextures[name] = value;
		}

		internal Texture GetTexture(string name)
		{
			Texture t;
			return mTextures.TryGetValue(name, out t) ? t : null;
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			mOffsets[name] = value;
		}
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
		{
		}
	}

	public static class QualitySettings
	{
		static readonly string[] sNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int sLevel = 5;

		public static string[] names { get { return (string[])sNames.Clone(); } }

		public static int GetQualityLevel()
		{
			return sLevel;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			sLevel = Math.Max(0, Math.Min(index, sNames.Length - 1));
		}
	}

	public class Projector : Behaviour
	{
	}

	public class ParticleSystem : Component
	{
		public void Play()
		{
		}
	}

	public static class ScreenCapture
	{
		// Nothing is drawn, so there is nothing to save.
		public static void CaptureScreenshot(string filename)
		{
		}
	}
}
