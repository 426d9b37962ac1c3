/*
 * Plays the rank-up sequence after challenge play. ScreenIntro shows the previous rank and title,
 * then StartProgressAnimation sets a two-second timer that Update uses to fill the bar from 0 to
 * 1. When the fill ends, Update starts PlayLevelUpAnims. That coroutine shows the new rank and, if
 * the title changed, the new title, then clears the stored previous XP and reveals the
 * congratulation, share, continue and levels-to-next-title elements one second apart. The title
 * flags it records are later read by ShareOnFacebook.
 */
using UnityEngine;
using System.Collections;

public class NewRankScreen : GameScreen 
{
	public TweenAlpha 		m_TweenIn;
	public TweenAlpha 		m_TweenOut;
	public TweenScale		m_TweenScaleIn;
	public TweenAlpha		m_TweenFadeIn;
	public TweenPosition	m_TweenShake;
	
	public GameObject m_ContinueButton;
	public GameObject m_ShareButton;

	public GameObject m_RankDisplay;
	public UILabel	  m_RankLabel;
	public UILabel	  m_TitleLabel;
	public UILabel	  m_NewRankCongrats;
	
	public UIProgressBar	m_RankProgressBar;
	public ParticleSystem	m_RankProgressFX;
	public ParticleSystem	m_RankExplo;
	public UILabel			m_LevelToNextTitleLabel;
	
	public AudioSource m_NewRankExploSFX;
	public AudioSource m_RankChargeSFX;

	/// <summary>
	/// Target and remaining seconds for the bar fill. A remaining time of -1 means no fill is
	/// running; StartProgressAnimation arms it and Update disarms it.
	/// </summary>
	private float	m_ProgressBarAnimTarget = -1.0f;
	private float   m_ProgressBarAnimTime = -1.0f;

	private bool m_TitleHasChanged = false;
	/// <summary>
	/// Read by ShareOnFacebook; it is only replaced when PlayLevelUpAnims sees the title index
	/// change.
	/// </summary>
	private int m_NewTitle = 1;
	public ParticleSystem[] m_MaxRankEffects;

	public override void Start() 
	{
		base.Start();

		NGUITools.SetActive(m_RankDisplay, false);
		NGUITools.SetActive(m_NewRankCongrats.gameObject, false);
		NGUITools.SetActive(m_ContinueButton, false);
		NGUITools.SetActive(m_ShareButton, false);		
		m_RankProgressFX.gameObject.SetActive(false);		
		NGUITools.SetActive(m_LevelToNextTitleLabel.gameObject, false);

		// Started by name, so the coroutine can be looked up with its string name.
		StartCoroutine("ScreenIntro");
	}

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
	
	private IEnumerator ScreenIntro()
	{
		m_TweenScaleIn.enabled = false;
		m_TweenFadeIn.enabled = false;
		m_TweenShake.enabled = false;
		
		yield return new WaitForSeconds(0.5f);
		
		NGUITools.SetActive(m_RankDisplay, true);
		
		int prevXP = Player.GetPlayerChallengeModePreviousXP();
		int prevPlayerRank = ChallengeScreen.GetRankForXP(prevXP);
		int prevPlayerTitleIdx = ChallengeScreen.GetTitleIdxLevelForRank(prevPlayerRank);

		// Rank 0 has no title, so dashes are shown in its place.
		m_TitleLabel.text = prevPlayerRank > 0 ? Localization.Get("Title_" + prevPlayerTitleIdx.ToString()) :  " - - -";
		m_RankLabel.text = prevPlayerRank.ToString();
		
		m_TweenScaleIn.enabled = true;
		m_TweenFadeIn.enabled = true;
		
		m_TweenScaleIn.ResetToBeginning();
		m_TweenScaleIn.PlayForward();
		m_TweenFadeIn.ResetToBeginning();
		m_TweenFadeIn.PlayForward();
		
		// The bar always fills from 0 to 1, whatever the XP, once the two-second timer is set in
		// StartProgressAnimation.
		m_ProgressBarAnimTarget = 1.0f;
		m_RankProgressBar.value = 0.0f;
		
		yield return new WaitForSeconds(2.5f);
		
		StartCoroutine("StartProgressAnimation");
	}
	
