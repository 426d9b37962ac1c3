/*
 * Shows the result panel after a puzzle is solved. Init resets the buttons, slides the panel in,
 * schedules slam effects and writes the moves line. In ChallengeMode it then scales the puzzle's
 * XP by stars, counts it up with DisplayLevelScore, awards it and can offer purchase or ads at the
 * level cap; otherwise it shows the chapter and level. It ends by registering its children with
 * ControllerInput with Continue preselected, and IntroTweenFinished reveals the stars from the
 * list Init fills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using InControl;

public class GameEndScreen : MonoBehaviour {
	
	//Puzzle reference
	private MagicLockPuzzle m_Puzzle;

	public TweenPosition m_EntryTween;
	public ParticleSystem m_SlamFX_1;
	public ParticleSystem m_SlamFX_2;

	private List<UISprite> m_Stars = new List<UISprite>();

	public UISprite m_Star1;
	public UISprite m_Star2;
	public UISprite m_Star3;

	public UILabel m_SolvedInMoves;

	public GameObject m_SolvedInMovesBG;
	
	public GameObject m_LevelStats;

	public UILabel m_CurrentLevel;
	public UILabel m_ActualScore;

	public UILabel m_MaxRankLabel;

	public UIButton m_PurchaseButton;
	public UIButton m_PlayWithAdsButton;
	public UIButton m_ContinueButton;

	public AudioSource m_SlamSFX;
	public AudioSource m_StarSFX;
	
	/// <summary>
	/// All three buttons start hidden until Init decides which to show.
	/// </summary>
	public void Awake()
	{
		NGUITools.SetActive(m_PurchaseButton.gameObject, false);
		NGUITools.SetActive(m_PlayWithAdsButton.gameObject, false);
		NGUITools.SetActive(m_ContinueButton.gameObject, false);
	}
	
	public void Init(MagicLockPuzzle puzzle){
		NGUITools.SetActive(m_PurchaseButton.gameObject, false);
		NGUITools.SetActive(m_MaxRankLabel.gameObject, false);
		NGUITools.SetActive(m_PlayWithAdsButton.gameObject, false);
		NGUITools.SetActive(m_ContinueButton.gameObject, true);

		NGUITools.SetActive (m_ActualScore.gameObject, false);
		NGUITools.SetActive (m_CurrentLevel.gameObject, false);
		NGUITools.SetActive(m_LevelStats.gameObject, false);
		NGUITools.SetActive(m_SolvedInMovesBG.gameObject, false);
		// The star list is filled here, so SetStars depends on Init having run, and m_StarsAtEnd
		// indexes it.
		m_Stars.Add(m_Star1);
		m_Stars.Add(m_Star2);
		m_Stars.Add(m_Star3);

		m_Puzzle = puzzle;

		m_EntryTween.ResetToBeginning();
		m_EntryTween.PlayForward();

		// Slam effects are timed to the entry tween; each branch below adds two more, at 1.25 s
		// and 3.35 s, for the stats and moves panels.
		Invoke("PlaySlamFX", 0.8f);

		string movesString = string.Empty;
		// Exactly one move uses the singular wording key; zero, or two or more, use the plural.
		if (puzzle.GetCurrentMoves() == 1)
		{
			movesString = Localization.Get ("Moves_SingularDativ");
		}
		else 
		{
			movesString = Localization.Get ("Moves_PluralDativ");
		}

		// For the Chinese language a fixed string containing the move count replaces the localized
		// sentence.
		if( Player.GetLanguage() == "chinese" )
		{
			m_SolvedInMoves.text = "在 " + puzzle.GetCurrentMoves().ToString() + " 解决!";
		}
		else
			m_SolvedInMoves.text = Localization.Get ("Solved_In") + " " + puzzle.GetCurrentMoves().ToString() + " " + movesString;


		// XP scales with stars: under two stars keeps about two thirds (90 XP becomes 60), two
		// stars about five sixths, and three stars the full amount. The bonus percent of 0, 25 or
		// 50 only feeds the label.
		if (Player.GetChapterID().CompareTo("ChallengeMode") == 0){
			int levelBonusPercent = 0;
			int stars = puzzle.m_StarsAtEnd;
			if (stars < 2){
				levelBonusPercent = 0;
				puzzle.m_XPForGame = (int)(puzzle.m_XPForGame * 0.6666667f);
			}
			if (stars == 2){
				levelBonusPercent = 25;
				puzzle.m_XPForGame = (int)(puzzle.m_XPForGame * 0.8333333f);
			}

			if (stars == 3){
				levelBonusPercent = 50;
			}

			m_ScoreWithBonus = puzzle.m_XPForGame;

			NGUITools.SetActive (m_ActualScore.gameObject, true);
			m_ActualScore.GetComponent<TweenAlpha>().ResetToBeginning();
			m_ActualScore.GetComponent<TweenAlpha>().PlayForward();
			
			m_ActualScore.GetComponent<TweenScale>().ResetToBeginning();
			m_ActualScore.GetComponent<TweenScale>().PlayForward();

			NGUITools.SetActive (m_CurrentLevel.gameObject, true);
			m_CurrentLevel.GetComponent<TweenAlpha>().ResetToBeginning();
			m_CurrentLevel.GetComponent<TweenAlpha>().PlayForward();
			
			m_CurrentLevel.GetComponent<TweenScale>().ResetToBeginning();
			m_CurrentLevel.GetComponent<TweenScale>().PlayForward();


			NGUITools.SetActive(m_LevelStats.gameObject, true);
			m_LevelStats.GetComponent<TweenAlpha>().ResetToBeginning();
			m_LevelStats.GetComponent<TweenAlpha>().PlayForward();

			m_LevelStats.GetComponent<TweenScale>().ResetToBeginning();
			m_LevelStats.GetComponent<TweenScale>().PlayForward();

			Invoke("PlaySlamFX", 1.25f);

			NGUITools.SetActive(m_SolvedInMovesBG.gameObject, true);
			m_SolvedInMovesBG.GetComponent<TweenAlpha>().ResetToBeginning();
			m_SolvedInMovesBG.GetComponent<TweenAlpha>().PlayForward();
			
			m_SolvedInMovesBG.GetComponent<TweenScale>().ResetToBeginning();
			m_SolvedInMovesBG.GetComponent<TweenScale>().PlayForward();

			Invoke("PlaySlamFX", 3.35f);

			// Counts up to m_ScoreWithBonus, which has to be set before this starts.
			StartCoroutine("DisplayLevelScore");

			m_CurrentLevel.text = levelBonusPercent.ToString() + "% " + Localization.Get ("XP_Bonus");

			//Assign the xp for this level
			puzzle.AssignChallengeModeXP();

			// At the level cap with an ad due after the level, Continue is swapped for the
			// purchase and play-with-ads buttons plus the max-rank label.
			if (m_Puzzle.GetIsLevelCapReached() && m_Puzzle.IsAdShownAfterLevel())
			{
				NGUITools.SetActive (m_CurrentLevel.gameObject, true);
				NGUITools.SetActive(m_PurchaseButton.gameObject, true);
				NGUITools.SetActive(m_PlayWithAdsButton.gameObject, true);
				NGUITools.SetActive(m_ContinueButton.gameObject, false);
				NGUITools.SetActive(m_MaxRankLabel.gameObject, true);
			}
		}
		else {
			NGUITools.SetActive(m_LevelStats.gameObject, true);
			m_LevelStats.GetComponent<TweenAlpha>().ResetToBeginning();
			m_LevelStats.GetComponent<TweenAlpha>().PlayForward();
			
			m_LevelStats.GetComponent<TweenScale>().ResetToBeginning();
			m_LevelStats.GetComponent<TweenScale>().PlayForward();

			Invoke("PlaySlamFX", 1.25f);

			NGUITools.SetActive(m_SolvedInMovesBG.gameObject, true);
			m_SolvedInMovesBG.GetComponent<TweenAlpha>().ResetToBeginning();
			m_SolvedInMovesBG.GetComponent<TweenAlpha>().PlayForward();
			
			m_SolvedInMovesBG.GetComponent<TweenScale>().ResetToBeginning();
			m_SolvedInMovesBG.GetComponent<TweenScale>().PlayForward();
			
			Invoke("PlaySlamFX", 3.35f);

			// Level numbers are zero-based, hence the +1. The two second-part chapters reuse the
			// base chapter's name key followed by " 2 ", and every other chapter uses "Chapter_"
			// plus its ID.
			if(Player.GetChapterID() == "Easy 2"){
				m_CurrentLevel.text = Localization.Get("Chapter_Easy") + " 2 " + Localization.Get("Level") + " " + (Player.GetLevelNr() + 1).ToString();
			}
			else if (Player.GetChapterID() == "Medium 2"){
				m_CurrentLevel.text = Localization.Get("Chapter_Medium") + " 2 " + Localization.Get("Level") + " " + (Player.GetLevelNr() + 1).ToString();
			}
			else {
				m_CurrentLevel.text = Localization.Get("Chapter_" + Player.GetChapterID()) + " " +Localization.Get("Level") + " " + (Player.GetLevelNr() + 1).ToString();
			}

			m_ActualScore.text = Localization.Get("Solved");
			NGUITools.SetActive (m_ActualScore.gameObject, true);
		}

		// Flagging Continue before UpdateElements makes it the adopted selection when controller
		// input is allowed.
		if (ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed){
			m_ContinueButton.GetComponent<ControllableElement>().m_Selected = true;
		}
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(this.transform, true);

	}

	private int m_ScoreWhileCounting;
	private int m_ScoreWithBonus;
	/// <summary>
	/// The rate makes the counter reach the total in about five seconds, so 250 XP advances by 50
	/// per second. The loop runs until the truncated count passes the total, and the last line then
	/// writes the exact total.
	/// </summary>
	private IEnumerator DisplayLevelScore(){
		float maxTime = 5f;
		float deltaPoints = m_ScoreWithBonus / maxTime;

		float scoreCounterFloat = 0;
		while (m_ScoreWhileCounting <= m_ScoreWithBonus){
			scoreCounterFloat += deltaPoints * Time.deltaTime;
			m_ScoreWhileCounting = (int)(scoreCounterFloat);
			m_ActualScore.text = m_ScoreWhileCounting.ToString() + " " + Localization.Get ("XP");
			yield return null;
		}
		m_ActualScore.text = m_ScoreWithBonus.ToString() + " " + Localization.Get ("XP");
	}

	public void PlaySlamFX(){
		m_SlamFX_1.Play();
		m_SlamFX_2.Play();

		SoundSystem.PlaySoundEffect(m_SlamSFX);
	}

	public void IntroTweenFinished(){
		StartCoroutine("SetStars", m_Puzzle.m_StarsAtEnd);
	}

	/// <summary>
	/// Waits half a second, then shows one star every 0.4 s, raising the pitch by 0.25 per star (1,
	/// 1.25, 1.5).
	/// </summary>
	private IEnumerator SetStars(int stars){
		yield return new WaitForSeconds(0.5f);
		for (int i=0; i<stars; i++){
			NGUITools.SetActive(m_Stars[i].gameObject, true);
			m_StarSFX.pitch = 1f + i * 0.25f;
			SoundSystem.PlaySoundEffect(m_StarSFX);
			yield return new WaitForSeconds(0.4f);
		}
	}

	public void ContinueButton(){
		m_Puzzle.NextButtonPressed();
	}

	/// <summary>
	/// The challenge screen is queued before the switch to the purchase screen.
	/// </summary>
	public void UpgradeToFullGame(){
		Player.SetQueuedScreen(ScreenSystem.ScreenId.ChallengeScreen);

		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.PurchaseScreen, null);
	}
}
