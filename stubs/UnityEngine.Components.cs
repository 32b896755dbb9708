// Stand-in for the Unity engine's built-in components (UnityEngine): cameras, renderers, particles,
// canvas and animation clips keep the state the game sets and reads; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = 5;
		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }

		public static Camera main
		{
			get { return EngineLoop.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(); }
		}
	}

	public class Sprite : Object { }

	public class Material
	{
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		public Vector2 GetTextureOffset(string name) { return offsets.TryGetValue(name, out var v) ? v : Vector2.zero; }
		public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
		public void SetTextureScale(string name, Vector2 value) { }
	}

	public class Renderer : Component
	{
		Material instance;
		// Each renderer gets its own copy of the material, as the engine's Renderer.material does.
		public Material material { get { return instance ?? (instance = new Material()); } }
	}

	public class SpriteRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];
		public float startWidth = 1, endWidth = 1;

		public int positionCount
		{
			get { return positions.Length; }
			set { Array.Resize(ref positions, value); }
		}

		public Vector3 GetPosition(int index) { return positions[index]; }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public void SetPositions(Vector3[] values) { Array.Copy(values, positions, Math.Min(values.Length, positions.Length)); }

		public int GetPositions(Vector3[] values)
		{
			int count = Math.Min(values.Length, positions.Length);
			Array.Copy(positions, values, count);
			return count;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}

	/// <summary>A clip of the given length; sampling hands its curves the object and the time, clamped
	/// to the clip.</summary>
	public class AnimationClip : Object
	{
		public float length;
		public Action<GameObject, float> curves;
		public void SampleAnimation(GameObject go, float time) { curves?.Invoke(go, Mathf.Clamp(time, 0, length)); }
	}
}
