/*
 * Shows the challenge mode screen: a rank number, title and progress bar computed from the
 * player's challenge XP, plus an optional leaderboard of Facebook friends. Start uses internet
 * reachability and a saved preference to decide whether to log in. WaitForFacebookDataReady polls
 * the login and data requests, builds one entry for the local player plus one per friend, then
 * waits on the static m_WaitingForFBScores counter. Update handles the deferred work: it sorts and
 * centres the list once doPostInit is set, animates the bar while m_ProgressBarAnimTime is
 * positive, and counts down m_UpdateElementsNeeded. The static rank helpers share one XP curve.
 */
using UnityEngine;
using System;
using System.Collections;

public class ChallengeScreen : GameScreen {
	
	
	
	public TweenAlpha	m_TweenIn;
	public TweenAlpha	m_TweenOut;
	
	
	public GameObject	m_ConnectionPrompt;
	public GameObject	m_HighScoreList;
	public GameObject	m_HighScoreBG;
	public GameObject	m_NoInternetWarning;
	public GameObject  m_NoConnectionLabel;
	public GameObject	m_LoadingPlane;
	
	public GameObject	m_PlayButton;
	
	public GameObject	m_WelcomeScreenPrefab;
	private GameObject	m_WelcomeScreenWindow;
	/// <summary>
	/// True while the first-visit welcome window created in Open is showing; OnBack uses it to send
	/// the back action to that window.
	/// </summary>
	private bool		m_WelcomeWindowOpen = false;
	
	private bool		m_FB_Authorized = false;
	
	public UIGrid						m_FriendsGrid; //scrollview content
	public GameObject					m_HighScoreEntryPrefab;
	
	public UIScrollView					m_ScrollView;
	
	/// <summary>
	/// Every instantiated leaderboard entry, local player first, in creation order; the grid's
	/// visual order after sorting can differ.
	/// </summary>
	private BetterList<GameObject>		m_Friends = new BetterList<GameObject>();
	
	private int							m_PlayerPositionInList = -1;
	
	public int StillWaiting = -1;
	
	/// <summary>
	/// Frame countdown: Update decrements it while positive and refreshes controller elements when
	/// it reaches zero; -1 means idle.
	/// </summary>
	private int m_UpdateElementsNeeded = -1;
	
	/// <summary>
	/// Static count of leaderboard scores still expected; set to the friend count plus one, and the
	/// coroutine waits until it drops to zero or below.
	/// </summary>
	public static int m_WaitingForFBScores = 0;
	
	/// <summary>
	/// Fades in and hides the rank particle effect until the progress animation turns it on. On a
	/// first visit it adds the welcome window under the UI root, and with controller input the play
	/// button gets focus.
	/// </summary>
	public	override	void	Open()
	{
		m_TweenOut.enabled = false;
		m_TweenIn.enabled = true;
		m_TweenIn.PlayForward();
		
		m_RankProgressFX.gameObject.SetActive(false);
		
		NGUITools.SetActive(m_NoConnectionLabel, false);

		AddScreenHitToAnalytics();

	    if (!Player.HasSeenChallengeWindow())
	    {
            m_WelcomeScreenWindow = NGUITools.AddChild(ScreenSystem.m_Instance.m_UIRoot.gameObject, m_WelcomeScreenPrefab);
            m_WelcomeScreenWindow.GetComponent<ChallengeWelcomeWindow>().OnCloseCallback += OnWelcomeWindowClosed;
            m_WelcomeWindowOpen = true;
	    }

		if (ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			m_PlayButton.GetComponent<ControllableElement>().m_Selected = true;
			ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
		}
	}

    /// <summary>
    /// Besides reselecting the play button now, this schedules a second UpdateElements call two
    /// Update calls later through m_UpdateElementsNeeded.
    /// </summary>
    public void OnWelcomeWindowClosed()
    {
        m_WelcomeWindowOpen = false;

        if (ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
        {
            m_PlayButton.GetComponent<ControllableElement>().m_Selected = true;
            ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);

            m_UpdateElementsNeeded = 2;
        }
    }
	
	/// <summary>
	/// Only starts the fade-out; the screen is destroyed when TweenOutDone reaches base.Close.
	/// </summary>
	public	override	void	Close()
	{
		CheckTween(m_TweenOut);
		
		m_TweenIn.enabled = false;
		m_TweenOut.enabled = true;
		m_TweenOut.PlayForward();
	}
	
