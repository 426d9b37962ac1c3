// The host's part at run time: starts the Main scene, runs the frame loop, turns the player's
// commands into keys, touches, drags and typing, and tells what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Runner
{
	public const float FRAME = 1f / 30f;
	private const int DRAG_FRAMES = 15;

	/// <summary>
	/// Registers the prefabs and the scene builder, builds the Main scene and runs until idle.
	/// </summary>
	public static void Start()
	{
		Prefabs.Register();
		Engine.Clear();
		Engine.SceneBuilder = name => MainScene.Build();
		MainScene.Build();
		RunUntilIdle();
	}

	public static void Run(float seconds)
	{
		for (float t = 0; t < seconds && !Engine.QuitRequested; t += FRAME)
		{
			Engine.Frame(FRAME);
		}
	}

	/// <summary>
	/// Runs frames until nothing waits (no invoke, coroutine or running tween), at most maxSeconds.
	/// </summary>
	public static void RunUntilIdle(float maxSeconds = 8f)
	{
		// Two frames first: a scene loaded at the end of one starts in the next.
		Engine.Frame(FRAME);
		Engine.Frame(FRAME);
		for (float t = 0; t < maxSeconds && !Engine.QuitRequested && Busy(); t += FRAME)
		{
			Engine.Frame(FRAME);
		}
	}

	private static bool Busy()
	{
		if (Engine.PendingWork > 0)
		{
			return true;
		}
		foreach (UITweener tween in UnityEngine.Object.FindObjectsOfType(typeof(UITweener)))
		{
			if (tween.enabled && tween.style == UITweener.Style.Once)
			{
				return true;
			}
		}
		foreach (SpringPanel spring in UnityEngine.Object.FindObjectsOfType(typeof(SpringPanel)))
		{
			if (spring.enabled)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Presses a key for a frame and releases it on the next.
	/// </summary>
	public static void Key(KeyCode key)
	{
		UnityEngine.Input.PressKey(key, true);
		Engine.Frame(FRAME);
		UnityEngine.Input.PressKey(key, false);
		Engine.Frame(FRAME);
	}

	/// <summary>
	/// The active object of that name; "NAME#k" takes the k-th of several, "cellN" the block in
	/// grid cell N, and a label's text stands for the touchable object that holds it.
	/// </summary>
	public static GameObject Find(string name)
	{
		int index = 0;
		int hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index))
		{
			name = name.Substring(0, hash);
		}
		List<GameObject> found = new List<GameObject>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
		{
			if (t.name == name)
			{
				found.Add(t.gameObject);
			}
		}
		if (found.Count == 0 && name.StartsWith("cell") && int.TryParse(name.Substring(4), out int cell))
		{
			foreach (Block b in UnityEngine.Object.FindObjectsOfType(typeof(Block)))
			{
				if (b.m_Index == cell)
				{
					found.Add(b.gameObject);
				}
			}
		}
		if (found.Count == 0)
		{
			foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
			{
				Transform t = label.transform;
				while (label.text == name && t != null && t.GetComponent<BoxCollider>() == null)
				{
					t = t.parent;
				}
				if (label.text == name && t != null)
				{
					found.Add(t.gameObject);
				}
			}
		}
		return index < found.Count ? found[index] : null;
	}

	private static GameObject Touchable(string name)
	{
		GameObject go = Find(name);
		if (go == null)
		{
			throw new ArgumentException("nothing named '" + name + "' on the screen");
		}
		BoxCollider collider = go.GetComponent<BoxCollider>();
		if (collider != null && !collider.enabled)
		{
			throw new ArgumentException("'" + name + "' does not take touches now");
		}
		return go;
	}

	/// <summary>
	/// A touch: "OnPress" down and up, then "OnClick", as NGUI sends them.
	/// </summary>
	public static void Tap(string name)
	{
		GameObject go = Touchable(name);
		go.SendMessage("OnPress", true);
		Engine.Frame(FRAME);
		go.SendMessage("OnPress", false);
		go.SendMessage("OnClick");
	}

	public static void Drag(string name, float dx, float dy)
	{
		GameObject go = Touchable(name);
		go.SendMessage("OnPress", true);
		// Half a second, as a finger takes, so that drags in a row are not a double tap.
		for (int i = 0; i < DRAG_FRAMES; i++)
		{
			go.SendMessage("OnDrag", new Vector2(dx / DRAG_FRAMES, dy / DRAG_FRAMES));
			Engine.Frame(FRAME);
		}
		go.SendMessage("OnDragEnd");
		go.SendMessage("OnPress", false);
	}

	public static void Type(string name, string text)
	{
		UIInput input = Touchable(name).GetComponent<UIInput>();
		input.value = text;
		input.Submit();
	}

	/// <summary>
	/// Runs one command line and the loop until idle. Gives an error text, or null.
	/// </summary>
	public static string Execute(string line)
	{
		string[] words = line.Trim().Split(' ', 2);
		string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
		try
		{
			switch (words[0])
			{
				case "left": Key(KeyCode.LeftArrow); break;
				case "right": Key(KeyCode.RightArrow); break;
				case "up": Key(KeyCode.UpArrow); break;
				case "down": Key(KeyCode.DownArrow); break;
				case "select": Key(KeyCode.Space); break;
				case "back": Key(KeyCode.Escape); break;
				case "tap": Tap(arg); break;
				case "drag":
					string[] d = arg.Split(' ');
					Drag(d[0], float.Parse(d[1]), float.Parse(d[2]));
					break;
				case "type":
					string[] t = arg.Split(' ', 2);
					Type(t[0], t.Length > 1 ? t[1] : string.Empty);
					break;
				case "wait": Run(float.Parse(arg)); return null;
				case "": return null;
				default: return "unknown command '" + words[0] + "'";
			}
		}
		catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
		{
			return e.Message;
		}
		RunUntilIdle();
		return null;
	}

	/// <summary>
	/// The current screen, the highlighted element and the text of every active label.
	/// </summary>
	public static string Describe()
	{
		StringBuilder sb = new StringBuilder();
		GameObject screen = ScreenSystem.m_Instance != null ? ScreenSystem.m_Instance.GetCurrentScreen() : null;
		sb.AppendLine("screen: " + (screen != null ? screen.GetComponent<GameScreen>().GetType().Name : "-"));
		ControllableElement selected = ScreenSystem.m_Instance != null ? ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement : null;
		string where = selected != null && selected.GetComponent<Block>() != null ? " (cell" + selected.GetComponent<Block>().m_Index + ")" : string.Empty;
		sb.AppendLine("highlight: " + (selected != null ? selected.name + where : "-"));
		StringBuilder stars = new StringBuilder();
		foreach (UISprite sprite in UnityEngine.Object.FindObjectsOfType(typeof(UISprite)))
		{
			if (sprite.name.Contains("Star") && sprite.transform.parent.name != "Stars")
			{
				stars.Append(" " + sprite.name);
			}
		}
		sb.AppendLine("stars shown:" + stars);
		// Top to bottom, then left to right, as the screen shows them.
		List<UILabel> labels = new List<UILabel>((UILabel[])UnityEngine.Object.FindObjectsOfType(typeof(UILabel)));
		foreach (UILabel label in labels.OrderBy(l => -l.transform.position.y).ThenBy(l => l.transform.position.x))
		{
			if (label.text.Trim().Length > 0)
			{
				// A level button's stars follow its number: * for each one earned, - for the rest.
				LevelButton level = label.transform.parent.GetComponent<LevelButton>();
				string levelStars = level != null ? " " + string.Concat(level.m_Stars.Select(star => star.activeSelf ? "*" : "-")) : string.Empty;
				sb.AppendLine("  " + label.transform.parent.name + "/" + label.name + ": " + label.text + levelStars);
			}
		}
		return sb.ToString();
	}
}
