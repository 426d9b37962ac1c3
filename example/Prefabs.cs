// The host's part: the game's screen, window and puzzle-piece prefabs, created in code with the
// components, children, positions and wiring that the scripts read, and registered under the
// Resources paths that the scripts load.
using UnityEngine;
using static Build;

/// <summary>
/// Builds in code every screen, window, puzzle-piece and effect prefab that the game's scripts
/// load, and registers each one under its Resources path. Register runs once per process and calls
/// the builders in turn. Each screen starts from NewScreen, which adds the panel, the script and
/// its fade tweens; the screen's children are then created and stored on the script's fields.
/// Pop-up windows other than the rate window are not registered: they are stored on a screen's
/// fields or, for the restore window, on a static field. The puzzle layout uses the three
/// constants, so changing one moves cells, rows, overlay, solve button and pin slots together.
/// </summary>
public static class Prefabs
{
	/// <summary>
	/// Horizontal unit of the puzzle grid: the two cell columns sit at ±0.5 of it (±100), and the
	/// pin slots at ±1.6 of it (±320).
	/// </summary>
	public const float CELL_WIDTH = 200f;
	/// <summary>
	/// Vertical step between grid rows. With TOP_ROW_Y at 300, row n sits at 300 - 150·n, so rows 1
	/// to 4 land at 150, 0, -150 and -300.
	/// </summary>
	public const float ROW_HEIGHT = 150f;
	/// <summary>
	/// Height of the top row, which holds cells 0 and 1, the overlay and the solve button.
	/// </summary>
	public const float TOP_ROW_Y = 300f;

	/// <summary>
	/// Set as the first step of the first Register call, so any later call, including one made
	/// while building, returns without creating a second set of prefabs.
	/// </summary>
	private static bool s_Registered;

	/// <summary>
	/// No script of the game opens this window; it is kept here for whoever does.
	/// </summary>
	public static GameObject RestorePurchaseWindowPrefab;

	public static void Register()
	{
		if (s_Registered)
		{
			return;
		}
		// The guard is set before anything is built, so a nested call made while the builders run
		// also returns at once.
		s_Registered = true;
		// The building flag stays set for every object created below and is cleared only after the
		// last registration.
		Engine.BuildingAssets = true;

		// The seven screens are registered under UIScreens/, with each path matching its root
		// object's name.
		Resources.Register("UIScreens/Screen_MainMenu", MainMenuScreen());
		Resources.Register("UIScreens/Screen_Chapters", ChapterScreen());
		Resources.Register("UIScreens/Screen_Levels", LevelScreen());
		Resources.Register("UIScreens/Screen_Puzzle", PuzzleScreen());
		Resources.Register("UIScreens/Screen_Challenge", ChallengeScreen());
		Resources.Register("UIScreens/Screen_PurchaseFullGame", PurchaseScreen());
		Resources.Register("UIScreens/Screen_NewRank", NewRankScreen());

		// Left and Right are bare sprites with no parent; because Sprite uses the object name as
		// the sprite name, each shows the sprite of its own name.
		Resources.Register("PuzzleElements/Block", Block());
		Resources.Register("PuzzleElements/Left", Sprite(null, "Left").gameObject);
		Resources.Register("PuzzleElements/Right", Sprite(null, "Right").gameObject);
		Resources.Register("PuzzleElements/Channel", Channel());
		// The two sliders differ only in their name and therefore their sprite; the two pin
		// sliders differ the same way.
		Resources.Register("PuzzleElements/Slider_Small", Slider("Slider_Small"));
		Resources.Register("PuzzleElements/Slider_Large", Slider("Slider_Large"));
		Resources.Register("PuzzleElements/Pin_Slider_Left", PinSlider("Pin_Slider_Left"));
		Resources.Register("PuzzleElements/Pin_Slider_Right", PinSlider("Pin_Slider_Right"));

		// The rate window is the only pop-up given a Resources path; the restore window is kept on
		// the static field instead.
		Resources.Register("UIElements/RateWindow", RateWindow());
		RestorePurchaseWindowPrefab = RestorePurchaseWindow();
		// Runs for 1 through 7 inclusive, giving Tutorial_1 to Tutorial_7. Each holds a hint label
		// as child 0 and an arrow sprite as child 1.
		for (int i = 1; i <= 7; i++)
		{
			GameObject tutorial = Go("Tutorial_" + i);
			Label(tutorial, "Hint", "Tutorial " + i);
			Sprite(tutorial, "Arrow");
			Resources.Register("UIElements/Tutorials/Tutorial_" + i, tutorial);
		}
		GameObject fx = Go("UnlockParticleFX");
		fx.AddComponent<ParticleSystem>();
		fx.AddComponent<RenderQueueModifier>();
		Resources.Register("Particles/UnlockParticleFX", fx);
		// The audio clip and the texture are empty objects that carry only a name.
		Resources.Register("Audio/LockExplode", new AudioClip { name = "LockExplode" });
		Resources.Register("UITextures/Logos/Logo_English", new Texture2D { name = "Logo_English" });

		Engine.BuildingAssets = false;
	}

