// Stand-in for NGUI (not NGUI): the widgets, buttons and input events that the game's scripts call,
// written from those calls. Nothing is drawn; widgets keep their values for the example to print.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRect : MonoBehaviour
{
	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart,
	}

	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;
	public Transform anchorTarget;

	public void SetAnchor(Transform target)
	{
		anchorTarget = target;
	}

	public void SetAnchor(GameObject target)
	{
		anchorTarget = target == null ? null : target.transform;
	}
}

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public int depth;
	public int width = 100;
	public int height = 100;
	public Pivot pivot = Pivot.Center;
	public float alpha = 1f;
}

public class UIBasicSprite : UIWidget
{
	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	public Flip flip = Flip.Nothing;
}

public class UISprite : UIBasicSprite
{
	public string spriteName = string.Empty;
}

public class UITexture : UIBasicSprite
{
	public Texture2D mainTexture;
}

public class UILabel : UIWidget
{
	public string text = string.Empty;
}

public class UIPanel : UIRect
{
}

public class UIRoot : MonoBehaviour
{
}

public class UIProgressBar : MonoBehaviour
{
	public float value;
}

public class UIScrollView : MonoBehaviour
{
	public void ResetPosition()
	{
		transform.localPosition = Vector3.zero;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	public void OnScroll(float delta)
	{
		if (scrollView != null)
		{
			scrollView.transform.localPosition = scrollView.transform.localPosition + new Vector3(0, delta, 0);
		}
	}
}

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public State state = State.Normal;

	public virtual void SetState(State newState, bool instant)
	{
		state = newState;
	}
}

/// <summary>
/// An "OnClick" message runs onClick while the button is enabled. The sprite on the same object
/// shows normalSprite, or disabledSprite (when set) while disabled.
/// </summary>
public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string m_NormalSprite = string.Empty;
	public string pressedSprite = string.Empty;
	public string disabledSprite = string.Empty;

	public string normalSprite
	{
		get { return m_NormalSprite; }
		set
		{
			m_NormalSprite = value;
			UpdateSprite();
		}
	}

	public bool isEnabled
	{
		get
		{
			BoxCollider c = GetComponent<BoxCollider>();
			return enabled && (c == null || c.enabled);
		}
		set
		{
			BoxCollider c = GetComponent<BoxCollider>();
			if (c != null)
			{
				c.enabled = value;
			}
			SetState(value ? State.Normal : State.Disabled, true);
		}
	}

	public override void SetState(State newState, bool instant)
	{
		base.SetState(newState, instant);
		UpdateSprite();
	}

	private void UpdateSprite()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null)
		{
			sprite.spriteName = (state == State.Disabled && disabledSprite.Length > 0) ? disabledSprite : m_NormalSprite;
		}
	}

	public void OnClick()
	{
		if (isEnabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}

public class UIButtonScale : MonoBehaviour
{
}

/// <summary>
/// A click flips value and runs onChange.
/// </summary>
public class UIToggle : MonoBehaviour
{
	public bool value;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public void OnClick()
	{
		value = !value;
		EventDelegate.Execute(onChange);
	}
}

/// <summary>
/// value is the typed text; Submit runs onSubmit, as the return key does.
/// </summary>
public class UIInput : MonoBehaviour
{
	public string value = string.Empty;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	public void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}
}

public class UIPlaySound : MonoBehaviour
{
	public void Play()
	{
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public GameObject centeredObject;

	public void CenterOn(Transform target)
	{
		centeredObject = target.gameObject;
		SpringPanel.Begin(transform.parent.gameObject, Vector3.zero - target.localPosition, 8f);
	}
}

/// <summary>
/// Moves the object's local position to the target over a short time, then runs onFinished.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	private void Update()
	{
		Vector3 gap = target - transform.localPosition;
		float step = Mathf.Clamp01(strength * Time.deltaTime);
		transform.localPosition = gap.magnitude < 1f ? target : transform.localPosition + gap * step;
		if (transform.localPosition == target)
		{
			enabled = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
}

/// <summary>
/// Moves its object by the drag.
/// </summary>
public class UIDragObject : MonoBehaviour
{
	public void OnPress(bool pressed)
	{
	}

	public void OnDrag(Vector2 delta)
	{
		transform.position = transform.position + delta;
	}
}

/// <summary>
/// Turns the "OnPress" and "OnClick" messages into its delegates.
/// </summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	public static UIEventListener Get(GameObject go)
	{
		return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
	}

	private void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}

	private void OnPress(bool isPressed)
	{
		if (onPress != null)
		{
			onPress(gameObject, isPressed);
		}
	}
}

public class RenderQueueModifier : MonoBehaviour
{
	public enum RenderType
	{
		FRONT,
		BACK,
	}

	public UIWidget m_target;
	public RenderType m_type;

	public void Init()
	{
	}
}
