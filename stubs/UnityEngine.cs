// Stand-in for the Unity engine: only the members the plug-in, the example host and the tests call.
// There is no engine loop; the host runs a frame with GameObject.SendMessage("Update").
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
			return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}
	}

	public enum KeyCode
	{
		None = 0,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
	}

	public static class Input
	{
		private static KeyCode s_down = KeyCode.None;

		public static bool GetKeyDown(KeyCode key)
		{
			return key != KeyCode.None && key == s_down;
		}

		/// <summary>The host's part: hold <paramref name="key"/> down for the one frame that <paramref name="frame"/> runs.</summary>
		public static void PressDuring(KeyCode key, Action frame)
		{
			s_down = key;
			try { frame(); }
			finally { s_down = KeyCode.None; }
		}
	}

	public class GameObject
	{
		private readonly List<Component> m_components = new List<Component>();
		public readonly Transform transform;

		public GameObject()
		{
			transform = AddComponent<Transform>();
		}

		/// <summary>Adds the component and runs its Awake, as Unity does.</summary>
		public T AddComponent<T>() where T : Component
		{
			T component = Activator.CreateInstance<T>();
			component.gameObject = this;
			m_components.Add(component);
			Run(component, "Awake");
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in m_components)
			{
				if (c is T found)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>Runs the named method on every component that has one.</summary>
		public void SendMessage(string methodName)
		{
			foreach (Component c in m_components.ToArray())
			{
				Run(c, methodName);
			}
		}

		private static void Run(Component c, string methodName)
		{
			MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m != null)
			{
				m.Invoke(c, null);
			}
		}
	}

	public class Component
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>This object first, then up its parents.</summary>
		public T GetComponentInParent<T>() where T : Component
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T found = t.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Transform parent;
	}

	public class MonoBehaviour : Component
	{
	}
}
