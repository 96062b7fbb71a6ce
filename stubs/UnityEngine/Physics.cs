// Unity stand-in: plain physics — ray, line and sphere casts against box, mesh (as its bounds box), capsule (CharacterController) and terrain colliders, layer masks, IgnoreCollision, CharacterController.Move, trigger enter/exit by overlap.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }

	/// <summary>
	/// Only point, normal and transform are public in this stub; the distance and collider kept
	/// inside have no public getters, unlike Unity's RaycastHit.
	/// </summary>
	public struct RaycastHit
	{
		internal Vector3 mPoint;
		internal Vector3 mNormal;
		internal float mDistance;
		internal Collider mCollider;

		public Vector3 point { get { return mPoint; } }
		public Vector3 normal { get { return mNormal; } }
		public Transform transform { get { return mCollider != null ? mCollider.transform : null; } }
	}

	/// <summary>
	/// Empty in this stub, unlike Unity's Collision, which carries the other collider, its contacts
	/// and the relative velocity.
	/// </summary>
	public class Collision
	{
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return PhysicsWorld.Cast(origin, direction, 0f, maxDistance, layerMask, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return PhysicsWorld.Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, out hitInfo);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = end - start;
			return PhysicsWorld.Cast(start, d, 0f, d.magnitude, layerMask, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return PhysicsWorld.Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, out hitInfo);
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			PhysicsWorld.SetIgnored(collider1, collider2, ignore);
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			PhysicsWorld.SetLayerIgnored(layer1, layer2, ignore);
		}
	}

	// World-space shape of a collider: an oriented box, a capsule (segment p0-p1 and radius) or a terrain heightfield.
	internal struct Shape
	{
		public const int Box = 1, Capsule = 2, Heightfield = 3;
		public int kind;
		public Vector3 c, ax, ay, az, h;
		public Vector3 p0, p1;
		public float r;
		public Vector3 tpos;
		public TerrainData td;
		public Vector3 min, max;

		public static Shape MakeBox(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 s = PhysicsWorld.LossyScale(t);
			Quaternion q = t.rotation;
			Shape b = new Shape();
			b.kind = Box;
			b.c = t.position + q * PhysicsWorld.Mul(center, s);
			b.ax = q * Vector3.right;
			b.ay = q * Vector3.up;
			b.az = q * Vector3.forward;
			Vector3 hs = PhysicsWorld.Mul(size, s) * 0.5f;
			b.h = new Vector3(Mathf.Abs(hs.x), Mathf.Abs(hs.y), Mathf.Abs(hs.z));
			Vector3 e = new Vector3(
				b.h.x * Mathf.Abs(b.ax.x) + b.h.y * Mathf.Abs(b.ay.x) + b.h.z * Mathf.Abs(b.az.x),
				b.h.x * Mathf.Abs(b.ax.y) + b.h.y * Mathf.Abs(b.ay.y) + b.h.z * Mathf.Abs(b.az.y),
				b.h.x * Mathf.Abs(b.ax.z) + b.h.y * Mathf.Abs(b.ay.z) + b.h.z * Mathf.Abs(b.az.z));
			b.min = b.c - e;
			b.max = b.c + e;
			return b;
		}

		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static float Comp(Vector3 v, int i) { return i == 0 ? v.x : (i == 1 ? v.y : v.z); }
		public static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
		public Vector3 Axis(int i) { return i == 0 ? ax : (i == 1 ? ay : az); }
		public float Half(int i) { return i == 0 ? h.x : (i == 1 ? h.y : h.z); }

		public bool TerrainHeight(float x, float z, out float y)
		{
			Vector3 size = td.size;
			float u = (x - tpos.x) / size.x, v = (z - tpos.z) / size.z;
			y = 0f;
			if (!(u >= 0f && u <= 1f && v >= 0f && v <= 1f)) return false;
			y = tpos.y + td.GetInterpolatedHeight(u, v);
			return true;
		}

		public Vector3 TerrainNormal(float x, float z)
		{
			Vector3 size = td.size;
			int res = Math.Max(2, td.heightmapResolution);
			float dx = size.x / (res - 1), dz = size.z / (res - 1);
			float u = (x - tpos.x) / size.x, v = (z - tpos.z) / size.z;
			float hl = td.GetInterpolatedHeight(u - dx / size.x, v), hr = td.GetInterpolatedHeight(u + dx / size.x, v);
			float hd = td.GetInterpolatedHeight(u, v - dz / size.z), hu = td.GetInterpolatedHeight(u, v + dz / size.z);
			return new Vector3((hl - hr) / (2f * dx), 1f, (hd - hu) / (2f * dz)).normalized;
		}

		// How far a sphere must move to stop touching this shape; false when it does not touch.
		public bool SpherePush(Vector3 sc, float sr, out Vector3 push)
		{
			push = Vector3.zero;
			if (kind == Box) {
				Vector3 d = sc - c;
				Vector3 q = c;
				bool inside = true;
				int best = 0;
				float bestGap = float.PositiveInfinity;
				for (int i = 0; i < 3; ++i) {
					float e = Dot(d, Axis(i)), hh = Half(i);
					if (e > hh || e < -hh) inside = false;
					q += Axis(i) * Mathf.Max(-hh, Mathf.Min(hh, e));
					float gap = hh - Mathf.Abs(e);
					if (gap < bestGap) { bestGap = gap; best = i; }
				}
				if (inside) {
					float e = Dot(d, Axis(best));
					push = Axis(best) * ((e >= 0f ? 1f : -1f) * (bestGap + sr));
					return true;
				}
				return PushFrom(sc - q, sr, out push);
			}
			if (kind == Capsule) {
				return PushFrom(sc - PhysicsWorld.ClosestOnSegment(p0, p1, sc), sr + r, out push);
			}
			if (kind == Heightfield) {
				float y;
				if (!TerrainHeight(sc.x, sc.z, out y) || sc.y - sr >= y) return false;
				push = new Vector3(0f, y - (sc.y - sr), 0f);
				return true;
			}
			return false;
		}

		static bool PushFrom(Vector3 d, float reach, out Vector3 push)
		{
			float dist = d.magnitude;
			push = Vector3.zero;
			if (dist >= reach) return false;
			push = dist < 1e-6f ? Vector3.up * reach : d * ((reach - dist) / dist);
			return true;
		}

		// First hit of a sphere of radius sr swept from o along unit d, within maxDist. A shape the sweep starts in is not hit.
		public bool Cast(Vector3 o, Vector3 d, float sr, float maxDist, out float t, out Vector3 n, out Vector3 p)
		{
			t = 0f; n = Vector3.up; p = o;
			Vector3 dummy;
			if (SpherePush(o, Mathf.Max(sr, 1e-5f), out dummy)) return false;
			if (kind == Box) {
				float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
				Vector3 rel = o - c;
				for (int i = 0; i < 3; ++i) {
					Vector3 a = Axis(i);
					float e = Dot(a, rel), f = Dot(a, d), hh = Half(i) + sr;
					if (Mathf.Abs(f) < 1e-9f) {
						if (e > hh || e < -hh) return false;
						continue;
					}
					float t1 = (-hh - e) / f, t2 = (hh - e) / f;
					if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
					if (t1 > tin) { tin = t1; n = f > 0f ? -a : a; }
					if (t2 < tout) tout = t2;
				}
				if (tin > tout || tin < 0f || tin > maxDist) return false;
				t = tin;
				p = o + d * t - n * sr;
				return true;
			}
			if (kind == Capsule) {
				float R = r + sr;
				float best = float.PositiveInfinity;
				Vector3 ba = p1 - p0, oa = o - p0;
				float baba = Dot(ba, ba), bard = Dot(ba, d), baoa = Dot(ba, oa);
				float qa = baba - bard * bard;
				if (qa > 1e-9f) {
					float qb = baba * Dot(d, oa) - baoa * bard;
					float qc = baba * Dot(oa, oa) - baoa * baoa - R * R * baba;
					float disc = qb * qb - qa * qc;
					if (disc >= 0f) {
						float tc = (-qb - (float)Math.Sqrt(disc)) / qa, y = baoa + tc * bard;
						if (tc >= 0f && y > 0f && y < baba) best = tc;
					}
				}
				best = Mathf.Min(best, SphereHit(o, d, p0, R));
				best = Mathf.Min(best, SphereHit(o, d, p1, R));
				if (best > maxDist) return false;
				t = best;
				Vector3 at = o + d * t;
				n = (at - PhysicsWorld.ClosestOnSegment(p0, p1, at)).normalized;
				p = at - n * sr;
				return true;
			}
			if (kind == Heightfield) {
				Vector3 size = td.size;
				Vector3 lo = new Vector3(tpos.x, tpos.y - sr - 0.01f, tpos.z);
				Vector3 hi = new Vector3(tpos.x + size.x, tpos.y + size.y + sr + 0.01f, tpos.z + size.z);
				float t0 = 0f, t1 = maxDist;
				for (int i = 0; i < 3; ++i) {
					float oi = Comp(o, i), di = Comp(d, i);
					if (Mathf.Abs(di) < 1e-9f) {
						if (oi < Comp(lo, i) || oi > Comp(hi, i)) return false;
						continue;
					}
					float a = (Comp(lo, i) - oi) / di, b = (Comp(hi, i) - oi) / di;
					if (a > b) { float s = a; a = b; b = s; }
					t0 = Mathf.Max(t0, a);
					t1 = Mathf.Min(t1, b);
				}
				if (t0 > t1) return false;
				int res = Math.Max(2, td.heightmapResolution);
				float step = Mathf.Max(0.02f, 0.5f * Mathf.Min(size.x, size.z) / (res - 1));
				step = Mathf.Max(step, (t1 - t0) / 20000f);
				float prevT = t0, prevF = Above(o + d * t0, sr);
				for (float tt = t0; ; ) {
					tt = Mathf.Min(tt + step, t1);
					float f = Above(o + d * tt, sr);
					if (prevF > 0f && f <= 0f) {
						float a = prevT, b = tt;
						for (int k = 0; k < 24; ++k) {
							float m = 0.5f * (a + b);
							if (Above(o + d * m, sr) > 0f) a = m; else b = m;
						}
						t = b;
						Vector3 at = o + d * t;
						float y;
						TerrainHeight(at.x, at.z, out y);
						p = new Vector3(at.x, y, at.z);
						n = TerrainNormal(at.x, at.z);
						return true;
					}
					prevT = tt;
					prevF = f;
					if (tt >= t1) return false;
				}
			}
			return false;
		}

		// Height of a sphere's bottom above the terrain surface (positive outside the terrain's area).
		float Above(Vector3 at, float sr)
		{
			float y;
			if (!TerrainHeight(at.x, at.z, out y)) return 1f;
			return at.y - sr - y;
		}

		static float SphereHit(Vector3 o, Vector3 d, Vector3 sc, float R)
		{
			Vector3 oc = o - sc;
			float b = Dot(oc, d), cc = Dot(oc, oc) - R * R;
			float disc = b * b - cc;
			if (disc < 0f) return float.PositiveInfinity;
			float t = -b - (float)Math.Sqrt(disc);
			return t >= 0f ? t : float.PositiveInfinity;
		}

		// Spheres covering a capsule, for overlap tests against other shapes.
		public void CapsuleSpheres(List<Vector3> into)
		{
			float len = (p1 - p0).magnitude;
			int n = Math.Max(1, (int)Math.Ceiling(len / Mathf.Max(r, 0.01f)));
			for (int i = 0; i <= n; ++i) into.Add(Vector3.Lerp(p0, p1, (float)i / n));
		}

		public static bool Overlap(Shape a, Shape b)
		{
			if (a.kind == 0 || b.kind == 0) return false;
			if (a.min.x > b.max.x || b.min.x > a.max.x || a.min.y > b.max.y || b.min.y > a.max.y || a.min.z > b.max.z || b.min.z > a.max.z)
				return false;
			if (a.kind == Heightfield) { Shape s = a; a = b; b = s; }
			if (a.kind == Heightfield) return false;
			if (a.kind == Box && b.kind == Box) return BoxBox(a, b);
			if (a.kind == Box && b.kind == Heightfield) {
				for (int i = 0; i < 8; ++i) {
					Vector3 corner = a.c + a.ax * ((i & 1) != 0 ? a.h.x : -a.h.x) + a.ay * ((i & 2) != 0 ? a.h.y : -a.h.y) + a.az * ((i & 4) != 0 ? a.h.z : -a.h.z);
					float y;
					if (b.TerrainHeight(corner.x, corner.z, out y) && corner.y <= y) return true;
				}
				return false;
			}
			if (a.kind == Box) { Shape s = a; a = b; b = s; }
			List<Vector3> spheres = new List<Vector3>();
			a.CapsuleSpheres(spheres);
			Vector3 push;
			foreach (Vector3 sc in spheres) {
				if (b.SpherePush(sc, a.r, out push)) return true;
			}
			return false;
		}

		static bool BoxBox(Shape a, Shape b)
		{
			Vector3 T = b.c - a.c;
			for (int i = 0; i < 3; ++i) {
				if (Separated(a, b, T, a.Axis(i))) return false;
				if (Separated(a, b, T, b.Axis(i))) return false;
			}
			for (int i = 0; i < 3; ++i) {
				for (int j = 0; j < 3; ++j) {
					Vector3 L = Cross(a.Axis(i), b.Axis(j));
					if (L.sqrMagnitude > 1e-8f && Separated(a, b, T, L)) return false;
				}
			}
			return true;
		}

		static bool Separated(Shape a, Shape b, Vector3 T, Vector3 L)
		{
			return Mathf.Abs(Dot(T, L)) > a.Project(L) + b.Project(L);
		}

		float Project(Vector3 L)
		{
			return h.x * Mathf.Abs(Dot(ax, L)) + h.y * Mathf.Abs(Dot(ay, L)) + h.z * Mathf.Abs(Dot(az, L));
		}
	}

	public class Collider : Component
	{
		bool mEnabled = true;
		bool mIsTrigger;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }
		public bool isTrigger { get { return mIsTrigger; } set { mIsTrigger = value; } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!PhysicsWorld.IsLive(this)) return false;
			return PhysicsWorld.CastOne(this, ray.origin, ray.direction, 0f, maxDistance, ref hitInfo);
		}

		internal virtual Shape GetShape()
		{
			return new Shape();
		}

		// The Rigidbody this collider moves with: on its own object or the nearest parent.
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 mCenter = Vector3.zero;
		Vector3 mSize = Vector3.one;

		public Vector3 center { get { return mCenter; } set { mCenter = value; } }
		public Vector3 size { get { return mSize; } set { mSize = value; } }

		internal override Shape GetShape()
		{
			return Shape.MakeBox(transform, mCenter, mSize);
		}
	}

	public class MeshCollider : Collider
	{
		bool mConvex;

		public bool convex { get { return mConvex; } set { mConvex = value; } }

		// The box that bounds the object's mesh (from its MeshFilter), in the object's own frame.
		internal override Shape GetShape()
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			Mesh mesh = mf != null ? mf.mesh : null;
			Vector3[] v = mesh != null ? mesh.vertices : null;
			if (v == null || v.Length == 0) return new Shape();
			Vector3 lo = v[0], hi = v[0];
			foreach (Vector3 p in v) {
				lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
				hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
			}
			return Shape.MakeBox(transform, (lo + hi) * 0.5f, hi - lo);
		}
	}

	public class CharacterController : Collider
	{
		/// <summary>
		/// Radius, height, center and grounded state have no public setters here, so every
		/// controller keeps these defaults; Unity's CharacterController lets radius, height and
		/// center be set.
		/// </summary>
		float mRadius = 0.5f;
		float mHeight = 2f;
		Vector3 mCenter = Vector3.zero;
		bool mGrounded;

		public bool isGrounded { get { return mGrounded; } }

		// Moves in small steps; after each, pushes the capsule out of every solid collider it touches
		// (so it slides along walls and rests on the ground).
		public CollisionFlags Move(Vector3 motion)
		{
			// No step offset or slope limit is applied in this stub, so the capsule neither climbs
			// small ledges nor refuses steep slopes as Unity's controller does.
			Transform t = transform;
			Vector3 pos = t.position;
			Shape s = GetShape();
			List<Vector3> spheres = new List<Vector3>();
			s.CapsuleSpheres(spheres);
			for (int i = 0; i < spheres.Count; ++i) spheres[i] -= pos;
			List<Shape> others = new List<Shape>();
			foreach (Collider c in PhysicsWorld.LiveColliders()) {
				if (c == this || c.isTrigger || !PhysicsWorld.CanTouch(this, c)) continue;
				Shape o = c.GetShape();
				if (o.kind != 0) others.Add(o);
			}
			CollisionFlags flags = CollisionFlags.None;
			int steps = Math.Min(200, Math.Max(1, (int)Math.Ceiling(motion.magnitude / Mathf.Max(0.01f, s.r * 0.5f))));
			Vector3 step = motion / steps;
			for (int k = 0; k < steps; ++k) {
				pos += step;
				for (int iter = 0; iter < 4; ++iter) {
					bool moved = false;
					foreach (Shape o in others) {
						foreach (Vector3 off in spheres) {
							Vector3 push;
							if (!o.SpherePush(pos + off, s.r, out push)) continue;
							pos += push;
							moved = true;
							Vector3 n = push.normalized;
							flags |= n.y > 0.7f ? CollisionFlags.Below : (n.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides);
						}
					}
					if (!moved) break;
				}
			}
			t.position = pos;
			mGrounded = (flags & CollisionFlags.Below) != 0;
			return flags;
		}

		// An upright capsule, whatever the object's rotation.
		internal override Shape GetShape()
		{
			Transform t = transform;
			Vector3 sc = PhysicsWorld.LossyScale(t);
			Shape s = new Shape();
			s.kind = Shape.Capsule;
			s.r = mRadius * Mathf.Max(Mathf.Abs(sc.x), Mathf.Abs(sc.z));
			float half = Mathf.Max(mHeight * Mathf.Abs(sc.y) * 0.5f - s.r, 0f);
			Vector3 c = t.position + t.rotation * PhysicsWorld.Mul(mCenter, sc);
			s.p0 = c - Vector3.up * half;
			s.p1 = c + Vector3.up * half;
			Vector3 e = new Vector3(s.r, s.r, s.r);
			s.min = s.p0 - e;
			s.max = s.p1 + e;
			return s;
		}
	}

	public class Rigidbody : Component
	{
		float mMass = 1f;
		Vector3 mCenterOfMass = Vector3.zero;
		bool mIsKinematic;
		/// <summary>
		/// Mass, gravity and kinematic state are only stored; nothing in this file moves the body,
		/// so gravity never pulls it, while Unity simulates a non-kinematic Rigidbody every physics
		/// step.
		/// </summary>
		bool mUseGravity = true;
		internal Vector3 mVelocity = Vector3.zero;

		public float mass { get { return mMass; } set { mMass = value; } }
		public Vector3 centerOfMass { get { return mCenterOfMass; } set { mCenterOfMass = value; } }
		public bool isKinematic { get { return mIsKinematic; } set { mIsKinematic = value; } }
		public bool useGravity { get { return mUseGravity; } set { mUseGravity = value; } }

		// The force's effect on velocity is kept; nothing integrates it (the game only throws a turret off for show).
		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			// The position argument is ignored, so no spin results; Unity's AddForceAtPosition
			// also applies torque about the centre of mass.
			if (!mIsKinematic && mMass > 0f) mVelocity += force * (Time.fixedDeltaTime / mMass);
		}
	}
}