	// ---- Screens ------------------------------------------------------------------------------

	/// <summary>
	/// A screen's root: its panel, its script and the script's fade tweens.
	/// </summary>
	private static T NewScreen<T>(string name) where T : GameScreen
	{
		// The object name doubles as the prefab name. ScreenTweens writes m_TweenIn and m_TweenOut
		// by reflection, so T must declare both fields; otherwise GetField returns null and the
		// write throws.
		GameObject root = Go(name);
		root.AddComponent<UIPanel>();
		T screen = root.AddComponent<T>();
		ScreenTweens(root, screen);
		return screen;
	}

	private static GameObject MainMenuScreen()
	{
		MainMenu menu = NewScreen<MainMenu>("Screen_MainMenu");
		GameObject root = menu.gameObject;

		GameObject logo = Go("Logo", root, 0, 400);
		menu.m_LogoContainer = logo;
		menu.m_LogoTexture = logo.AddComponent<UITexture>();
		// The logo stands at (0, 400), so Slide sets its tween to run from (0, 700) down to (0,
		// 400).
		menu.m_LogoPositionTween = Slide(logo, 0, 300);
		menu.m_LogoRotationTween = Tween<TweenRotation>(logo);
		menu.m_LogoSlam = logo.AddComponent<UIPlaySound>();
		menu.m_LogoSlamFX = Particles(logo, "SlamFX");
		menu.m_LogoSlamFX2 = Particles(logo, "SlamFX2");

		// The three main buttons step down by 100 from y 100. Their entry slides alternate sides:
		// Play and Store come from x -800, Challenge from x +800.
		GameObject play = Button(root, "PlayButton", menu, "StartPlaying", 0, 100, "Play");
		menu.m_ElementPlayButton = play.GetComponent<ControllableElement>();
		menu.m_PlayButtonEntryTween = Slide(play, -800, 0);
		GameObject challenge = Button(root, "ChallengeButton", menu, "ChallengeMode", 0, 0, "Challenge");
		menu.m_ChallengeButtonEntryTween = Slide(challenge, 800, 0);
		// The progress bar is a child of the challenge button, so it moves with that button's
		// entry slide.
		menu.m_ChallengeProgress = Go("ChallengeProgress", challenge).AddComponent<UIProgressBar>();
		GameObject store = Button(root, "StoreButton", menu, "ShopButton", 0, -100, "Full Game");
		menu.m_StoreButtonEntryTween = Slide(store, -800, 0);

		menu.m_OptionsButton = Button(root, "OptionsButton", menu, "MenuButton", -250, -450, "Options");
		menu.m_QuitButton = Button(root, "QuitButton", menu, "QuitButton", 250, -450, "Quit");
		menu.m_OptionsGrid = Go("OptionsGrid", root, -250, -330).AddComponent<UIGrid>();
		menu.m_OptionsGrid.cellWidth = 130f;
		// An empty array rather than null, so code that loops over the badges finds nothing to do.
		menu.m_Badges = new GameObject[0];

		// These sub-prefabs are built as plain objects and reach the menu only through its fields;
		// none gets a Resources path.
		menu.m_OptionsButtonPrefab = OptionsButton();
		menu.m_LanguageSelectionWindowPrefab = LanguageWindow();
		menu.m_AnalyticsWindowPrefab = AnalyticsWindow();
		menu.m_QuitWindowPrefab = QuitWindow();
		menu.m_DebugWindowPrefab = DebugWindow();
		return root;
	}

	private static GameObject ChapterScreen()
	{
		ChapterScreen screen = NewScreen<ChapterScreen>("Screen_Chapters");
		GameObject root = screen.gameObject;

		GameObject container = Go("ChapterContainer", root);
		screen.m_ChapterContainer = container.AddComponent<UIWidget>();
		screen.m_ChapterContainer.width = 600;
		screen.m_ChapterContainer.height = 900;
		// The scroll view sits 350 above the centre of the 600×900 container, and the vertical
		// chapter grid is its child.
		screen.m_ScrollView = Go("ScrollView", container, 0, 350).AddComponent<UIScrollView>();
		screen.m_ChapterGrid = Go("ChapterGrid", screen.m_ScrollView.gameObject).AddComponent<UIGrid>();
		screen.m_ChapterGrid.arrangement = UIGrid.Arrangement.Vertical;
		screen.m_UpButton = Button(root, "UpButton", screen, "UpButton", 320, 450, "Up");
		screen.m_DownButton = Button(root, "DownButton", screen, "DownButton", 320, -450, "Down");

		// Built with no target, so Build.Button attaches no click handler. The handler is added at
		// 323, once the ChapterButton component it calls exists.
		GameObject chapter = Button(null, "ChapterButton", null, null, 0, 0);
		chapter.GetComponent<UISprite>().height = 100;
		// UIDragScrollView lets a drag that starts on a chapter button scroll the list.
		chapter.AddComponent<UIDragScrollView>();
		ChapterButton button = chapter.AddComponent<ChapterButton>();
		chapter.GetComponent<UIButton>().onClick.Add(new EventDelegate(button, "ChapterButtonClicked"));
		button.m_ChapterNameLabel = Label(chapter, "ChapterName", "", -100, 0);
		button.m_StarCountLabel = Label(chapter, "StarCount", "", 150, 0);
		button.m_ProgressBar = Go("Progress", chapter).AddComponent<UIProgressBar>();
		button.m_Trophy = Sprite(chapter, "Trophy", 200, 0).gameObject;
		screen.m_ChapterButtonPrefab = chapter;
		return root;
	}