	private IEnumerator StartProgressAnimation()
	{
		m_RankProgressFX.gameObject.SetActive(true);

		// Arms the fill that Update advances; Update starts PlayLevelUpAnims when it completes.
		m_ProgressBarAnimTime = 2.0f;
		
		m_TweenFadeIn.enabled = true;
		m_TweenShake.ResetToBeginning();
		m_TweenShake.PlayForward();
		
		SoundSystem.PlaySoundEffect(m_RankChargeSFX);

		yield return new WaitForSeconds(2.0f);
		
		// After 2 s, new particles start at size zero on the effect and on its first child. The
		// remaining particles get one more second before the object is switched off.
		m_RankProgressFX.startSize = 0;
		m_RankProgressFX.transform.GetChild(0).GetComponent<ParticleSystem>().startSize = 0;

		yield return new WaitForSeconds(1.0f);

		m_RankProgressFX.gameObject.SetActive(false);
	}
	
	private void Update()
	{
		if(m_ProgressBarAnimTime > 0)
		{
			if(m_ProgressBarAnimTime > Time.deltaTime)
			{
				// Each frame closes the remaining gap in proportion to the time left, which gives
				// a straight-line fill. For example, from 0 with 2 s left and a 0.5 s frame, the
				// bar goes to 0.25; with 1.5 s left it adds 0.5 × 0.75 / 1.5 and reaches 0.5.
				m_RankProgressBar.value += Time.deltaTime * (m_ProgressBarAnimTarget - m_RankProgressBar.value) / m_ProgressBarAnimTime;

				m_ProgressBarAnimTime -= Time.deltaTime;
			}
			else
			{
				// The last frame snaps to the exact target. Setting the time to -1 makes sure
				// PlayLevelUpAnims starts only once.
				m_RankProgressBar.value = m_ProgressBarAnimTarget;
				m_ProgressBarAnimTime = -1;

				m_TweenShake.enabled = false;
				
				StartCoroutine("PlayLevelUpAnims");
			}
		}
	}

	private IEnumerator PlayLevelUpAnims()
	{
		m_RankChargeSFX.Stop();
		m_RankExplo.Play();
		SoundSystem.PlaySoundEffect(m_NewRankExploSFX);
		m_RankLabel.GetComponent<TweenScale>().enabled = true;
		m_RankLabel.GetComponent<TweenScale>().PlayForward();

		int prevXP = Player.GetPlayerChallengeModePreviousXP();
		int prevPlayerRank = ChallengeScreen.GetRankForXP(prevXP);
		int prevPlayerTitleIdx = ChallengeScreen.GetTitleIdxLevelForRank(prevPlayerRank);
		
		int playerXP = Player.GetPlayerChallengeModeXP();
		int playerRank = ChallengeScreen.GetRankForXP(playerXP);
		int playerTitleIdx = ChallengeScreen.GetTitleIdxLevelForRank(playerRank);
		
		m_RankLabel.text = playerRank.ToString();
		
		m_NewRankCongrats.text = Localization.Get("Challenge_NewLevel");

		// The title changes only when the new rank falls in a different title index. Index 10 also
		// triggers the longer final-title effects.
		if(playerTitleIdx != prevPlayerTitleIdx)
		{
			m_TitleHasChanged = true;
			m_NewTitle = playerTitleIdx;
			
			yield return new WaitForSeconds(0.5f);
			
			m_TitleLabel.text = Localization.Get("Title_" + playerTitleIdx.ToString());
			m_TitleLabel.GetComponent<TweenScale>().PlayForward();
			
			m_NewRankCongrats.text = Localization.Get("Challenge_NewRank");
			
			if(playerTitleIdx == 10)
			{
				m_NewRankCongrats.text = Localization.Get("Challenge_FinalRank");
				StartCoroutine("PlayFinalTitleAnims");
			}
		}
		
		// Called only after both the previous and current ranks have been read above, so the
		// comparison uses the stored previous XP.
		Player.ResetPrevChallengeXP();
		
		NGUITools.SetActive(m_NewRankCongrats.gameObject, true);
		m_NewRankCongrats.GetComponent<TweenPosition>().ResetToBeginning();
		m_NewRankCongrats.GetComponent<TweenPosition>().PlayForward();
		
		yield return new WaitForSeconds(1.0f);
		
		// The share button is shown only for a logged-in social account.
		if(Facebook_Mgr.IsLoggedIn())
		{
			NGUITools.SetActive(m_ShareButton, true);
			m_ShareButton.GetComponent<TweenPosition>().ResetToBeginning();
			m_ShareButton.GetComponent<TweenPosition>().PlayForward();
		}
		
		yield return new WaitForSeconds(1.0f);
		
		NGUITools.SetActive(m_ContinueButton, true);
		m_ContinueButton.GetComponent<TweenPosition>().ResetToBeginning();
		m_ContinueButton.GetComponent<TweenPosition>().PlayForward();
		
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			m_ContinueButton.GetComponent<ControllableElement>().m_Selected = true;
		}

		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
		
