/*
 * Loads a CSV difficulty table into seven static per-chapter lists, then serves level settings and
 * premade challenge levels from them. Start reads the DifficultyTable asset through LoadCSV.
 * LoadCSV turns every data row into an SDifficulty via AddLevel and appends it to the list that
 * GetChapter picks from column 0. GetDifficulty then indexes those lists by chapter name and
 * level, so it returns null for chapter lookups until Start has run. In challenge mode, the
 * player's XP becomes a rank, and the rank picks either a fixed chapter row or one of seven
 * hard-coded string sets; a per-title counter in PlayerPrefs steps through that set.
 */
using UnityEngine;
using System.Collections.Generic;

// Settings for each difficulty, read from a CSV table.
public class DifficultySettings : MonoBehaviour
{
    /// <summary>
    /// Minimum column count for the header and for each data row; AddLevel reads columns 0 to 9.
    /// </summary>
    private const int REQUIRED_COLUMNS = 10;
    /// <summary>
    /// CSV asset assigned in the inspector; Start passes its raw bytes to LoadCSV.
    /// </summary>
    public TextAsset DifficultyTable;
 
    //Difficulty Holder and Settings
    public class SDifficulty
    {
        public int  m_Rotate;                     // Rotatable remove blocks or not
        public int  m_Interlocks;                 // How many interlocks is in the level
        public string m_LevelString = string.Empty;     // String to identitfy level (for Debugging)
        public int  m_Rows          = 1;          // How many pegs rows deep;
        public int  m_BlockRows     = 1;          // How deep to put blocks
        public int  m_Pins          = 1;          // How many remove area (pins) are there.
        /// <summary>
        /// Loaded from column 6, and m_AdProbability below from column 8 as a float; these initial
        /// values are overwritten for every row that loads.
        /// </summary>
        public int  m_Steps         = 1;
        public float m_AdProbability = 0.3f;
    }
 
    //Each chapter has an array of difficulties
    static private List<SDifficulty> m_Chapter_Beginner     = new List<SDifficulty>();
    /// <summary>
    /// These lists are static, so rows loaded by Start are shared by every caller of the static
    /// getters; loading appends rows and never clears them.
    /// </summary>
    static private List<SDifficulty> m_Chapter_Easy         = new List<SDifficulty>();
    static private List<SDifficulty> m_Chapter_Easy_2       = new List<SDifficulty>();
    static private List<SDifficulty> m_Chapter_Medium       = new List<SDifficulty>();
    static private List<SDifficulty> m_Chapter_Medium_2     = new List<SDifficulty>();
    static private List<SDifficulty> m_Chapter_Hard         = new List<SDifficulty>();
    static private List<SDifficulty> m_Chapter_Expert       = new List<SDifficulty>();
	

 
    /// <summary>
    /// Returns the chapter row at a zero-based level index, or null for an unknown chapter or an
    /// index past the loaded rows. "ChallengeMode" ignores level. It maps the player's difficulty
    /// index to a fixed row by calling itself with a real chapter name, and only Beginner, Easy,
    /// Medium, Hard and Expert are used.
    /// </summary>
    public static SDifficulty GetDifficulty(string chapterName, int level)
    {
		if (chapterName.CompareTo("ChallengeMode") == 0)
		{
			int titlePoints = Player.GetPlayerChallengeModeXP();
			int titleRank = ChallengeScreen.GetRankForXP(titlePoints);
			int difficultyIDx = ChallengeScreen.GetDifficultyForRank(titleRank);
			SDifficulty difficultyForTitle = null;
			// Checked from the top down, so the first threshold met wins. For example, a
			// difficulty index of 6 gives Medium row 19, the twentieth row, and any index above 10
			// still gives Expert row 19.
			if (difficultyIDx >= 10)
			{
				difficultyForTitle = GetDifficulty("Expert", 19);
			}
			else if (difficultyIDx >= 9)
			{
				difficultyForTitle = GetDifficulty("Expert", 3);
			}
			else if (difficultyIDx >= 8)
			{
				difficultyForTitle = GetDifficulty("Hard", 19);
			}
			else if (difficultyIDx >= 7)
			{
				difficultyForTitle = GetDifficulty("Hard", 10);
			}
			else if (difficultyIDx >= 6)
			{
				difficultyForTitle = GetDifficulty("Medium", 19);
			}
			else if (difficultyIDx >= 5)
			{
				difficultyForTitle = GetDifficulty("Medium", 10);
			}
			else if (difficultyIDx >= 4)
			{
				difficultyForTitle = GetDifficulty("Easy", 19);
			}
			else if (difficultyIDx >= 3)
			{
				difficultyForTitle = GetDifficulty("Easy", 10);
			}
			else if (difficultyIDx >= 2)
			{
				difficultyForTitle = GetDifficulty("Beginner", 19);
			}
			else
			{
				// Start of the easy level should always be easy
				if (titleRank < 5)
				{
					// Below index 2 the title rank decides instead: ranks under 5 get Beginner row
					// 3, and higher ranks get Beginner row 9.
					difficultyForTitle = GetDifficulty("Beginner", 3);
				}
				else
				{
					difficultyForTitle = GetDifficulty("Beginner", 9);
				}
			}
			return difficultyForTitle;
		}
		
        List<SDifficulty> chapter = GetChapter(chapterName);
        // Count must exceed level, so a chapter with 19 loaded rows gives null for level 19.
        if ((chapter != null) && (chapter.Count > level))
        {
            return chapter[level];
        }
        return null;
    }
	