	private static GameObject LevelScreen()
	{
		LevelScreen screen = NewScreen<LevelScreen>("Screen_Levels");
		GameObject root = screen.gameObject;

		GameObject grid = Go("LevelGrid", root, -250, 300);
		screen.m_LevelGrid = grid.AddComponent<UIGrid>();
		UIWidget area = grid.AddComponent<UIWidget>();
		area.width = 600;
		area.height = 900;
		screen.m_LevelProgress = Label(root, "LevelProgress", "", 0, 450);
		screen.m_AllStarsFX = Particles(root, "AllStarsFX");

		// The grid cell holds the button as child 0; the button's child 3 is its particles.
		GameObject cell = Go("Level");
		// Built by hand rather than with Build.Button. Build.Button calls Controllable straight
		// away, which would make Highlight child 0 ahead of Number and Stars.
		GameObject buttonGo = Go("LevelButton", cell);
		buttonGo.AddComponent<UISprite>().spriteName = "level";
		buttonGo.AddComponent<BoxCollider>();
		UIButton uiButton = buttonGo.AddComponent<UIButton>();
		LevelButton level = buttonGo.AddComponent<LevelButton>();
		uiButton.onClick.Add(new EventDelegate(level, "LevelButtonClicked"));
		level.m_LevelLabel = Label(buttonGo, "Number", "");
		GameObject stars = Go("Stars", buttonGo);
		level.m_Stars = new GameObject[] { Sprite(stars, "Star1").gameObject, Sprite(stars, "Star2").gameObject, Sprite(stars, "Star3").gameObject };
		// Adding Controllable here makes Highlight child 2 (after Number and Stars), so the
		// particles added next become child 3, as the note above requires.
		Controllable(buttonGo);
		Particles(buttonGo, "Particles");
		screen.m_LevelButtonPrefab = cell;
		return root;
	}

