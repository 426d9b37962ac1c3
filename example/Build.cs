// The host's part, as the engine's editor would hold it: helpers that create in code the objects of
// the game's scenes and prefabs. Art is a blank placeholder (a sprite name, no picture).
using System.Reflection;
using UnityEngine;

public static class Build
{
	public static GameObject Go(string name, GameObject parent = null, float x = 0, float y = 0)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	public static GameObject Inactive(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	public static UILabel Label(GameObject parent, string name, string text, float x = 0, float y = 0)
	{
		UILabel label = Go(name, parent, x, y).AddComponent<UILabel>();
		label.text = text;
		return label;
	}

	public static UISprite Sprite(GameObject parent, string name, float x = 0, float y = 0)
	{
		UISprite sprite = Go(name, parent, x, y).AddComponent<UISprite>();
		sprite.spriteName = name;
		return sprite;
	}

	public static ParticleSystem Particles(GameObject parent, string name, bool withChild = false)
	{
		ParticleSystem ps = Go(name, parent).AddComponent<ParticleSystem>();
		if (withChild)
		{
			Particles(ps.gameObject, name + "_Sub");
		}
		return ps;
	}

	public static AudioSource Audio(GameObject go)
	{
		return go.AddComponent<AudioSource>();
	}

	/// <summary>
	/// A tween that waits to be played (disabled), running target.method when it ends.
	/// </summary>
	public static T Tween<T>(GameObject go, MonoBehaviour target = null, string method = null, float duration = 0.3f) where T : UITweener
	{
		T tween = go.AddComponent<T>();
		tween.enabled = false;
		tween.duration = duration;
		if (target != null)
		{
			tween.onFinished.Add(new EventDelegate(target, method));
		}
		return tween;
	}

	/// <summary>
	/// A position tween that ends where the object stands, coming from the offset.
	/// </summary>
	public static TweenPosition Slide(GameObject go, float dx, float dy, MonoBehaviour target = null, string method = null)
	{
		TweenPosition tween = Tween<TweenPosition>(go, target, method);
		tween.to = go.transform.localPosition;
		tween.from = tween.to + new Vector3(dx, dy, 0);
		return tween;
	}

	/// <summary>
	/// Fade in and out for a screen: the in tween runs TweenInDone, the out tween TweenOutDone.
	/// </summary>
	public static void ScreenTweens(GameObject go, MonoBehaviour screen)
	{
		TweenAlpha tweenIn = Tween<TweenAlpha>(go, screen, "TweenInDone");
		tweenIn.from = 0f;
		TweenAlpha tweenOut = Tween<TweenAlpha>(go, screen, "TweenOutDone");
		tweenOut.to = 0f;
		Set(screen, "m_TweenIn", tweenIn);
		Set(screen, "m_TweenOut", tweenOut);
	}

	/// <summary>
	/// A pressable element: sprite, collider, UIButton (running target.method on click, when
	/// given), and a ControllableElement with its highlight.
	/// </summary>
	public static GameObject Button(GameObject parent, string name, MonoBehaviour target, string method, float x, float y, string text = null)
	{
		GameObject go = Go(name, parent, x, y);
		go.AddComponent<UISprite>().spriteName = "button";
		go.AddComponent<BoxCollider>();
		UIButton button = go.AddComponent<UIButton>();
		button.normalSprite = "button";
		if (target != null)
		{
			button.onClick.Add(new EventDelegate(target, method));
		}
		Controllable(go);
		if (text != null)
		{
			Label(go, "Label", text);
		}
		return go;
	}

	public static ControllableElement Controllable(GameObject go, bool simpleButton = true)
	{
		ControllableElement element = go.AddComponent<ControllableElement>();
		element.m_SimpleButton = simpleButton;
		element.m_HighlightTexture = Sprite(go, "Highlight");
		return element;
	}

	/// <summary>
	/// The parts every pop-up window has: a dark layer whose fade-out ends in
	/// TweenOutDarkLayerDone, a window that slides out, and a whoosh.
	/// </summary>
	public static GameObject Window(GameObject root, MonoBehaviour window)
	{
		GameObject dark = Go("DarkLayer", root);
		dark.AddComponent<UISprite>().spriteName = "dark";
		TweenAlpha fade = Tween<TweenAlpha>(dark, window, "TweenOutDarkLayerDone");
		fade.to = 0f;
		GameObject panel = Go("Window", root);
		Set(window, "m_TweenOutDarkLayer", fade);
		TweenPosition slide = Tween<TweenPosition>(panel);
		slide.to = new Vector3(0, -1500, 0);
		Set(window, "m_TweenOutWindow", slide);
		Set(window, "m_WhooshSFX", root.AddComponent<UIPlaySound>());
		return panel;
	}

	public static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
