// Stand-in for the Unity engine (not the engine): the frame loop that calls the scripts (Awake,
// OnEnable/OnDisable, Start, Update, coroutines, Invoke), Instantiate and Destroy, time and scene
// loading. Engine.Frame() runs one frame; the example and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Objects made while this is set are assets (prefabs): they get no calls until they are
		/// instantiated or handed to AddToScene.
		/// </summary>
		public static bool BuildingAssets;
		/// <summary>
		/// Builds a scene by name; Application.LoadLevel calls it at the end of the frame.
		/// </summary>
		public static Action<string> SceneBuilder;
		public static bool QuitRequested;
		internal static int FrameCount;

		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly HashSet<Component> s_Awoken = new HashSet<Component>();
		private static readonly HashSet<Component> s_Started = new HashSet<Component>();
		private static readonly List<Object> s_ToDestroy = new List<Object>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<Invocation> s_Invokes = new List<Invocation>();
		private static readonly List<Action> s_NextFrame = new List<Action>();
		private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		private static string s_LevelToLoad;
		internal static float s_Time;
		internal static float s_DeltaTime;

		private class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float time;
		}

		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
		}

		internal static List<GameObject> LiveObjects()
		{
			return new List<GameObject>(s_Objects);
		}

		/// <summary>
		/// Invokes and coroutines that are still waiting.
		/// </summary>
		public static int PendingWork
		{
			get { return s_Invokes.Count + s_Coroutines.Count + s_NextFrame.Count; }
		}

		/// <summary>
		/// Runs the action at the start of the next frame.
		/// </summary>
		public static void RunNextFrame(Action action)
		{
			s_NextFrame.Add(action);
		}

		/// <summary>
		/// Makes an asset hierarchy part of the running scene and wakes it.
		/// </summary>
		public static void AddToScene(GameObject root)
		{
			MakeLive(root.transform);
			Wake(root);
		}

		private static void MakeLive(Transform t)
		{
			if (!t.gameObject.m_Live)
			{
				t.gameObject.m_Live = true;
				Register(t.gameObject);
			}
			foreach (Transform child in t.m_Children)
			{
				MakeLive(child);
			}
		}

		private static void Wake(GameObject go)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				Awaken(c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				Wake(child.gameObject);
			}
		}

		internal static void Awaken(Component c)
		{
			if (!c.gameObject.activeInHierarchy || c.m_Destroyed)
			{
				return;
			}
			if (s_Awoken.Add(c))
			{
				Call(c, "Awake");
			}
			if (c is Behaviour b && b.m_Enabled)
			{
				Call(c, "OnEnable");
			}
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			if (!go.m_Live)
			{
				return;
			}
			if (active)
			{
				Wake(go);
				return;
			}
			foreach (Component c in go.GetComponentsInChildren<Component>(true))
			{
				if (c is Behaviour b && b.m_Enabled && s_Awoken.Contains(c) && c.gameObject.m_Active)
				{
					Call(c, "OnDisable");
				}
			}
			s_Coroutines.RemoveAll(co => !co.owner.gameObject.activeInHierarchy);
		}

		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			string key = type.FullName + "." + name + "/" + (value == null ? "" : value.GetType().FullName);
			if (s_Methods.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				MethodInfo none = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name)
					{
						continue;
					}
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 1 && value != null && p[0].ParameterType.IsInstanceOfType(value))
					{
						found = m;
						break;
					}
					if (p.Length == 0)
					{
						none = m;
					}
				}
				found = found ?? none;
				if (found != null)
				{
					break;
				}
			}
			s_Methods[key] = found;
			return found;
		}

		/// <summary>
		/// Calls a method by name (with arg when it takes one). An exception is logged and the frame
		/// goes on, as in the engine.
		/// </summary>
		internal static object Call(object target, string name, object arg = null)
		{
			MethodInfo m = FindMethod(target.GetType(), name, arg);
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString());
				return null;
			}
		}

		// ---- Instantiate -------------------------------------------------------------------

		/// <summary>
		/// Deep copy of the object and its children. Public fields are copied; references into the
		/// copied hierarchy point at the copies; the copies then wake up.
		/// </summary>
		internal static Object Instantiate(Object original)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			bool building = BuildingAssets;
			BuildingAssets = true;
			GameObject copy = CloneObject(source, null, map);
			BuildingAssets = building;
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					CopyFields(from, (Component)pair.Value, map);
				}
			}
			if (!building)
			{
				AddToScene(copy);
			}
			return original is Component ? map[original] : copy;
		}

		private static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.m_Active = source.m_Active;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localScale = source.transform.localScale;
			go.transform.eulerAngles = source.transform.eulerAngles;
			if (parent != null)
			{
				go.transform.SetParentRaw(parent);
			}
			foreach (Component c in source.m_Components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = go;
				if (c is Behaviour b)
				{
					((Behaviour)n).m_Enabled = b.m_Enabled;
				}
				go.m_Components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.m_Children)
			{
				CloneObject(child.gameObject, go.transform, map);
			}
			return go;
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				// Only public fields are copied. Unity also copies private fields marked
				// SerializeField, and it skips public fields marked NonSerialized, which this copy
				// keeps.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly)
					{
						continue;
					}
					object value = f.GetValue(from);
					if (Copyable(value))
					{
						f.SetValue(to, CopyValue(value, map));
					}
				}
			}
		}

		private static bool Copyable(object value)
		{
			if (value == null || value is Object || value is string || value.GetType().IsValueType)
			{
				return true;
			}
			Type type = value.GetType();
			if (type.IsArray)
			{
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return true;
			}
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return value;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			if (value is Array array)
			{
				Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					result.SetValue(CopyValue(array.GetValue(i), map), i);
				}
				return result;
			}
			if (value is IList list)
			{
				IList result = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					result.Add(CopyValue(item, map));
				}
				return result;
			}
			object copy = Activator.CreateInstance(value.GetType());
			CopyFields(value, copy, map);
			return copy;
		}

		// ---- Destroy -----------------------------------------------------------------------

		internal static void Destroy(Object obj)
		{
			if (obj != null)
			{
				s_ToDestroy.Add(obj);
			}
		}

		/// <summary>
		/// No OnDestroy is ever called, and a lone component is removed without OnDisable. Unity
		/// calls OnDestroy on destroyed behaviours, after OnDisable where they were enabled and
		/// active.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is Component c)
			{
				c.m_Destroyed = true;
				c.gameObject.m_Components.Remove(c);
				return;
			}
			GameObject go = (GameObject)obj;
			if (go.activeInHierarchy)
			{
				go.SetActive(false);
			}
			if (go.transform.parent != null)
			{
				go.transform.parent.m_Children.Remove(go.transform);
			}
			MarkDestroyed(go.transform);
		}

		private static void MarkDestroyed(Transform t)
		{
			t.gameObject.m_Destroyed = true;
			s_Objects.Remove(t.gameObject);
			foreach (Component c in t.gameObject.m_Components)
			{
				c.m_Destroyed = true;
				s_Awoken.Remove(c);
				s_Started.Remove(c);
			}
			foreach (Transform child in t.m_Children)
			{
				MarkDestroyed(child);
			}
		}

		// ---- Coroutines and Invoke ----------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine, name = name };
			if (owner.gameObject.activeInHierarchy)
			{
				s_Coroutines.Add(co);
				Step(co);
			}
			else
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
			}
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine co in s_Coroutines)
			{
				if (co.owner == owner && (name == null || co.name == name))
				{
					co.done = true;
				}
			}
			s_Coroutines.RemoveAll(co => co.done);
		}

		private static void Step(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					s_Coroutines.Remove(co);
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				co.done = true;
				s_Coroutines.Remove(co);
				return;
			}
			object current = co.routine.Current;
			co.resumeFrame = FrameCount + 1;
			co.resumeTime = 0;
			co.waitFor = null;
			if (current is WaitForSeconds wait)
			{
				co.resumeTime = s_Time + wait.m_Seconds;
			}
			else if (current is Coroutine other)
			{
				co.waitFor = other;
			}
			else if (current is IEnumerator nested)
			{
				co.waitFor = StartCoroutine(co.owner, nested, null);
			}
		}

		internal static void Invoke(MonoBehaviour target, string method, float delay)
		{
			s_Invokes.Add(new Invocation { target = target, method = method, time = s_Time + delay });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			s_Invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
		}

		// ---- The frame ------------------------------------------------------------------------

		/// <summary>
		/// Runs one frame of the given length: Start, Update, Invoke, coroutines, then destruction
		/// and a pending scene load.
		/// </summary>
		public static void Frame(float deltaTime = 1f / 30f)
		{
			FrameCount++;
			s_DeltaTime = deltaTime;
			s_Time += deltaTime;
			Input.BeginFrame();

			List<Action> actions = new List<Action>(s_NextFrame);
			s_NextFrame.Clear();
			foreach (Action a in actions)
			{
				a();
			}

			List<Behaviour> behaviours = ActiveBehaviours();
			foreach (Behaviour b in behaviours)
			{
				if (!b.m_Destroyed && b.m_Enabled && b.gameObject.activeInHierarchy && s_Started.Add(b))
				{
					Call(b, "Start");
				}
			}
			// Update is the only per-frame message here; Unity also sends FixedUpdate and
			// LateUpdate, which this loop never calls.
			foreach (Behaviour b in behaviours)
			{
				if (!b.m_Destroyed && b.m_Enabled && b.gameObject.activeInHierarchy && s_Started.Contains(b))
				{
					Call(b, "Update");
				}
			}

			foreach (Invocation i in s_Invokes.ToArray())
			{
				if (i.time <= s_Time + 0.0001f && s_Invokes.Remove(i) && i.target != null)
				{
					Call(i.target, i.method);
				}
			}

			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.done || co.owner == null || !co.owner.gameObject.activeInHierarchy)
				{
					s_Coroutines.Remove(co);
					continue;
				}
				if ((co.waitFor != null && !co.waitFor.done) || FrameCount < co.resumeFrame || s_Time + 0.0001f < co.resumeTime)
				{
					continue;
				}
				Step(co);
			}

			List<Object> doomed = new List<Object>(s_ToDestroy);
			s_ToDestroy.Clear();
			foreach (Object o in doomed)
			{
				DestroyNow(o);
			}

			if (s_LevelToLoad != null)
			{
				string level = s_LevelToLoad;
				s_LevelToLoad = null;
				Clear();
				if (SceneBuilder != null)
				{
					SceneBuilder(level);
				}
			}
		}

		private static List<Behaviour> ActiveBehaviours()
		{
			List<Behaviour> list = new List<Behaviour>();
			foreach (GameObject go in s_Objects)
			{
				foreach (Component c in go.m_Components)
				{
					if (c is Behaviour b && s_Awoken.Contains(c))
					{
						list.Add(b);
					}
				}
			}
			return list;
		}

		internal static void LoadLevel(string name)
		{
			s_LevelToLoad = name;
		}

		/// <summary>
		/// Destroys every object of the running scene and drops what was waiting.
		/// </summary>
		public static void Clear()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			s_Objects.Clear();
			s_Awoken.Clear();
			s_Started.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_NextFrame.Clear();
			s_ToDestroy.Clear();
			QuitRequested = false;
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string name;
		internal int resumeFrame;
		internal float resumeTime;
		internal Coroutine waitFor;
		internal bool done;
	}

	public class WaitForSeconds
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			IEnumerator routine = Engine.Call(this, methodName, value) as IEnumerator;
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutines(this, methodName);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.Invoke(this, methodName, time);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvoke(this, methodName);
		}
	}
}
