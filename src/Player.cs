using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;

/// <summary>
/// The player's profile, kept in PlayerPrefs so that it lasts across runs, and the current
/// selection of chapter and level. The Main scene holds it; Awake applies the saved language and
/// analytics choice.
/// </summary>
public class Player : MonoBehaviour
{
	public const int LEVELS_PER_CHAPTER = 20;

	private static Player s_Instance = null;

	// Level code to play instead of the chapter's level (debug window)
	public static string m_LevelString = string.Empty;
	public static bool m_ThankYouWindowOpen = false;

	private static string m_ChapterID = "Beginner";
	private static int m_LevelNr = -1;
	private static ScreenSystem.ScreenId m_QueuedScreen = ScreenSystem.ScreenId.None;

	void Awake()
	{
		s_Instance = this;

		string language = GetLanguage();
		Localization.language = char.ToUpper(language[0]) + language.Substring(1);
		Analytics.gua.analyticsDisabled = PlayerPrefs.GetInt("AnalyticsEnabled", 1) == 0;
	}

	public static Player GetInstance()
	{
		return s_Instance;
	}

	public static void SavePlayerProfile()
	{
		PlayerPrefs.Save();
	}

	#region Selection
	public static void SetChapterID(string chapterID)
	{
		m_ChapterID = chapterID;
	}

	public static string GetChapterID()
	{
		return m_ChapterID;
	}

	public static void SetLevelNr(int levelNr)
	{
		m_LevelNr = levelNr;
	}

	public static int GetLevelNr()
	{
		return m_LevelNr;
	}

	/// <summary>
	/// The screen that opens once the thank-you after a purchase is closed.
	/// </summary>
	public static void SetQueuedScreen(ScreenSystem.ScreenId screen)
	{
		m_QueuedScreen = screen;
	}

	public static void CloseThankYouWindow()
	{
		m_ThankYouWindowOpen = false;

		if (m_QueuedScreen != ScreenSystem.ScreenId.None && ScreenSystem.m_Instance != null)
		{
			ScreenSystem.m_Instance.SwitchToScreen(m_QueuedScreen);
		}
		m_QueuedScreen = ScreenSystem.ScreenId.None;
	}
	#endregion

	#region Stars and chapters
	public static int GetLevelStars(string chapterID, int level)
	{
		return PlayerPrefs.GetInt("Stars_" + chapterID + "_" + level, 0);
	}

	public static void SetLevelStars(string chapterID, int level, int stars)
	{
		PlayerPrefs.SetInt("Stars_" + chapterID + "_" + level, stars);
	}

	public static int GetChapterStarCount(string chapterID)
	{
		int stars = 0;
		for (int i = 0; i < LEVELS_PER_CHAPTER; i++)
		{
			stars += GetLevelStars(chapterID, i);
		}
		return stars;
	}

	/// <summary>
	/// Beginner is open in the free game; the other chapters need the full game or UnlockAllLevels.
	/// </summary>
	public static bool IsChapterUnlocked(string chapterID)
	{
		if (chapterID == "Beginner")
		{
			return true;
		}
		return GetIsFullGame() || PlayerPrefs.GetInt("AllLevelsUnlocked", 0) == 1;
	}

	public static void UnlockAllLevels()
	{
		PlayerPrefs.SetInt("AllLevelsUnlocked", 1);
	}

	public static bool GetIsFullGame()
	{
		return PlayerPrefs.GetInt("FullGame", 0) == 1;
	}

	public static void SetFullGame(bool fullGame)
	{
		PlayerPrefs.SetInt("FullGame", fullGame ? 1 : 0);
	}
	#endregion

	#region Challenge mode
	public static int GetPlayerChallengeModeXP()
	{
		return PlayerPrefs.GetInt("ChallengeXP", 0);
	}

	/// <summary>
	/// -1 when there is no game result to animate.
	/// </summary>
	public static int GetPlayerChallengeModePreviousXP()
	{
		return PlayerPrefs.GetInt("ChallengePrevXP", -1);
	}

