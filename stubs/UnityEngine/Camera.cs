// Unity stand-in: Camera with a real perspective projection from its Transform, fieldOfView and the Screen size; Render is inert.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float mFieldOfView = 60f;
		float mNearClipPlane = 0.3f;
		int mCullingMask = -1;
		// Viewport rectangle, normalised to the screen (Unity's Camera.rect).
		Rect mRect = new Rect(0f, 0f, 1f, 1f);

		// The first enabled camera, on an active object, tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in UnityStandIn.Engine.AllComponents<Camera>())
					if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		public float fieldOfView { get { return mFieldOfView; } set { mFieldOfView = value; } }
		public int cullingMask { get { return mCullingMask; } set { mCullingMask = value; } }

		public Rect pixelRect
		{
			get { return new Rect(mRect.x * Screen.width, mRect.y * Screen.height, mRect.width * Screen.width, mRect.height * Screen.height); }
			set { mRect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		// Drawing is not simulated.
		public void Render()
		{
		}

		float TanHalfFov { get { return (float)Math.Tan(mFieldOfView * 0.5f * Math.PI / 180.0); } }

		float Aspect
		{
			get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
		}

		// World point to camera space: x right, y up, z the distance along the view direction.
		Vector3 ToView(Vector3 world)
		{
			return transform.InverseTransformDirection(world - transform.position);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = ToView(position);
			float t = TanHalfFov;
			float nx = v.x / (v.z * t * Aspect);
			float ny = v.y / (v.z * t);
			return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 vp = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + vp.x * r.width, r.y + vp.y * r.height, vp.z);
		}

		// z of the argument is the distance from the camera along its view direction.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float nx = (position.x - r.x) / r.width * 2f - 1f;
			float ny = (position.y - r.y) / r.height * 2f - 1f;
			float t = TanHalfFov;
			float z = position.z;
			Vector3 view = new Vector3(nx * z * t * Aspect, ny * z * t, z);
			return transform.position + transform.TransformDirection(view);
		}

		// From the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 onNear = ScreenToWorldPoint(new Vector3(position.x, position.y, mNearClipPlane));
			return new Ray(onNear, (onNear - transform.position).normalized);
		}
	}
}