	public	void	TweenOutDone()
	{
		base.Close();
	}
	
	public	void	TweenInDone()
	{
	}
	
	#region Challenge Mode LOD
	
	public UIProgressBar m_RankProgressBar;

	public UILabel m_RankNumber;
	public UILabel m_RankTitle;
	
	private float m_ProgressBarAnimTime = -1.0f;
	private float m_ProgressBarAnimTarget = -1.0f;
	
	public ParticleSystem m_RankProgressFX;
	public AudioSource m_RankProgressSFX;
	
	/// <summary>
	/// Linear XP award per game: 75 at rank 1 plus 12 per further rank, so rank 10 gives 75 + 9*12
	/// = 183.
	/// </summary>
	public static int GetXPPerGameForRank(int rank)
	{
		return (75 + (rank - 1) * 12);
	}
	
	/// <summary>
	/// Inverts GetTotalXPNeededForRank: 25r^2 + 75r = XP solves to r = sqrt((4XP+225)/100) - 1.5,
	/// truncated and capped at 999. Example: XP 250 gives sqrt(12.25) - 1.5 = 2, and XP 0 gives
	/// rank 0.
	/// </summary>
	public static int GetRankForXP(int XP)
	{
		double rankDecimal = (System.Math.Sqrt(((4 * XP) + 225) / 100.0) - 1.5);
		int rank = (int)System.Math.Min(999, rankDecimal);
		
		return rank;
	}
	
	/// <summary>
	/// XP to go from rank-1 to rank, equal to the difference of the two cumulative totals; rank 3
	/// needs 100 + 100 = 200.
	/// </summary>
	public static int GetDeltaXPNeededForRank(int rank)
	{
		return (100 + (50* (rank - 1)));
	}
	
	/// <summary>
	/// Cumulative XP at which a rank begins, 25r^2 + 75r: rank 1 starts at 100, rank 2 at 250.
	/// </summary>
	public static int GetTotalXPNeededForRank(int rank)
	{
		return ((rank * 50) + ((50*(rank*(rank+1)))/2) );
	}
	
	public static int GetRanksNeededUntilNextTitle()
	{
		// GOTCHA! We're dealing with cases like "we're 2 ranks away from a number that's not an explicit breakpoint for titles list
		
		int current_rank = GetRankForXP(Player.GetPlayerChallengeModeXP());
		// Example: rank 30 has title index 2 and index 3 starts at rank 50, so 20 ranks remain. At
		// rank 999 the next index maps back to 999 and the result is 0.
		int titleidx = GetTitleIdxLevelForRank(current_rank);
		int rank_for_next_title = GetRankNeededForTitleIdx(titleidx + 1);
		return (rank_for_next_title - current_rank);
	}
	
	/// <summary>
	/// Title index 0 to 10 by descending thresholds; these breakpoints must stay identical to those
	/// in GetRankNeededForTitleIdx, which inverts this mapping.
	/// </summary>
	public static int GetTitleIdxLevelForRank(int playerRank)
	{
		if (playerRank >= 999) { return 10; }
    	if (playerRank >= 800) { return 9; }
    	if (playerRank >= 600) { return 8; }
    	if (playerRank >= 450) { return 7; } 
    	if (playerRank >= 350) { return 6; }
    	if (playerRank >= 250) { return 5; }
    	if (playerRank >= 125) { return 4; }
    	if (playerRank >= 50)  { return 3; }
    	if (playerRank >= 10)  { return 2; }
    	if (playerRank >= 1)   { return 1; }
		return 0;
	}
			 
	/// <summary>
	/// First rank of a title index; indices above 10 give 999, and zero or below gives 0.
	/// </summary>
	public static int GetRankNeededForTitleIdx(int titleIdx)
	{
		if (titleIdx >= 10) { return 999; }
    	if (titleIdx >= 9) { return 800; }
    	if (titleIdx >= 8) { return 600; }
    	if (titleIdx >= 7) { return 450; } 
    	if (titleIdx >= 6) { return 350; }
    	if (titleIdx >= 5) { return 250; }
    	if (titleIdx >= 4) { return 125; }
    	if (titleIdx >= 3) { return 50; }
    	if (titleIdx >= 2) { return 10; }
    	if (titleIdx >= 1) { return 1; }
		return 0;
	}
		