	/// <summary>
	/// The XP before this game is kept as the previous XP, so the screens can animate from it.
	/// </summary>
	public static void AddChallengeModeXP(int xp)
	{
		int current = GetPlayerChallengeModeXP();
		PlayerPrefs.SetInt("ChallengePrevXP", current);
		PlayerPrefs.SetInt("ChallengeXP", current + xp);
	}

	public static void ResetPrevChallengeXP()
	{
		PlayerPrefs.SetInt("ChallengePrevXP", -1);
	}

	public void Debug_SetChallengeModeXP(int xp)
	{
		PlayerPrefs.SetInt("ChallengeXP", xp);
		ResetPrevChallengeXP();
	}

	public static bool HasSeenChallengeWindow()
	{
		return PlayerPrefs.GetInt("ChallengeWelcomeSeen", 0) == 1;
	}

	public static void SetChallengeWelcomeWindow(bool seen)
	{
		PlayerPrefs.SetInt("ChallengeWelcomeSeen", seen ? 1 : 0);
	}

	/// <summary>
	/// Keeps the Facebook score and the local XP in step: the higher one wins.
	/// </summary>
	public void CheckLocalScoreAgainstLeaderboard()
	{
		if (!FB.IsLoggedIn)
		{
			return;
		}
		FB.API("/me/scores", Facebook.HttpMethod.GET, OnLeaderboardScore);
	}

	private void OnLeaderboardScore(FBResult result)
	{
		if (result.Error != null)
		{
			return;
		}
		IList data = (Json.Deserialize(result.Text) as IDictionary)["data"] as IList;
		int fbScore = data.Count > 0 ? System.Convert.ToInt32((data[0] as IDictionary)["score"]) : 0;
		int localXP = GetPlayerChallengeModeXP();

		if (localXP > fbScore)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			form["score"] = localXP.ToString();
			FB.API("/me/scores", Facebook.HttpMethod.POST, OnScorePosted, form);
		}
		else if (fbScore > localXP)
		{
			PlayerPrefs.SetInt("ChallengeXP", fbScore);
		}
	}

	private void OnScorePosted(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogWarning("Could not post score: " + result.Error);
		}
	}
	#endregion

	#region Settings
	/// <summary>
	/// Lower case, e.g. "spanish".
	/// </summary>
	public static string GetLanguage()
	{
		return PlayerPrefs.GetString("Language", "english");
	}

	public static void SetLanguage(string language)
	{
		PlayerPrefs.SetString("Language", language.ToLower());
	}

	public static bool IsSoundEnabled()
	{
		return PlayerPrefs.GetInt("SoundEnabled", 1) == 1;
	}

	public static void EnableSound(bool enable)
	{
		PlayerPrefs.SetInt("SoundEnabled", enable ? 1 : 0);
	}

	public static bool IsMusicEnabled()
	{
		return PlayerPrefs.GetInt("MusicEnabled", 1) == 1;
	}

	/// <summary>
	/// Starts or stops the background music at once.
	/// </summary>
	public static void EnableMusic(bool enable)
	{
		PlayerPrefs.SetInt("MusicEnabled", enable ? 1 : 0);

		if (ScreenSystem.m_Instance != null && ScreenSystem.m_Instance.m_BackgroundMusic != null)
		{
			if (enable)
			{
				SoundSystem.PlayMusic(ScreenSystem.m_Instance.m_BackgroundMusic);
			}
			else
			{
				ScreenSystem.m_Instance.m_BackgroundMusic.Stop();
			}
		}
	}

	public static void EnableAnalytics(bool enable)
	{
		PlayerPrefs.SetInt("AnalyticsEnabled", enable ? 1 : 0);
		Analytics.gua.analyticsDisabled = !enable;
	}

	/// <summary>
	/// Whether the chapters' table level codes are played; on unless turned off.
	/// </summary>
	public static void UseLevelStrings(bool use)
	{
		PlayerPrefs.SetInt("UseLevelStrings", use ? 1 : 0);
	}

	public static bool GetUseLevelStrings()
	{
		return PlayerPrefs.GetInt("UseLevelStrings", 1) == 1;
	}
	#endregion
}
