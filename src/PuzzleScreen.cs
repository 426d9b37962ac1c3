using UnityEngine;

/// <summary>
/// Screen that holds the puzzle. Back returns to the level screen, to the challenge screen in
/// challenge mode, or to the new rank screen once the game earned a rank.
/// </summary>
public class PuzzleScreen : GameScreen
{
	public TweenAlpha	m_TweenIn;
	public TweenAlpha	m_TweenOut;

	public GameObject	m_BackButton;

	private bool		m_NewRank = false;

	public override void Open()
	{
		m_TweenOut.enabled = false;
		m_TweenIn.enabled = true;
		m_TweenIn.PlayForward();

		AddScreenHitToAnalytics();
	}

	public override void Close()
	{
		CheckTween(m_TweenOut);

		m_TweenIn.enabled = false;
		m_TweenOut.enabled = true;
		m_TweenOut.PlayForward();
	}

	public void TweenOutDone()
	{
		base.Close();
	}

	public void TweenInDone()
	{
	}

	public void NewRank()
	{
		m_NewRank = true;
	}

	public void SelectBackButton()
	{
		m_BackButton.GetComponent<ControllableElement>().m_Selected = true;
	}

	public override void OnBack()
	{
		if (m_IsClosing)
			return;

		if (m_NewRank)
		{
			ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.NewRankScreen);
		}
		else if (Player.GetChapterID().CompareTo("ChallengeMode") == 0)
		{
			ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.ChallengeScreen);
		}
		else
		{
			ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.LevelScreen);
		}
	}
}
