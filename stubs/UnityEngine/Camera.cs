// Stand-in for Unity's cameras, physics queries and touch input. A camera looks along +z from its
// position; an orthographic one maps the screen onto orthographicSize. Raycasts test the active
// BoxColliders as boxes at their objects' positions. The host sets the touches of each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		public Matrix4x4 projectionMatrix;

		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
		}

		float PixelWidth { get { return rect.width * Screen.width; } }
		float PixelHeight { get { return rect.height * Screen.height; } }
		public float aspect { get { return PixelWidth / PixelHeight; } }

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (v.x * 2f - 1f) * orthographicSize * aspect, p.y + (v.y * 2f - 1f) * orthographicSize, p.z + v.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 p = transform.position;
			return new Vector3(((w.x - p.x) / (orthographicSize * aspect) + 1f) * 0.5f, ((w.y - p.y) / orthographicSize + 1f) * 0.5f, w.z - p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			return ViewportToWorldPoint(new Vector3((s.x - rect.x * Screen.width) / PixelWidth, (s.y - rect.y * Screen.height) / PixelHeight, s.z));
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			// The ray always runs along +z from a point found with orthographic math, unlike
			// Unity, which follows the camera's rotation and, for a perspective camera, its field
			// of view.
			s.z = nearClipPlane;
			return new Ray(ScreenToWorldPoint(s), Vector3.forward);
		}

		// Nothing is drawn here.
		public void Render() { }
	}

	public class Collider : Behaviour { }

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return SphereCast(ray, 0f, out hitInfo, Mathf.Infinity, -1); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return SphereCast(ray, 0f, out hitInfo, maxDistance, layerMask); }
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) { return SphereCast(ray, radius, out hitInfo, Mathf.Infinity, -1); }

		// The sphere is tested as the box grown by its radius. The nearest hit wins.
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = maxDistance;
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>()) {
				if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0)
					continue;
				// Rotation and scale are ignored here, unlike Unity's BoxCollider.
				Vector3 c = box.transform.position + box.center;
				Vector3 h = box.size * 0.5f + new Vector3(radius, radius, radius);
				float near = 0f, far = Mathf.Infinity;
				if (!Slab(ray.origin.x, ray.direction.x, c.x - h.x, c.x + h.x, ref near, ref far)
					|| !Slab(ray.origin.y, ray.direction.y, c.y - h.y, c.y + h.y, ref near, ref far)
					|| !Slab(ray.origin.z, ray.direction.z, c.z - h.z, c.z + h.z, ref near, ref far))
					continue;
				if (near <= best) {
					best = near;
					hitInfo = new RaycastHit { collider = box };
				}
			}
			return hitInfo.collider != null;
		}

		static bool Slab(float origin, float dir, float min, float max, ref float near, ref float far)
		{
			if (Math.Abs(dir) < 1e-9f)
				return origin >= min && origin <= max;
			float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
			near = Math.Max(near, Math.Min(t1, t2));
			far = Math.Min(far, Math.Max(t1, t2));
			return near <= far;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		public static bool multiTouchEnabled;
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }
		/// <summary>For the host: the touches of the coming frames.</summary>
		public static void SetTouches(params Touch[] touches) { s_touches = touches; }
	}
}
