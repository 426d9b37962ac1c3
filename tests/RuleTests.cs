/*
 * Checks the game's rules one part at a time, from pure functions such as pin matching, block
 * rows, the solver and the rank formulas, up to whole games played through the screens. Most tests
 * first call Play.NewProfile, because the profile, store and player state they read are static and
 * shared across tests. Play.Do feeds the example's commands, and Play.Find fetches the live scene
 * objects. Reflection reaches private members such as the shuffle method and the per-session game
 * counters. Tests that change a shared value, such as a table row or the language, put it back
 * before they return.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using E = Block.ERowDefinition;

/// <summary>
/// The rules that the jobs rest on, grouped by part.
/// </summary>
public class RuleTests
{
	/// <summary>
	/// Each row gives the left pin, the right pin, then the right row before the left row, which is
	/// the order CheckIfPinsMatchBlockRow takes. For example, a left pin alone fits Empty and
	/// SmallSlider but not Empty and Right.
	/// </summary>
	[Theory]
	[InlineData(false, false, E.Empty, E.Empty, true)]
	[InlineData(false, true, E.Empty, E.Both, false)]
	[InlineData(false, true, E.Left, E.Both, false)]
	[InlineData(false, true, E.LargeSlider, E.Right, true)]
	[InlineData(false, true, E.LargeSlider, E.Empty, false)]
	[InlineData(true, false, E.Empty, E.Right, false)]
	[InlineData(true, false, E.Empty, E.SmallSlider, true)]
	[InlineData(true, false, E.Right, E.LargeSlider, false)]
	[InlineData(true, true, E.Right, E.Left, true)]
	[InlineData(true, true, E.Left, E.Left, false)]
	[InlineData(true, true, E.Both, E.LargeSlider, true)]
	[InlineData(true, true, E.Right, E.LargeSlider, false)]
	public void PinsMatchBlockRow(bool leftPin, bool rightPin, E rightRow, E leftRow, bool fits)
	{
		Assert.Equal(fits, MagicLockPuzzle.CheckIfPinsMatchBlockRow(leftPin, rightPin, rightRow, leftRow));
	}

	/// <summary>
	/// Each block is built on a fresh profile from the Resources prefab. The index is handed to
	/// InitBlock as the block's position; the tests use 2 and 3.
	/// </summary>
	private static Block MakeBlock(string code, int index)
	{
		Play.NewProfile();
		Block.BlockDefinition definition = new Block.BlockDefinition();
		definition.ReadFromString(code);
		Block block = ((GameObject)Object.Instantiate(Resources.Load("PuzzleElements/Block"))).GetComponent<Block>();
		block.InitBlock(definition, index);
		return block;
	}

	[Fact]
	public void Block_IntakeAndExtendedSliders_FollowRotationAndStops()
	{
		// The first letter changes which side takes a pin: "ULEE" takes row 0 on the true side,
		// while "RLEE" takes row 2 on the false side and refuses row 0 on the true side.
		Block open = MakeBlock("ULEE", 2);
		Assert.True(open.CanIntake(0, true));
		Assert.False(open.CanIntake(0, false));
		Block turned = MakeBlock("RLEE", 2);
		Assert.True(turned.CanIntake(2, false));
		Assert.False(turned.CanIntake(0, true));

		Block small = MakeBlock("UsEE", 2);
		Assert.True(small.CanIntake(0, false));
		Assert.False(small.CanIntake(0, true));
		// Writing m_SliderPos sets the slider without playing a move. For "UsEE", position 2 opens
		// the true side of row 0 and leaves it unextended, while position 0 extends it.
		small.m_SliderPos[0] = 2;
		Assert.True(small.CanIntake(0, true));
		Assert.False(small.IsSliderExtended(0));
		small.m_SliderPos[0] = 0;
		Assert.True(small.IsSliderExtended(0));

		Block large = MakeBlock("RSEE", 3);
		Assert.False(large.IsAnySliderExtended());
		// Moving this block's slider to 2 extends row 2 but not row 0, so the slider row index and
		// the position are separate numbers.
		large.m_SliderPos[0] = 2;
		Assert.True(large.IsSliderExtended(2));
		Assert.False(large.IsSliderExtended(0));
		Assert.True(large.CanIntake(2, true));
		Assert.False(large.CanIntake(2, false));
	}

	[Fact]
	public void BlockDefinition_CodeRoundTripsAndARotatedBlockTurnsItsRows()
	{
		Block.BlockDefinition b = new Block.BlockDefinition();
		// GetBlockAsString gives back the same four characters, and the leading "R" puts the last
		// letter's slider on row 0 and the "L" on row 2. With "U", row 0 keeps its own letter.
		b.ReadFromString("RLEs");
		Assert.Equal("RLEs", b.GetBlockAsString());
		Assert.Equal(E.Right, b.GetRow(2));
		Assert.Equal(E.SmallSlider, b.GetRow(0));
		b.ReadFromString("ULBs");
		Assert.Equal(E.Left, b.GetRow(0));
		Assert.Equal(E.Both, b.GetRow(1));
	}

	/// <summary>
	/// Program.Solve returns the exact sentence with the minimum count. A code with no answer gets
	/// "Puzzle is unsolvable" and no count.
	/// </summary>
	[Theory]
	[InlineData("10003bm****UEEEUEEEUBEE", "Puzzle is solvable in 0 moves.")]
	[InlineData("10003bmUEEE****UEEEUBEE", "Puzzle is solvable in 1 moves.")]
	[InlineData("10003bm****UEEEUEEEUEEL", "Puzzle is solvable in 1 moves.")]
	[InlineData("10003bm****UEEEUEEEUEEE", "Puzzle is unsolvable")]
	public void Solver_FindsTheMinimum(string code, string answer)
	{
		Assert.Equal(answer, Program.Solve(code));
	}

	[Fact]
	public void Shuffle_NeverTakesAMoveStraightBack()
	{
		// MixPlayGrid is private, so it is called through reflection with the grid, 2 and false.
		// The gap starts at slot 4. If the second step undid the first, the gap would land on slot
		// 4 again, and the NotNull check catches that. The check repeats on 100 fresh grids.
		MethodInfo mix = typeof(MagicLockPuzzle).GetMethod("MixPlayGrid", BindingFlags.NonPublic | BindingFlags.Instance);
		for (int run = 0; run < 100; run++)
		{
			Block.BlockDefinition[] grid = new Block.BlockDefinition[10];
			for (int i = 0; i < grid.Length; i++)
			{
				grid[i] = i == 4 ? null : new Block.BlockDefinition();
			}
			mix.Invoke(new MagicLockPuzzle(), new object[] { grid, 2, false });
			Assert.NotNull(grid[4]);
		}
	}

	[Fact]
	public void Challenge_PremadeLevelsComeFirst_ThenGeneratedOnesWithinTheRankLimits()
	{
		Play.NewProfile();
		Player.SetChallengeWelcomeWindow(true);
		Play.Do("tap Challenge", "tap PlayButton");
		MagicLockPuzzle puzzle = Play.Find<MagicLockPuzzle>();
		puzzle.PrintCurrentLevelAsString();
		// PrintCurrentLevelAsString fills m_LevelStringLabel, so the first challenge game can be
		// compared with premade level 0 of title 1.
		Assert.Equal(DifficultySettings.GetChallengeLevel(1, 0), puzzle.m_LevelStringLabel.value);

		int rank = 130;
		// At rank 130 with difficulty 4's index set to 99, no premade level is left:
		// GetNextChallengeLevel gives the empty string, so the next game must be generated. The
		// game is restarted through BackButton and PlayButton.
		PlayerPrefs.SetInt("ChallengeXP", ChallengeScreen.GetTotalXPNeededForRank(rank));
		PlayerPrefs.SetInt("ChallengeLevelIdx_Difficulty_4", 99);
		Assert.Equal(string.Empty, DifficultySettings.GetNextChallengeLevel());
		Play.Do("tap BackButton", "tap PlayButton");
		puzzle = Play.Find<MagicLockPuzzle>();
		puzzle.PrintCurrentLevelAsString();
		AssertWithinTitleLimits(puzzle.m_LevelStringLabel.value, ChallengeScreen.GetTitleIdxLevelForRank(rank));
	}

	private static void AssertWithinTitleLimits(string code, int title)
	{
		// Characters 1 and 2 hold the goal, so "10205..." gives 2. The goal must equal the
		// solver's minimum and lie between 1 and the title's step limit. The LETTERLOOKUP index of
		// character 5 must lie between 1 and the title's pin limit.
		Assert.InRange(Play.AssertSolvesInItsGoal(code), 1, DifficultySettings.GetMaxStepCountForTitleRank(title));
		Assert.InRange(MagicLockPuzzle.LETTERLOOKUP.IndexOf(code[5]), 1, DifficultySettings.GetPinCountForTitleRank(title));
	}

	[Fact]
	public void PremadeChallengeLevels_AreSolvableWithinTheirTitlesLimits()
	{
		for (int title = 1; title <= 7; title++)
		{
			// An empty string ends each title's list of premade levels.
			for (int i = 0; DifficultySettings.GetChallengeLevel(title, i).Length > 0; i++)
			{
				AssertWithinTitleLimits(DifficultySettings.GetChallengeLevel(title, i), title);
			}
		}
	}

	[Fact]
	public void RankXPAndTitleFormulas()
	{
		foreach (int rank in new[] { 1, 2, 10, 125, 500, 998 })
		{
			// Each sample rank's total XP must read back as that rank, and one XP less must read
			// back as the rank before. NewRankScreen must agree, and the delta must equal the
			// difference of the two totals.
			int xp = ChallengeScreen.GetTotalXPNeededForRank(rank);
			Assert.Equal(rank, ChallengeScreen.GetRankForXP(xp));
			Assert.Equal(rank - 1, ChallengeScreen.GetRankForXP(xp - 1));
			Assert.Equal(rank, NewRankScreen.GetRankForXP(xp));
			Assert.Equal(xp - ChallengeScreen.GetTotalXPNeededForRank(rank - 1), ChallengeScreen.GetDeltaXPNeededForRank(rank));
		}
		// Any very large XP stops at rank 999. Title 1 runs to rank 9, title 2 starts at 10, and
		// rank 999 alone reaches title 10.
		Assert.Equal(999, ChallengeScreen.GetRankForXP(int.MaxValue / 8));
		Assert.Equal(0, ChallengeScreen.GetTitleIdxLevelForRank(0));
		Assert.Equal(1, ChallengeScreen.GetTitleIdxLevelForRank(9));
		Assert.Equal(2, ChallengeScreen.GetTitleIdxLevelForRank(10));
		Assert.Equal(9, ChallengeScreen.GetTitleIdxLevelForRank(998));
		Assert.Equal(10, ChallengeScreen.GetTitleIdxLevelForRank(999));
		for (int title = 1; title <= 10; title++)
		{
			Assert.Equal(title, ChallengeScreen.GetTitleIdxLevelForRank(ChallengeScreen.GetRankNeededForTitleIdx(title)));
		}
	}

	[Fact]
	public void Difficulty_MapsChallengeRanksToChapterLevels_AndAnUnknownChapterToNothing()
	{
		Play.NewProfile();
		Assert.Null(DifficultySettings.GetDifficulty("Nope", 0));
		(int rank, string chapter, int level)[] map = { (0, "Beginner", 3), (7, "Beginner", 9), (40, "Beginner", 19), (90, "Easy", 10), (160, "Easy", 19), (260, "Medium", 10), (360, "Medium", 19), (630, "Hard", 19), (800, "Expert", 3), (999, "Expert", 19) };
		foreach ((int rank, string chapter, int level) in map)
		{
			PlayerPrefs.SetInt("ChallengeXP", ChallengeScreen.GetTotalXPNeededForRank(rank));
			Assert.Same(DifficultySettings.GetDifficulty(chapter, level), DifficultySettings.GetDifficulty("ChallengeMode", 0));
		}
	}

	[Fact]
	public void LoadCSV_SkipsShortRowsAndReadsADashAsNoCode()
	{
		Play.NewProfile();
		// The existing Expert rows are counted first, so the rows appended from the test table
		// have known indices.
		int before = 0;
		while (DifficultySettings.GetDifficulty("Expert", before) != null)
		{
			before++;
		}
		// The "Short" row has too few columns and adds no row, which is why before + 2 stays null.
		// "-" in the Code column reads as an empty level string. The other columns follow the
		// header order, so Pins is 6 and Ad is 0 for row B.
		string csv = "Chapter,Level,Rotate,Rows,BlockRows,Pins,Steps,Interlocks,Ad,Code\nExpert,Short,1\nExpert,A,1,4,2,6,2,0,0.3,-\nExpert,B,0,1,1,1,1,0,0,10003bm****UEEEUEEEUBEE\n";
		GameObject go = new GameObject();
		go.AddComponent<DifficultySettings>().DifficultyTable = new TextAsset(System.Text.Encoding.UTF8.GetBytes(csv));
		Engine.Frame();
		Assert.Equal(string.Empty, DifficultySettings.GetDifficulty("Expert", before).m_LevelString);
		Assert.Equal(6, DifficultySettings.GetDifficulty("Expert", before).m_Pins);
		Assert.Equal("10003bm****UEEEUEEEUBEE", DifficultySettings.GetDifficulty("Expert", before + 1).m_LevelString);
		Assert.Equal(0f, DifficultySettings.GetDifficulty("Expert", before + 1).m_AdProbability);
		Assert.Null(DifficultySettings.GetDifficulty("Expert", before + 2));
	}

	/// <summary>
	/// The code "10003bm..." needs no move (goals 0 and 3): each left/right pair adds two moves.
	/// </summary>
	private static int StarsAfter(params string[] moves)
	{
		Play.NewProfile();
		MagicLockPuzzle puzzle = Play.PlayCode("10003bm****UEEEUEEEUBEE");
		Play.Do(moves);
		// Tapping PinR0 and then SolveButton solves this code. Any earlier moves only add to the
		// count.
		Play.Do("tap PinR0", "tap SolveButton");
		return puzzle.m_StarsAtEnd;
	}

	[Fact]
	public void Stars_FallOffPastEachGoal()
	{
		// The goals are 0 and 3: no move keeps 3 stars, three moves stay within 3 and give 2
		// stars, and four moves give 1 star.
		Assert.Equal(3, StarsAfter());
		Assert.Equal(2, StarsAfter("left", "right", "left"));
		Assert.Equal(1, StarsAfter("left", "right", "left", "right"));
	}

	[Fact]
	public void Stars_OnlyGoUp()
	{
		Play.NewProfile();
		Player.SetLevelStars("Beginner", 0, 3);
		Play.Do("tap Play", "tap Beginner", "tap 1");
		// This is SolveBeginner1 with up, down, up, down put in after the first two keys. The
		// extra moves drop the result to 1 star, yet the stored 3 stars stay.
		Play.Do("right", "down", "up", "down", "up", "down", "left", "up", "right", "down", "right", "select", "left", "left", "up", "select");
		Assert.Equal(1, Play.Find<MagicLockPuzzle>().m_StarsAtEnd);
		Assert.Equal(3, Player.GetLevelStars("Beginner", 0));
	}

	[Fact]
	public void ChallengeXP_IsScaledByStars()
	{
		Play.NewProfile();
		Player.SetChallengeWelcomeWindow(true);
		Play.Do("tap Challenge", "tap PlayButton");
		List<string> keys = new List<string>(Play.SolveChallenge1);
		// Putting up and down in at index 2 adds two moves to the first challenge level, which
		// brings the result down to 2 stars. The expected XP is the rank-0 award times 0.8333333,
		// cut to an int.
		keys.InsertRange(2, new[] { "up", "down" });
		Play.Do(keys.ToArray());
		Assert.Equal(2, Play.Find<MagicLockPuzzle>().m_StarsAtEnd);
		Assert.Equal((int)(ChallengeScreen.GetXPPerGameForRank(0) * 0.8333333f), Player.GetPlayerChallengeModeXP());
	}

	private static MagicLockPuzzle PlayNormalGame(int gamesBefore, bool fullGame = false)
	{
		Play.NewProfile();
		Player.SetFullGame(fullGame);
		// The private static counter sets how many normal games this session already had, so
		// gamesBefore 2 makes this the third game.
		Play.SetSessionGames("m_NormalModeGamesThisSession", gamesBefore);
		MagicLockPuzzle puzzle = Play.PlayCode("10003bm****UEEEUEEEUBEE");
		Play.Do("tap PinR0", "tap SolveButton");
		return puzzle;
	}

	/// <summary>
	/// Plays Beginner level 1 from the level screen as the session's third game, with its table
	/// row's ad probability set for the while.
	/// </summary>
	private static bool ThirdBeginnerGameShowsAd(float adProbability)
	{
		Play.NewProfile();
		DifficultySettings.SDifficulty row = DifficultySettings.GetDifficulty("Beginner", 0);
		// The row is the shared table object. The finally block restores its ad probability even
		// when an assertion throws, so later tests see the table unchanged.
		float kept = row.m_AdProbability;
		row.m_AdProbability = adProbability;
		try
		{
			Play.SetSessionGames("m_NormalModeGamesThisSession", 2);
			Play.Do("tap Play", "tap Beginner", "tap 1");
			return Play.Find<MagicLockPuzzle>().IsAdShownAfterLevel();
		}
		finally
		{
			row.m_AdProbability = kept;
		}
	}

	[Fact]
	public void Ads_EveryThirdGameInTheFreeGame_NeverInTheFullGame()
	{
		// With probability 0 the third game shows no ad, so the third-game rule depends on the
		// row's probability.
		Assert.False(ThirdBeginnerGameShowsAd(0f));
		Assert.True(ThirdBeginnerGameShowsAd(0.3f));
		Assert.False(PlayNormalGame(0).IsAdShownAfterLevel());
		MagicLockPuzzle third = PlayNormalGame(2);
		Assert.True(third.IsAdShownAfterLevel());
		Play.Do("tap Continue");
		// After Continue the private interstitial has been shown exactly once, and control goes
		// back to the level screen.
		Assert.Equal(1, ((Reign.InterstitialAd)Play.Get(AdSystem.m_instance, "m_InterstitialAd")).ShowCount);
		Assert.Equal("LevelScreen", Play.Screen);

		Assert.False(PlayNormalGame(2, true).IsAdShownAfterLevel());
	}

	[Fact]
	public void FreeGameRankCap_OffersThePurchaseWhenTheAdIsDue()
	{
		Play.NewProfile();
		Player.SetChallengeWelcomeWindow(true);
		// The profile is 10 XP short of rank 10 with two challenge games already this session.
		// Solving the first level then hits the free-game cap, and the end screen offers the
		// purchase instead of Continue.
		PlayerPrefs.SetInt("ChallengeXP", ChallengeScreen.GetTotalXPNeededForRank(10) - 10);
		Play.SetSessionGames("m_ChallengeModeGamesThisSession", 2);
		Play.Do("tap Challenge", "tap PlayButton");
		MagicLockPuzzle puzzle = Play.Find<MagicLockPuzzle>();
		Play.Do(Play.SolveChallenge1);
		GameEndScreen end = Play.Find<GameEndScreen>();
		Assert.True(puzzle.GetIsLevelCapReached());
		Assert.True(end.m_PurchaseButton.gameObject.activeSelf);
		Assert.False(end.m_ContinueButton.gameObject.activeSelf);
		Play.Do("tap PurchaseButton");
		Assert.Equal("PurchaseFullGameScreen", Play.Screen);
	}

	[Fact]
	public void ChapterLock_OnlyBeginnerIsOpenInTheFreeGame()
	{
		Play.NewProfile();
		// Either the full game or UnlockAllLevels opens Hard. Before that, only Beginner is open.
		Assert.True(Player.IsChapterUnlocked("Beginner"));
		Assert.False(Player.IsChapterUnlocked("Hard"));
		Player.SetFullGame(true);
		Assert.True(Player.IsChapterUnlocked("Hard"));
		Player.SetFullGame(false);
		Player.UnlockAllLevels();
		Assert.True(Player.IsChapterUnlocked("Hard"));
	}

	[Fact]
	public void Facebook_ACancelledLoginShowsTheConnectionPromptAgain()
	{
		Play.NewProfile();
		Player.SetChallengeWelcomeWindow(true);
		// NewProfile leaves FB.Account null. With the network marked verified, the connection
		// prompt is back after the tap and three seconds of waiting, the high-score list stays
		// hidden and FacebookAuthorized stays 0.
		InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.NetVerified;
		Play.Do("tap Challenge", "tap Connect to Facebook", "wait 3");
		Assert.True(Play.Find<ChallengeScreen>().m_ConnectionPrompt.activeSelf);
		Assert.False(Play.Find<ChallengeScreen>().m_HighScoreList.activeSelf);
		Assert.Equal(0, PlayerPrefs.GetInt("FacebookAuthorized"));
	}

	[Fact]
	public void Purchase_ThatSucceedsMakesTheFullGameEndsAdsAndOpensTheQueuedScreen()
	{
		Play.NewProfile();
		// GrantForTest makes the full-game purchase succeed. The queued ChallengeScreen is where
		// "back" must lead once the thank-you window is open.
		Store.GrantForTest(PaymentSystem.FULL_GAME);
		Player.SetQueuedScreen(ScreenSystem.ScreenId.ChallengeScreen);
		Player.SetChallengeWelcomeWindow(true);
		Play.Do("tap Full Game", "tap BuyButton");
		Assert.True(Player.GetIsFullGame());
		Assert.True(Player.m_ThankYouWindowOpen);
		int calls = 0;
		// With the full game, ShowInterstitial has already run its callback once by the time the
		// call returns.
		AdSystem.m_instance.ShowInterstitial(1f, () => calls++);
		Assert.Equal(1, calls);
		Play.Do("back");
		Assert.Equal("ChallengeScreen", Play.Screen);
	}

	[Fact]
	public void Localization_EveryKeyTheCodeAsksForReadsInBothLanguages()
	{
		Play.NewProfile();
		List<string> keys = new List<string> { "Goal", "Level", "Solved", "Solved_In", "XP", "XP_Bonus", "Moves_SingularNom", "Moves_PluralNom", "Moves_SingularDativ", "Moves_PluralDativ", "Chapter_Beginner", "Chapter_Easy", "Chapter_Medium", "Chapter_Hard", "Chapter_Expert", "Challenge_NewLevel", "Challenge_NewRank", "Challenge_FinalRank", "LevelToNextTitle", "FB_NewRank_Header", "FB_NewRank_Content", "FB_NewRank_LinkText", "FB_NewTitle_Header", "FB_NewTitle_Content" };
		for (int i = 1; i <= 10; i++)
		{
			keys.Add("Title_" + i);
		}
		ByteReader table = new ByteReader(((TextAsset)Resources.Load("Localization")).bytes);
		Assert.Equal(new[] { "KEY", "English", "Spanish" }, new List<string>(table.ReadCSV()).ToArray());
		for (BetterList<string> row = table.ReadCSV(); row != null; row = table.ReadCSV())
		{
			// Remove takes each key out once, so only the first row for a key is checked. Every
			// listed key needs an English and a Spanish cell that are not empty.
			if (keys.Remove(row[0]))
			{
				Assert.True(row.size == 3 && row[1].Length > 0 && row[2].Length > 0, row[0]);
			}
		}
		Assert.Empty(keys);
		Localization.language = "Spanish";
		Assert.Equal("Meta", Localization.Get("Goal"));
		// A missing key comes back as itself. The language is set back to English afterwards,
		// because it is shared by later tests.
		Assert.Equal("Missing_Key", Localization.Get("Missing_Key"));
		Localization.language = "English";
	}
}