	private static GameObject PuzzleScreen()
	{
		PuzzleScreen screen = NewScreen<PuzzleScreen>("Screen_Puzzle");
		GameObject root = screen.gameObject;

		GameObject puzzleGo = Go("Puzzle", root);
		MagicLockPuzzle puzzle = puzzleGo.AddComponent<MagicLockPuzzle>();
		puzzle.m_PuzzleScreen = screen;
		// The blocker collider spans the puzzle screen, with no size set here.
		puzzle.m_ScreenBlocker = Go("ScreenBlocker", root).AddComponent<BoxCollider>();

		GameObject back = Button(root, "BackButton", screen, "OnBack", -300, 550, "Back");
		screen.m_BackButton = back;
		// One back button serves two scripts: its click calls the screen's OnBack, and the puzzle
		// receives its UIButton.
		puzzle.m_BackButton = back.GetComponent<UIButton>();
		puzzle.m_ResetButton = Button(root, "ResetButton", puzzle, "ResetPuzzle", 300, 550, "Reset").GetComponent<UIButton>();
		puzzle.m_MovesLabel = Label(root, "Moves", "000", 250, 480);
		puzzle.m_TargetMovesLabel = Label(root, "Goal", "", -200, 480);
		puzzle.m_Stars = new GameObject[] { Sprite(root, "Star1", 150, 430).gameObject, Sprite(root, "Star2", 200, 430).gameObject, Sprite(root, "Star3", 250, 430).gameObject };
		puzzle.m_LevelStringLabel = Go("LevelString", root).AddComponent<UIInput>();
		puzzle.m_TutorialArea = Go("TutorialArea", root, 0, -450);

		// Cells: two columns, the top row (0, 1) above rows 1-4.
		GameObject group = Go("GridGroup", puzzleGo);
		// When played, this moves the whole grid group down to y -1500 over 0.5 s, then calls
		// FallOutAnimFinished.
		puzzle.m_PuzzleSolvedTween = Tween<TweenPosition>(group, puzzle, "FallOutAnimFinished", 0.5f);
		puzzle.m_PuzzleSolvedTween.to = new Vector3(0, -1500, 0);
		GameObject grid = Go("Grid", group);
		puzzle.m_Grid = grid.AddComponent<UIWidget>();
		puzzle.m_BlockParent = grid;
		puzzle.m_BlockGrid = new GameObject[10];
		for (int i = 0; i < 10; i++)
		{
			// Even i goes to the left column and odd i to the right; i/2 gives the row. Example: i
			// = 7 gives x = 0.5·200 = 100 and y = 300 - 150·3 = -150. Cells 0 and 1 form the top
			// row; cells 2 to 9 fill rows 1 to 4.
			GameObject cell = Go("Cell" + i, grid, (i % 2 == 0 ? -0.5f : 0.5f) * CELL_WIDTH, TOP_ROW_Y - ROW_HEIGHT * (i / 2));
			Sprite(Go("Content", cell), "CellFrame");
			puzzle.m_BlockGrid[i] = cell;
		}
		puzzle.m_Rows = new GameObject[4];
		for (int r = 0; r < 4; r++)
		{
			// Row r+1 sits at 300 - 150·(r+1), so Row1 to Row4 share their heights with cell pairs
			// 2-3 through 8-9.
			puzzle.m_Rows[r] = Go("Row" + (r + 1), grid, 0, TOP_ROW_Y - ROW_HEIGHT * (r + 1));
		}
		// The overlay starts at the top row, and its tween starts from that same point.
		puzzle.m_Overlay = Sprite(grid, "Overlay", 0, TOP_ROW_Y).gameObject;
		puzzle.m_OverlayTween = Tween<TweenPosition>(puzzle.m_Overlay, puzzle, "OverlayTweenDone", 0.5f);
		puzzle.m_OverlayTween.from = new Vector3(0, TOP_ROW_Y, 0);

		// Placed at cell 0's position (-100, 300), on top of that cell.
		GameObject solve = Go("SolveButton", grid, -0.5f * CELL_WIDTH, TOP_ROW_Y);
		puzzle.m_SolveButtonSorite = solve.AddComponent<UISprite>();
		solve.AddComponent<BoxCollider>();
		puzzle.m_SolveButton = solve.AddComponent<UIButton>();
		puzzle.m_SolveButton.normalSprite = "end_button_red";
		puzzle.m_SolveButton.onClick.Add(new EventDelegate(puzzle, "SolvePuzzle"));
		// Marked as the solve button and built with simpleButton false, as the pin ends, blocks
		// and sliders are.
		Controllable(solve, false).m_SolveButton = true;
		puzzle.m_SolveButtonGlow = Go("Glow", solve);
		// The glow's alpha tween is set to ping-pong, but like every tween here it starts
		// disabled.
		Tween<TweenAlpha>(puzzle.m_SolveButtonGlow).style = UITweener.Style.PingPong;

		// 12 pins a side, three to a row; each pin's grandparent is the slot that is hidden.
		puzzle.m_PinObjects = new Pin[24];
		for (int p = 0; p < 24; p++)
		{
			bool left = p < 12;
			// Gives rows 1 to 4 for each side, and (1 - p % 3)·40 spreads the three pins of a row
			// to +40, 0 and -40. Example: p = 17 is a right-side pin with p % 12 = 5, so row = 2
			// and the offset is -40. Its slot, PinSlotR5, sits at (320, -40).
			int row = (p % 12) / 3 + 1;
			float side = left ? -1f : 1f;
			GameObject slot = Go("PinSlot" + (left ? "L" : "R") + (p % 12), grid, side * 1.6f * CELL_WIDTH, TOP_ROW_Y - ROW_HEIGHT * row + (1 - p % 3) * 40f);
			// The chain is slot, then PinHolder, then Pin, which puts the slot two levels above
			// the Pin component.
			GameObject pinGo = Go("Pin", Go("PinHolder", slot));
			Pin pin = pinGo.AddComponent<Pin>();
			pin.m_IsLeft = left;
			// Sits 80 toward the centre of the grid (the side sign is negated); the end piece
			// below sits 60 on the outer side.
			pin.m_InsidePos = Go("InsidePos", pinGo, -side * 80f, 0).transform;
			GameObject body = Sprite(pinGo, "PinBody").gameObject;
			TweenWidth width = Tween<TweenWidth>(body);
			width.to = 0;
			// The end piece is named after its side and slot index (for example PinR5), matching
			// its slot's suffix.
			GameObject end = Go("Pin" + (left ? "L" : "R") + (p % 12), pinGo, side * 60f, 0);
			end.AddComponent<UISprite>();
			end.AddComponent<BoxCollider>();
			end.AddComponent<UIButton>();
			end.AddComponent<UIButtonScale>();
			Controllable(end, false).m_PuzzleEndPiece = true;
			pin.m_EndPiece = end;
			puzzle.m_PinObjects[p] = pin;
		}

		GameObject solver = Go("PuzzleSolver", puzzleGo);
		puzzle.m_PuzzleSolver = solver.AddComponent<PuzzleSolver>();
		// All six sources are on the same object; only the field that holds each one tells them
		// apart.
		puzzle.m_LevelClearedSFX = Audio(puzzleGo);
		puzzle.m_MoveOutSFX = Audio(puzzleGo);
		puzzle.m_ButtonNotSolved = Audio(puzzleGo);
		puzzle.m_BlockRotated = Audio(puzzleGo);
		puzzle.m_PinLocking = Audio(puzzleGo);
		puzzle.m_WhoshSFX = Audio(puzzleGo);

		puzzle.m_GameEndScreen = GameEndPanel(root, puzzle);
		return root;
	}

