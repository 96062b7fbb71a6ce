// Unity stand-in: Resources.Load from the asset folder (UnityStandIn.Engine.AssetsPath, default Assets/Resources), which holds:
//
// 1. Prefab placeholders: "<path>.prefab", one JSON object per prefab (comments and trailing commas allowed):
//      { "name": "character2",                      optional; the file's name by default
//        "active": true, "tag": "Player", "layer": 8, "static": false,                 optional
//        "position": [0, 0, 0], "rotation": [0, 90, 0], "scale": [1, 1, 1],           local; rotation in Euler degrees
//        "components": [ { "type": "BoxCollider", "size": [1, 2, 1], "center": [0, 1, 0] },
//                        { "type": "GameData", "charName": "@trail", "hurtSound": "@:AudioSource" } ],
//        "children": [ { "name": "trail", ... same keys ... } ] }
//    A component's type is a class name (UnityEngine's or the game's); "type": "Transform" sets the object's own
//    Transform. Every other key is an inspector value, set on the field of that name (any visibility, base classes
//    too) or else on the property of that name. Values by the member's type: numbers, true/false, strings; enums by
//    name; Vector2/3/4, Color ([r,g,b] or [r,g,b,a], 0..1), Color32 (0..255), Rect ([x,y,w,h]) and Quaternion
//    ([x,y,z] Euler degrees or [x,y,z,w]) as arrays; arrays and List<T> as arrays; other classes as objects of
//    their fields. A reference to an Object is a string: "@path" for an object inside the prefab (path of child
//    names from the root, "@" the root itself; ":Type" after it picks a component, otherwise the member's type
//    decides: GameObject, Transform or the first component of that type), any other string is a Resources path
//    loaded with the member's type ("materials/charcircle"); null for none.
//
// 2. Blank art: one list, "blank.txt", a line per asset: "path type [width height]" ('#' starts a comment), e.g.
//      ui/hp Texture2D 64 16
//      materials/charcircle Material
//      sounds/CaptureFlag-1 AudioClip
//    The type is a UnityEngine class name (Texture2D, Texture, Material, AudioClip, Font, Mesh, AnimationClip,
//    GameObject, ...). Textures are opaque white, 4x4 unless a size is given. The asset's name is the path's last part.
//
// An asset is built once and the same object is returned for the path afterwards, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, List<Object>> sCache = new Dictionary<string, List<Object>>();
		static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
		static List<(string path, string type, int w, int h)> sBlanks;

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (Object o in Find(path))
				if (systemTypeInstance.IsInstanceOfType(o)) return o;
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { mDone = true, mProgress = 1f };
		}

		internal static void ClearCache()
		{
			sCache.Clear();
			sBlanks = null;
		}

		static List<Object> Find(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			List<Object> list;
			if (sCache.TryGetValue(path, out list)) return list;
			list = new List<Object>();
			sCache[path] = list;
			string file = Path.Combine(Engine.AssetsPath, path + ".prefab");
			if (File.Exists(file)) {
				try {
					BuildPrefab(file, path, list);
				} catch (Exception e) {
					Debug.LogError("Prefab " + file + ": " + e.Message);
				}
			}
			foreach (var b in Blanks())
				if (b.path == path) list.Add(MakeBlank(path, b.type, b.w, b.h));
			return list;
		}

		// ---- blank art

		static List<(string path, string type, int w, int h)> Blanks()
		{
			if (sBlanks is not null) return sBlanks;
			sBlanks = new List<(string, string, int, int)>();
			string file = Path.Combine(Engine.AssetsPath, "blank.txt");
			if (!File.Exists(file)) return sBlanks;
			foreach (string raw in File.ReadAllLines(file)) {
				int hash = raw.IndexOf('#');
				string[] t = (hash >= 0 ? raw.Substring(0, hash) : raw).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (t.Length < 2) continue;
				int w = 4, h = 4, n = t.Length;
				if (n >= 4 && int.TryParse(t[n - 2], out int pw) && int.TryParse(t[n - 1], out int ph)) { w = pw; h = ph; n -= 2; }
				sBlanks.Add((string.Join(" ", t, 0, n - 1).Trim('/'), t[n - 1], w, h));
			}
			return sBlanks;
		}

		static Object MakeBlank(string path, string typeName, int w, int h)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Type type = FindType(typeName);
			Object o;
			if (type == typeof(Texture2D) || type == typeof(Texture)) {
				Texture2D tex = new Texture2D(w, h);
				for (int i = 0; i < tex.mPixels.Length; i++) tex.mPixels[i] = new Color32(255, 255, 255, 255);
				o = tex;
			} else if (type == typeof(Material)) {
				o = new Material(Shader.Find("Standard"));
			} else if (type == typeof(GameObject)) {
				o = new GameObject(name, true);
			} else if (type is not null && typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)) {
				o = (Object)Activator.CreateInstance(type, true);
			} else {
				throw new ArgumentException("blank.txt: " + path + ": unknown asset type " + typeName);
			}
			o.name = name;
			return o;
		}

		// ---- prefabs

		static void BuildPrefab(string file, string path, List<Object> list)
		{
			JsonDocumentOptions opts = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), opts)) {
				List<(object, JsonElement)> values = new List<(object, JsonElement)>();
				GameObject root = BuildObject(doc.RootElement, null, path.Substring(path.LastIndexOf('/') + 1), values);
				list.Add(root);
				foreach ((object target, JsonElement e) in values) SetMembers(target, e, root);
			}
		}

		static GameObject BuildObject(JsonElement e, Transform parent, string defaultName, List<(object, JsonElement)> values)
		{
			JsonElement v;
			GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName, true);
			Transform t = go.mTransform;
			if (parent is not null) { t.mParent = parent; parent.mChildren.Add(t); }
			if (e.TryGetProperty("active", out v)) go.mActiveSelf = v.GetBoolean();
			if (e.TryGetProperty("tag", out v)) go.mTag = v.GetString();
			if (e.TryGetProperty("layer", out v)) go.mLayer = v.GetInt32();
			if (e.TryGetProperty("static", out v)) go.mStatic = v.GetBoolean();
			if (e.TryGetProperty("position", out v)) t.mLocalPosition = (Vector3)Convert(v, typeof(Vector3), null);
			if (e.TryGetProperty("rotation", out v)) t.mLocalRotation = (Quaternion)Convert(v, typeof(Quaternion), null);
			if (e.TryGetProperty("scale", out v)) t.mLocalScale = (Vector3)Convert(v, typeof(Vector3), null);
			if (e.TryGetProperty("components", out v)) {
				foreach (JsonElement c in v.EnumerateArray()) {
					string typeName = c.GetProperty("type").GetString();
					Type type = FindType(typeName);
					if (type is null || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("unknown component type " + typeName);
					values.Add((type == typeof(Transform) ? t : go.AddComponent(type), c));
				}
			}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement c in v.EnumerateArray()) BuildObject(c, t, "GameObject", values);
			return go;
		}

		static void SetMembers(object target, JsonElement e, GameObject root)
		{
			foreach (JsonProperty p in e.EnumerateObject()) {
				if (p.Name == "type" && target is Component) continue;
				MemberInfo m = FindMember(target.GetType(), p.Name);
				if (m is FieldInfo f) f.SetValue(target, Convert(p.Value, f.FieldType, root));
				else if (m is PropertyInfo pi) pi.SetValue(target, Convert(p.Value, pi.PropertyType, root));
				else throw new ArgumentException(target.GetType().Name + " has no field or property " + p.Name);
			}
		}

		static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t is not null; t = t.BaseType) {
				FieldInfo f = t.GetField(name, flags);
				if (f is not null) return f;
			}
			for (Type t = type; t is not null; t = t.BaseType) {
				PropertyInfo p = t.GetProperty(name, flags);
				if (p is not null && p.CanWrite) return p;
			}
			return null;
		}

		static float F(JsonElement a, int i) { return a.GetArrayLength() > i ? a[i].GetSingle() : 0f; }

		static object Convert(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.GetString();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString().Replace('|', ',')) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
			if (t == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
			if (t == typeof(Vector4)) return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
			if (t == typeof(Rect)) return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
			if (t == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
			if (t == typeof(Color32)) return new Color32((byte)F(v, 0), (byte)F(v, 1), (byte)F(v, 2), v.GetArrayLength() > 3 ? (byte)F(v, 3) : (byte)255);
			if (t == typeof(Quaternion))
				return v.GetArrayLength() == 4 ? new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3)) : Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2));
			if (typeof(Object).IsAssignableFrom(t)) return Reference(v.GetString(), t, root);
			if (t.IsArray) {
				Array a = Array.CreateInstance(t.GetElementType(), v.GetArrayLength());
				for (int i = 0; i < a.Length; i++) a.SetValue(Convert(v[i], t.GetElementType(), root), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
				return list;
			}
			object o = Activator.CreateInstance(t, true);
			SetMembers(o, v, root);
			return o;
		}

		static object Reference(string s, Type t, GameObject root)
		{
			if (!s.StartsWith("@")) return Load(s, t);
			string path = s.Substring(1);
			string typeName = null;
			int colon = path.IndexOf(':');
			if (colon >= 0) { typeName = path.Substring(colon + 1); path = path.Substring(0, colon); }
			Transform tr = path.Length == 0 ? root.mTransform : root.mTransform.Find(path);
			if (tr is null) throw new ArgumentException("no object " + path + " in the prefab");
			Type want = typeName is not null ? FindType(typeName) : t == typeof(Object) ? typeof(GameObject) : t;
			if (want == typeof(GameObject)) return tr.mGameObject;
			foreach (Component c in tr.mGameObject.mComponents)
				if (want is not null && want.IsInstanceOfType(c)) return c;
			throw new ArgumentException("no " + (typeName ?? t.Name) + " on " + s);
		}

		static Type FindType(string name)
		{
			Type type;
			if (sTypes.TryGetValue(name, out type)) return type;
			type = typeof(Object).Assembly.GetType("UnityEngine." + name);
			if (type is null)
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
					if ((type = a.GetType(name)) != null) break;
			if (type is not null) sTypes[name] = type;
			return type;
		}
	}
}
