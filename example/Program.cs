// A short console example that does the engine's part for the game's scripts: it starts the Main
// scene and plays it from commands on standard input (see README.md).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		PlayerPrefs.FilePath = "player.prefs";
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--prefs":
					PlayerPrefs.FilePath = args[++i];
					break;
				case "--online":
					InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.NetVerified;
					break;
				case "--facebook":
					FB.Account = ParseAccount(args[++i]);
					break;
				case "solver":
					Console.WriteLine(Solve(args[++i]));
					return 0;
				default:
					Console.Error.WriteLine("usage: [--prefs FILE] [--online] [--facebook NAME:ID:XP,FRIEND:ID:XP,...] | solver CODE");
					return 2;
			}
		}

		Runner.Start();
		Console.WriteLine(Runner.Describe());
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			string error = Runner.Execute(line);
			Console.WriteLine(error ?? Runner.Describe());
		}
		return 0;
	}

	/// <summary>
	/// The player first, then the friends, each NAME:ID:XP.
	/// </summary>
	public static FBAccount ParseAccount(string text)
	{
		List<FBAccount> accounts = new List<FBAccount>();
		foreach (string part in text.Split(','))
		{
			string[] f = part.Split(':');
			accounts.Add(new FBAccount { Name = f[0], Id = f[1], Score = f.Length > 2 ? int.Parse(f[2]) : 0 });
		}
		accounts[0].Friends.AddRange(accounts.GetRange(1, accounts.Count - 1));
		return accounts[0];
	}

	/// <summary>
	/// The debug solver scene: a PuzzleSolver with its input and label, run as its button does.
	/// </summary>
	public static string Solve(string code)
	{
		GameObject scene = new GameObject("Solver");
		PuzzleSolver solver = scene.AddComponent<PuzzleSolver>();
		solver.m_Input = scene.AddComponent<UnityEngine.UI.Text>();
		solver.m_Label = new GameObject("Label").AddComponent<UnityEngine.UI.Text>();
		solver.m_Input.text = code;
		solver.SolvePuzzleUI();
		return solver.m_Label.text;
	}
}
