// Stand-in for the Unity engine (UnityEngine): not the engine, a plain host that runs the game's
// scripts the way the engine does: objects, components and their message methods, coroutines,
// frames stepped by the host (EngineLoop), input, scene loading and Resources. Only the members
// the game's code calls, and what the host needs to step it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b) { return Alive(a) ? ReferenceEquals(a, b) : !Alive(b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? ((Component)target).gameObject;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keepOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return EngineLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public GameObject(string name, params Type[] componentTypes)
		{
			this.name = name;
			transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			Attach(transform);
			EngineLoop.objects.Add(this);
			foreach (var type in componentTypes.Where(t => t != typeof(RectTransform))) AddComponent(type);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			Attach(component);
			if (component is MonoBehaviour behaviour)
			{
				EngineLoop.behaviours.Add(behaviour);
				EngineLoop.HierarchyChanged();
			}
			return component;
		}

		void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			activeSelf = value;
			EngineLoop.HierarchyChanged();
		}

		public static GameObject Find(string name) { return EngineLoop.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy); }

		// Calls the named method on every component that has one, as a native plugin's message arrives.
		public void SendMessage(string methodName, object value)
		{
			foreach (var component in components.ToArray()) EngineLoop.Invoke(component, methodName, value);
		}

		internal void Destroy()
		{
			foreach (Transform child in transform) child.gameObject.Destroy();
			foreach (var behaviour in components.OfType<MonoBehaviour>())
			{
				behaviour.StopAllCoroutines();
				if (behaviour.awoken) EngineLoop.Invoke(behaviour, "OnDestroy");
				EngineLoop.behaviours.Remove(behaviour);
			}
			EngineLoop.objects.Remove(this);
			transform.parent = null;
			foreach (var component in components) component.destroyed = true;
			destroyed = true;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			void Collect(Transform t)
			{
				if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.components.OfType<T>());
				foreach (Transform child in t) Collect(child);
			}
			Collect(transform);
			return found.ToArray();
		}
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		// Runs the routine to its first yield at once; the engine resumes it on later frames.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			EngineLoop.coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine.stopped = true;
		}

		public void StopAllCoroutines()
		{
			foreach (var c in EngineLoop.coroutines.Where(c => c.owner == this)) c.stopped = true;
		}
	}

	public class ScriptableObject : Object { }

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done, stopped;
		object waitingFor;
		int yieldFrame;
		float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		// null waits a frame, WaitForSeconds game time, a Coroutine its end (a stopped one never ends).
		internal bool Ready
		{
			get
			{
				if (Time.frameCount <= yieldFrame) return false;
				if (waitingFor is WaitForSeconds) return Time.time >= resumeTime - 1e-4f;
				if (waitingFor is Coroutine c) return c.done;
				return true;
			}
		}

		internal void Step()
		{
			while (!stopped)
			{
				if (stack.Count == 0) { done = true; return; }
				var routine = stack.Peek();
				bool moved;
				try { moved = routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); stopped = true; return; }
				if (!moved) { stack.Pop(); continue; }
				var current = routine.Current;
				if (current is IEnumerator nested) { stack.Push(nested); continue; }
				if (current is Coroutine c && c.done) continue;
				waitingFor = current;
				yieldFrame = Time.frameCount;
				if (current is WaitForSeconds wait) resumeTime = Time.time + wait.seconds;
				return;
			}
		}
	}

	/// <summary>
	/// The host's part of the engine: steps frames at a fixed deltaTime. Each frame loads a
	/// requested scene, calls Start on behaviours not yet started, Update on the active ones, resumes
	/// the coroutines that are ready and ends the frame's input.
	/// </summary>
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Step()
		{
			SceneManagement.SceneManager.LoadPending();
			Time.frameCount++;
			Time.time += Time.deltaTime;
			foreach (var b in behaviours.ToArray())
			{
				if (b.awoken && !b.started && b.isActiveAndEnabled)
				{
					b.started = true;
					Invoke(b, "Start");
				}
			}
			foreach (var b in behaviours.Where(b => b.started && b.isActiveAndEnabled).ToArray())
			{
				if (b.isActiveAndEnabled) Invoke(b, "Update");
			}
			foreach (var c in coroutines.ToArray())
			{
				if (!c.stopped && c.Ready) c.Step();
			}
			coroutines.RemoveAll(c => c.done || c.stopped);
			Input.EndFrame();
		}

		/// <summary>Destroys every object, those kept on load included.</summary>
		public static void Reset()
		{
			foreach (var o in objects.Where(o => o.transform.parent == null).ToArray()) o.Destroy();
			coroutines.Clear();
		}

		// Awake for behaviours that have become active; coroutines of inactive ones stop.
		internal static void HierarchyChanged()
		{
			foreach (var b in behaviours.ToArray())
			{
				if (!b.gameObject.activeInHierarchy) b.StopAllCoroutines();
				else if (!b.awoken && !SceneManagement.SceneManager.building)
				{
					b.awoken = true;
					Invoke(b, "Awake");
				}
			}
		}

		// Calls a message method, private ones included; an exception is logged and ends only this call.
		internal static void Invoke(object target, string methodName, object argument = null)
		{
			var key = (target.GetType(), methodName);
			if (!methods.TryGetValue(key, out var method))
			{
				for (var type = target.GetType(); type != null && method == null; type = type.BaseType)
				{
					method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
				}
				methods[key] = method;
			}
			if (method == null) return;
			try { method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
	}

	public static class Time
	{
		public static float deltaTime { get { return 1f / 60; } }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode { Escape }

	/// <summary>Input state the host sets; a press and a key are "down" for one frame.</summary>
	public static class Input
	{
		static bool held, pressedThisFrame;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButtonDown(int button) { return button == 0 && pressedThisFrame; }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static void SetMouse(bool pressed, Vector2 position)
		{
			pressedThisFrame = pressed && !held;
			held = pressed;
			mousePosition = position;
		}

		public static void PressKey(KeyCode key) { keysDown.Add(key); }

		internal static void EndFrame()
		{
			pressedThisFrame = false;
			keysDown.Clear();
		}
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static int targetFrameRate;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
		public static event Action quitting;

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitting?.Invoke();
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	/// <summary>The project's data under src/Resources, copied beside the build as JSON files; an
	/// asset names its class in "m_Script" and takes its file's name.</summary>
	public static class Resources
	{
		internal static readonly string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var assets = new List<T>();
			foreach (var file in Directory.GetFiles(Path.Combine(folder, path), "*.json", SearchOption.AllDirectories).OrderBy(f => f))
			{
				var json = File.ReadAllText(file);
				var data = JsonMapper.ToObject(json);
				if (!data.IsObject || !data.ContainsKey("m_Script") || (string)data["m_Script"] != typeof(T).Name) continue;
				var asset = JsonMapper.ToObject<T>(json);
				asset.name = Path.GetFileNameWithoutExtension(file);
				assets.Add(asset);
			}
			return assets.ToArray();
		}

		public static void UnloadUnusedAssets() { }
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Scenes are built in code: scenesInBuild[i] builds scene i. A load happens at the start of
	/// the next frame: every object but those kept on load is destroyed, the scene is built, then Awake
	/// runs for its active behaviours.</summary>
	public static class SceneManager
	{
		public static Action[] scenesInBuild = new Action[0];
		static int pending = -1;
		internal static bool building;

		public static void LoadScene(int sceneBuildIndex) { pending = sceneBuildIndex; }

		internal static void LoadPending()
		{
			if (pending < 0) return;
			var index = pending;
			pending = -1;
			foreach (var o in EngineLoop.objects.Where(o => o.transform.parent == null && !o.keepOnLoad).ToArray()) o.Destroy();
			building = true;
			try { scenesInBuild[index](); }
			finally { building = false; }
			EngineLoop.HierarchyChanged();
		}
	}
}
