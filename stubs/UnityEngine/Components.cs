// Stands in for the Unity engine: the built-in components (Renderer, Collider, Camera, AudioSource,
// TextMesh, GUITexture, CharacterController) and Physics.Raycast against collider boxes. Nothing is drawn or heard.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		static Material defaultMaterial;
		Material shared = defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" });
		bool instanced;

		// Like Unity, reading `material` gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!instanced && shared != null) { shared = new Material(shared); shared.name += " (Instance)"; instanced = true; }
				return shared;
			}
			set { shared = value; instanced = false; }
		}
		public Material sharedMaterial { get { return shared; } set { shared = value; instanced = false; } }

		internal override Component CloneTo(GameObject target)
		{
			Renderer r = (Renderer)base.CloneTo(target);
			r.instanced = false;
			return r;
		}
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		// The nearest (smallest z) active collider whose box (position +- world scale / 2) holds the ray's x, y.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			Collider best = null;
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				Collider c = go.GetComponent<Collider>();
				// A ray starting inside a collider does not hit it: the camera's own CharacterController is skipped.
				if (c == null || !c.enabled || c is CharacterController) continue;
				Vector3 p = go.transform.position, s = go.transform.lossyScale;
				if (Math.Abs(ray.origin.x - p.x) > Math.Abs(s.x) / 2f || Math.Abs(ray.origin.y - p.y) > Math.Abs(s.y) / 2f) continue;
				if (best == null || p.z < best.transform.position.z) best = c;
			}
			if (best == null) return false;
			hitInfo = new RaycastHit { collider = best };
			return true;
		}
	}

	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// The camera on the active object tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineHost.SceneObjects())
					if (go.tag == "MainCamera") { Camera c = go.GetComponent<Camera>(); if (c != null) return c; }
				return null;
			}
		}

		// Orthographic, looking along +z.
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, p.y + (v.y - 0.5f) * 2f * orthographicSize, p.z + v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z)); }
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 p = transform.position;
			return new Vector3((w.x - p.x) / (2f * orthographicSize * aspect) + 0.5f, (w.y - p.y) / (2f * orthographicSize) + 0.5f, w.z - p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 v = WorldToViewportPoint(w);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(s.x, s.y, 0f));
			return new Ray(o, Vector3.forward);
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		bool playing;
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = clip != null; }
		public void Stop() { playing = false; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Rect pixelInset;
	}

	public class CharacterController : Collider
	{
		// No physics: the move is made as asked.
		public CollisionFlags Move(Vector3 motion) { transform.position += motion; return CollisionFlags.None; }
	}

	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
}