	private static GameObject GameEndPanel(GameObject parent, MagicLockPuzzle puzzle)
	{
		// The panel starts 1500 above the centre, and its entry tween starts from that same point.
		GameObject panel = Go("GameEnd", parent, 0, 1500);
		GameEndScreen end = panel.AddComponent<GameEndScreen>();
		end.m_EntryTween = Tween<TweenPosition>(panel, end, "IntroTweenFinished", 0.5f);
		end.m_EntryTween.from = new Vector3(0, 1500, 0);
		end.m_SlamFX_1 = Particles(panel, "SlamFX1");
		end.m_SlamFX_2 = Particles(panel, "SlamFX2");
		// Inactive hands back the object it was given, so GetComponent recovers the sprite that
		// Sprite created. Each star starts hidden.
		end.m_Star1 = Inactive(Sprite(panel, "EndStar1", -100, 200).gameObject).GetComponent<UISprite>();
		end.m_Star2 = Inactive(Sprite(panel, "EndStar2", 0, 220).gameObject).GetComponent<UISprite>();
		end.m_Star3 = Inactive(Sprite(panel, "EndStar3", 100, 200).gameObject).GetComponent<UISprite>();

		end.m_LevelStats = Inactive(Go("LevelStats", panel, 0, 80));
		end.m_CurrentLevel = Label(end.m_LevelStats, "CurrentLevel", "", 0, 30);
		end.m_ActualScore = Label(end.m_LevelStats, "ActualScore", "", 0, -30);
		end.m_SolvedInMovesBG = Inactive(Go("SolvedInMovesBG", panel, 0, -60));
		end.m_SolvedInMoves = Label(end.m_SolvedInMovesBG, "SolvedInMoves", "");
		// Each of the four objects gets a fade-in (alpha from 0) and a scale tween, both disabled
		// until played.
		foreach (GameObject go in new[] { end.m_LevelStats, end.m_CurrentLevel.gameObject, end.m_ActualScore.gameObject, end.m_SolvedInMovesBG })
		{
			Tween<TweenAlpha>(go).from = 0f;
			Tween<TweenScale>(go);
		}
		end.m_MaxRankLabel = Label(panel, "MaxRankLabel", "Max rank of the free game", 0, -120);
		end.m_MaxRankLabel.gameObject.SetActive(false);

		end.m_ContinueButton = Button(panel, "ContinueButton", end, "ContinueButton", 0, -250, "Continue").GetComponent<UIButton>();
		end.m_PurchaseButton = Button(panel, "PurchaseButton", end, "UpgradeToFullGame", -150, -250, "Full Game").GetComponent<UIButton>();
		// Play with ads calls the same ContinueButton method as the continue button; only the
		// purchase button differs.
		end.m_PlayWithAdsButton = Button(panel, "PlayWithAdsButton", end, "ContinueButton", 150, -250, "Play with ads").GetComponent<UIButton>();
		end.m_SlamSFX = Audio(panel);
		end.m_StarSFX = Audio(panel);
		return panel;
	}

	private static GameObject ChallengeScreen()
	{
		ChallengeScreen screen = NewScreen<ChallengeScreen>("Screen_Challenge");
		GameObject root = screen.gameObject;

		screen.m_RankNumber = Label(root, "RankNumber", "", 0, 400);
		screen.m_RankTitle = Label(root, "RankTitle", "", 0, 350);
		screen.m_RankProgressBar = Go("RankProgress", root, 0, 300).AddComponent<UIProgressBar>();
		// withChild adds a second system, RankProgressFX_Sub, nested under the first.
		screen.m_RankProgressFX = Particles(screen.m_RankProgressBar.gameObject, "RankProgressFX", true);
		screen.m_RankProgressSFX = Audio(root);
		screen.m_PlayButton = Button(root, "PlayButton", screen, "PlayChallenge", 0, 150, "Play");

		// The connect prompt and the no-internet warning share y -50 and both start hidden. The
		// no-connection label at -100 starts active.
		screen.m_ConnectionPrompt = Inactive(Button(root, "ConnectButton", screen, "ConnectToFBButtonClicked", 0, -50, "Connect to Facebook"));
		screen.m_NoInternetWarning = Inactive(Label(root, "NoInternet", "No internet connection", 0, -50).gameObject);
		screen.m_NoConnectionLabel = Label(root, "NoConnection", "Could not connect", 0, -100).gameObject;
		screen.m_LoadingPlane = Inactive(Label(root, "Loading", "Loading...", 0, -150).gameObject);

		screen.m_HighScoreList = Inactive(Go("HighScoreList", root, 0, -250));
		screen.m_HighScoreBG = Sprite(screen.m_HighScoreList, "HighScoreBG").gameObject;
		screen.m_ScrollView = Go("ScrollView", screen.m_HighScoreList).AddComponent<UIScrollView>();
		screen.m_FriendsGrid = Go("FriendsGrid", screen.m_ScrollView.gameObject).AddComponent<UIGrid>();
		screen.m_FriendsGrid.arrangement = UIGrid.Arrangement.Vertical;
		screen.m_FriendsGrid.cellHeight = 80f;
		screen.m_FriendsGrid.gameObject.AddComponent<UICenterOnChild>();

		GameObject row = Go("HighScore");
		// The row stays active while its Entry child starts inactive.
		GameObject entryGo = Inactive(Go("Entry", row));
		entryGo.AddComponent<UIDragScrollView>();
		HighScoreEntry entry = entryGo.AddComponent<HighScoreEntry>();
		entry.m_NameLabel = Label(entryGo, "Name", "", -150, 0);
		entry.m_RankLabel = Label(entryGo, "Rank", "", 100, 0);
		entry.m_TitleLabel = Label(entryGo, "Title", "", 200, 0);
		entry.m_Picture = Go("Picture", entryGo, -250, 0).AddComponent<UITexture>();
		screen.m_HighScoreEntryPrefab = row;

		GameObject welcome = Go("ChallengeWelcomeWindow");
		ChallengeWelcomeWindow window = welcome.AddComponent<ChallengeWelcomeWindow>();
		// Build.Window returns the Window child, so the text and OK button slide out with it.
		GameObject panel = Window(welcome, window);
		Label(panel, "Text", "Welcome to the challenge! Solve puzzles to earn XP and ranks.", 0, 100);
		window.m_OKButton = Button(panel, "OKButton", window, "OKButton", 0, -100, "OK");
		screen.m_WelcomeScreenPrefab = welcome;
		return root;
	}

