using UnityEngine;
using System;

/// <summary>
/// Finds the fewest moves by depth-first search over empty-slot moves. Each block rotation flip
/// counts as one extra move.
/// </summary>
public class PuzzleSolver : MonoBehaviour
{


	public UnityEngine.UI.Text m_Label;
	public UnityEngine.UI.Text m_Input;

	private int m_minMoveCount = -1;
	
	
	// Info of puzzle used during solving
	private int m_temp_RowCount;
	private int m_temp_PinCount;
	private int m_temp_BlockCount;
	private int m_temp_EmptySpaceId;
	private int m_temp_TotalRecursionCounter;
	
	private enum EDirection
	{
		eNone = -1,
		eUp = 0,
		eDown,
		eLeft,
		eRight,
	}
	
	public void InitWithPuzzleString(string puzzleString)
	{
		// 28 is the search ceiling, so only solutions under 28 moves are found. If it is still 28
		// afterwards, nothing was found.
		m_minMoveCount = 28;

		// Puzzle string: char 0 is the row digit, char 5 the pin-count letter, then one letter per
		// pin, then 4 chars per block.
		m_temp_RowCount = int.Parse(puzzleString.Substring(0,1));
		m_temp_PinCount = MagicLockPuzzle.LETTERLOOKUP.IndexOf(puzzleString[5]);
		// Two columns plus one extra top row, e.g. 3 rows give 8 blocks (indices 0..7). Even
		// indices are the left column, odd the right.
		m_temp_BlockCount = (m_temp_RowCount+1)*2;
		m_temp_TotalRecursionCounter = 0;
		m_temp_EmptySpaceId = 0;
		
		for (int i = 0; i < m_temp_BlockCount; i++)
		{
			string internalString = GetBlockFromString(i, ref puzzleString);
			
			if(internalString.CompareTo("****") == 0)
			{
				// If no "****" block exists, the empty slot stays at 0.
				m_temp_EmptySpaceId = i;
			}
		}
	}

	public void FindBestSolutionForPuzzle(string puzzleString, out int minMoveCount)
	{
		InitWithPuzzleString(puzzleString);

		m_temp_TotalRecursionCounter = 0;
		SolvePuzzleRecursively(puzzleString, EDirection.eNone, 0);

		if(m_minMoveCount == 28)
		{
            Debug.Log("****** PUZZLE NOT SOLVED **********");
			m_minMoveCount = -1;
		}
		
		minMoveCount = m_minMoveCount;
	}


	/// <summary>
	/// Prunes any branch that cannot beat the best count found so far.
	/// </summary>
	private void SolvePuzzleRecursively(string puzzleString, EDirection lastDir, int currStepCount)
	{
		m_temp_TotalRecursionCounter += 1;
		
		// Check if the result can be better than already found, otherwise break
		if(currStepCount >= m_minMoveCount)
		{
			return;
		}
		
		////////////////////////////
		// Check if this is a solution or can be flipped into one
		int flipMoveCount = CheckSolvableRotations(puzzleString, currStepCount);
		
		// Check if a better solution found with flips
		if(flipMoveCount != -1 && flipMoveCount < m_minMoveCount)
		{
			m_minMoveCount = flipMoveCount; 
		}
		
		
		// Break if already at a valid solution in this depth, or can be flipped into one in this depth level
		if(currStepCount == m_minMoveCount && m_minMoveCount != -1)
		{
			return;
		}


		
		
		///////////////////////////////
		// Not solved yet, continue trying to solve the puzzle
		EDirection inverseDir = EDirection.eNone;
		
		if (lastDir == EDirection.eDown) 
		{
			inverseDir = EDirection.eUp;
		}
		
		if(lastDir == EDirection.eRight)
		{
			inverseDir = EDirection.eLeft;
		}
		
		if(lastDir == EDirection.eLeft)
		{
			inverseDir = EDirection.eRight;
		}
		
		if(lastDir == EDirection.eUp)
		{
			inverseDir = EDirection.eDown;
		}
	
		
		for (int dir = 0; dir < 4; dir++)
		{
			// Dont go back to the previous position for speed gain
			if((int)inverseDir == dir)
			{
				continue;
			}
	
			// Remember the original info, so no need to copy strings and so on
			int prevEmptySpacePos = m_temp_EmptySpaceId;
			
			string newPuzzle = MoveEmptySpaceInDirection(puzzleString, (EDirection)dir);
			
			// An empty string means the move would leave the grid.
			if(newPuzzle.Length > 0)
			{
				int stepCount = currStepCount + 1;
				
				SolvePuzzleRecursively(newPuzzle, (EDirection)dir, stepCount);
			}
			
			m_temp_EmptySpaceId = prevEmptySpacePos;
		}
	}

	private int GetBlockStringIndex(int blockIndex)
	{
		// Example: with 4 pins, block 2 starts at 6 + 4 + 8 = 18.
		return 6 + m_temp_PinCount + blockIndex*4;
	}
	