namespace UnityStandIn
{
	using UnityEngine;

	internal static class PhysicsWorld
	{
		sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
		{
			public bool Equals((Collider, Collider) x, (Collider, Collider) y)
			{
				return (ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2))
					|| (ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1));
			}

			public int GetHashCode((Collider, Collider) p)
			{
				return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
			}
		}

		static readonly PairComparer Pairs = new PairComparer();
		static HashSet<(Collider, Collider)> sIgnored = new HashSet<(Collider, Collider)>(Pairs);
		static HashSet<(Collider, Collider)> sTouching = new HashSet<(Collider, Collider)>(Pairs);
		static uint[] sLayerIgnored = new uint[32];

		public static void Reset()
		{
			sIgnored.Clear();
			sTouching.Clear();
			sLayerIgnored = new uint[32];
		}

		internal static void SetIgnored(Collider a, Collider b, bool ignore)
		{
			if (ignore) sIgnored.Add((a, b)); else sIgnored.Remove((a, b));
		}

		internal static void SetLayerIgnored(int l1, int l2, bool ignore)
		{
			if (ignore) {
				sLayerIgnored[l1] |= 1u << l2;
				sLayerIgnored[l2] |= 1u << l1;
			} else {
				sLayerIgnored[l1] &= ~(1u << l2);
				sLayerIgnored[l2] &= ~(1u << l1);
			}
		}

		internal static bool IsLive(Collider c)
		{
			return c != null && c.enabled && c.gameObject.activeInHierarchy;
		}

		internal static List<Collider> LiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Engine.AllComponents<Collider>()) {
				if (IsLive(c)) list.Add(c);
			}
			return list;
		}

		// Whether two colliders may touch: not parts of one body or object, layers not ignored, pair not ignored.
		internal static bool CanTouch(Collider a, Collider b)
		{
			if (ReferenceEquals(a, b) || ReferenceEquals(a.gameObject, b.gameObject)) return false;
			Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
			if (ra != null && ReferenceEquals(ra, rb)) return false;
			if ((sLayerIgnored[a.gameObject.layer] & (1u << b.gameObject.layer)) != 0) return false;
			return !sIgnored.Contains((a, b));
		}

		internal static Vector3 Mul(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		internal static Vector3 LossyScale(Transform t)
		{
			Vector3 s = Vector3.one;
			for (; t != null; t = t.parent) s = Mul(s, t.localScale);
			return s;
		}

		internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = ab.sqrMagnitude;
			if (len2 < 1e-12f) return a;
			return a + ab * Shape.Clamp01(Shape.Dot(p - a, ab) / len2);
		}

		internal static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit hit)
		{
			hit = new RaycastHit();
			if (direction.sqrMagnitude < 1e-12f) return false;
			bool found = false;
			hit.mDistance = maxDistance;
			foreach (Collider c in LiveColliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				found |= CastOne(c, origin, direction, radius, hit.mDistance, ref hit);
			}
			if (!found) hit = new RaycastHit();
			return found;
		}

		internal static bool CastOne(Collider c, Vector3 origin, Vector3 direction, float radius, float maxDistance, ref RaycastHit hit)
		{
			if (direction.sqrMagnitude < 1e-12f) return false;
			Shape s = c.GetShape();
			float t;
			Vector3 n, p;
			if (s.kind == 0 || !s.Cast(origin, direction.normalized, radius, maxDistance, out t, out n, out p)) return false;
			hit.mPoint = p;
			hit.mNormal = n;
			hit.mDistance = t;
			hit.mCollider = c;
			return true;
		}

		// After each FixedUpdate round: OnTriggerEnter/OnTriggerExit for trigger pairs that began or stopped
		// overlapping. One of the pair must move with a Rigidbody or be a CharacterController. A pair whose
		// collider was destroyed, disabled or deactivated is dropped without OnTriggerExit, as in Unity.
		public static void Step()
		{
			// No OnTriggerStay is sent in this stub, whereas Unity sends it every physics step for
			// as long as a pair keeps overlapping.
			List<Collider> live = LiveColliders();
			Shape[] shapes = new Shape[live.Count];
			for (int i = 0; i < live.Count; ++i) shapes[i] = live[i].GetShape();
			HashSet<Collider> liveSet = new HashSet<Collider>(live, ReferenceEqualityComparer.Instance);
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>(Pairs);
			List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
			for (int i = 0; i < live.Count; ++i) {
				for (int j = i + 1; j < live.Count; ++j) {
					Collider a = live[i], b = live[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					if (!Shape.Overlap(shapes[i], shapes[j]) || (!HasBody(a) && !HasBody(b)) || !CanTouch(a, b)) continue;
					now.Add((a, b));
					if (!sTouching.Contains((a, b))) entered.Add((a, b));
				}
			}
			List<(Collider, Collider)> exited = new List<(Collider, Collider)>();
			foreach ((Collider, Collider) p in sTouching) {
				if (!now.Contains(p) && liveSet.Contains(p.Item1) && liveSet.Contains(p.Item2)) exited.Add(p);
			}
			sTouching = now;
			foreach ((Collider a, Collider b) in exited) {
				Send(a, "OnTriggerExit", b);
				Send(b, "OnTriggerExit", a);
			}
			foreach ((Collider a, Collider b) in entered) {
				Send(a, "OnTriggerEnter", b);
				Send(b, "OnTriggerEnter", a);
			}
		}

		static bool HasBody(Collider c)
		{
			return c is CharacterController || c.attachedRigidbody != null;
		}

		// To every script on the collider's object and, when it differs, on its Rigidbody's object (disabled scripts too, as Unity does).
		static void Send(Collider self, string message, Collider other)
		{
			if (self == null) return;
			Deliver(self.gameObject, message, other);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && !ReferenceEquals(rb.gameObject, self.gameObject)) Deliver(rb.gameObject, message, other);
		}

		static void Deliver(GameObject go, string message, Collider other)
		{
			if (go == null || !go.activeInHierarchy) return;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) {
				if (mb == null) continue;
				MethodInfo m = Engine.FindMethod(mb.GetType(), message, true);
				if (m != null) Engine.Call(mb, m, m.GetParameters().Length == 1 ? new object[] { other } : null);
			}
		}
	}
}
