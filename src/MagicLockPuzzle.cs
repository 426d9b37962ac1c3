/*
 * Runs one sliding-block lock puzzle. The board is a two-column grid of blocks with one empty
 * slot. Up to 24 pins sit beside it, 12 per side and 3 per block row, and each must be pushed into
 * a block that accepts it. A level is a compact level string, either stored or generated;
 * InitFromString decodes it into m_InitialGrid and ResetPlayfield spawns it as live blocks in
 * m_PlayGrid. Block and pin callbacks arrive through static methods that forward to the single
 * instance. Each move recomputes which blocks may slide, refreshes the sliders and re-runs
 * CheckAllPins, which sets m_PuzzleSolved; SolvePuzzle then scores stars against two move limits
 * and plays the exit animations.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MagicLockPuzzle : MonoBehaviour 
{
	public const System.Int32 MAX_ROWS = 5;
	/// <summary>
	/// Cap on scramble steps in MixPlayGrid; e.g. 3 steps per slot on a 10-slot grid asks for 30
	/// and is cut to 25.
	/// </summary>
	public const System.Int32 HARD_LIMIT = 25;

	/// <summary>
	/// Hooks the fail sound to the solve button, hides the pins and turns input off, then defers
	/// the real setup by half a second with the screen blocker on. OverlayTweenDone turns the
	/// blocker off again.
	/// </summary>
	void Start()
	{
		// Every static accessor below depends on this; before Start runs they return -1, false or
		// null.
		instance = this;

		UIEventListener.Get(this.m_SolveButton.gameObject).onPress += CheckFailSound;
		HideAllPins(true);

		NGUITools.SetActive(this.m_SolveButtonGlow.gameObject, false);
		DisableInteraction();

		Invoke("DelayedStart", 0.5f);
		BlockScreen(true);
	}

	/// <summary>
	/// The session counters are raised before initialisation so that PrepareAd, called from
	/// InitFromString, already counts this game. InitAllPins resets every pin before InitFromString
	/// marks the active ones with InitActive.
	/// </summary>
	void DelayedStart()
	{
		if(IsChallengeModeGame())
		{
			m_ChallengeModeGamesThisSession++;
		}
		else
		{
			m_NormalModeGamesThisSession++;
		}
		
		HideAllPins(false);
		InitAllPins();

		// A non-empty Player.m_LevelString takes precedence over the chapter and level lookup and
		// is consumed once, so the next game falls back to chapter and level.
		if(Player.m_LevelString.Length != 0)
		{
			InitFromString(Player.m_LevelString);
			Player.m_LevelString = string.Empty;
		}
		else
		{
			if(!Analytics.gua.analyticsDisabled)
			{
				Analytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Screenview);
				Analytics.gua.addCustomDimension(1, Player.GetChapterID());
				Analytics.gua.addCustomDimension(2, Player.GetIsFullGame() ? "Full" : "Free");
				Analytics.gua.addScreenName(Player.GetChapterID() + "_" + Player.GetLevelNr());
				Analytics.gua.sendHit();
			}
			
			InitPuzzle(Player.GetChapterID(), Player.GetLevelNr());
		}
		// Runs after initialisation because it reads the row count set there.
		DisableUnusedPins();
		StartPuzzle();
		
		CheckForTutorial();
	}

	/// <summary>
	/// Decodes a level string. Character 0 is the row count and characters 1-2 and 3-4 are the
	/// three- and two-star move limits. Character 5 is the pin count, given as a position in
	/// LETTERLOOKUP, followed by one LETTERLOOKUP character per active pin index. Then come 4
	/// characters per grid slot, with "****" for the gap. With 4 rows and 3 pins the slots start at
	/// offset 9, so the string needs 9 + 10*4 = 49 characters. Only the first call per instance has
	/// any effect; later calls return false.
	/// </summary>
	public bool InitFromString(string levelString)
	{

		if(m_IsInit)
		{
			return false;
		}

		m_IsInit = true;

		PuzzleLog("Initializing from string " + levelString);
		PrepareAd();
		// Replaces whatever InitPuzzle loaded; from here on only m_Rows is filled, and it comes
		// from the string.
		m_Difficulty = new DifficultySettings.SDifficulty();

		m_Difficulty.m_Rows = System.Int32.Parse(levelString.Substring(0,1));
		m_ThreeStarMax = System.Int32.Parse(levelString.Substring(1,2));
		m_TwoStarMax = System.Int32.Parse(levelString.Substring(3,2));

		string goalLabelText = string.Empty;
		if(this.m_ThreeStarMax == 1)
		{
			goalLabelText = Localization.Get("Moves_SingularNom");
		}
		else
		{
			goalLabelText = Localization.Get("Moves_PluralNom");
		}

		// Single-digit goals get one extra space before the number, so a goal of 7 and a goal of
		// 12 take the same width.
		this.m_TargetMovesLabel.text = Localization.Get("Goal") + ": " +(this.m_ThreeStarMax < 10 ? " " : string.Empty) + this.m_ThreeStarMax.ToString() + " " + goalLabelText;

		int pinCount = MagicLockPuzzle.LETTERLOOKUP.IndexOf(levelString[5]);

		m_ActivePinIndices.Clear();

		for(int i = 0; i < pinCount; i++)
		{
			// Each decoded value must be a valid m_PinObjects index; 0-11 are left pins and 12-23
			// right pins.
			int idx = MagicLockPuzzle.LETTERLOOKUP.IndexOf(levelString[6 + i]);
			m_ActivePinIndices.Add(idx);
			m_PinObjects[idx].InitActive();

		}

		// Two slots per row plus the top pair; e.g. 4 rows give 10 slots, indices 0-9, where slot
		// i is column i%2 of row i/2.
		int gridSize = (m_Difficulty.m_Rows + 1) * 2;

		m_InitialGrid = new Block.BlockDefinition[gridSize];
		m_PlayGrid = new Block[gridSize];

		for(int i = 0; i < gridSize; i++)
		{
			// Slot records start right after the pin letters, 4 characters each.
			int idx = 6 + pinCount + i * 4;

			string b = levelString.Substring(idx , 4);

			if(b.CompareTo("****") == 0)
			{
				m_InitialGrid[i] = null;
			}
			else
			{
				m_InitialGrid[i] = new Block.BlockDefinition();
				m_InitialGrid[i].ReadFromString(b);
			}
		}

		// Spawns the blocks; input stays off until StartPuzzle's delayed EnableInteraction.
		ResetPlayfield();
		DisableInteraction();
		return true;
	}

	static public System.Int32 GetEmptyIndex()
	{
		if(instance != null)
		{
			return instance.m_EmptyBlockIndex;
		}

		return -1;
	}

	/// <summary>
	/// Hides the pins beyond the level's row count. The count comes from the pending level string,
	/// the difficulty's stored string or m_Difficulty.m_Rows, in that order.
	/// </summary>
	void DisableUnusedPins()
	{
			int rowCount = 4;
			if(Player.m_LevelString.Length != 0)
			{
				rowCount = Int32.Parse(Player.m_LevelString.Substring(0,1));
			}
			else if(m_Difficulty.m_LevelString.Length > 0 && Player.GetUseLevelStrings() && !IsChallengeModeGame())
			{
				rowCount = Int32.Parse(m_Difficulty.m_LevelString.Substring(0,1));
			}
			else
			{
				rowCount = m_Difficulty.m_Rows ;
			}
			
			int pinMaxRow = rowCount * 3;
			
			int pinIdx = 12; //start of right side pins
			int halfPinCount = pinIdx;
			
			// Hides left pins from rowCount*3 up to 11 and their right mirrors 12 higher. E.g. 3
			// rows hide 9-11 and 21-23; 4 or more rows hide none.
			for(int i = pinMaxRow; i < halfPinCount; i++)
			{
				this.m_PinObjects[i].gameObject.transform.parent.parent.gameObject.SetActive(false);
				this.m_PinObjects[i + pinIdx].gameObject.transform.parent.parent.gameObject.SetActive(false);
			}
		
	}

	void InitAllPins()
	{
		int halfPinCount = 12;
		// Pin i on the left pairs with pin i+12 on the right, the same pairing every pin loop here
		// uses.
		for(int i = 0; i < halfPinCount; i++)
		{
			m_PinObjects[i].InitStart();
			m_PinObjects[i + halfPinCount].InitStart();
		}
	}

	void HideAllPins(System.Boolean hide)
	{
		int halfPinCount = 12;
		for(int i = 0; i < halfPinCount; i++)
		{
			// Toggles each pin's grandparent object, the same holder that DisableUnusedPins hides.
			this.m_PinObjects[i].gameObject.transform.parent.parent.gameObject.SetActive(!hide);
			this.m_PinObjects[i + halfPinCount].gameObject.transform.parent.parent.gameObject.SetActive(!hide);
		}
	}

	public void DebugInitPuzzle()
	{
		if(!m_IsInit)
		{
			PuzzleLog("DEBUG INIT PUZZLE");
			InitPuzzle("Beginner", 0);
			StartPuzzle();
		}
	}

	public System.Int32 GetCurrentMoves()
	{
		return m_MoveCount;
	}

	/// <summary>
	/// Only the blocker collider is toggled. Start, ResetPuzzle and SolvePuzzle turn it on;
	/// OverlayTweenDone turns it off.
	/// </summary>
	public void BlockScreen(System.Boolean blocked)
	{
		m_ScreenBlocker.enabled = blocked;
	}

	public void PrintCurrentLevelAsString()
	{
		string s =  GetCurrentLevelAsString();
		PuzzleLog(s);
		m_LevelStringLabel.value = s;
	}

	/// <summary>
	/// Inverse of InitFromString built from the live m_PlayGrid, so it captures the blocks as
	/// currently placed. The row count is written as one digit and the limits as two, matching the
	/// fields the parser reads.
	/// </summary>
	string GetCurrentLevelAsString()
	{
		string s = string.Empty;

		s += m_Difficulty.m_Rows;
		s += m_ThreeStarMax.ToString("00");
		s += m_TwoStarMax.ToString("00");

		s += LETTERLOOKUP[m_ActivePinIndices.Count];

		for(int i = 0; i < m_ActivePinIndices.Count; i++)
		{
			s += LETTERLOOKUP[m_ActivePinIndices[i]];
		}

		for(int i = 0; i < m_PlayGrid.Length; i++)
		{
			if(m_PlayGrid[i] == null)
			{
				s += "****";
			}
			else
			{
				s += m_PlayGrid[i].GetBlockAsString();
			}
		}

		return s;
	}

	/// <summary>
	/// Same encoding as GetCurrentLevelAsString, but read from a definition array; GeneratePuzzle
	/// uses it before any blocks exist.
	/// </summary>
	string GetLevelStringFromGrid(Block.BlockDefinition[] grid)
	{
		string s = string.Empty;
		
		s += m_Difficulty.m_Rows;
		s += m_ThreeStarMax.ToString("00");
		s += m_TwoStarMax.ToString("00");
		
		s += LETTERLOOKUP[m_ActivePinIndices.Count];
		
		for(int i = 0; i < m_ActivePinIndices.Count; i++)
		{
			s += LETTERLOOKUP[m_ActivePinIndices[i]];
		}
		
		for(int i = 0; i < grid.Length; i++)
		{
			if(grid[i] == null)
			{
				s += "****";
			}
			else
			{
				s += grid[i].GetBlockAsString();
			}
		}
		
		return s;
	}

	/// <summary>
	/// Gated by the static PuzzleDebug flag; the generation timing log in InitPuzzle uses Debug.Log
	/// directly and is always written.
	/// </summary>
	public static void PuzzleLog(System.String text)
	{
		if(PuzzleDebug)
		{
			Debug.Log(text);
		}
	}

	/// <summary>
	/// Picks the level source. Chapter levels use the difficulty's stored level string when level
	/// strings are enabled. Challenge mode takes the next stored challenge level, or a generated
	/// puzzle when that is empty. All other cases get a generated puzzle. Only InitFromString sets
	/// m_IsInit, so every path ends there.
	/// </summary>
	public System.Boolean InitPuzzle(System.String chapter, System.Int32 level)
	{
		if(m_IsInit)
		{
			return false;
		}

		m_ChapterID = chapter;
		m_Level = level;

		// Loaded first because GeneratePuzzle reads rows, block rows, pin count, steps and
		// rotation from it.
		m_Difficulty = DifficultySettings.GetDifficulty(chapter, level);

		if(m_Difficulty.m_LevelString.Length > 0 && Player.GetUseLevelStrings() && Player.GetChapterID().CompareTo("ChallengeMode") != 0)
		{
			PuzzleLog("Initializing from STRING");
			return InitFromString(m_Difficulty.m_LevelString);
		}
		else
		{
			GenerateBunchOfPuzzles();
			
			if(IsChallengeModeGame() )
			{
				string s = DifficultySettings.GetNextChallengeLevel();
				if(s.Length == 0)
				{
					float sec1 = Time.realtimeSinceStartup;
					s = GeneratePuzzle();
					PuzzleLog("Initializing from GENERATED Puzzle");
					float sec2 = Time.realtimeSinceStartup;
					Debug.Log ("####### Puzzle Generation took " + (sec2 - sec1).ToString("###.###") + " seconds. #######");
				}
				return InitFromString(s);
			}
			else
			{
				String s  = GeneratePuzzle();
				PuzzleLog("Initializing from GENERATED Puzzle");
				return InitFromString(s);
			}
			
		}
	}
	
	void GenerateBunchOfPuzzles()
	{
	}

	/// <summary>
	/// Builds a random unscrambled arrangement, places pins that fit it, scrambles it with
	/// MixPlayGrid and asks the solver for the minimum move count. It retries until at least one
	/// pin is placed. In challenge mode the solution must also take between 1 and the rank's
	/// maximum moves, and the pin count must stay within the rank's limit; outside challenge mode
	/// only the pin check can cause a retry. The rank limits are computed once, before the loop,
	/// from the player's challenge XP.
	/// </summary>
	String GeneratePuzzle()
	{
		Int32 attempts = 0;

		Block.BlockDefinition[] grid = null;
		string levelString = string.Empty;

		bool solvable = true;
		m_ActivePinIndices.Clear();

		int playerChallengeModeXP = Player.GetPlayerChallengeModeXP();
		int playerRank = ChallengeScreen.GetRankForXP(playerChallengeModeXP);
		int titleRanks = ChallengeScreen.GetTitleIdxLevelForRank(playerRank);
		int maxMoves = DifficultySettings.GetMaxStepCountForTitleRank(titleRanks);
		int maxPins = DifficultySettings.GetPinCountForTitleRank(titleRanks);


		while(m_ActivePinIndices.Count == 0 || !solvable)
		{
			attempts++;
			solvable = true;

			PuzzleLog("Attempting to generate puzzle. Attempt #" + attempts);

			//calc pincount
			int totalPinCount = m_Difficulty.m_Rows * (1 + m_Difficulty.m_BlockRows) * 2;
			PuzzleLog("Total Pin Count " + totalPinCount);
			// totalPinCount allows 1 + m_BlockRows positions per row and side; e.g. 4 rows give 24
			// positions with 2 block rows and 16 with 1.
			int targetPinCount = m_Difficulty.m_Pins;
			
			if(targetPinCount >= totalPinCount)
			{
				Debug.LogWarning("This should never happen! What happened to your math?!");
				targetPinCount = totalPinCount - 2; //reduce by two to make sure it can be solved
			}
			PuzzleLog("Targeting " + targetPinCount + " active pins in level");
			
			// Passed to GenerateRandom for every block of this attempt.
			bool hasPinRows = m_Difficulty.m_BlockRows < 2;
			//create a basic grid
			int gridSize = (m_Difficulty.m_Rows + 1) * 2;
			grid = new Block.BlockDefinition[gridSize];

			//first two are fixed
			grid[0] = null;
			// Slot 0 starts as the gap and slot 1 holds a block; this top pair never has pins.
			grid[1] = new Block.BlockDefinition();
			grid[1].GenerateRandom(hasPinRows);



			for(int i = 1; i < m_Difficulty.m_Rows +1; i++)
			{
				//generate random left and right blocks
				bool check = true;

				do
				{
					grid[i * 2] = new Block.BlockDefinition();
					grid[i * 2].GenerateRandom(hasPinRows);

					grid[i * 2 + 1] = new Block.BlockDefinition();
					grid[i * 2 + 1].GenerateRandom(hasPinRows);

				}while(!check);


			}

			m_ActivePinIndices.Clear();
			// Pins are chosen while the grid is still unscrambled, so CanPinBeSet tests them
			// against the arrangement the player has to restore. Each pin gets at most 20 random
			// tries. A pin that never fits is dropped, so fewer than targetPinCount pins may end
			// up active.
			for(int i = 0; i < targetPinCount; i++)
			{
				bool possible = true;
				int possibleIndex = 0;
				int attempt = 0;

				do
				{
					attempt++;
					int rand = UnityEngine.Random.Range(0, totalPinCount);
					possibleIndex = ConvertToPinIndex(rand, totalPinCount);

					possible = true;
					
					// A duplicate index counts as a failed try.
					if(m_ActivePinIndices.Contains(possibleIndex))
					{
						possible = false;
					}

					if(possible)
					{
						possible = CanPinBeSet(grid, possibleIndex);
					}
					
					
					if(possible)
					{
						m_ActivePinIndices.Add(possibleIndex);
					}

				}while(!possible && attempt < 20);

			}


			//change it up!
			MixPlayGrid(grid, m_Difficulty.m_Steps * gridSize, (m_Difficulty.m_Rotate > 0));

			// The scramble above asked for m_Steps times the slot count, cut to HARD_LIMIT inside
			// MixPlayGrid; rotations are allowed when m_Rotate is positive.
			m_ThreeStarMax = 0;
			m_TwoStarMax = 0;

			// Both star limits are written as 0 here; the string is rebuilt below with the
			// solver's result.
			levelString = GetLevelStringFromGrid(grid);
			int minMoveCount = -1;
			// The solver reads the level string and reports the minimum number of moves through
			// minMoveCount; a negative value is logged as no solution.
			m_PuzzleSolver.FindBestSolutionForPuzzle(levelString, out minMoveCount);

			if (minMoveCount < 0)
            {
				Debug.LogWarning("****** Puzzle has no valid solution! ******");
            }

			if(Player.GetChapterID().CompareTo("ChallengeMode") == 0 )
			{
				if(minMoveCount < 1)
				{
					solvable = false;
				}
				
				if(minMoveCount > maxMoves)
				{
					solvable = false;
				}

				if(m_ActivePinIndices.Count > maxPins)
				{
					solvable= false;
				}

			} 

			// The two-star limit is three moves above the optimum; e.g. an optimum of 6 sets 6 for
			// three stars and 9 for two.
			m_ThreeStarMax =  minMoveCount; 
			m_TwoStarMax = minMoveCount + 3;
			levelString = GetLevelStringFromGrid(grid);

		}
		return levelString;
	}

	/// <summary>
	/// Destroys any spawned blocks and instantiates a fresh Block prefab for each non-empty slot of
	/// m_InitialGrid, so a reset returns to the starting layout. Each block is placed on the
	/// matching m_BlockGrid anchor and scaled like m_Grid. Both grid arrays have the length set by
	/// InitFromString. The method ends by replaying the overlay tween and recomputing which blocks
	/// may move.
	/// </summary>
	public void ResetPlayfield()
	{
		if(!m_IsInit)
		{
			return;
		}

		for(int i = 0; i < m_InitialGrid.Length; i++)
		{
			if(m_PlayGrid[i] != null)
			{
				UnityEngine.Object.Destroy(m_PlayGrid[i].gameObject);
				m_PlayGrid[i] = null;
			}
		}

		for(int i = 0; i < m_InitialGrid.Length; i++)
		{
			if(m_InitialGrid[i] == null)
			{
				continue;
			}

			UnityEngine.GameObject go = UnityEngine.Object.Instantiate(Resources.Load("PuzzleElements/Block")) as UnityEngine.GameObject;
			this.m_PlayGrid[i] = go.GetComponent<Block>();
			m_PlayGrid[i].gameObject.transform.parent = this.gameObject.transform;
			m_PlayGrid[i].gameObject.transform.position = this.m_BlockGrid[i].transform.position;
			m_PlayGrid[i].gameObject.transform.localScale = this.m_Grid.gameObject.transform.localScale;
			m_PlayGrid[i].InitBlock(m_InitialGrid[i], i);
		}

		// m_Rows is indexed by row count minus one, so m_Difficulty.m_Rows must be at least 1
		// here.
		m_OverlayTween.to = this.m_Rows[m_Difficulty.m_Rows - 1].transform.localPosition;
		m_OverlayTween.ResetToBeginning();
		m_OverlayTween.enabled = true;

		m_OverlayTween.PlayForward();
		SetMovementLimits();
	}
	
	/// <summary>
	/// Scrambles a definition grid in place with random legal slides of the gap, and flips block
	/// rotations when rotateAllowed is true. Because every step is a legal move, the scrambled grid
	/// stays reachable from the arrangement the pins were chosen for.
	/// </summary>
	void MixPlayGrid(Block.BlockDefinition[] grid, Int32 steps, System.Boolean rotateAllowed)
	{
		if(steps > HARD_LIMIT)
		{
			steps = HARD_LIMIT;
		}

		Int32 gridSize = grid.Length;
		Int32 emptyIdx = -1;
		//find the empty space

		for(int i = 0; i < gridSize; i++)
		{
			if(grid[i] == null)
			{
				emptyIdx = i;
				break;
			}
		}
		
		Int32 movesMade = 0;
		Int32 rotationMade = 0;
		Int32 lastDirection = -1;

		for(int i = 0; i < steps; i++)
		{
			
			if(rotateAllowed && UnityEngine.Random.Range(0, 2) < 1) //50 50 chance of move or rotate
			{
				int blockToTurn = -1;
				
				// Retries random slots until it hits a block.
				do
				{
					blockToTurn = UnityEngine.Random.Range(0, gridSize);
				}while(grid[blockToTurn] == null);
				
				
				grid[blockToTurn].m_Rotated = !grid[blockToTurn].m_Rotated; //rotate, it's that easy ;)
				
				rotationMade++;
			}
			else
			{
				
				int direction = -1;
				bool valid = false;

				// The direction names which neighbour slides into the gap. 0 takes the slot two
				// lower and 2 the slot two higher. 1 takes the right partner of a left-column gap,
				// and 3 the left partner of a right-column gap. The checks reject moves off either
				// end, moves across columns and the reverse of the previous slide. E.g. with the
				// gap at 0 only directions 1 and 2 are legal; if the last move forbids one of
				// them, the other is taken.
				do 
				{
					valid = true;
					
					//randomise direction
					direction = UnityEngine.Random.Range(0, 4);
					
					//cannot return into last direction
					if(direction == lastDirection)
					{
						valid = false;
					}
					
					
					//check borders
					if(emptyIdx < 2 && direction == 0)
					{
						valid = false;
					}
					
					if(emptyIdx > grid.Length - 3 && direction == 2)
					{
						valid = false;
					}
					
					if(emptyIdx % 2 == 0 && direction == 3)
					{
						valid = false;
					}
					
					if(emptyIdx % 2 == 1 && direction == 1)
					{
						valid = false;
					}
					
				}while(!valid);
				
				//update lastDirection
				lastDirection = direction + 2;
				// Stores the opposite direction, (d+2) mod 4, so the next slide cannot undo this
				// one; e.g. 3 becomes 1. Rotations leave it unchanged.
				if(lastDirection > 3)
				{
					lastDirection -= 4;
				}
				
				
				int index = -1;
				
				if(direction == 0)
				{
					index = emptyIdx - 2;
				}
				
				if(direction == 1)
				{
					index = emptyIdx + 1;
				}
				
				if(direction == 2)
				{
					index = emptyIdx + 2;
				}
				
				if(direction == 3)
				{
					index = emptyIdx - 1;
				}
				
				
				//move block to emptyIdx
				Block.BlockDefinition b = grid[index];
				// The block moves into the gap and its old slot becomes the new gap, so the grid
				// keeps exactly one null.
				grid[emptyIdx] = b;
				grid[index] = null;
				
				//store new emptyIndex
				emptyIdx = index;
				movesMade++;
			}
			
		}
        
		PuzzleLog("Mixed the playing field a total of " + movesMade + " moves and " + rotationMade + " rotations.");

	}

	/// <summary>
	/// Checks a candidate pin against the block row it would enter, together with its mirror on the
	/// other side if that pin is already active. E.g. pin 14 is a right pin with corrected index 2,
	/// so it lands in row 1, slot 2. It is checked against blocks 2 and 3, and its mirror, pin 2,
	/// counts as a left pin if active.
	/// </summary>
	System.Boolean CanPinBeSet(Block.BlockDefinition[] grid, int pinIndex)
	{
		int correctedIdx = pinIndex;
		Boolean rightSide = false;
		
		if(pinIndex >= 12)
		{
			correctedIdx -= 12;
			rightSide = true;
		}
		
		//3 pins on one side
		int row = correctedIdx / 3 + 1;
		int pin = correctedIdx % 3; //0,1,2
		
		int otherSideIdx = pinIndex + 12;
		if(rightSide)
		{
			otherSideIdx = correctedIdx;
		}
		
		bool otherPinActive = this.m_ActivePinIndices.Contains(otherSideIdx);
		
		Block.ERowDefinition leftRow = grid[row * 2].m_Rows[pin];
		Block.ERowDefinition rightRow = grid[row * 2 + 1].m_Rows[pin];
		
		bool leftPin = false;
		bool rightPin = false;
		if(rightSide)
		{
			rightPin = true;
			leftPin = otherPinActive;
		}
		else
		{
			leftPin = true;
			rightPin = otherPinActive;
		}

		// The argument order is left pin, right pin, right row, left row.
		return CheckIfPinsMatchBlockRow(leftPin, rightPin, rightRow, leftRow);
	}

	bool CheckIfPinsMatchBlocks(Block.BlockDefinition[] grid, int rowIndex)
	{
		// Each iteration compares pins rowIndex*3+i and 12+rowIndex*3+i with blocks rowIndex*2 and
		// rowIndex*2+1. Each Pin reference becomes a bool through Unity's object-to-bool
		// conversion.
		for(int i = 0; i < 3; i++)
		{
			//leftGrid
			bool leftPin = this.m_PinObjects[rowIndex * 3 + i ];
			//right grid
			bool rightPin = this.m_PinObjects[12 + rowIndex * 3 + i] ;
			
			Block.ERowDefinition leftRow = grid[rowIndex * 2].m_Rows[i];
			Block.ERowDefinition rightRow = grid[rowIndex * 2 + 1].m_Rows[i];
			
			if(!CheckIfPinsMatchBlockRow(leftPin, rightPin, rightRow, leftRow ))
			{
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// A row with no pins always passes. A lone right pin fails on an Empty or Left row on its
	/// side, and on a LargeSlider unless the left row is Right, Both or SmallSlider; a lone left
	/// pin mirrors this. With both pins, neither row may be Empty, the left row may not be Right,
	/// the right row may not be Left, and a LargeSlider on one side needs Both on the other. E.g. a
	/// lone left pin on a LargeSlider passes when the right row is Left and fails when it is Empty.
	/// </summary>
	public static System.Boolean CheckIfPinsMatchBlockRow(System.Boolean leftPin, System.Boolean rightPin, Block.ERowDefinition rightRow, Block.ERowDefinition leftRow)
	{
		if(!leftPin && !rightPin)
		{
			return true;
		}
		if(!leftPin && rightPin)
		{
			//check right critera
			if(rightRow == Block.ERowDefinition.Empty)
			{
				return false;
			}
			
			if(rightRow == Block.ERowDefinition.Left)
			{
				return false;
			}
			
			if(rightRow == Block.ERowDefinition.LargeSlider && leftRow != Block.ERowDefinition.Right && leftRow != Block.ERowDefinition.Both && leftRow != Block.ERowDefinition.SmallSlider)
			{
				return false;
			}
			
		}
		else if(leftPin && !rightPin)
		{
			//check left criteria
			if(leftRow == Block.ERowDefinition.Empty)
			{
				return false;
			}
			
			if(leftRow == Block.ERowDefinition.Right)
			{
				return false;
			}
			
			if(leftRow == Block.ERowDefinition.LargeSlider && rightRow != Block.ERowDefinition.Left && rightRow != Block.ERowDefinition.Both && rightRow != Block.ERowDefinition.SmallSlider)
			{
				return false;
			}
		}
		else if(leftPin && rightPin)
		{
			if(leftRow == Block.ERowDefinition.Empty || rightRow == Block.ERowDefinition.Empty)
			{
				return false;
			}
			
			if(leftRow == Block.ERowDefinition.Right || rightRow == Block.ERowDefinition.Left)
			{
				return false;
			}
			
			if(leftRow == Block.ERowDefinition.LargeSlider && rightRow != Block.ERowDefinition.Both)
			{
				return false;
			}
			
			if(rightRow == Block.ERowDefinition.LargeSlider && leftRow != Block.ERowDefinition.Both)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Maps a random number below totalPinCount to a pin index; the upper half goes to the right
	/// side, +12. With one block row only slots 0 and 2 of each row are used, so the side-relative
	/// value n becomes n/2*3 + n%2*2. E.g. a total of 16 and idx 11 give a right pin with n=3, then
	/// 1*3+2 = 5, so the result is 17: slot 2 of the second pin row.
	/// </summary>
	int ConvertToPinIndex(int idx, int totalPinCount)
	{
		int corrected = idx;
		int resultIdx = 0;

		if(corrected >= totalPinCount / 2)
		{
			resultIdx += 12;
			corrected -= totalPinCount / 2;
		}

		if(m_Difficulty.m_BlockRows == 1)
		{
			corrected = corrected / 2 * 3 + corrected % 2 * 2;
		}
		
		resultIdx += corrected;

		return resultIdx;
	}

	/// <summary>
	/// Cancels any pending EnableInteraction from an earlier start, so a reset cannot turn input
	/// back on early. It then zeroes the move count, refreshes movement limits and sliders, which
	/// also checks the pins, and turns input on after 2 seconds.
	/// </summary>
	public void StartPuzzle()
	{
		
		CancelInvoke("EnableInteraction");
		this.m_MoveCount = 0;
		UpdateMoveCount();

		DisableInteraction();
		UpdateMovementLimits();
		UpdateSliderMovements();
		
		// The loop stops at the first block with a ControllableElement; that block is preselected
		// only when controller input is allowed.
		foreach(Block b in this.m_PlayGrid)
		{
			if(b != null && b.GetComponent<ControllableElement>() != null)
			{
				if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
				{
					b.GetComponent<ControllableElement>().m_Selected = true;
				}
				break;
			}
		}
		
		Invoke("EnableInteraction", 2f);
	}

	/// <summary>
	/// Shows the count as three digits and takes stars away as the limits are passed: star 2 beyond
	/// m_ThreeStarMax, star 1 beyond m_TwoStarMax, star 0 never. E.g. with limits 6 and 9, 7 moves
	/// leave two stars and 10 leave one. A count back at or below the three-star limit, such as a
	/// reset to 0, shows all three stars again.
	/// </summary>
	void UpdateMoveCount()
	{
		this.m_MovesLabel.text = this.m_MoveCount.ToString("000");
		
		if(m_MoveCount <= m_ThreeStarMax)
		{
			this.m_Stars[0].SetActive(true);
			this.m_Stars[1].SetActive(true);
			this.m_Stars[2].SetActive(true);
		}
		else 
		{
			if(this.m_Stars[2].activeSelf)
			{
				this.m_Stars[2].SetActive(false);
			}
			if(m_MoveCount > m_TwoStarMax)
			{
				if(this.m_Stars[1].activeSelf)
				{
					this.m_Stars[1].SetActive(false);
				}
			}
		}
	}

	static public void OnBlockRotated(int index)
	{
		if(instance != null)
		{
			instance.OnBlockRotated_Internal(index);
		}
	}

	public void OnBlockRotated_Internal(int index)
	{
		// A rotation counts as a move, and it may change which sliders can extend.
		this.m_MoveCount++;
		UpdateMoveCount();
		
		UpdateSliderMovementLimits();
		SoundSystem.PlaySoundEffect(m_BlockRotated);
		
	}

	static public void PlayPushedPinSFX()
	{
		if(instance != null)
		{
			SoundSystem.PlaySoundEffect(instance.m_PinLocking);
		}
	}

	static public void PlayPinCannotBePushedSFX()
	{

		if(instance != null)
		{
			SoundSystem.PlaySoundEffect(instance.m_ButtonNotSolved);
		}
	}

	/// <summary>
	/// Ends with CheckAllPins, so any slider change updates pin locks and the solved state at once.
	/// </summary>
	void UpdateSliderMovements()
	{
		foreach(Block b in m_PlayGrid)
		{
			if(b != null)
			{
				
				b.UpdateSliderMovement();
			}
		}

		CheckAllPins();
	}

	/// <summary>
	/// Resets the counter and pins, rebuilds the blocks from m_InitialGrid, clears the controller
	/// selection and restarts through StartPuzzle, which brings back the input delay.
	/// </summary>
	public void ResetPuzzle()
	{
		//check pins
		DisableInteraction();
		this.m_MoveCount = 0;
		UpdateMoveCount();
		
		foreach(int i in this.m_ActivePinIndices)
		{
			if(this.m_PinObjects[i].IsInside())
			{
				this.m_PinObjects[i].SetLocked(true);
				this.m_PinObjects[i].SetLocked(false);
			}
		}
		
		ResetPlayfield();
		BlockScreen(true);
		
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement.Unselect();
		}
		
		
		StartPuzzle();

	}

	public static void UpdateSliderMovementLimits()
	{
		if(instance != null)
		{
			instance.UpdateSliderMovements();
		}
	}

	public static void UpdateMovementLimits()
	{
		if(instance != null)
		{
			instance.SetMovementLimits();
		}
	}

	/// <summary>
	/// Clears all movement limits, finds the gap and lets at most three neighbours slide into it.
	/// The slots two below and two above the gap may move only if neither that block nor its row
	/// partner has a slider extended, and none of the block's pins is inside. The gap's horizontal
	/// partner only needs no pin inside. Each limit runs from the block's own anchor to the gap's
	/// anchor. The neighbour lookups rely on the play grid holding exactly one null.
	/// </summary>
	void SetMovementLimits()
	{

		m_EmptyBlockIndex = -1;
		for(int i = 0; i < m_PlayGrid.Length; i++)
		{
			if(m_PlayGrid[i] != null)
			{
				m_PlayGrid[i].SetMovementLimits(null, null);
			}
			else  //find empty space
			{
				m_EmptyBlockIndex = i;
			}
		}

		if(m_EmptyBlockIndex - 2 >= 0)//move blocks up and down
		{
			int idx = m_EmptyBlockIndex - 2;

			if(!GetNeighbourBlock_Internal(idx).IsAnySliderExtended() && !m_PlayGrid[idx].IsAnySliderExtended())
			{
				if(!HasBlockPinsInside(idx))
				{
					m_PlayGrid[idx].SetMovementLimits(m_BlockGrid[idx].transform, m_BlockGrid[m_EmptyBlockIndex].transform);
				}
			}

		}

		if(m_EmptyBlockIndex + 2 < m_PlayGrid.Length)
		{
			int idx = m_EmptyBlockIndex + 2;
			
			if(!GetNeighbourBlock_Internal(idx).IsAnySliderExtended() && !m_PlayGrid[idx].IsAnySliderExtended())
			{
				if(!HasBlockPinsInside(idx))
				{
					m_PlayGrid[idx].SetMovementLimits(m_BlockGrid[idx].transform, m_BlockGrid[m_EmptyBlockIndex].transform);
				}
			}
			
		}
		
		if(m_EmptyBlockIndex % 2 == 0)//swap horizontal
		{
			int idx = m_EmptyBlockIndex + 1;

			if(!HasBlockPinsInside(idx))
			{
				m_PlayGrid[idx].SetMovementLimits(m_BlockGrid[idx].transform, m_BlockGrid[m_EmptyBlockIndex].transform);
			}

		} 
		else //swap
		{
			int idx = m_EmptyBlockIndex -1;

			if(!HasBlockPinsInside(idx))
			{
				m_PlayGrid[idx].SetMovementLimits(m_BlockGrid[idx].transform, m_BlockGrid[m_EmptyBlockIndex].transform);
			}
		}
	}

	public static System.Boolean HasBlockPinsInside_ext(System.Int32 index)
	{
		if(instance != null)
		{
			return instance.HasBlockPinsInside(index);
		}

		return false;
	}

	/// <summary>
	/// Maps a block slot to its three pins; e.g. block 4 checks pins 3-5 and block 5 checks pins
	/// 15-17.
	/// </summary>
	bool HasBlockPinsInside(Int32 blockIndex)
	{
		if(blockIndex < 2)//block 0 and 1 cannot have pins
		{
			return false;
		}

		int corrected = blockIndex / 2;
		bool left = blockIndex % 2 == 0;
		Int32 pinIndex = (corrected - 1) * 3 + (left ? 0 : 12);

		if(m_PinObjects[pinIndex].IsInside())
		{
			return true;
		}
		if(m_PinObjects[pinIndex + 1].IsInside())
		{
			return true;
		}
		if(m_PinObjects[pinIndex + 2].IsInside())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Called after block index has slid into the gap. The array is brought in line, the block
	/// learns its new slot and its old slot becomes the gap. Limits are recomputed before sliders
	/// and pins because they depend on the new gap.
	/// </summary>
	void OnBlockMoved_Internal(int index)
	{
		m_PlayGrid[m_EmptyBlockIndex] = m_PlayGrid[index];
		m_PlayGrid[m_EmptyBlockIndex].SetIndex(m_EmptyBlockIndex);
		m_PlayGrid[index] = null;

		m_EmptyBlockIndex = index;
		this.m_MoveCount++;
		UpdateMoveCount();

		SetMovementLimits();
		UpdateSliderMovements();
		CheckAllPins();
		
		// When solved, the controller's selectable elements are refreshed.
		if(m_PuzzleSolved)
		{
			ScreenSystem.m_Instance.m_ControllerInput.UpdateElements();
		}

	}

	public static void OnPinMoved()
	{
		if(instance != null)
		{
			instance.OnPinMoved_Internal();
		}
	}

	/// <summary>
	/// A pin's state can stop a block from moving through HasBlockPinsInside, so limits are
	/// recomputed after every pin move.
	/// </summary>
	void OnPinMoved_Internal()
	{
		
		CheckAllPins();
		SetMovementLimits();
		
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements();

	}

	static public void OnBlockMoved(int index)
	{
		if(instance != null)
		{
			instance.OnBlockMoved_Internal(index);
		}
	}

	static public System.Boolean IsPuzzleSolved()
	{
		if(instance != null)
		{
			return instance.IsPuzzleSolved_Internal();
		}

		return false;
	}

	System.Boolean IsPuzzleSolved_Internal()
	{
		return m_PuzzleSolved;
	}

	static public System.Boolean IsBlockLeftOrRightToEmptySpace(System.Int32 index)
	{
		if(instance != null)
		{
			return instance.IsBlockLeftOrRightToEmptySpace_Internal(index);
		}

		return false;
	}

	static public System.Boolean IsBlockAboveOrBelowEmptySpace(System.Int32 index)
	{
		if(instance != null)
		{
			return instance.IsBlockAboveOrBelowEmptySpace_Internal(index);
		}

		return false;
	}

	static public System.Boolean IsBlockNextToEmptySpace(System.Int32 index, BlockDirection dir)
	{
		if(instance != null)
		{
			return instance.IsBlockNextToEmptySpace_Internal(index, dir);
		}
		
		return false;
	}

	/// <summary>
	/// The gap's horizontal partner: a gap in the left column (even index) pairs with index+1, one
	/// in the right column with index-1.
	/// </summary>
	System.Boolean IsBlockLeftOrRightToEmptySpace_Internal(System.Int32 index)
	{
		if(m_EmptyBlockIndex % 2 == 0)
		{
			if(index == m_EmptyBlockIndex + 1)
			{
				return true;
			}

		}
		else
		{
			if(index == m_EmptyBlockIndex - 1)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Each direction matches a fixed index offset from the gap: Left is one after it, Right one
	/// before, Above two after and Below two before.
	/// </summary>
	System.Boolean IsBlockNextToEmptySpace_Internal(System.Int32 index, BlockDirection dir)
	{
		switch(dir)
		{
			case BlockDirection.Left:
			{
				if(index == m_EmptyBlockIndex + 1)
				{
					return true;
				}
				break;
			}
			case BlockDirection.Right:
			{
				if(index == m_EmptyBlockIndex - 1)
				{
					return true;
				}
				break;
			}
			case BlockDirection.Above:
			{
				if(m_EmptyBlockIndex + 2 == index)
				{
					return true;
				}
				break;
			}
			case BlockDirection.Below:
			{
				if(m_EmptyBlockIndex - 2 == index)
				{
					return true;
				}
				break;
			}
		}

		return false;
	}

	System.Boolean IsBlockAboveOrBelowEmptySpace_Internal(System.Int32 index)
	{
		if(m_EmptyBlockIndex + 2 == index)
		{
			return true;
		}
		else if(m_EmptyBlockIndex - 2 == index)
		{
			return true;
		}

		return false;
	}

	Block GetNeighbourBlock_Internal(System.Int32 index)
	{
		// Returns the other slot of the same row; the result is null when that slot is the gap.
		if(index % 2 == 0)
		{
			return m_PlayGrid[index + 1];
		}
		else
		{
			return m_PlayGrid[index - 1];
		}
	}

	static public Block GetNeighbourBlock(System.Int32 index)
	{
		if(instance != null)
		{
			return instance.GetNeighbourBlock_Internal(index);
		}

		return null;
	}
	

	
	/// <summary>
	/// For each active pin, finds the block its row points to, (pin row + 1) * 2, plus 1 on the
	/// right, and asks CanIntake; a missing block counts as no match. Pins that don't match are
	/// locked. The puzzle counts as solved only when every active pin matches and is inside. The
	/// button is restyled only when that state changes: green with glow on solving, red when a
	/// solved state is lost. The return value reports only the matches, not insertion.
	/// </summary>
	bool CheckAllPins()
	{
		bool allMatch = true;
		bool allInside = true;

		foreach(int i in this.m_ActivePinIndices)
		{
			int correctedIndex = i;
			bool left = true;
			
			if(correctedIndex >= 12)
			{
				left = false;
				correctedIndex -= 12;
			}
			
			int idx = correctedIndex / 3;
			int subIdx = correctedIndex % 3;
			
			int arrayIdx = (idx + 1) * 2 + (left ? 0 : 1);
			
			bool matches = false;
			
			if(m_PlayGrid[arrayIdx] != null && m_PlayGrid[arrayIdx].CanIntake(subIdx, left))
			{
				matches = true;
			}

			if(!matches)
			{
				allMatch = false;
			}

			this.m_PinObjects[i].SetLocked(!matches);

			if(!this.m_PinObjects[i].IsInside())
			{
				allInside = false;
			}
		}


		if(allInside && allMatch)
		{
			if(!m_PuzzleSolved)
			{
				DeactivateTutorialArrow();

				m_SolveButton.isEnabled = true;
				m_SolveButton.normalSprite = "end_button_green";
				m_SolveButton.pressedSprite = "end_button_green_pressed";
				m_SolveButton.disabledSprite = "end_button_green";
				m_PuzzleSolved = true;
				
				NGUITools.SetActive(m_SolveButtonGlow.gameObject, true);
				m_SolveButtonGlow.GetComponent<TweenAlpha>().ResetToBeginning();
				m_SolveButtonGlow.GetComponent<TweenAlpha>().PlayForward();

			}
		}
		else
		{
			if(m_PuzzleSolved)
			{
				m_SolveButton.isEnabled = true;
				m_SolveButton.normalSprite = "end_button_red";
				m_SolveButton.pressedSprite = "end_button_red_pressed";
				m_SolveButton.disabledSprite = "end_button_red";
				m_PuzzleSolved = false;
				
				NGUITools.SetActive(m_SolveButtonGlow.gameObject, false);

			}
		}

		return allMatch;

	}

	/// <summary>
	/// Turns off every BoxCollider under this object together with controller input.
	/// </summary>
	void DisableInteraction()
	{
		BoxCollider[] elements = this.GetComponentsInChildren<BoxCollider>();
		
		foreach(BoxCollider b in elements)
		{
			b.enabled = false;
		}
		
		ScreenSystem.m_Instance.m_ControllerInput.EnableInput(false);
	}

	/// <summary>
	/// Controller elements are refreshed before input is re-enabled.
	/// </summary>
	void EnableInteraction()
	{
		BoxCollider[] elements = this.GetComponentsInChildren<BoxCollider>();
		
		foreach(BoxCollider b in elements)
		{
			b.enabled = true;
		}
		
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements();
		ScreenSystem.m_Instance.m_ControllerInput.EnableInput(true);
	}

	/// <summary>
	/// Plays the fail sound on the press of an unsolved puzzle's button; the release is ignored.
	/// </summary>
	public void CheckFailSound(GameObject go, bool pressed)
	{
		if(!this.m_PuzzleSolved)
		{
			if(pressed)
			{
				SoundSystem.PlaySoundEffect(this.m_ButtonNotSolved);
			}
		}
	}

	/// <summary>
	/// Hides each tutorial child named "Arrow".
	/// </summary>
	void DeactivateTutorialArrow()
	{
		if(m_TutorialContent != null)
		{
			for(int i = 0; i < m_TutorialContent.transform.childCount; i++)
			{
				if(m_TutorialContent.transform.GetChild(i) != null)
				{
					if(m_TutorialContent.transform.GetChild(i).name == "Arrow")
					{
						NGUITools.SetActive(m_TutorialContent.transform.GetChild(i).gameObject, false);
					}
				}
			}
		}
	}

	System.Boolean IsChallengeModeGame()
	{
		return Player.GetChapterID().CompareTo("ChallengeMode") == 0;
	}

	/// <summary>
	/// Does nothing unless the puzzle is solved. Stars start at 3 and drop by one for each limit
	/// exceeded; e.g. limits 6 and 9 give 2 stars for 8 moves and 1 star for 10. Chapter levels
	/// send analytics and store the stars only if they beat the saved count. Challenge games only
	/// compute m_XPForGame here; AssignChallengeModeXP adds it later.
	/// </summary>
	public void SolvePuzzle()
	{

		if(!m_PuzzleSolved)
		{
			return;
		}

		int stars = 3;
		if(m_MoveCount > this.m_ThreeStarMax)
		{
			stars--;
		}
		
		if(m_MoveCount > this.m_TwoStarMax)
		{
			stars--;
		}

		if(m_ChapterID.CompareTo("ChallengeMode") != 0 )
		{
			DeactivateTutorialArrow();

			if(!Analytics.gua.analyticsDisabled)
			{
				Analytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Event);
				Analytics.gua.addScreenName(m_ChapterID + "_" + m_Level);
				Analytics.gua.addEventCategory("Level_Completion");
				Analytics.gua.addEventAction("StarCount");
				Analytics.gua.addEventLabel(m_ChapterID + "_" + m_Level);
				Analytics.gua.addEventValue(stars);
				Analytics.gua.addCustomMetric(1,stars);
				Analytics.gua.addCustomMetric(2,m_MoveCount);
				Analytics.gua.sendHit();

				Analytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Event);
				Analytics.gua.addScreenName(m_ChapterID + "_" + m_Level);
				Analytics.gua.addEventCategory("Level_Completion");
				Analytics.gua.addEventAction("MoveCount");
				Analytics.gua.addEventLabel(m_ChapterID + "_" + m_Level);
				Analytics.gua.addEventValue(m_MoveCount);
				Analytics.gua.sendHit();
			}
			
			if(m_ChapterID.Length > 0)
			{
				int currStars = Player.GetLevelStars(this.m_ChapterID, this.m_Level);
				if(currStars < stars)
				{
					Player.SetLevelStars(m_ChapterID, m_Level, stars);
				}
			}
		}
		else
		{
			int playerChallengeModeXP = Player.GetPlayerChallengeModeXP();
			int playerRank = ChallengeScreen.GetRankForXP(playerChallengeModeXP);
			this.m_XPForGame = ChallengeScreen.GetXPPerGameForRank(playerRank);
		}

		this.m_StarsAtEnd = stars;

		TweenAlpha ta = m_SolveButtonGlow.GetComponent<TweenAlpha>();
		if(ta != null)
		{
			// The glow tween is set to play once.
			ta.style = UITweener.Style.Once;
		}


		this.m_SolveButton.isEnabled = false;
		this.m_ResetButton.enabled = false;
		SoundSystem.PlaySoundEffect(m_MoveOutSFX);
		BlockScreen(true);
		StartCoroutine(PlayEndAnims());
	}

	public Boolean IsAdShownAfterLevel()
	{
		return m_ShowAdAfterLevel;
	}

	/// <summary>
	/// Compares the rank before and after adding m_XPForGame. In the free game, reaching rank 10
	/// sets the level-cap flag. A rank-up reports the new rank and notifies the puzzle screen;
	/// otherwise a plain event hit without category is sent.
	/// </summary>
	public void AssignChallengeModeXP()
	{
		int playerChallengeModeXP = Player.GetPlayerChallengeModeXP();
		int playerRank = ChallengeScreen.GetRankForXP(playerChallengeModeXP);
		int playerRankWithNewXP = ChallengeScreen.GetRankForXP(playerChallengeModeXP + m_XPForGame);
		
		if(!Player.GetIsFullGame() && playerRankWithNewXP >= 10)
		{
			m_LevelCapReached = true;
		}

		Player.AddChallengeModeXP(m_XPForGame);

		if(playerRankWithNewXP > playerRank)
		{
			if(!Analytics.gua.analyticsDisabled)
			{
				Analytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Event);
				Analytics.gua.addScreenName(m_ChapterID + "_" + m_Level);
				Analytics.gua.addEventCategory("Challenge_Level_Completion");
				Analytics.gua.addEventAction("Player_Rank");
				Analytics.gua.addEventLabel(m_ChapterID + "_Rank");
				Analytics.gua.addEventValue(playerRankWithNewXP);
				Analytics.gua.sendHit();
				
			}
			m_PuzzleScreen.NewRank();
		}
		else
		{
			if(!Analytics.gua.analyticsDisabled)
			{
				Analytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Event);
				Analytics.gua.addScreenName(m_ChapterID + "_" + m_Level);
				Analytics.gua.sendHit();
			}
		}
	}
	
	/// <summary>
	/// Animates the second child of each inserted active pin, pivoting its width tween on the pin's
	/// own side, and hooks PinAnimFinished to it. Pins start 0.15 s apart, and MovePlayAreaOut runs
	/// one second after the last one.
	/// </summary>
	IEnumerator PlayEndAnims()
	{



		foreach(int i in this.m_ActivePinIndices)
		{
			if(this.m_PinObjects[i].IsInside())
			{
				GameObject pin = this.m_PinObjects[i].transform.GetChild(1).gameObject;
				if(this.m_PinObjects[i].GetComponent<Pin>().m_IsLeft)
				{
					pin.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Left;
				}
				else
				{
					pin.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Right;
				}

				pin.GetComponent<TweenWidth>().enabled = true;
				EventDelegate.Add(pin.GetComponent<TweenWidth>().onFinished, PinAnimFinished);

				pin.GetComponent<TweenWidth>().ResetToBeginning();
				pin.GetComponent<TweenWidth>().PlayForward();

				yield return new WaitForSeconds(0.15f);
			}
		}

		Invoke("MovePlayAreaOut", 1f);

	}

	/// <summary>
	/// Moves the contents of each grid slot from index 2 onward, and then the solve button, up to
	/// the grid's grandparent before the solved tween plays. Children are copied to a list first
	/// because reparenting removes them from the transform whose children are being counted.
	/// </summary>
	public void MovePlayAreaOut()
	{
		for(int i = 2; i < m_InitialGrid.Length; i++)
		{
			if(m_BlockGrid[i].transform.GetChild(0) != null)
			{
				List<Transform> children = new List<Transform>();
				for(int j = 0, childCount = m_BlockGrid[i].transform.GetChild(0).transform.childCount;j < childCount;j++)
				{	
					children.Add(m_BlockGrid[i].transform.GetChild(0).transform.GetChild(j));
				}
				
				foreach(Transform t in children)
				{
					t.gameObject.transform.parent = m_BlockGrid[i].transform.parent.transform.parent; //parent of grid is Group
				}
			}
		}

		if(m_BlockGrid[0] != null) //SolveButton is child of GridGroup
		{
			this.m_SolveButton.transform.parent = this.m_BlockGrid[0].transform.parent.transform.parent;
		}

		m_PuzzleSolvedTween.PlayForward();

		SoundSystem.PlaySoundEffect(m_WhoshSFX);
	}

	

	/// <summary>
	/// Hands this puzzle to the end screen and hides the solve button one second later.
	/// </summary>
	public void FallOutAnimFinished()
	{
		m_GameEndScreen.GetComponent<GameEndScreen>().Init(this);
		Invoke("HideSolveButton", 1f);
	}
	public void HideSolveButton()
	{
		NGUITools.SetActive(m_SolveButton.gameObject, false);
	}

	/// <summary>
	/// UITweener.current is the width tween that just finished. A new AudioSource is added to its
	/// object, with the pitch varied by up to 0.25 either way. The particle's parent's parent is
	/// the Pin, and the Pin's end piece becomes the render-order target, with type FRONT.
	/// </summary>
	public void PinAnimFinished()
	{
		AudioSource s = UITweener.current.gameObject.AddComponent<AudioSource>();
		s.clip = Resources.Load("Audio/LockExplode") as AudioClip;
		s.pitch = 1f + UnityEngine.Random.Range(-0.25f, 0.25f);
		SoundSystem.PlaySoundEffect(s);
		
		GameObject go = NGUITools.AddChild(UITweener.current.gameObject, Resources.Load("Particles/UnlockParticleFX") as GameObject);

		if(go != null)
		{
			UIWidget w = go.transform.parent.transform.parent.GetComponent<Pin>().m_EndPiece.GetComponent<UIWidget>();
			go.GetComponent<RenderQueueModifier>().m_target = w;
			go.GetComponent<RenderQueueModifier>().m_type = RenderQueueModifier.RenderType.FRONT;
			go.GetComponent<RenderQueueModifier>().Init();
		}
	}


	/// <summary>
	/// Bumps every block but plays the bump sound only once, from the last block found, then lifts
	/// the screen blocker.
	/// </summary>
	public void OverlayTweenDone()
	{
		AudioSource s = null;
		foreach(Block b in m_PlayGrid)
		{
			if(b != null)
			{
				b.PlayBump();
				s = b.GetBumpSound();
			}
		}

		SoundSystem.PlaySoundEffect(s);
		BlockScreen(false);
	}

	/// <summary>
	/// The full game returns before m_ShowAdAfterLevel is touched. Otherwise an ad is due when the
	/// mode's session counter, already raised in DelayedStart, is a multiple of 3, e.g. the 3rd and
	/// 6th challenge games. Normal levels also need m_AdProbability above 0; only its sign is
	/// checked. A due ad is preloaded here.
	/// </summary>
	void PrepareAd()
	{
		if(Player.GetIsFullGame())
		{
			return;
		}

		m_ShowAdAfterLevel = false;
		
		if(IsChallengeModeGame())
		{
			if(m_ChallengeModeGamesThisSession % 3 == 0) 
			{
				m_ShowAdAfterLevel = true;
			}

		}
		else
		{
			if(m_Difficulty.m_AdProbability > 0)
			{
				if(m_NormalModeGamesThisSession % 3 == 0)
				{
					m_ShowAdAfterLevel = true;
				}
			}
		}


		if(m_ShowAdAfterLevel)
		{
			PuzzleLog("Will show Ad after Level");
			AdSystem.m_instance.LoadInterstitial();
		}

	}

	public void NextButtonPressed()
	{
		// When an ad is due, the return to the previous screen waits for InterstitialClosed.
		if(m_ShowAdAfterLevel)
		{
			//show ad
			AdSystem.m_instance.ShowInterstitial(1f, InterstitialClosed);
		}
		else
		{
			m_PuzzleScreen.OnBack();
		}
	}

	public void InterstitialClosed()
	{
		m_PuzzleScreen.OnBack();
	}

	/// <summary>
	/// Beginner levels 0-6 load tutorial prefabs 1-7, and two listed device models get the
	/// controller variant. All other chapters and levels leave the tutorial area hidden.
	/// </summary>
	void CheckForTutorial()
	{
		NGUITools.SetActive(m_TutorialArea.gameObject, false);

		//tutorial only available in "beginner" campaing
		if(Player.GetChapterID() == "Beginner")
		{
			NGUITools.SetActive(m_TutorialArea.gameObject, true);
			int tutorialIdx = -1;

			switch(Player.GetLevelNr())
			{

				case 0:{tutorialIdx = 1; break;}
				case 1:{tutorialIdx = 2; break;}
				case 2:{tutorialIdx = 3; break;}
				case 3:{tutorialIdx = 4; break;}
				case 4:{tutorialIdx = 5; break;}
				case 5:{tutorialIdx = 6; break;}
				case 6:{tutorialIdx = 7; break;}
			}

			if(tutorialIdx == -1)
			{
				NGUITools.SetActive(m_TutorialArea.gameObject, false);
				return;
			}
			
			string path = string.Empty;

			string devicemodel = SystemInfo.deviceModel;
			if(devicemodel == "Amazon AFTB" || devicemodel == "Amazon AFTM")
			{
				path = "UIElements/Tutorials/TutorialForController_";
			}
			else 
			{
				path = "UIElements/Tutorials/Tutorial_";
			}


			UnityEngine.GameObject res = Resources.Load(path + tutorialIdx)  as UnityEngine.GameObject;
			if(res != null)
			{
				m_TutorialContent = NGUITools.AddChild(m_TutorialArea.gameObject, res);
			}
			else
			{
				Debug.LogError("Could not load tutorial " + path + tutorialIdx);
			}
		}
		
	}

	public System.Boolean GetIsLevelCapReached()
	{
		return m_LevelCapReached;
	}


	public UILabel m_MovesLabel;
	public GameObject[] m_Stars;
	/// <summary>
	/// Indices 0-11 are left pins and 12-23 right pins, three per block row.
	/// </summary>
	public Pin[] m_PinObjects;
	/// <summary>
	/// One anchor per grid slot, used for block positions and movement limits.
	/// </summary>
	public GameObject[] m_BlockGrid;
	public UIWidget m_Grid;
	public UISprite m_SolveButtonSorite;
	public UIButton m_SolveButton;
	public GameObject m_SolveButtonGlow;

	public UIButton m_BackButton;
	public UIButton m_ResetButton;
	public GameObject m_BlockParent;
	/// <summary>
	/// Indexed by row count minus one; the overlay tween moves to m_Rows[rows-1].
	/// </summary>
	public GameObject[] m_Rows;
	public GameObject m_Overlay;
	public TweenPosition m_OverlayTween;

	public UILabel m_TargetMovesLabel;

	public BoxCollider m_ScreenBlocker;

	public GameObject m_GameEndScreen;
	public TweenPosition m_PuzzleSolvedTween;
	public GameObject[] m_EndWindowStars;
	public UILabel m_EndMovesLabel;

	public AudioSource m_LevelClearedSFX;

	public PuzzleScreen m_PuzzleScreen;

	public GameObject m_TutorialArea;
	public GameObject m_TutorialContent;

	public PuzzleSolver m_PuzzleSolver;
	private Boolean m_LevelCapReached = false;

	/// <summary>
	/// Set by SolvePuzzle in challenge mode and added to the player by AssignChallengeModeXP.
	/// </summary>
	public Int32 m_XPForGame;

	private String m_ChapterID = String.Empty;

	private Int32 m_Level = -1;
	/// <summary>
	/// Index of the gap in m_PlayGrid, maintained by SetMovementLimits and OnBlockMoved_Internal.
	/// </summary>
	private Int32 m_EmptyBlockIndex = -1;
	public AudioSource m_MoveOutSFX;
	public AudioSource m_ButtonNotSolved;
	public AudioSource m_BlockRotated;
	public AudioSource m_PinLocking;
	public AudioSource m_WhoshSFX;




	/// <summary>
	/// Used by IsBlockNextToEmptySpace; each value means a fixed index offset from the gap.
	/// </summary>
	public enum BlockDirection
	{
		Left = 0,
		Right = 1,
		Above = 2,
		Below = 3,
	}

	/// <summary>
	/// Active pin indices, 0-23; their order is kept when the level string is written.
	/// </summary>
	private List<System.Int32> m_ActivePinIndices = new List<System.Int32>();

	private System.Boolean m_ShowAdAfterLevel = false;

	/// <summary>
	/// Static, so the counts carry across puzzle instances; PrepareAd uses them to space ads.
	/// </summary>
	static Int32 m_ChallengeModeGamesThisSession = 0;
	static Int32 m_NormalModeGamesThisSession = 0;

	public UIInput m_LevelStringLabel;
	/// <summary>
	/// A character's position in this string encodes a number, 0-51, for pin counts and pin
	/// indices.
	/// </summary>
	public static String LETTERLOOKUP = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXZY";

    //utility
    private bool m_IsInit = false;

    //Game Data
    private DifficultySettings.SDifficulty m_Difficulty = new DifficultySettings.SDifficulty();
	/// <summary>
	/// Starting block definitions with null for the gap; m_PlayGrid holds the live blocks for the
	/// same slots.
	/// </summary>
	private Block.BlockDefinition[] m_InitialGrid = null;
	private Block[] m_PlayGrid = null;
	
	/// <summary>
	/// Set in Start; every static forwarder checks it for null.
	/// </summary>
	private static MagicLockPuzzle instance = null;
	
	private Int32 m_MoveCount = 0;
	/// <summary>
	/// Move limits for three and two stars, read from the level string.
	/// </summary>
	private Int32 m_ThreeStarMax = 0;
	private Int32 m_TwoStarMax = 0;
	/// <summary>
	/// Set and cleared only by CheckAllPins; it gates SolvePuzzle and the fail sound.
	/// </summary>
	private Boolean m_PuzzleSolved = false;

	public Int32 m_StarsAtEnd = 0;

	public static Boolean PuzzleDebug = false;
}