	private string MoveEmptySpaceInDirection(string puzzleString, EDirection direction)
	{
		if(direction == EDirection.eLeft)
		{
			// An even index is the left column, so the empty slot cannot go further left.
			if(m_temp_EmptySpaceId % 2 == 0)
			{
				return string.Empty;
			}
			
			string retPuzzleString = puzzleString;
			
			// Removing the empty block shifts its neighbour into its place; inserting "****" one
			// slot earlier completes the swap.
			retPuzzleString = retPuzzleString.Remove(GetBlockStringIndex(m_temp_EmptySpaceId), 4);
			m_temp_EmptySpaceId = m_temp_EmptySpaceId - 1;
			retPuzzleString = retPuzzleString.Insert(GetBlockStringIndex(m_temp_EmptySpaceId), "****");
			
			return retPuzzleString;
		}
		
		
		if(direction == EDirection.eRight)
		{
			if(m_temp_EmptySpaceId % 2 != 0)
			{
				return string.Empty;
			}
			
			
			string retPuzzleString = puzzleString;
			
			
			retPuzzleString = retPuzzleString.Remove(GetBlockStringIndex(m_temp_EmptySpaceId), 4);
			m_temp_EmptySpaceId = m_temp_EmptySpaceId + 1;
			retPuzzleString = retPuzzleString.Insert(GetBlockStringIndex(m_temp_EmptySpaceId), "****");
			
			return retPuzzleString;
		}
		
		
		if(direction == EDirection.eUp)
		{
			// Indices 0 and 1 are the top row.
			if(m_temp_EmptySpaceId < 2)
			{
				return string.Empty;
			}

			string retPuzzleString = puzzleString;
			
			string aboveBlock = GetBlockFromString(m_temp_EmptySpaceId - 2, ref puzzleString);
			
			// The higher offset is removed first so the lower offset is still valid. Inserts go
			// lower first for the same reason.
			retPuzzleString = retPuzzleString.Remove(GetBlockStringIndex(m_temp_EmptySpaceId), 4);
			retPuzzleString = retPuzzleString.Remove(GetBlockStringIndex(m_temp_EmptySpaceId - 2), 4);
			m_temp_EmptySpaceId = m_temp_EmptySpaceId - 2;
			retPuzzleString = retPuzzleString.Insert(GetBlockStringIndex(m_temp_EmptySpaceId), "****");
			retPuzzleString = retPuzzleString.Insert(GetBlockStringIndex(m_temp_EmptySpaceId + 2), aboveBlock);

			return retPuzzleString;
		}
		
		
		if(direction == EDirection.eDown)
		{
			// Example: with 3 rows, the last row is 6..7, so Down is allowed only up to index 5.
			if(m_temp_EmptySpaceId > m_temp_RowCount*2-1)
			{
				return string.Empty;
			}
			
			string retPuzzleString = puzzleString;			
			
			string belowBlock = GetBlockFromString(m_temp_EmptySpaceId + 2, ref puzzleString);
			
			// Removes the higher block first so the empty slot's offset stays valid.
			retPuzzleString = retPuzzleString.Remove(GetBlockStringIndex(m_temp_EmptySpaceId + 2), 4);
			retPuzzleString = retPuzzleString.Remove(GetBlockStringIndex(m_temp_EmptySpaceId), 4);
			m_temp_EmptySpaceId = m_temp_EmptySpaceId + 2;
			retPuzzleString = retPuzzleString.Insert(GetBlockStringIndex(m_temp_EmptySpaceId - 2), belowBlock);
			retPuzzleString = retPuzzleString.Insert(GetBlockStringIndex(m_temp_EmptySpaceId), "****");
			
			return retPuzzleString;
		}
		
		
		return string.Empty;
	}

	private int CheckSolvableRotations(string puzzleString, int moveCount)
	{
		// No need to continue if not solvable anyway
		string firstBlockString = GetBlockFromString(0, ref puzzleString);
		// A solved state needs the empty slot at index 0, so other states are not flip-checked at
		// all.
		if(firstBlockString.CompareTo("****") != 0)
		{
			return -1;
		}
		
		
		// Check if solved
		if(IsPuzzleSolvable(puzzleString))
		{
			return moveCount;
		}
		
		// Only blocks from index 2 onward are tried for flips. Bit j-2 of i stands for block j.
		int numBlocksToFlip = (m_temp_BlockCount-2);
		
		// Example: 3 rows give 6 flippable blocks and 64 combinations.
		int maxCheckCount = 1 << (numBlocksToFlip);
		
		int minMoveCount = -1;
		
		// Starts at 1 because the unflipped state was checked just above.
		for (int i = 1; i <= maxCheckCount; i++)
		{
			string tempPuzzle = puzzleString;
			int strMoveCount = 0;
			
			// Flip Blocks if i-th bit is 1
			for (int j = 2; j < m_temp_BlockCount; j++)
			{
				if((i & (1 << (j-2))) != 0)
				{
					// Every flipped block adds one move.
					strMoveCount += 1;
					tempPuzzle = FlipBlockRotation(j, ref tempPuzzle);
				}
			}
			
			if(IsPuzzleSolvable(tempPuzzle))
			{
				if((moveCount + strMoveCount) < minMoveCount || minMoveCount == -1)
				{
					minMoveCount = moveCount + strMoveCount;
				}
			}
		}
		
		// Return -1 if not solvable, the number of minimum moves if solvable
		return minMoveCount;
	}

