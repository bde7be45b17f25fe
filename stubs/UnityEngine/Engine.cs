// A plain stand-in for the Unity engine, not the engine: only what the scripts in src/ call, and the host
// (Engine) that holds a scene built in code and runs its frames. No rendering, no scene files; its physics
// are falling bodies and trigger spheres (Collider.radius).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static implicit operator bool(Object exists) => exists != null;

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject gameObject in Engine.objects)
				foreach (Component component in gameObject.components)
					if (type.IsInstanceOfType(component))
						return component;
			return null;
		}
	}

	public class GameObject : Object
	{
		public string tag;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public Camera camera => Find<Camera>();

		/// <summary>
		/// Unlike Unity, adding a component calls no Awake or OnEnable; Start waits for the next
		/// Engine.Frame.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public bool CompareTag(string tag) => this.tag == tag;
		public Component GetComponent(string type) => components.Find(component => component.GetType().Name == type);
		internal T Find<T>() where T : Component => (T)components.Find(component => component is T);
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform => gameObject.transform;
		public Rigidbody rigidbody => gameObject.Find<Rigidbody>();
		public Collider collider => gameObject.Find<Collider>();
		public Renderer renderer => gameObject.Find<Renderer>();
		public Camera camera => gameObject.camera;
		public GUIText guiText => gameObject.Find<GUIText>();

		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> found = gameObject.components.FindAll(component => type.IsInstanceOfType(component));
			foreach (Transform child in transform.children)
				found.AddRange(child.GetComponentsInChildren(type));
			return found.ToArray();
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		internal List<Transform> children = new List<Transform>();

		/// <summary>
		/// Unlike Unity, there is no getter, the old parent keeps the child, and null throws
		/// instead of unparenting.
		/// </summary>
		public Transform parent
		{
			set { value.children.Add(this); }
		}

		/// <summary>
		/// Degrees from 0 to 360, applied z first, then x, then y.
		/// </summary>
		public Vector3 eulerAngles
		{
			get
			{
				Vector3 forward = rotation * Vector3.forward, right = rotation * new Vector3(1, 0, 0), up = rotation * Vector3.up;
				return new Vector3(Degrees(Math.Asin(Math.Clamp(-forward.y, -1, 1))), Degrees(Math.Atan2(forward.x, forward.z)), Degrees(Math.Atan2(right.y, up.y)));
			}
			set
			{
				rotation = new Quaternion(System.Numerics.Quaternion.CreateFromYawPitchRoll(value.y * MathF.PI / 180, value.x * MathF.PI / 180, value.z * MathF.PI / 180));
			}
		}

		static float Degrees(double radians) => (float)((radians * 180 / Math.PI + 360) % 360);

		public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);
		public void LookAt(Transform target) => LookAt(target.position);
		public void Translate(Vector3 translation) => position = position + rotation * translation;
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Turning this on or off calls no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine) => Engine.Resume(routine);
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Camera : Behaviour
	{
	}

	public class GUIText : Behaviour
	{
		public string text = "";
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class Collider : Component
	{
		public bool isTrigger;
		/// <summary>The stand-in's own: the collider is a sphere of this radius.</summary>
		public float radius;
	}

	public enum ForceMode
	{
		VelocityChange
	}

	public class Rigidbody : Component
	{
		public bool isKinematic, useGravity = true, freezeRotation;
		internal Vector3 velocity;

		/// <summary>A body of mass 1 that does not spin.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position) => velocity = velocity + force * Time.deltaTime;
		public void AddRelativeForce(Vector3 force, ForceMode mode) => velocity = velocity + transform.rotation * force;
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public static class Time
	{
		/// <summary>
		/// deltaTime stays 0.02, and Engine.Frame runs one FixedUpdate per Update; in Unity, Update
		/// runs once per rendered frame with a varying deltaTime.
		/// </summary>
		public static float time, deltaTime = 0.02f;
	}

	public static class Debug
	{
		/// <summary>
		/// A null message throws here, where Unity logs Null.
		/// </summary>
		public static void Log(object message) => Engine.log.Add(message.ToString());
	}

	public static class Screen
	{
		public static int width = 640, height = 480;
	}

	public static class Application
	{
		/// <summary>
		/// Only logs the index, where Unity loads the scene.
		/// </summary>
		public static void LoadLevel(int index) => Debug.Log("LoadLevel " + index);
	}

	/// <summary>
	/// Set by the host for each frame: the buttons held, the buttons released and the keys pressed in it, the axes.
	/// </summary>
	public static class Input
	{
		public static HashSet<string> held = new HashSet<string>(), released = new HashSet<string>(), pressed = new HashSet<string>();
		public static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool GetButton(string buttonName) => held.Contains(buttonName);
		public static bool GetButtonUp(string buttonName) => released.Contains(buttonName);
		public static bool GetKeyDown(string name) => pressed.Contains(name);
		public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
	}

	/// <summary>
	/// Each call adds its text to the frame's screen text; Button returns true once after the host has clicked.
	/// </summary>
	public static class GUI
	{
		public static bool click;

		public static void Box(Rect position, string text) => Label(position, text);

		public static void Label(Rect position, string text)
		{
			if (text != "")
				Engine.screen.Add(text);
		}

		public static bool Button(Rect position, string text)
		{
			Engine.screen.Add("[" + text + "]");
			bool clicked = click;
			click = false;
			return clicked;
		}

		public static void BeginGroup(Rect position)
		{
		}

		public static void EndGroup()
		{
		}
	}

	/// <summary>
	/// The host: holds the scene's objects and runs its frames of 0.02 s, keeping the frame's screen text and the log.
	/// </summary>
	public static class Engine
	{
		public static List<GameObject> objects = new List<GameObject>();
		public static List<string> screen = new List<string>(), log = new List<string>();
		static List<(IEnumerator routine, float due)> routines = new List<(IEnumerator, float)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		public static void Clear()
		{
			objects.Clear();
			log.Clear();
			routines.Clear();
			touching.Clear();
			Input.held.Clear();
			Input.axes.Clear();
			Time.time = 0;
		}

		public static void Frame()
		{
			foreach (MonoBehaviour behaviour in Enabled())
				if (!behaviour.started)
				{
					behaviour.started = true;
					Call(behaviour, "Start");
				}
			Send("FixedUpdate");
			Physics();
			Send("Update");
			List<(IEnumerator routine, float due)> due = routines.FindAll(routine => routine.due <= Time.time);
			routines.RemoveAll(due.Contains);
			foreach ((IEnumerator routine, float _) in due)
				Resume(routine);
			Send("LateUpdate");
			screen.Clear();
			// OnGUI is sent once a frame here; Unity sends it at least twice, once for layout and
			// once for repaint.
			Send("OnGUI");
			foreach (GameObject gameObject in objects)
			{
				GUIText text = gameObject.Find<GUIText>();
				if (text && text.enabled && text.text != "")
					screen.Add(text.text);
			}
			Input.released.Clear();
			Input.pressed.Clear();
			GUI.click = false;
			Time.time += Time.deltaTime;
		}

		internal static void Resume(IEnumerator routine)
		{
			if (routine.MoveNext())
				routines.Add((routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0)));
		}

		static void Physics()
		{
			foreach (GameObject gameObject in objects)
			{
				Rigidbody body = gameObject.Find<Rigidbody>();
				if (!body)
					continue;
				if (body.isKinematic)
					body.velocity = new Vector3();
				else
				{
					if (body.useGravity)
						body.velocity.y -= 9.81f * Time.deltaTime;
					body.transform.position = body.transform.position + body.velocity * Time.deltaTime;
				}
			}
			List<Collider> colliders = objects.ConvertAll(gameObject => gameObject.Find<Collider>()).FindAll(collider => collider != null);
			for (int first = 0; first < colliders.Count; first++)
				for (int second = first + 1; second < colliders.Count; second++)
				{
					Collider a = colliders[first], b = colliders[second];
					// Unlike Unity, colliders that are not triggers pass through each other, and
					// trigger messages need no Rigidbody.
					bool overlap = (a.isTrigger || b.isTrigger) && Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius;
					string message = overlap ? (touching.Add((a, b)) ? "OnTriggerEnter" : "OnTriggerStay") : touching.Remove((a, b)) ? "OnTriggerExit" : null;
					if (message != null)
					{
						Touch(a, message, b);
						Touch(b, message, a);
					}
				}
		}

		static IEnumerable<MonoBehaviour> Enabled()
		{
			foreach (GameObject gameObject in objects.ToArray())
				foreach (Component component in gameObject.components.ToArray())
					if (component is MonoBehaviour behaviour && behaviour.enabled)
						yield return behaviour;
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour behaviour in Enabled())
				Call(behaviour, message);
		}

		/// <summary>Trigger messages go to the behaviours of the collider's object, the disabled ones too.</summary>
		static void Touch(Collider collider, string message, Collider other)
		{
			foreach (Component component in collider.gameObject.components.ToArray())
				if (component is MonoBehaviour behaviour)
					Call(behaviour, message, other);
		}

		static void Call(MonoBehaviour behaviour, string message, params object[] arguments)
		{
			try
			{
				behaviour.GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(behaviour, arguments);
			}
			catch (TargetInvocationException exception)
			{
				Debug.Log(exception.InnerException);
			}
		}
	}
}