	// Get the max number of steps allowed per title rank
	public static int GetMaxStepCountForTitleRank(int titleRank)
	{
		// Rank 2 gives 4 steps, and each further rank adds one up to rank 7, which gives 9. Rank 8
		// gives 10, rank 9 gives 15, and 10 or more gives 20. Ranks below 2, including negative
		// ones, give 3.
		if (titleRank >= 10)
		{
			return 20;
		}
		else if (titleRank >= 9)
		{
			return 15;
		}
		else if (titleRank >= 8)
		{
			return 10;
		}
		else if (titleRank >= 7)
		{
			return 9;
		}
		else if (titleRank >= 6)
		{
			return 8;
		}
		else if (titleRank >= 5)
		{
			return 7;
		}
		else if (titleRank >= 4)
		{
			return 6;
		}
		else if (titleRank >= 3)
		{
			return 5;
		}
		else if (titleRank >= 2)
		{
			return 4;
		}
		return 3;
	}
	
	// Get the max number of pins allowed per title rank
	public static int GetPinCountForTitleRank(int titleRank)
	{
		// Ranks 2, 3 and 4 give 3, 4 and 5 pins, anything lower gives 2, and rank 5 or above gives
		// 24.
		if (titleRank >= 5)
		{
			return 24;
		}
		else if (titleRank >= 4)
		{
			return 5;
		}
		else if (titleRank >= 3)
		{
			return 4;
		}
		else if (titleRank >= 2)
		{
			return 3;
		}
		return 2;
	}
 
	// Use this for initialization
	void Start () 
	{
        //Load the difficulty table from the TextAsset data
        bool bSuccessfulLoad = LoadCSV(DifficultyTable.bytes, DifficultyTable);
        // LoadCSV returns false only when the asset has no bytes or the header is shorter than
        // REQUIRED_COLUMNS; bad data rows are reported separately by AddLevel.
        if (!bSuccessfulLoad)
        {
            Debug.LogError("Could not load difficulty table from file!");
        }
    }
    
    /// <summary>
    /// Names must match one of the seven chapter names exactly, including the space in "Easy 2" and
    /// "Medium 2"; any other name, such as "ChallengeMode", gives null.
    /// </summary>
    static private List<SDifficulty> GetChapter(string chapterName)
    {
        //Determine Chapter
        if (chapterName.CompareTo("Beginner") == 0)
        {
            return m_Chapter_Beginner;
        }
        else if (chapterName.CompareTo("Easy") == 0)
        {
            return m_Chapter_Easy;
        }
        else if (chapterName.CompareTo("Easy 2") == 0)
        {
            return m_Chapter_Easy_2;
        }
        else if (chapterName.CompareTo("Medium") == 0)
        {
            return m_Chapter_Medium;
        }
        else if (chapterName.CompareTo("Medium 2") == 0)
        {
            return m_Chapter_Medium_2;
        }
        else if (chapterName.CompareTo("Hard") == 0)
        {
            return m_Chapter_Hard;
        }
        else if (chapterName.CompareTo("Expert") == 0)
        {
            return m_Chapter_Expert;
        }
        return null;
    }
 
