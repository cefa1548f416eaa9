// Stand-in for the Unity engine: built-in components (rendering, colliders, camera, sound, animation, particles, text mesh): plain, values kept, nothing drawn or played.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material _material;
		Material[] _materials;
		public bool enabled { get; set; } = true;
		public Material material
		{
			get { if (_material == null) _material = new Material((Shader)null); return _material; }
			set { _material = value; }
		}
		public Material[] materials
		{
			get { if (_materials == null) _materials = new[] { material }; return _materials; }
			set { _materials = value; if (value != null && value.Length > 0) _material = value[0]; }
		}
		internal override void OnCloned()
		{
			if (_material != null) _material = new Material(_material);
			if (_materials != null) _materials = Array.ConvertAll(_materials, m => m == null ? null : new Material(m));
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones { get; set; } = new Transform[0];
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public Bounds bounds { get { BoxCollider b = this as BoxCollider; return b == null ? new Bounds(transform.position, Vector3.one) : new Bounds(transform.position + b.center, b.size); } }
	}
	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
	}
	public class SphereCollider : Collider { }

	// A plain camera on the stand-in's screen: orthographic, looking along +z, a screen pixel a world unit (as a tk2d camera draws);
	// its rays start half its far clip plane behind it, so that what a placeholder camera sits among lies before them.
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Object o in Runtime.FindAll(typeof(Camera))) if (((Camera)o).go.tag == "MainCamera") return (Camera)o;
				return GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
			}
		}
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public float pixelWidth { get { return rect.width * Screen.width; } }
		public float pixelHeight { get { return rect.height * Screen.height; } }
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public Ray ScreenPointToRay(Vector3 p)
		{
			return new Ray(transform.position + new Vector3(p.x - pixelWidth / 2, p.y - pixelHeight / 2, -farClipPlane / 2), Vector3.forward);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 d = w - transform.position;
			return new Vector3(d.x + pixelWidth / 2, d.y + pixelHeight / 2, d.z);
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}
	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}
	public class AnimationState
	{
		public string name { get; internal set; }
		internal AnimationClip clip;
		public float speed { get; set; } = 1f;
	}
	// Animations never play here: Play answers as Unity does when it starts a clip, isPlaying stays false.
	// The clips are not written: a clip asked for by name is a blank one, kept from then on.
	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		public bool playAutomatically { get; set; } = true;
		public bool isPlaying { get { return false; } }
		public bool Play(string name) { return true; }
		public void Stop() { }
		public int GetClipCount() { return states.Count; }
		public AnimationClip GetClip(string name)
		{
			foreach (AnimationState s in states) if (s.name == name) return s.clip;
			AnimationState n = new AnimationState { name = name, clip = new AnimationClip { name = name } };
			states.Add(n);
			return n.clip;
		}
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
		internal override void OnCloned() { states = new List<AnimationState>(states); }
	}
	public class Animator : Behaviour
	{
		public void SetTrigger(string name) { }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
	}

	public class ParticleSystem : Component
	{
		public float duration { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		public void Play() { }
		public void Stop() { }
		public void Emit(int count) { }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public float lineSpacing { get; set; } = 1f;
	}
}
