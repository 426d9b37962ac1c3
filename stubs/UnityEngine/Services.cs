// Stand-in for the Unity engine (not the engine): Resources, PlayerPrefs and the keyboard.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Load gives a registered object, else a text file of the game's Resources folder (beside the
	/// program) as a TextAsset, else null.
	/// </summary>
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();
		public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static void Register(string path, Object asset)
		{
			s_Registered[path] = asset;
		}

		public static Object Load(string path)
		{
			if (s_Registered.TryGetValue(path, out Object asset))
			{
				return asset;
			}
			foreach (string ext in new[] { ".csv", ".txt", ".bytes" })
			{
				string file = Path.Combine(Folder, path + ext);
				if (File.Exists(file))
				{
					TextAsset text = new TextAsset(File.ReadAllBytes(file));
					text.name = Path.GetFileName(path);
					s_Registered[path] = text;
					return text;
				}
			}
			return null;
		}

		public static void UnloadAsset(Object asset)
		{
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	/// <summary>
	/// Ints and strings kept in a file, written on every change, so the profile lasts from one run
	/// to the next. FilePath is the setting.
	/// </summary>
	public static class PlayerPrefs
	{
		private static string s_Path;
		private static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();

		public static string FilePath
		{
			get { return s_Path; }
			set
			{
				s_Path = value;
				s_Values.Clear();
				if (File.Exists(value))
				{
					foreach (string line in File.ReadAllLines(value))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0)
						{
							s_Values[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
					}
				}
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return s_Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return s_Values.TryGetValue(key, out string v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			s_Values[key] = value.Replace("\n", " ");
			Save();
		}

		public static void DeleteAll()
		{
			s_Values.Clear();
			Save();
		}

		public static void Save()
		{
			if (s_Path == null)
			{
				return;
			}
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in s_Values)
			{
				lines.Add(pair.Key + "\t" + pair.Value);
			}
			File.WriteAllLines(s_Path, lines);
		}
	}

	public enum KeyCode
	{
		Backspace,
		Escape,
		Space,
		UpArrow,
		DownArrow,
		RightArrow,
		LeftArrow,
	}

	/// <summary>
	/// A keyboard that the example presses: a key pressed between two frames is down in the next
	/// frame, and one released is up in the frame after that.
	/// </summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		private static readonly List<KeyValuePair<KeyCode, bool>> s_Pending = new List<KeyValuePair<KeyCode, bool>>();

		public static void PressKey(KeyCode key, bool down)
		{
			s_Pending.Add(new KeyValuePair<KeyCode, bool>(key, down));
		}

		internal static void BeginFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			List<KeyValuePair<KeyCode, bool>> still = new List<KeyValuePair<KeyCode, bool>>();
			foreach (KeyValuePair<KeyCode, bool> change in s_Pending)
			{
				// One change a key a frame, so a press and its release land in two frames.
				if (s_Down.Contains(change.Key) || s_Up.Contains(change.Key))
				{
					still.Add(change);
				}
				else if (change.Value && s_Held.Add(change.Key))
				{
					s_Down.Add(change.Key);
				}
				else if (!change.Value && s_Held.Remove(change.Key))
				{
					s_Up.Add(change.Key);
				}
			}
			s_Pending.Clear();
			s_Pending.AddRange(still);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_Down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_Up.Contains(key);
		}

		public static string[] GetJoystickNames()
		{
			return new string[0];
		}
	}
}