	/// <summary>
	/// Difficulty index 0 to 10, on breakpoints that differ from the title ones.
	/// </summary>
	public static int GetDifficultyForRank(int playerRank)
	{
		if (playerRank >= 999) { return 10; }
    	if (playerRank >= 800) { return 9; }
    	if (playerRank >= 630) { return 8; }
    	if (playerRank >= 480) { return 7; } 
    	if (playerRank >= 360) { return 6; }
    	if (playerRank >= 260) { return 5; }
    	if (playerRank >= 160) { return 4; }
    	if (playerRank >= 90) { return 3; }
    	if (playerRank >= 40) { return 2; }
    	if (playerRank >= 10) { return 1; }
		return 0;
	}
	#endregion
	
	/// <summary>
	/// Set by the leaderboard coroutine once all scores have arrived and consumed by the next
	/// Update.
	/// </summary>
	private bool doPostInit;
	
    public override void Start () 
	{
		base.Start();
		
		// Login is attempted only when reachability is verified; otherwise the prompt and list are
		// hidden and the no-internet warning is shown.
		bool hasNet = (InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified);		
		if(hasNet)
 		{
			// A stored 1 is written only after a completed leaderboard load, so login then starts
			// without the prompt.
			m_FB_Authorized = PlayerPrefs.GetInt("FacebookAuthorized", 0) == 1;
			
			if(m_FB_Authorized){
                Facebook_Mgr.Login();
				StartCoroutine("WaitForFacebookDataReady");
				NGUITools.SetActive(m_ConnectionPrompt, false);
			} else {
				NGUITools.SetActive(m_ConnectionPrompt, true);
			}

		} else {
			
           	NGUITools.SetActive(m_ConnectionPrompt, false);
			NGUITools.SetActive(m_HighScoreList, false);
			NGUITools.SetActive(m_NoInternetWarning, true);
			
		}
		
		
		int myPlayerXP = Player.GetPlayerChallengeModeXP();
		int oldRank = GetRankForXP(myPlayerXP);
		
		int myPrevPlayerXP = Player.GetPlayerChallengeModePreviousXP();
		
		int oldTitleLevel = GetTitleIdxLevelForRank(oldRank);
		
		// Rank 0 shows a placeholder instead of a localized title.
		m_RankTitle.text = (oldRank > 0) ? Localization.Get("Title_" + oldTitleLevel) : " - - -";
		m_RankNumber.text = oldRank.ToString();
		
		// Fraction of the current rank completed. Example: XP 300 is rank 2, which starts at 250,
		// and rank 3 needs 200 more, so progress is 50/200 = 0.25.
		int currentRankXP = myPlayerXP - GetTotalXPNeededForRank(oldRank);
		int deltaRoundXP = GetDeltaXPNeededForRank(oldRank + 1);
		
		float progress = (float)currentRankXP / deltaRoundXP;
		
		// -1 means no XP gain is pending; any other value is the XP before the last game, and the
		// bar animates from that fill to the current one.
		if(myPrevPlayerXP != -1)
		{
			int newXP = Player.GetPlayerChallengeModeXP();
			int newRank = GetRankForXP(newXP);
			
			int preXP = myPrevPlayerXP;
			int preRank = GetRankForXP(preXP);
			
			if(preRank == newRank)
			{
				if(oldRank == 999)
				{
					m_RankProgressBar.value = 1.0f;
				}
				else
				{
					// The target is capped at 0.9 like every SetProgressBarValue call, so a full
					// bar appears only at rank 999.
					m_ProgressBarAnimTarget = (progress < 0.90f) ? progress : 0.90f;
					
					int previousRankXP = myPrevPlayerXP - GetTotalXPNeededForRank(oldRank);
					
					SetProgressBarValue((float)previousRankXP / deltaRoundXP);
					
					StartCoroutine("StartProgressAnimation");
				}
				
				// Clears the previous XP so a later Start shows a static bar.
				Player.ResetPrevChallengeXP();
			}
			else
			{
				Debug.LogError("ChallengeMode screen opened - but there is an unhandled rank/title level up. Was the NewRank screen not shown?");
			}
			
		}		
		else if(oldRank == 999)
		{
			m_RankProgressBar.value = 1.0f;
		}
		else
		{
			SetProgressBarValue(progress);
		}
	}
	
