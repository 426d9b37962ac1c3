// Stand-in for InControl (not InControl): player actions bound to keys of the engine stand-in's
// keyboard and to controller inputs. No controller is attached, so only the keys act.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public enum Key
	{
		LeftArrow,
		RightArrow,
		UpArrow,
		DownArrow,
		Space,
		Backspace,
		Escape,
	}

	public enum InputControlType
	{
		LeftStickUp,
		LeftStickDown,
		LeftStickLeft,
		LeftStickRight,
		DPadUp,
		DPadDown,
		DPadLeft,
		DPadRight,
		Action1,
		Action2,
		Button0,
		Button1,
	}

	public class InputControl
	{
	}

	public class TwoAxisInputControl : InputControl
	{
		public Vector2 Value;
		public float StateThreshold;

		public void Filter(TwoAxisInputControl control, float deltaTime)
		{
			Value = control.Value;
		}
	}

	public class InputDevice
	{
		public TwoAxisInputControl Direction = new TwoAxisInputControl();
	}

	public static class InputManager
	{
		public static readonly List<InputDevice> Devices = new List<InputDevice>();
		private static readonly InputDevice s_NullDevice = new InputDevice();

		public static InputDevice ActiveDevice
		{
			get { return Devices.Count > 0 ? Devices[0] : s_NullDevice; }
		}
	}

	/// <summary>
	/// Pressed in the frame one of its keys goes down, released in the frame one goes up.
	/// </summary>
	public class PlayerAction
	{
		private readonly List<KeyCode> m_Keys = new List<KeyCode>();

		public void AddDefaultBinding(Key key)
		{
			m_Keys.Add((KeyCode)System.Enum.Parse(typeof(KeyCode), key.ToString()));
		}

		public void AddDefaultBinding(InputControlType control)
		{
		}

		public bool WasPressed
		{
			get { return m_Keys.Exists(Input.GetKeyDown); }
		}

		public bool WasReleased
		{
			get { return m_Keys.Exists(Input.GetKeyUp); }
		}
	}

	public class PlayerTwoAxisAction
	{
	}

	public class PlayerActionSet
	{
		protected PlayerAction CreatePlayerAction(string name)
		{
			return new PlayerAction();
		}
	}
}