    static void AddLevel(BetterList<string> values)
    {
        // Rows with too few columns are skipped without any log message.
        if (values.size < REQUIRED_COLUMNS)
        {
            return;
        }
 
        try
        {
            //Add the difficulty to the appropriate list
            List<SDifficulty> addChapterTo = GetChapter(values[0]);
            SDifficulty newDifficulty = new SDifficulty();
            // Column 1 is not stored; it only appears in the error message. Any int.Parse or
            // float.Parse failure also lands in the catch, so a row is either added whole or not
            // at all.
            newDifficulty.m_Rotate = int.Parse(values[2]);
            newDifficulty.m_Rows = int.Parse(values[3]);
            newDifficulty.m_BlockRows = int.Parse(values[4]);
            newDifficulty.m_Pins = int.Parse(values[5]);
            newDifficulty.m_Steps = int.Parse(values[6]);
            newDifficulty.m_Interlocks = int.Parse(values[7]);
            newDifficulty.m_AdProbability = float.Parse(values[8]);
            newDifficulty.m_LevelString = values[9];
            // A dash in column 9 marks a row without a level string.
            if (newDifficulty.m_LevelString.CompareTo("-") == 0)
            {
                newDifficulty.m_LevelString = string.Empty;
            }
            addChapterTo.Add(newDifficulty);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Unable to add '" + values[0] + " " + values[1] + "' to the Difficulty table.\n" + e.Message);
        }
    }
 
    static private bool LoadCSV(byte[] bytes, TextAsset asset)
    {
        // Returns false for missing bytes or a short header; otherwise it returns true, even if no
        // data row was added.
        if (bytes == null)
        {
            return false;
        }
        
        ByteReader byteReader = new ByteReader(bytes);
        
        // The first line is the header
        BetterList<string> columns = byteReader.ReadCSV();
        if (columns.size < REQUIRED_COLUMNS)
        {
            return false;
        }
        columns[0] = "Chapter";
        
        // Read every line and add it as a level
        for (BetterList<string> values = byteReader.ReadCSV(); values != null; values = byteReader.ReadCSV())
        {	
            // ReadCSV returns null at the end of the data, which ends the loop. Rows go to
            // AddLevel in file order, so a chapter's level indexes follow the order of its rows in
            // the table.
            AddLevel(values);
        }
 
        return true;
    }
	