	private static GameObject PurchaseScreen()
	{
		PurchaseFullGameScreen screen = NewScreen<PurchaseFullGameScreen>("Screen_PurchaseFullGame");
		GameObject root = screen.gameObject;

		GameObject logo = Go("Logo", root, 0, 400);
		screen.m_LogoPositionTween = Slide(logo, 0, 300);
		screen.m_LogoRotationTween = Tween<TweenRotation>(logo);
		// The logo carries two rotation tweens, one for the rotation and one for the impact.
		screen.m_ImpactTween = Tween<TweenRotation>(logo);
		screen.m_LogoSlam = logo.AddComponent<UIPlaySound>();
		screen.m_LogoSlamFX = Particles(logo, "SlamFX");
		screen.m_LogoSlamFX2 = Particles(logo, "SlamFX2");

		screen.m_BuyButton = Button(root, "BuyButton", screen, "OnPurchaseButton", 0, 0, "Buy the full game");
		// The price label and its placeholder share a position under the buy button.
		screen.m_PriceInCurrency = Label(screen.m_BuyButton, "Price", "", 0, -40).gameObject;
		screen.m_PricePlaceholder = Sprite(screen.m_BuyButton, "PricePlaceholder", 0, -40);
		Label(screen.m_PricePlaceholder.gameObject, "PriceUnknown", "- - -");
		// The restore button's click calls RestorePurchases; the button itself is not stored on
		// any field.
		Button(root, "RestoreButton", screen, "RestorePurchases", 0, -150, "Restore purchases");
		screen.m_LoadingPlane = Inactive(Label(root, "Loading", "Loading...", 0, -300).gameObject);
		return root;
	}

	private static GameObject NewRankScreen()
	{
		NewRankScreen screen = NewScreen<NewRankScreen>("Screen_NewRank");
		GameObject root = screen.gameObject;

		screen.m_RankDisplay = Go("RankDisplay", root, 0, 250);
		screen.m_TweenScaleIn = Tween<TweenScale>(screen.m_RankDisplay);
		screen.m_TweenFadeIn = Tween<TweenAlpha>(screen.m_RankDisplay);
		// Slide with dx 3 sets the tween to run from 3 to the right of the display back to its
		// rest position; ping-pong makes it repeat as a shake.
		screen.m_TweenShake = Slide(screen.m_RankDisplay, 3, 0);
		screen.m_TweenShake.style = UITweener.Style.PingPong;
		screen.m_RankLabel = Label(screen.m_RankDisplay, "Rank", "", 0, 50);
		Tween<TweenScale>(screen.m_RankLabel.gameObject);
		screen.m_TitleLabel = Label(screen.m_RankDisplay, "Title", "", 0, 0);
		Tween<TweenScale>(screen.m_TitleLabel.gameObject);
		screen.m_RankProgressBar = Go("RankProgress", screen.m_RankDisplay, 0, -50).AddComponent<UIProgressBar>();
		screen.m_RankProgressFX = Particles(screen.m_RankDisplay, "RankProgressFX", true);
		screen.m_RankExplo = Particles(screen.m_RankDisplay, "RankExplo");
		// Four effects, MaxRankFX0 to MaxRankFX3, placed on the screen root rather than on the
		// rank display.
		screen.m_MaxRankEffects = new ParticleSystem[4];
		for (int i = 0; i < 4; i++)
		{
			screen.m_MaxRankEffects[i] = Particles(root, "MaxRankFX" + i);
		}

		screen.m_NewRankCongrats = Label(root, "Congrats", "", 0, 50);
		// The congrats label slides in from 100 above its spot. This tween and the button slides
		// below are not stored on any field.
		Slide(screen.m_NewRankCongrats.gameObject, 0, 100);
		screen.m_LevelToNextTitleLabel = Label(root, "ToNextTitle", "", 0, -50);
		Tween<TweenAlpha>(screen.m_LevelToNextTitleLabel.gameObject).from = 0f;
		screen.m_ShareButton = Button(root, "ShareButton", screen, "ShareOnFacebook", 0, -200, "Share");
		Slide(screen.m_ShareButton, -800, 0);
		screen.m_ContinueButton = Button(root, "ContinueButton", screen, "OnBack", 0, -350, "Continue");
		Slide(screen.m_ContinueButton, 800, 0);
		screen.m_NewRankExploSFX = Audio(root);
		screen.m_RankChargeSFX = Audio(root);
		return root;
	}