		yield return new WaitForSeconds(1.0f);
		
		int levels = ChallengeScreen.GetRanksNeededUntilNextTitle();

		// Spanish, Vietnamese and Chinese build a full sentence with the count inside it. Other
		// languages put the count before the localized text.
		if(Player.GetLanguage() == "spanish")
		{
			m_LevelToNextTitleLabel.text = "Son necesarios " + levels + " niveles más para el siguiente título";
		}
		else if(Player.GetLanguage() == "vietnamese")
		{
			m_LevelToNextTitleLabel.text = "Còn " + levels + " mức để được danh hiệu kế tiếp!";
		}
		else if(Player.GetLanguage() == "chinese")
		{
			m_LevelToNextTitleLabel.text = "在 " + levels + " 解决!";
		}
		else
		{
			m_LevelToNextTitleLabel.text = levels + " " + Localization.Get("LevelToNextTitle");
		}
		
		NGUITools.SetActive(m_LevelToNextTitleLabel.gameObject, true);
		m_LevelToNextTitleLabel.GetComponent<TweenAlpha>().ResetToBeginning();
		m_LevelToNextTitleLabel.GetComponent<TweenAlpha>().PlayForward();
	}
	
	private IEnumerator PlayFinalTitleAnims()
	{
		// 20 rounds of 4 effects gives 80 plays, each followed by a 0.1 to 0.25 s wait, so the
		// sequence lasts about 8 to 20 s. It needs at least four entries in m_MaxRankEffects.
		for(int i = 0; i < 20; i ++)
		{
			for(int j = 0; j < 4; j ++)
			{
				m_MaxRankEffects[j].Play();
				
				yield return new WaitForSeconds(Random.Range (0.1f, 0.25f));
			}
		}
	}

	public void ShareOnFacebook()
	{
		// Hiding the button first limits sharing to one press per visit.
		NGUITools.SetActive(m_ShareButton, false);
		
		string message = "";
		string linkCaption = Localization.Get("FB_NewRank_LinkText");
		
		string title = Localization.Get("Title_" + m_NewTitle);
		string name = "";
		
		if(m_TitleHasChanged)
		{
			name = Localization.Get("FB_NewTitle_Header") + " " + title;
			message = Localization.Get("FB_NewTitle_Content");
		}
		else
		{
			name = Localization.Get("FB_NewRank_Header");
			message = Localization.Get("FB_NewRank_Content");
		}
		
		string link = "http://www.game-home.example";
		string picture = "http://www.studio-site.example/games/UnlockIt/Icon_256.jpg";
		
		Facebook_Mgr.ShareOnFacebook(linkCaption, message, name, link, picture);
	}

	public int GetTotalXPNeededForRank(int rank)
	{
		// Sums the per-rank deltas of GetDeltaXPNeededForRank. For example, rank 2 gives 2 × 50 +
		// 50 × 3 = 250, which equals 100 + 150. rank × (rank + 1) is always even, so the integer
		// division is exact.
		return rank * 50 + 50 * (rank * (rank + 1) / 2);
	}

	public static int GetDeltaXPNeededForRank(int rank)
	{
		// Each rank costs 50 more than the one before: 100 for rank 1, 150 for rank 2.
		return 100 + 50 * (rank - 1);
	}

	public static int GetRankForXP(int XP)
	{
		// Same ranks as the challenge screen: XP 100 gives rank 1. Capped at 999.
		return ChallengeScreen.GetRankForXP(XP);
	}
	
	public void TweenOutDone()
	{
		base.Close();
	}
	
	public void TweenInDone()
	{
	}
	
	public override void OnBack()
	{
		// Back always goes straight to the challenge screen, even while the intro coroutines are
		// still running.
		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.ChallengeScreen, null);
	}
	
	public void OnPurchaseButton()
	{
	}
	
	public override void HandleSystemKey(string key)
	{
		if(m_IsClosing)
			return;
	}
}
