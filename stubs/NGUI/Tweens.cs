// Stand-in for NGUI (not NGUI): tweens, event delegates, the grid and NGUITools.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Calls a method by name on a target (with parameters read from other objects' fields), or a
/// callback that the code adds.
/// </summary>
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;

		public object Value()
		{
			Type t = obj.GetType();
			FieldInfo f = t.GetField(field);
			return f != null ? f.GetValue(obj) : t.GetProperty(field).GetValue(obj);
		}
	}

	public MonoBehaviour target;
	public string methodName;
	public List<Parameter> parameters = new List<Parameter>();
	private Callback m_Callback;

	public EventDelegate()
	{
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	public static void Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate d in list)
		{
			if (d.m_Callback == callback)
			{
				return;
			}
		}
		list.Add(new EventDelegate { m_Callback = callback });
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate d in list.ToArray())
		{
			d.Execute();
		}
	}

	public void Execute()
	{
		if (m_Callback != null)
		{
			m_Callback();
			return;
		}
		if (target == null)
		{
			return;
		}
		object[] args = new object[parameters.Count];
		Type[] types = new Type[parameters.Count];
		for (int i = 0; i < args.Length; i++)
		{
			args[i] = parameters[i].Value();
			types[i] = args[i].GetType();
		}
		MethodInfo m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
		m.Invoke(target, args);
	}
}

/// <summary>
/// While enabled, moves its value from `from` to `to` over `duration` in the frame loop; at the end
/// a Once tween disables itself and runs onFinished with current set. Loop and PingPong go on.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public static UITweener current;

	public Style style = Style.Once;
	public float duration = 0.3f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public float tweenFactor;

	public void ResetToBeginning()
	{
		tweenFactor = 0f;
		Sample(0f);
	}

	public void PlayForward()
	{
		enabled = true;
	}

	private void Update()
	{
		tweenFactor += duration > 0f ? Time.deltaTime / duration : 1f;
		if (tweenFactor < 1f)
		{
			// This stub samples the factor linearly, with no animation curve and no start delay,
			// unlike NGUI, where tweens also have those.
			Sample(style == Style.PingPong && ((int)tweenFactor & 1) == 1 ? 1f - tweenFactor : tweenFactor);
			return;
		}
		if (style != Style.Once)
		{
			tweenFactor -= 1f;
			Sample(tweenFactor);
			return;
		}
		tweenFactor = 1f;
		Sample(1f);
		enabled = false;
		UITweener before = current;
		current = this;
		EventDelegate.Execute(onFinished);
		current = before;
	}

	protected abstract void Sample(float factor);
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	public float value;

	protected override void Sample(float factor)
	{
		value = from + (to - from) * factor;
		UIWidget w = GetComponent<UIWidget>();
		if (w != null)
		{
			w.alpha = value;
		}
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Sample(float factor)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor)
	{
		// This stub sets the world eulerAngles by lerping the vectors, unlike NGUI, whose
		// TweenRotation sets the local rotation.
		transform.eulerAngles = Vector3.Lerp(from, to, factor);
	}
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	protected override void Sample(float factor)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null)
		{
			w.width = (int)(from + (to - from) * factor);
		}
	}
}

/// <summary>
/// Lays its active children out in cells, maxPerLine a line (0: one line), sorted as asked.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public enum Sorting
	{
		None,
		Custom,
	}

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public Comparison<Transform> onCustomSort;
	public bool repositionNow;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			if (transform.GetChild(i).gameObject.activeSelf)
			{
				list.Add(transform.GetChild(i));
			}
		}
		if (sorting == Sorting.Custom && onCustomSort != null)
		{
			list.Sort(onCustomSort);
		}
		return list;
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++)
		{
			int line = maxPerLine > 0 ? i / maxPerLine : 0;
			int cell = maxPerLine > 0 ? i % maxPerLine : i;
			if (arrangement == Arrangement.Vertical)
			{
				list[i].localPosition = new Vector3(line * cellWidth, -cell * cellHeight, 0);
			}
			else
			{
				list[i].localPosition = new Vector3(cell * cellWidth, -line * cellHeight, 0);
			}
		}
	}

	private void Update()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}
}

public static class NGUITools
{
	/// <summary>
	/// A copy of the prefab as a child of parent, at the parent's origin.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		// This stub sets only the local position, unlike NGUI, which also resets the copy's local
		// rotation and scale and gives it the parent's layer.
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	public static void Destroy(UnityEngine.Object obj)
	{
		if (obj is GameObject go && go != null)
		{
			go.transform.parent = null;
		}
		UnityEngine.Object.Destroy(obj);
	}

	public static void DestroyImmediate(UnityEngine.Object obj)
	{
		UnityEngine.Object.DestroyImmediate(obj);
	}
}

public static class RealTime
{
	/// <summary>
	/// This stub returns Time.time and Time.deltaTime, which follow the time scale, unlike NGUI,
	/// where RealTime keeps real time.
	/// </summary>
	public static float time { get { return Time.time; } }
	public static float deltaTime { get { return Time.deltaTime; } }
}