	/// <summary>
	/// Waits half a second, then lets Update fill the bar over 1.5 seconds while the effect and
	/// sound play. Zero start size on the effect and its first child makes newly emitted particles
	/// invisible, and the final 1.25 seconds pass before the effect is disabled.
	/// </summary>
	private IEnumerator StartProgressAnimation()
	{
		yield return new WaitForSeconds(0.5f);
		
		m_RankProgressFX.gameObject.SetActive(true);
		SoundSystem.PlaySoundEffect(m_RankProgressSFX);
		
		m_ProgressBarAnimTime = 1.5f;
		
		yield return new WaitForSeconds(1.5f);
		
		m_RankProgressFX.startSize = 0.0f;
		m_RankProgressFX.transform.GetChild(0).GetComponent<ParticleSystem>().startSize = 0.00f;
		
		yield return new WaitForSeconds(1.25f);
	
		m_RankProgressFX.gameObject.SetActive(false);
	}
	
	private void	SetProgressBarValue(float value)
	{
		m_RankProgressBar.value = Mathf.Min(value, 0.9f);
	}
	
	public void ManualClick()
	{
		if(m_Friends.size > 0)
		{
			m_Friends[0].transform.GetChild(0).GetComponent<HighScoreEntry>().SendMessage("OnScroll", 0.10f);
		}
	}
	
	/// <summary>
	/// Comparator for the grid's custom sort: comparing b to a puts higher m_Rank values first.
	/// </summary>
	public static int SortFriendsByScore(Transform a, Transform b)
	{		
		return b.GetChild(0).GetComponent<HighScoreEntry>().m_Rank.CompareTo(
			a.GetChild(0).GetComponent<HighScoreEntry>().m_Rank);
	}
	
	public void CenterOnMe()
	{
		for(int i = 0; i < m_FriendsGrid.GetChildList().Count; i++) {
			if(m_FriendsGrid.GetChildList()[i].GetChild(0).GetComponent<HighScoreEntry>().m_IsPlayer) {
				m_PlayerPositionInList = i;
				break;
			}
		}
		
		m_FriendsGrid.GetComponent<UICenterOnChild>().CenterOn(m_FriendsGrid.GetChildList()[m_PlayerPositionInList].transform);
	}
	
	private void Update()
	{

		// Runs once after all scores arrive: it activates each entry's content, switches the grid
		// to the rank comparator, repositions it, then centres on the player 0.25 seconds later.
		if(doPostInit)
		{
			doPostInit = false;
			for( int f=0; f < m_FriendsGrid.GetChildList().Count; ++f )
			{
                NGUITools.SetActive(m_FriendsGrid.GetChildList()[f].transform.GetChild(0).gameObject, true);
			}

			m_FriendsGrid.sorting = UIGrid.Sorting.Custom;
			m_FriendsGrid.onCustomSort = SortFriendsByScore;			
			m_FriendsGrid.repositionNow = true;
			
			Invoke("CenterOnMe", 0.25f);
			
		}
		
		
		// Each frame adds deltaTime over the remaining time times the remaining distance, a linear
		// fill ending on the target. Example: value 0.2, target 0.6, 0.5 s left and a 0.1 s frame
		// give 0.2 + 0.1*0.4/0.5 = 0.28. The last frame snaps to the target.
		if(m_ProgressBarAnimTime > 0)
		{
			if(m_ProgressBarAnimTime > Time.deltaTime)
			{
				SetProgressBarValue( m_RankProgressBar.value + Time.deltaTime * ( m_ProgressBarAnimTarget - m_RankProgressBar.value ) / m_ProgressBarAnimTime );
				
				m_ProgressBarAnimTime -= Time.deltaTime;
			} 
			else
			{
				SetProgressBarValue( m_ProgressBarAnimTarget );
				
				m_ProgressBarAnimTime = -1.0f;
			}
		}

	 
		if(m_UpdateElementsNeeded > 0)
		{
			m_UpdateElementsNeeded--;

			if(m_UpdateElementsNeeded == 0)
			{
				ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
			}
		}
	}
	
	/// <summary>
	/// Hides the prompt and starts the same login-and-load sequence that Start uses for an already
	/// authorized player.
	/// </summary>
	public void ConnectToFBButtonClicked()
	{
		NGUITools.SetActive(m_ConnectionPrompt, false);
        Facebook_Mgr.Login();
		StartCoroutine("WaitForFacebookDataReady");
	}
	