	public void SolvePuzzleUI()
	{
		string currentPuzzleString = m_Input.text;
		
		
		InitWithPuzzleString(currentPuzzleString);
		
		int moveCount = 0;
		
		FindBestSolutionForPuzzle(currentPuzzleString, out moveCount);
		
		// Any count outside 0..98, including -1, is shown as unsolvable.
		m_Label.text = (moveCount >= 0 && moveCount < 99) ? "Puzzle is solvable in " + moveCount + " moves." : "Puzzle is unsolvable";
	

    	MagicLockPuzzle.PuzzleLog ("Puzzle [" + currentPuzzleString + "] can be solved in " + moveCount + " moves");
	}


	private bool IsPuzzleSolvable(string puzzleString)
	{
		// Make sure first piece is empty
		string first = GetBlockFromString(0, ref puzzleString);
		if(first.CompareTo("****") != 0)
		{
			return false;
		}
		
		// Check if the two rows of blocks match with any of the pins
		for(int i=0;i<m_temp_RowCount;i++)
		{
			// Rows are stored in this order (1. 2. 5. 6.) (3. 4. 7. 8.) (9. 10. 13. 14.) (11. 12. 15. 16.) (17. 18. 21. 22.) (19. 20. 23. 24.)
			int leftBlockIndex = (i+1)*2;
			int rightBlockIndex = (i+1)*2+1;
			
			string leftBlockStr = GetBlockFromString(leftBlockIndex, ref puzzleString);
			string rightBlockStr = GetBlockFromString(rightBlockIndex, ref puzzleString);
			
			Block.BlockDefinition leftBlock = new Block.BlockDefinition();
			Block.BlockDefinition rightBlock = new Block.BlockDefinition();
			
			leftBlock.ReadFromString(leftBlockStr);
			rightBlock.ReadFromString(rightBlockStr);
			
			// Check if this row has any pins on it
			for(int pinRow = 0; pinRow < 3; pinRow++)
			{
				// Each block row has 3 pin rows. Pin indices 0..11 are on one side and 12..23 on
				// the other.
				int leftPinIndex = (i * 3) + pinRow;
				int rightPinIndex = leftPinIndex + 12;
				
				bool leftPin = IsPinSet(leftPinIndex, puzzleString);
				bool rightPin = IsPinSet(rightPinIndex, puzzleString);
				
				Block.ERowDefinition leftRow = leftBlock.GetRow(pinRow);
				Block.ERowDefinition rightRow = rightBlock.GetRow(pinRow);
				
				// A pin row with no pins places no constraint on the blocks.
				if(!leftPin && !rightPin)
				{
					// Nothing to do here, no pins in this row
					continue;
				}
				
				if(!MagicLockPuzzle.CheckIfPinsMatchBlockRow(leftPin, rightPin, rightRow, leftRow))
				{
					return false;
				}
			}
		}
		
		// Everything matches, return true here
		return true;
	}


	private bool IsPinSet(int index, string puzzleString)
	{	
		for(int i=0;i<m_temp_PinCount;i++)
		{
			// Each pin letter is turned into a pin index through LETTERLOOKUP.
			int pinIndex = MagicLockPuzzle.LETTERLOOKUP.IndexOf(puzzleString[6+i]);
			
			if(pinIndex == index)
			{
				return true;
			}
		}
		
		return false;
	}

	private string GetBlockFromString(int index, ref string puzzleString)
	{
		// 6 = size of puzzle info. 24 = size of puzzle blocks rows. index*4 = 4 chars per block
		int start = 6 + m_temp_PinCount + (index*4);
		return puzzleString.Substring(start, 4);
	}

	private string FlipBlockRotation(int index, ref string puzzleString)
	{
		// Copy input string
		string retPuzzleString = puzzleString;
		
		// 6 = size of puzzle info. 24 = size of puzzle blocks rows. index*4 = 4 chars per block
		int start = 6 + m_temp_PinCount + (index*4);
		
		// Only the block's first char is its rotation. Any value other than "U" flips to "U".
		string str = puzzleString.Substring(start, 1);
		retPuzzleString = retPuzzleString.Remove(start, 1);
	
		if(str.CompareTo("U") == 0)
		{
			retPuzzleString = retPuzzleString.Insert(start, "R");
		}
		else
		{
			retPuzzleString = retPuzzleString.Insert(start, "U");
		}
		
		return retPuzzleString;
	}
}
