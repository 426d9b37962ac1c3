using UnityEngine;

/// <summary>
/// One button of the main menu's options row; music and sound show whether they are on.
/// </summary>
public class OptionsButton : MonoBehaviour
{
	public UILabel	m_Label;
	public UISprite	m_Icon;

	public void Init(string option)
	{
		string state = string.Empty;
		if (option == "music")
		{
			state = Player.IsMusicEnabled() ? "on" : "off";
		}
		else if (option == "sound")
		{
			state = Player.IsSoundEnabled() ? "on" : "off";
		}

		m_Icon.spriteName = "options_" + option + (state == "off" ? "_off" : string.Empty);
		m_Label.text = (state.Length > 0) ? option + " " + state : option;
	}
}