	// Always gets the next challenge level
	public static string GetNextChallengeLevel()
	{
		int titlePoints = Player.GetPlayerChallengeModeXP();
		int titleRank = ChallengeScreen.GetRankForXP(titlePoints);
		// The title index is clamped to 1 through 7, matching the seven premade sets chosen in
		// GetChallengeLevel.
		int titleIdx = ChallengeScreen.GetTitleIdxLevelForRank(titleRank);
		// Cap the title to the last one, this helps validate old rank titles from setting things like crazy...
		if (titleIdx > 7)
		{
			titleIdx = 7;
		}

		// Cap the title to the first one, so we don't go out of bounds
		if (titleIdx < 1)
		{
			titleIdx = 1;
		}
		// Each title has its own counter key. The counter is stored incremented before the level
		// is fetched, so every call moves one level on. For title 3, the first call reads 0,
		// stores 1 and returns the first string of set 3. With five strings per set, the sixth and
		// later calls for a title get an empty string while the counter keeps growing.
		int difLevelIdx = PlayerPrefs.GetInt("ChallengeLevelIdx_Difficulty_" + titleIdx, 0);
		PlayerPrefs.SetInt("ChallengeLevelIdx_Difficulty_" + titleIdx, difLevelIdx + 1);
		return GetChallengeLevel(titleIdx, difLevelIdx);
	}

	
	/// <summary>
	/// Each set holds five fixed level strings, indexed by levelIdx in GetChallengeLevel.
	/// </summary>
	static string[] premadeLevels_Difficulty_1 = { "20205cofUSEBUSEsUEEsULES****UEEE", "20104cpfRLES****USERUSEEUEEsURES", "20205ccdRSEBUEEE****UEEEUSESUsES", "20104cor****USESUSEERSEsRsERUEES", "20205ccaULESRsEsRSES****UsEsUREs" };
	static string[] premadeLevels_Difficulty_2 = { "20205domfREEsUSEsUREE****RREsUsEE", "20104ddcm****UsEsREESRBELUsEEUSEE", "20306dcaoRsEs****UREBUEELRSERREEE", "20104dpafRSEBUSEs****UsESULESUsEs", "20407cmd****RsESREEsUEEEULERULEL" };
	static string[] premadeLevels_Difficulty_3 = { "30205esoiuUSESUsEEUSEs****RRESREEEUsEBUsER", "30104erpdfREEEUSEE****RSESUsEsRBEsUSESUSES", "30104eimsd****UEEsUEEsRREBRsEEUREEUSEsUREs", "30508epogsUSERRSEsRRESUSEBUsERUSEE****RsEE", "30508ecfmaUsEs****USEBREEEUEEEUsEEUSERUEEE" };
	static string[] premadeLevels_Difficulty_4 = { "30508feducpUERBUSEL****URsSUEsLUsSSRLLEUEEs", "30508fpnshq****URRsUsSLRLSRUsSsUSssRsLsUsEL", "30104fcrsauULssRLEs****USSSUsRsUSsRUSSsUsES", "30306fufnthUEREUsSsRSSSUEBEUEssUESs****USss", "30205frbdniUSSBULEsUsEEURBE****USEsUsEsULSS" };
	static string[] premadeLevels_Difficulty_5 = { "30407fodsfeRSSEREssRsssUEEsRERE****RsEEUSRS", "30407fpaocqRSsSRsSs****RSEsULsLUBsRUsSSURRS", "30104fqtdreULBERSEE****REESUsBRRSssUSESUssR", "30508fanuroRSSRULRSRRSsRsSsUBEs****REEBRsss", "30407entaeRRBSRLRLUSRE****RSLSRSEERssSRSSE" };
	static string[] premadeLevels_Difficulty_6 = { "40508gfqbwvkUSsS****RREEUSLERSssULREURESUSRRURssRSRs", "40710gmqdawoRsEEUsSERBEsRsSERSsRRssB****USEERESsRERB", "40609govxhceUESBRRsSRssLUsSSUsSsUsBsUESsRsSs****RSSL", "40811gxhkcrmRLRLUssEUESsUBSRUERRUESERsBs****UEESUBsS", "40407gagmxskRsESURERRERRRsSS****RLSsUsSSURSEUSssUSSs" };
	static string[] premadeLevels_Difficulty_7 = { "40407gvpuifnRSSRULsLUsEsUESE****RSBBUsSLUBRsUSSSUsLs", "40306gnhrmtoRsSSRRss****RSRsUSsLUEBsUEBRUBsEUERSUEsE", "40407gexjmhcRRssRRsBRLSEUSssRESERRBSREsS****UBsSUESR", "40306ghkmjalUsLLURSRUsSSUBBLRRSS****UESEURBsRsssRESE", "40710gjluipvURESRBEsUsESRSsEUBEERSSsRssBUsRERssL****" };

	
	// Get a level from the set of premade challenge levels
	public static string GetChallengeLevel(int titleIDx, int levelIdx)
	{
		// Each if overrides the one before, so the highest threshold met wins: title 4 gives set
		// 4, anything under 2 gives set 1, and anything over 7 gives set 7.
		string[] customLevels = premadeLevels_Difficulty_1;
		if (titleIDx >= 2)
		{
			customLevels = premadeLevels_Difficulty_2;
		}
		if (titleIDx >= 3)
		{
			customLevels = premadeLevels_Difficulty_3;
		}
		if (titleIDx >= 4)
		{
			customLevels = premadeLevels_Difficulty_4;
		}
		if (titleIDx >= 5)
		{
			customLevels = premadeLevels_Difficulty_5;
		}
		if (titleIDx >= 6)
		{
			customLevels = premadeLevels_Difficulty_6;
		}
		if (titleIDx >= 7)
		{
			customLevels = premadeLevels_Difficulty_7;
		}
		// An index past the end of the set gives an empty string rather than an exception.
		if (levelIdx >= customLevels.Length)
		{
			return string.Empty;
		}
	
		return customLevels[levelIdx];
	}
};
