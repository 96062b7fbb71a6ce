// Unity stand-in: Transform, a real local/world TRS hierarchy (position, rotation, scale; parent and children).
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Vector3 mLocalPosition = Vector3.zero;
		internal Quaternion mLocalRotation = Quaternion.identity;
		internal Vector3 mLocalScale = Vector3.one;
		internal Transform mParent;
		internal List<Transform> mChildren = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value.Normalized(); } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }
		public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { mLocalRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return mParent is null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
			set { mLocalPosition = mParent is null ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return mParent is null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = (mParent is null ? value : Quaternion.Inverse(mParent.rotation) * value).Normalized(); }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		/// <summary>
		/// Parent and local scales are multiplied component by component, with rotation ignored.
		/// Under a rotated parent with non-uniform scale, this can differ from Unity, which derives
		/// lossyScale from the full world matrix.
		/// </summary>
		public Vector3 lossyScale
		{
			get { return mParent is null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

		public Transform parent { get { return mParent; } set { SetParent(value, true); } }

		public Transform root
		{
			get { Transform t = this; while (t.mParent is not null) t = t.mParent; return t; }
		}

		public int childCount { get { return mChildren.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here. Unity throws
		/// its own UnityException for a child index out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return mChildren[index]; }

		// A child by name, or a path of names ("Bip01/Bip01 Spine"); inactive children are found too.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/')) {
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.mChildren)
					if (c.mGameObject.mName == part) { next = c; break; }
				if (next is null) return null;
				t = next;
			}
			return t;
		}

		public bool IsChildOf(Transform other)
		{
			for (Transform t = this; t is not null; t = t.mParent)
				if (ReferenceEquals(t, other)) return true;
			return false;
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, mParent)) return;
			if (p is not null && p.IsChildOf(this)) {
				Debug.LogError("Cannot make a GameObject a child of itself or of its own children.");
				return;
			}
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			int scene = root.mGameObject.mScene;
			Engine.ChangeHierarchy(mGameObject, () => {
				if (mParent is not null) mParent.mChildren.Remove(this);
				mParent = p;
				if (p is not null) p.mChildren.Add(this); else mGameObject.mScene = scene;
			});
			if (!worldPositionStays) return;
			position = wp;
			rotation = wr;
			Vector3 ps = p is null ? Vector3.one : p.lossyScale;
			mLocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = mLocalRotation * Vector3.Scale(mLocalScale, p) + mLocalPosition;
			return mParent is null ? v : mParent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = mParent is null ? p : mParent.InverseTransformPoint(p);
			v = Quaternion.Inverse(mLocalRotation) * (v - mLocalPosition);
			return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
		}

		public Vector3 InverseTransformVector(Vector3 v)
		{
			Vector3 r = Quaternion.Inverse(mLocalRotation) * (mParent is null ? v : mParent.InverseTransformVector(v));
			return new Vector3(Div(r.x, mLocalScale.x), Div(r.y, mLocalScale.y), Div(r.z, mLocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
			else rotation = q * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d == Vector3.zero) return;
			rotation = Quaternion.LookRotation(d, worldUp);
		}
	}
}
