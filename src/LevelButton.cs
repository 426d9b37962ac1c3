using UnityEngine;

/// <summary>
/// A level of the level screen: its number and its stars in the current chapter. A click plays it.
/// </summary>
public class LevelButton : MonoBehaviour
{
	public UILabel		m_LevelLabel;
	public GameObject[]	m_Stars;

	private int			m_LevelIndex = -1;

	public void InitLevelButton(int index)
	{
		m_LevelIndex = index;
		m_LevelLabel.text = (index + 1).ToString();

		int stars = Player.GetLevelStars(Player.GetChapterID(), index);
		for (int i = 0; i < m_Stars.Length; i++)
		{
			NGUITools.SetActive(m_Stars[i], i < stars);
		}
	}

	public void LevelButtonClicked()
	{
		Player.SetLevelNr(m_LevelIndex);
		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.PuzzleScreen);
	}
}
