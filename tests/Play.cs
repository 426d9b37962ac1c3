using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the example does: a new profile, the Main scene, and the example's commands.
/// </summary>
public static class Play
{
	public static string NewProfile()
	{
		string path = Path.GetTempFileName();
		PlayerPrefs.FilePath = path;
		Store.ClearForTest();
		FB.Account = null;
		InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.Offline;
		Player.m_LevelString = string.Empty;
		Player.m_ThankYouWindowOpen = false;
		Player.SetChapterID("Beginner");
		Player.SetLevelNr(-1);
		Runner.Start();
		return path;
	}

	public static void Do(params string[] commands)
	{
		foreach (string command in commands)
		{
			Assert.Null(Runner.Execute(command));
		}
	}

	public static string Screen
	{
		get { return ScreenSystem.m_Instance.GetCurrentScreen().GetComponent<GameScreen>().GetType().Name; }
	}

	public static string Highlight
	{
		get { return ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement.name; }
	}

	public static T Find<T>() where T : class
	{
		Object[] found = Object.FindObjectsOfType(typeof(T));
		return found.Length > 0 ? found[0] as T : null;
	}

	public static bool Shows(string text)
	{
		return Runner.Describe().Contains(text);
	}

	/// <summary>
	/// Opens the debug window from the main menu and plays the typed level code.
	/// </summary>
	public static MagicLockPuzzle PlayCode(string code)
	{
		Find<MainMenu>().DebugButton();
		Runner.RunUntilIdle();
		Do("type LevelCodeInput " + code);
		return Find<MagicLockPuzzle>();
	}

	/// <summary>
	/// The solver screen's answer for the code is the code's three-star goal, which it returns.
	/// </summary>
	public static int AssertSolvesInItsGoal(string code)
	{
		int moves = int.Parse(code.Substring(1, 2));
		Assert.Equal("Puzzle is solvable in " + moves + " moves.", Program.Solve(code));
		return moves;
	}

	public static void SetSessionGames(string field, int games)
	{
		typeof(MagicLockPuzzle).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, games);
	}

	public static object Get(object target, string field)
	{
		return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	// Beginner level 1 ("10205bmUSESUBEsUsEs****"): two moves, the right pin, then the solve button.
	public static readonly string[] SolveBeginner1 = { "right", "down", "left", "up", "right", "down", "right", "select", "left", "left", "up", "select" };

	// The first premade challenge level: two moves, two slides, two pins, then the solve button (straight above the left pin).
	public static readonly string[] SolveChallenge1 = { "down", "down", "right", "up", "up", "left", "down", "down", "select", "right", "back", "up", "right", "select", "left", "back", "right", "select", "left", "left", "down", "left", "select", "up", "select" };
}