	/// <summary>
	/// Shared failure path: hides loading and list and shows the prompt again so the player can
	/// retry.
	/// </summary>
	private void FaceBookError()
	{
		Debug.Log("Facebook Error");
		NGUITools.SetActive(m_LoadingPlane, false);
		NGUITools.SetActive(m_ConnectionPrompt, true);
		NGUITools.SetActive(m_HighScoreList, false);
	}
	
	/// <summary>
	/// Polls once per second while login is pending and fails if not logged in afterwards, then
	/// polls the data request the same way. Entries are created only once data is ready. The
	/// coroutine then waits each frame until the score counter reaches zero, and only then starts
	/// the post-init pass and stores the authorized flag.
	/// </summary>
	private IEnumerator WaitForFacebookDataReady()
	{
		if(m_LoadingPlane != null)
		{
			NGUITools.SetActive(m_LoadingPlane, true);
		}
		
		while(Facebook_Mgr.IsLoginPending()) {
			yield return new WaitForSeconds(1.0f);
		}
		if(!Facebook_Mgr.IsLoggedIn()) {
			yield return new WaitForSeconds(1.0f);
			FaceBookError();
			yield break;
		}
		
		Player.GetInstance().CheckLocalScoreAgainstLeaderboard();
		
		if(m_LoadingPlane != null)
		{
			NGUITools.SetActive(m_LoadingPlane, false);
		}
		
		while(Facebook_Mgr.IsDataRequestPending()) {
			yield return new WaitForSeconds(1.0f);
		}
		
		if(!Facebook_Mgr.IsDataReady() || Facebook_Mgr.IsDataRequestPending())
		{
			FaceBookError();
			yield break;
		}
		
		NGUITools.SetActive(m_HighScoreList, true);
		
		int numFriends = Facebook_Mgr.GetFriendCount();
		
		m_WaitingForFBScores = numFriends + 1;
		
		Player.GetInstance().CheckLocalScoreAgainstLeaderboard();

		m_Friends.Add(NGUITools.AddChild(m_FriendsGrid.gameObject, m_HighScoreEntryPrefab));
		m_Friends[m_Friends.size-1].transform.GetChild(0).GetComponent<HighScoreEntry>().InitLocalPlayer();
		
		for(int i=0; i<numFriends; i++) {
			m_Friends.Add(NGUITools.AddChild(m_FriendsGrid.gameObject, m_HighScoreEntryPrefab));
			m_Friends[m_Friends.size-1].transform.GetChild(0).GetComponent<HighScoreEntry>().InitFriend(i);
		}
		
		while(m_WaitingForFBScores > 0)
		{
			StillWaiting = m_WaitingForFBScores;
			
			yield return null;
		}

		doPostInit = true;
		
		PlayerPrefs.SetInt("FacebookAuthorized",1);
		
		yield break;
	}
	
	/// <summary>
	/// Out-of-range indices are ignored; the entry's world position is converted into scroll view
	/// space and the panel springs toward the negated point.
	/// </summary>
	public void JumpToFriend(int Idx, float scrollstrength) 
	{	
		if(Idx < 0) {
			return;
		}
		if(Idx >= m_Friends.size) {
			return;
		}
		
		Vector3 relativeWayPoint = m_ScrollView.transform.worldToLocalMatrix.MultiplyPoint3x4(m_Friends[Idx].transform.position);
		
		SpringPanel sp = SpringPanel.Begin (m_ScrollView.gameObject, -relativeWayPoint, 5.0f);
		sp.onFinished += OnScrollFinished;
	}
	
	public void OnScrollFinished(){
	}
	
	public void PlayChallenge()
	{
		Player.SetChapterID("ChallengeMode");
		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.PuzzleScreen);
	}
	
	/// <summary>
	/// While the welcome window is open, back acts as its OK button instead of leaving for the main
	/// screen.
	/// </summary>
	public override	void	OnBack()
	{
		if(m_WelcomeWindowOpen)
        {
            m_WelcomeScreenWindow.GetComponent<ChallengeWelcomeWindow>().OKButton();
        }
        else
        {
            ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.Main);
        }
	}
	
	public override	void	HandleSystemKey(string key)
	{
		if(m_IsClosing)
		{
			return;
		}
		
	}
}
