// The host's part: the Main scene's root objects, made with the game's own classes and wired as
// the scene holds them.
using UnityEngine;
using static Build;

public static class MainScene
{
	public static void Build()
	{
		Engine.BuildingAssets = true;
		GameObject player = Go("Player");
		player.AddComponent<Player>();

		GameObject uiRoot = Go("UI Root");
		uiRoot.AddComponent<UIRoot>();

		GameObject difficulty = Go("DifficultySettings");
		difficulty.AddComponent<DifficultySettings>().DifficultyTable = Resources.Load("DifficultyTable") as TextAsset;

		GameObject systems = Go("ScreenSystem");
		ScreenSystem screens = systems.AddComponent<ScreenSystem>();
		screens.m_UIRoot = uiRoot;
		screens.m_ControllerInput = systems.AddComponent<ControllerInput>();
		screens.m_BackgroundMusic = Audio(systems);

		GameObject ads = Go("AdSystem");
		ads.AddComponent<AdSystem>().m_ScreenSystem = screens;

		GameObject facebook = Go("Facebook");
		facebook.AddComponent<Facebook_Mgr>();
		Engine.BuildingAssets = false;

		foreach (GameObject root in new[] { player, uiRoot, difficulty, systems, ads, facebook })
		{
			Engine.AddToScene(root);
		}
	}
}
