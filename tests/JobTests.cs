/*
 * Drives the game as a player would and checks the result. Each fact starts with Play.NewProfile,
 * whose returned string is later used as the PlayerPrefs file path. Input goes through Play.Do as
 * words such as "down", "select", "back", "tap <name>", "drag <name> <x> <y>", "wait <seconds>"
 * and "type <field> <text>". Frames advance through Runner.Run or Runner.RunUntilIdle, and the
 * checks read the shown screen, the highlight, labels and prefs. Screen, language and analytics
 * state sit in statics, so they carry into the next fact unless a fact sets them back.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each job of the game, from the example's start to its result.
/// </summary>
public class JobTests
{
	[Fact]
	public void Start_OpensTheMainMenuWithTheLoadedTable()
	{
		Play.NewProfile();
		// The XP is written before Runner.Start so that the start reads it; the menu is then
		// expected to show this amount as a challenge progress of 0.25.
		PlayerPrefs.SetInt("ChallengeXP", ChallengeScreen.GetTotalXPNeededForRank(250));
		Runner.Start();

		Assert.Equal("MainMenu", Play.Screen);
		Assert.Equal("PlayButton", Play.Highlight);
		Assert.NotNull(DifficultySettings.GetDifficulty("Expert", 19));
		Assert.NotNull(AdSystem.m_instance);
		Assert.NotNull(Facebook_Mgr.instance);
		MainMenu menu = Play.Find<MainMenu>();
		// The third argument compares both values rounded to 3 decimals, which absorbs float error
		// in the slider value.
		Assert.Equal(0.25f, menu.m_ChallengeProgress.value, 3);
		Assert.Equal("Logo_English", menu.m_LogoTexture.mainTexture.name);
	}

	[Fact]
	public void Keyboard_MovesTheHighlightSelectsAndGoesBack()
	{
		Play.NewProfile();
		Play.Do("down");
		Assert.Equal("ChallengeButton", Play.Highlight);
		Play.Do("up", "select");
		Assert.Equal("ChapterScreen", Play.Screen);
		Play.Do("back");
		Assert.Equal("MainMenu", Play.Screen);

		// With no element selected, a move must leave the selection empty rather than pick an
		// element.
		ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement = null;
		ScreenSystem.m_Instance.m_ControllerInput.MoveSelection(ControllerInput.MoveDirection.Down);
		Assert.Null(ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement);
	}

	[Fact]
	public void Chapters_ShowStarsAndTrophy_ALockedChapterQueuesTheLevelScreenBehindThePurchase()
	{
		Play.NewProfile();
		// Three stars on each of the 20 Beginner levels gives 20 × 3 = 60, hence "60/60" and the
		// trophy on the first chapter only.
		for (int i = 0; i < 20; i++)
		{
			Player.SetLevelStars("Beginner", i, 3);
		}
		Play.Do("tap Play");
		ChapterButton[] chapters = (ChapterButton[])Object.FindObjectsOfType(typeof(ChapterButton));
		Assert.Equal(7, chapters.Length);
		Assert.Equal("60/60", chapters[0].m_StarCountLabel.text);
		Assert.True(chapters[0].m_Trophy.activeSelf);
		Assert.False(chapters[1].m_Trophy.activeSelf);
		Play.Do("down");
		Assert.Equal(1, Play.Find<ChapterScreen>().m_CurrentChapter);

		// Easy is locked on a new profile, so tapping it opens the purchase screen while the
		// chapter screen stays as the previous screen.
		Play.Do("tap Easy");
		Assert.Equal("PurchaseFullGameScreen", Play.Screen);
		Assert.NotNull(ScreenSystem.m_Instance.GetPreviousScreen().GetComponent<ChapterScreen>());

		// Once the store has granted the full game, buying and going back lands on the level
		// screen queued behind the purchase, for the Easy chapter.
		Store.GrantForTest(PaymentSystem.FULL_GAME);
		Play.Do("tap BuyButton", "back");
		Assert.Equal("LevelScreen", Play.Screen);
		Assert.Equal("Easy", Player.GetChapterID());

		// Back returns to the chapter screen, still on chapter 1, so one "down" reaches chapter 2.
		Play.Do("back", "down");
		Assert.Equal(2, Play.Find<ChapterScreen>().m_CurrentChapter);
	}

	[Fact]
	public void Levels_ShowTheirStars_AfterLevel19TheRateWindowOpens()
	{
		string prefs = Play.NewProfile();
		// Stars are stored by zero-based index, so index 2 is the button numbered 3, shown with
		// two of three stars; the chapter total reads " 2/60".
		Player.SetLevelStars("Beginner", 2, 2);
		Play.Do("tap Play", "tap Beginner");
		Assert.Equal("LevelScreen", Play.Screen);
		LevelButton[] levels = (LevelButton[])Object.FindObjectsOfType(typeof(LevelButton));
		Assert.Equal(20, levels.Length);
		Assert.True(Play.Shows("Number: 3 **-"));
		Assert.Equal(" 2/60", Play.Find<LevelScreen>().m_LevelProgress.text);

		// After reaching level number 19, entering the chapter again is expected to open the rate
		// window with "Later" highlighted; declining for good stores SuppressRateAppScreen as 1.
		Player.SetLevelNr(19);
		Play.Do("back", "tap Beginner");
		Assert.NotNull(Play.Find<RateWindow>());
		Assert.Equal("LaterButton", Play.Highlight);
		Play.Do("tap Leave me alone");
		Assert.Null(Play.Find<RateWindow>());
		Assert.Equal(1, PlayerPrefs.GetInt("SuppressRateAppScreen"));
	}

	[Fact]
	public void Puzzle_MovesTurnsSlidesAndPinsSolveIt_LockedPinsRefuse_ResetStartsAgain()
	{
		Play.NewProfile();
		MagicLockPuzzle puzzle = Play.PlayCode("10205caoUEEE****UsEEULEE");
		Assert.Equal("PuzzleScreen", Play.Screen);
		Assert.True(Play.Shows("Goal:  2 moves"));

		// Touching the first pin at the start leaves it outside, since it is locked in this
		// position.
		puzzle.m_PinObjects[0].OnPinButtonTouched(null);
		Assert.False(puzzle.m_PinObjects[0].IsInside());

		// The keyboard route moves the highlight, turns and slides; it ends with the pin inside
		// after 2 counted moves, and three more "right" steps and a select solve the puzzle.
		Play.Do("right", "down", "select", "left", "select", "right", "back", "left", "select");
		Assert.True(puzzle.m_PinObjects[0].IsInside());
		Assert.Equal("002", puzzle.m_MovesLabel.text);
		Play.Do("right", "right", "right", "select");
		Assert.True(MagicLockPuzzle.IsPuzzleSolved());
		Assert.Equal("end_button_green", puzzle.m_SolveButton.normalSprite);

		// Reset puts the counter back to 000 and the puzzle back to unsolved.
		Play.Do("tap ResetButton");
		Assert.Equal("000", puzzle.m_MovesLabel.text);
		Assert.False(MagicLockPuzzle.IsPuzzleSolved());
		// Each drag of 150 units counts as one move, giving 002; the two taps on the same cell
		// then add exactly one more, giving 003.
		Play.Do("drag cell3 0 150", "drag cell1 0 -150");
		Assert.Equal("002", puzzle.m_MovesLabel.text);
		Play.Do("tap cell3", "tap cell3");
		Assert.Equal("003", puzzle.m_MovesLabel.text);
	}

	[Fact]
	public void FinishLevel_SavesTheStarsAndTheEndPanelShowsThem_ContinueGoesBack()
	{
		string prefs = Play.NewProfile();
		// The session's normal-mode game count is set to 0 before the level is played.
		Play.SetSessionGames("m_NormalModeGamesThisSession", 0);
		Play.Do("tap Play", "tap Beginner", "tap 1");
		Play.Do(Play.SolveBeginner1);
		Assert.True(Play.Shows("Solved in 2 moves"));
		Assert.True(Play.Shows("stars shown: Star1 Star2 Star3 EndStar1 EndStar2 EndStar3"));
		Assert.Equal(3, Player.GetLevelStars("Beginner", 0));

		Play.Do("select");
		Assert.Equal("LevelScreen", Play.Screen);
		Assert.True(Play.Shows(" 3/60"));
		// Setting FilePath clears the values and reads the file again, so the 3 stars must have
		// been written to disk, not just kept in memory.
		PlayerPrefs.FilePath = prefs;
		Assert.Equal(3, Player.GetLevelStars("Beginner", 0));
	}

	[Fact]
	public void GenerateAndSolve_AGeneratedLevelHasItsMinimumAsTheGoal_TheSolverScreenAnswers()
	{
		Play.NewProfile();
		// Unlocking every level opens Easy without the purchase screen.
		Player.UnlockAllLevels();
		Play.Do("tap Play", "tap Easy", "tap 1");
		MagicLockPuzzle puzzle = Play.Find<MagicLockPuzzle>();
		// The current level is written into the label as a code, which the next lines read back.
		puzzle.PrintCurrentLevelAsString();
		string code = puzzle.m_LevelStringLabel.value;
		// The two characters from index 3 of the code must parse to the solver's returned move
		// count plus three.
		Assert.Equal(Play.AssertSolvesInItsGoal(code) + 3, int.Parse(code.Substring(3, 2)));
	}

	[Fact]
	public void Challenge_WelcomeOnce_PremadeLevelEarnsXP_RankUpOpensTheNewRankScreen()
	{
		Play.NewProfile();
		// 50 XP plus the XP of one game at rank 0 must reach rank 1; that rank-up is what opens
		// the new rank screen after Continue.
		PlayerPrefs.SetInt("ChallengeXP", 50);
		Play.Do("tap Challenge");
		Assert.NotNull(Play.Find<ChallengeWelcomeWindow>());
		Play.Do("tap OK");
		Assert.True(Player.HasSeenChallengeWindow());
		Assert.True(Play.Shows("RankNumber: 0"));

		Play.Do("tap PlayButton");
		Assert.True(Play.Shows("Goal:  2 moves"));
		Play.Do(Play.SolveChallenge1);
		Assert.Equal(50 + ChallengeScreen.GetXPPerGameForRank(0), Player.GetPlayerChallengeModeXP());
		Assert.Equal(1, ChallengeScreen.GetRankForXP(Player.GetPlayerChallengeModeXP()));

		Play.Do("tap Continue");
		// Six seconds of frames let the end sequence run until the new rank screen appears.
		Runner.Run(6f);
		Assert.Equal("NewRankScreen", Play.Screen);
	}

	[Fact]
	public void NewRank_ShowsTheOldThenTheNewRankAndTitle_ContinueGoesToTheChallenge()
	{
		Play.NewProfile();
		Player.SetChallengeWelcomeWindow(true);
		// The XP is set to the total for rank 9 and the step to rank 10 is added, so the screen
		// first shows rank 9 and then rank 10.
		PlayerPrefs.SetInt("ChallengeXP", ChallengeScreen.GetTotalXPNeededForRank(9));
		Player.AddChallengeModeXP(ChallengeScreen.GetDeltaXPNeededForRank(10));
		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.NewRankScreen);
		Runner.Run(1.5f);
		Assert.True(Play.Shows("Rank: 9"));
		Assert.True(Play.Shows("Title: Novice"));
		Runner.Run(8f);
		Assert.True(Play.Shows("Rank: 10"));
		Assert.True(Play.Shows("Title: Apprentice"));
		Assert.True(Play.Shows("ToNextTitle: 40 ranks to the next title"));
		Assert.False(Play.Find<NewRankScreen>().m_ShareButton.activeSelf);
		// After the animation the previous XP reads -1, so the same rank-up is not shown again.
		Assert.Equal(-1, Player.GetPlayerChallengeModePreviousXP());

		Play.Do("select");
		Assert.Equal("ChallengeScreen", Play.Screen);
	}

	[Fact]
	public void Facebook_LogsInListsFriendsByRankCentredOnThePlayer_KeepsTheScoreAndShares()
	{
		Play.NewProfile();
		Player.SetChallengeWelcomeWindow(true);
		PlayerPrefs.SetInt("ChallengeXP", 1000);
		// The Facebook flow needs a verified connection before it logs in and lists friends.
		InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.NetVerified;
		FB.Account = Program.ParseAccount("Ann:1:0,Bob:2:5000,Cid:3:100");
		Play.Do("tap Challenge", "tap Connect to Facebook", "wait 2");

		// The player's account score is written from the 1000 XP in the prefs.
		Assert.Equal(1000, FB.Account.Score);
		HighScoreEntry[] entries = (HighScoreEntry[])Object.FindObjectsOfType(typeof(HighScoreEntry));
		Assert.Equal(3, entries.Length);
		UIGrid grid = Play.Find<ChallengeScreen>().m_FriendsGrid;
		// The expected order Bob, Ann, Cid follows the descending numbers 5000, 1000 and 100, once
		// Ann's score has become the player's 1000.
		Assert.Equal(new[] { "Bob", "Ann", "Cid" }, grid.GetChildList().ConvertAll(t => t.GetChild(0).GetComponent<HighScoreEntry>().m_NameLabel.text));
		// The grid centres on the player's own entry; inactive entries are included so the centred
		// child's entry is found.
		Assert.True(grid.GetComponent<UICenterOnChild>().centeredObject.GetComponentsInChildren<HighScoreEntry>(true)[0].m_IsPlayer);
		Assert.Equal(1, PlayerPrefs.GetInt("FacebookAuthorized"));

		// Once logged in, the new rank screen offers sharing, and one share posts exactly one feed
		// entry.
		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.NewRankScreen);
		Runner.Run(10f);
		Play.Do("tap ShareButton", "wait 1");
		Assert.Single(FB.Account.Feed);
	}

	[Fact]
	public void FullGame_TheStoreAnswersUnpaid_BuyAndRestoreLeaveTheGameFree()
	{
		Play.NewProfile();
		Play.Do("tap Full Game");
		Assert.Equal("PurchaseFullGameScreen", Play.Screen);
		// The store gives no price, so placeholders show and buying leaves the game unpaid with no
		// thank-you window.
		Assert.True(Play.Shows("PriceUnknown: - - -"));
		Play.Do("tap BuyButton");
		Assert.False(Player.GetIsFullGame());
		Assert.False(Player.m_ThankYouWindowOpen);

		// The window is added by hand, and running until idle lets it start before it is tapped.
		GameObject window = NGUITools.AddChild(ScreenSystem.m_Instance.m_UIRoot, Prefabs.RestorePurchaseWindowPrefab);
		Runner.RunUntilIdle();
		Play.Do("tap Restore");
		Assert.Null(Play.Find<RestorePurchaseWindow>());
		Play.Do("tap RestoreButton");
		Assert.False(Player.GetIsFullGame());
		Play.Do("back");
		Assert.Equal("MainMenu", Play.Screen);
	}

	[Fact]
	public void Ads_TheInterstitialLoadsShowsAndClosesCallingItsListenerOnce()
	{
		Play.NewProfile();
		int calls = 0;
		// The ad is loaded first; showing it after a 1 second delay and running 2 seconds must
		// call the listener once.
		AdSystem.m_instance.LoadInterstitial();
		Runner.RunUntilIdle();
		AdSystem.m_instance.ShowInterstitial(1f, () => calls++);
		Runner.Run(2f);
		Assert.Equal(1, calls);
		// A second show with no delay calls the new listener, making 2 calls in total.
		AdSystem.m_instance.ShowInterstitial(0f, () => calls++);
		Runner.Run(1f);
		Assert.Equal(2, calls);
	}

	[Fact]
	public void Options_LanguageMusicSoundAndAnalytics()
	{
		Play.NewProfile();
		Play.Do("tap Options");
		Assert.True(Play.Shows("Label: music on"));
		Play.Do("tap music on", "tap sound on");
		Assert.False(Player.IsMusicEnabled());
		Assert.False(ScreenSystem.m_Instance.m_BackgroundMusic.isPlaying);
		Assert.True(Play.Shows("Label: sound off"));
		// With sound off, playing an effect must leave the source stopped.
		AudioSource effect = new GameObject().AddComponent<AudioSource>();
		SoundSystem.PlaySoundEffect(effect);
		Assert.False(effect.isPlaying);

		Play.Do("tap language", "tap Spanish", "tap OK");
		Assert.Equal("spanish", Player.GetLanguage());
		Assert.Equal("Principiante", Localization.Get("Chapter_Beginner"));
		Assert.Null(Play.Find<LanguageSelectionWindow>());

		Play.Do("tap Options", "tap analytics", "tap Turn off");
		Assert.True(Analytics.gua.analyticsDisabled);
		// The language is static, so it is set back to English to keep later facts in English.
		Localization.language = "English";
	}

	[Fact]
	public void Quit_BackOpensTheQuitWindowAndBackAgainQuits()
	{
		Play.NewProfile();
		// Select on the freshly opened quit window closes it and stays on the main menu; only a
		// second back inside the window sets the quit flag.
		Play.Do("back", "select");
		Assert.Null(Play.Find<QuitWindow>());
		Assert.Equal("MainMenu", Play.Screen);
		Play.Do("back");
		Assert.NotNull(Play.Find<QuitWindow>());
		Assert.False(Engine.QuitRequested);
		Play.Do("back");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void Profile_IsReadBackFromThePrefsFileOnTheNextRun()
	{
		string prefs = Play.NewProfile();
		Player.SetLevelStars("Medium", 4, 2);
		Player.AddChallengeModeXP(321);
		Player.SetLanguage("Spanish");
		Player.EnableSound(false);
		Player.EnableAnalytics(false);

		// An empty temp file replaces the values, so reading 0 shows the stars came from the file
		// and not from memory.
		PlayerPrefs.FilePath = Path.GetTempFileName();
		Assert.Equal(0, Player.GetLevelStars("Medium", 4));
		PlayerPrefs.FilePath = prefs;
		// The flag is cleared before the restart, so finding it set again shows the start
		// reapplied it from the prefs.
		Analytics.gua.analyticsDisabled = false;
		Runner.Start();
		Assert.Equal(2, Player.GetChapterStarCount("Medium"));
		Assert.Equal(321, Player.GetPlayerChallengeModeXP());
		Assert.False(Player.IsSoundEnabled());
		Assert.Equal("Spanish", Localization.language);
		Assert.True(Analytics.gua.analyticsDisabled);
		Localization.language = "English";
	}

	[Fact]
	public void DifficultyTable_LoadsEveryChapterAndMapsTheChallenge()
	{
		Play.NewProfile();
		foreach (string chapter in new[] { "Beginner", "Easy", "Easy 2", "Medium", "Medium 2", "Hard", "Expert" })
		{
			Assert.NotNull(DifficultySettings.GetDifficulty(chapter, 19));
		}
		// The first Beginner entry has a fixed level code, while the first Hard entry's code is
		// empty.
		Assert.Equal("10205bmUSESUBEsUsEs****", DifficultySettings.GetDifficulty("Beginner", 0).m_LevelString);
		Assert.Equal(string.Empty, DifficultySettings.GetDifficulty("Hard", 0).m_LevelString);
		// Each of the 20 Beginner codes must be solvable within its stated goal.
		for (int i = 0; i < 20; i++)
		{
			Play.AssertSolvesInItsGoal(DifficultySettings.GetDifficulty("Beginner", i).m_LevelString);
		}
		// At rank 500 the first challenge entry must be the very same object as the Hard entry at
		// index 10.
		PlayerPrefs.SetInt("ChallengeXP", ChallengeScreen.GetTotalXPNeededForRank(500));
		Assert.Same(DifficultySettings.GetDifficulty("Hard", 10), DifficultySettings.GetDifficulty("ChallengeMode", 0));
	}

	[Fact]
	public void DebugWindow_PlaysATypedCodeSetsARankUnlocksAndResets()
	{
		Play.NewProfile();
		MagicLockPuzzle puzzle = Play.PlayCode("10003bm****UEEEUEEEUBEE");
		Assert.Equal("PuzzleScreen", Play.Screen);
		Assert.True(Play.Shows("Goal:  0 moves"));

		// The back button and two backs return to the main menu, and running until idle lets the
		// debug window start.
		Play.Do("tap BackButton", "back", "back");
		Play.Find<MainMenu>().DebugButton();
		Runner.RunUntilIdle();
		// Typing 24 into the rank field is expected to give XP that GetRankForXP reports as rank
		// 25.
		Play.Do("type RankInput 24", "tap UnlockAllButton", "tap FullGameToggle");
		Assert.Equal(25, ChallengeScreen.GetRankForXP(Player.GetPlayerChallengeModeXP()));
		Assert.True(Player.IsChapterUnlocked("Expert"));
		Assert.True(Player.GetIsFullGame());

		// Resetting clears the full game and the XP and returns to the main menu.
		Play.Do("tap ResetProfileButton");
		Assert.False(Player.GetIsFullGame());
		Assert.Equal(0, Player.GetPlayerChallengeModeXP());
		Assert.Equal("MainMenu", Play.Screen);
	}
}