	// ---- Pieces -------------------------------------------------------------------------------

	private static GameObject Block()
	{
		// At 180×130, the block fits inside a 200×150 grid cell.
		GameObject root = Go("Block");
		UISprite sprite = root.AddComponent<UISprite>();
		sprite.spriteName = "block";
		sprite.width = 180;
		sprite.height = 130;
		root.AddComponent<BoxCollider>();
		Block block = root.AddComponent<Block>();
		block.m_DragSetup = root.AddComponent<DragableBlock>();
		Controllable(root, false).m_PuzzleBlock = true;

		block.m_Rows = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			// Three rows spaced 40 apart: Row0 at +40, Row1 at 0 and Row2 at -40.
			block.m_Rows[i] = Go("Row" + i, root, 0, (1 - i) * 40f);
		}
		block.m_RotateScale = Tween<TweenScale>(root);
		block.m_RotateFW = Tween<TweenRotation>(root);
		// The forward turn goes to 180 degrees and the backward turn starts from 180; both set
		// only one end.
		block.m_RotateFW.to = new Vector3(0, 0, 180);
		block.m_RotateBW = Tween<TweenRotation>(root);
		block.m_RotateBW.from = new Vector3(0, 0, 180);
		block.m_ComeInTween = Tween<TweenPosition>(root);
		block.m_ComeInTween.from = new Vector3(0, 800, 0);
		// The bump starts 6 below rest and lasts 0.15 s; the no-rotate tween lasts 0.1 s. Both
		// have no finish handler.
		block.m_BumpTween = Tween<TweenPosition>(root, null, null, 0.15f);
		block.m_BumpTween.from = new Vector3(0, -6, 0);
		block.m_NoRotateTween = Tween<TweenPosition>(root, null, null, 0.1f);
		block.m_BumpSFX = Audio(root);
		block.m_BlockMove = Audio(root);
		block.m_BlockFallIn = Audio(root);
		return root;
	}

	private static GameObject Channel()
	{
		GameObject root = Sprite(null, "Channel").gameObject;
		Channel channel = root.AddComponent<Channel>();
		// Three stops 50 apart, left to right, indexed 0 to 2.
		channel.m_SliderPos = new Transform[] { Go("Stop0", root, -50, 0).transform, Go("Stop1", root, 0, 0).transform, Go("Stop2", root, 50, 0).transform };
		return root;
	}

	private static GameObject Slider(string name)
	{
		GameObject root = Sprite(null, name).gameObject;
		root.AddComponent<BoxCollider>();
		BlockSlider slider = root.AddComponent<BlockSlider>();
		slider.m_DragSetup = root.AddComponent<DragableBlock>();
		slider.m_SliderSFX = Audio(root);
		Controllable(root, false).m_PuzzleSlider = true;
		return root;
	}

	private static GameObject PinSlider(string name)
	{
		GameObject root = Sprite(null, name).gameObject;
		// Unlike the sliders above, a pin slider gets no collider, script, sound or
		// ControllableElement.
		root.AddComponent<DragableBlock>();
		return root;
	}

	// ---- Windows ------------------------------------------------------------------------------

	private static GameObject OptionsButton()
	{
		// Built with no target; the icon is the button's own sprite, and the label follows
		// Highlight as the second child.
		GameObject root = Button(null, "OptionButton", null, null, 0, 0);
		OptionsButton option = root.AddComponent<OptionsButton>();
		option.m_Icon = root.GetComponent<UISprite>();
		option.m_Label = Label(root, "Label", "");
		return root;
	}

	/// <summary>
	/// A window with a text and two buttons, OK on the left and Cancel on the right.
	/// </summary>
	private static T Dialog<T>(string text, string okLabel, string okMethod, string cancelLabel) where T : MonoBehaviour
	{
		// The root is named after the script type. Its children are DarkLayer (0) and Window (1),
		// and the panel's children are Text (0), OKButton (1) and CancelButton (2).
		GameObject root = Go(typeof(T).Name);
		T window = root.AddComponent<T>();
		GameObject panel = Window(root, window);
		Label(panel, "Text", text, 0, 100);
		Button(panel, "OKButton", window, okMethod, -100, -100, okLabel);
		Button(panel, "CancelButton", window, "CancelButton", 100, -100, cancelLabel);
		return window;
	}

	private static GameObject QuitWindow()
	{
		QuitWindow window = Dialog<QuitWindow>("Do you want to quit?", "Yes", "OKButton", "No");
		// GetChild(1).GetChild(2) reaches the Cancel button (labelled No) through the Dialog
		// layout, so No starts selected.
		window.transform.GetChild(1).GetChild(2).GetComponent<ControllableElement>().m_Selected = true;
		return window.gameObject;
	}

	private static GameObject AnalyticsWindow()
	{
		AnalyticsWindow window = Dialog<AnalyticsWindow>("Turn off anonymous usage statistics?", "Turn off", "OkButton", "Keep on");
		// Follows the same child path to the Cancel button, here labelled Keep on.
		window.m_CancelButton = window.transform.GetChild(1).GetChild(2).gameObject;
		return window.gameObject;
	}

	private static GameObject LanguageWindow()
	{
		GameObject root = Go("LanguageSelectionWindow");
		LanguageSelectionWindow window = root.AddComponent<LanguageSelectionWindow>();
		GameObject panel = Window(root, window);
		window.m_CurrentLanguageLabel = Label(panel, "CurrentLanguage", "", 0, 200);
		// The language buttons are built with no target, so they have no click handler.
		window.m_LanguageButtons = new GameObject[] { Button(panel, "English", null, null, 0, 100, "English"), Button(panel, "Spanish", null, null, 0, 0, "Spanish") };
		window.m_OKButton = Button(panel, "OKButton", window, "OKButton", 0, -150, "OK");
		return root;
	}

	private static GameObject RateWindow()
	{
		GameObject root = Go("RateWindow");
		RateWindow window = root.AddComponent<RateWindow>();
		GameObject panel = Window(root, window);
		Label(panel, "Text", "Do you like the game? Rate it!", 0, 150);
		Button(panel, "RateButton", window, "RateTheApp", 0, 50, "Rate");
		// Remind me later starts selected, rather than the first button.
		Button(panel, "LaterButton", window, "RemindMeLater", 0, -50, "Remind me later").GetComponent<ControllableElement>().m_Selected = true;
		Button(panel, "NeverButton", window, "LeaveMeAlone", 0, -150, "Leave me alone");
		return root;
	}

	private static GameObject RestorePurchaseWindow()
	{
		return Dialog<RestorePurchaseWindow>("Restore your purchases?", "Restore", "OkButton", "Cancel").gameObject;
	}

	private static GameObject DebugWindow()
	{
		GameObject root = Go("DebugWindow");
		DebugWindow window = root.AddComponent<DebugWindow>();
		GameObject panel = Window(root, window);
		// Controls run down the panel: toggles at 300 and 240, inputs at 180 and 120, buttons from
		// 60 to -180 in steps of 60, and OK at -260.
		window.m_FullGameToggle = Toggle(panel, "FullGameToggle", window, "ToggleFullGame", 300, false);
		window.m_LevelStringsToggle = Toggle(panel, "LevelStringsToggle", window, "ChangeLevelStringMode", 240, true);
		Input(panel, "LevelCodeInput", window, "DebugTestLevel", 180);
		Input(panel, "RankInput", window, "SetChallengeModeRank", 120);
		Button(panel, "UnlockAllButton", window, "UnlockAllChapters", 0, 60, "Unlock all");
		Button(panel, "ResetProfileButton", window, "ResetProfile", 0, 0, "Reset profile");
		Button(panel, "LoadAdButton", window, "Button_LoadInterstitial", 0, -60, "Load interstitial");
		Button(panel, "ShowAdButton", window, "Button_ShowInterstitial", 0, -120, "Show interstitial");
		Button(panel, "RateAppButton", window, "RateApp", 0, -180, "Rate app");
		Button(panel, "OKButton", window, "OKButton", 0, -260, "OK");
		return root;
	}

	private static UIToggle Toggle(GameObject parent, string name, MonoBehaviour target, string method, float y, bool value)
	{
		// The toggle's name is also its label. The button gets no click target; only the toggle's
		// onChange calls target.method.
		GameObject go = Button(parent, name, null, null, 0, y, name);
		UIToggle toggle = go.AddComponent<UIToggle>();
		toggle.value = value;
		toggle.onChange.Add(new EventDelegate(target, method));
		return toggle;
	}

	/// <summary>
	/// An input whose submit hands its value to target.method.
	/// </summary>
	private static UIInput Input(GameObject parent, string name, MonoBehaviour target, string method, float y)
	{
		UIInput input = Go(name, parent, 0, y).AddComponent<UIInput>();
		input.gameObject.AddComponent<BoxCollider>();
		EventDelegate submit = new EventDelegate(target, method);
		// The parameter names the input and its value field, so the submit call hands the method
		// the input's value.
		submit.parameters.Add(new EventDelegate.Parameter { obj = input, field = "value" });
		input.onSubmit.Add(submit);
		return input;
	}
}
