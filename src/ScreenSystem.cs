/*
 * Owns the single active UI screen and moves between screens. SwitchToScreen either closes the
 * current screen or hides it as the one stored previous screen. It then starts OpenNewScreen,
 * which waits until no screen is current, unloads the old screen's assets and instantiates the new
 * prefab under m_UIRoot. Prefab names get a "_Landscape" suffix when the display is wider than
 * tall. ReturnOrSwitchToScreen brings back the hidden previous screen if there is one. m_Instance
 * is set in Start, so other windows can reach the controller input only after that.
 */
using UnityEngine;
using System.Collections;

public class ScreenSystem : MonoBehaviour 
{
	public enum ScreenId
	{
		Main = 0,
		ChapterScreen,
		LevelScreen,
		PuzzleScreen,
		ChallengeScreen,
		PurchaseScreen,
		NewRankScreen,
		
		None
	};
	
	public GameObject m_UIRoot;


	private GameObject m_MainScreen;
	private GameObject m_ChapterScreen;
	private GameObject m_LevelScreen;
	private GameObject m_PuzzleScreen;
	private GameObject m_ChallengeScreen;
	private GameObject m_PurchaseScreen;
	private GameObject m_NewRankScreen;
	
	// Landscape Versions
	private GameObject m_MainScreen_Landscape;
	private GameObject m_ChapterScreen_Landscape;
	private GameObject m_LevelScreen_Landscape;
	private GameObject m_PuzzleScreen_Landscape;
	private GameObject m_ChallengeScreen_Landscape;
	private GameObject m_PurchaseScreen_Landscape;
	private GameObject m_NewRankScreen_Landscape;



	private GameObject m_CurrentScreen;
	private GameObject m_PreviousScreen;
	
	private ScreenSystem.ScreenId m_ScreenToUnload = ScreenSystem.ScreenId.None;
	
	public ControllerInput m_ControllerInput;
	
	/// <summary>
	/// Assigned in Start, and other windows use it to reach m_ControllerInput, so it is null before
	/// this object starts.
	/// </summary>
	public static ScreenSystem m_Instance = null;
	
	public AudioSource m_BackgroundMusic;


	void Start()
	{
		m_Instance = this;
	
		m_CurrentScreen = null;
		
		SwitchToScreen(ScreenId.Main);
		
		SoundSystem.PlayMusic(m_BackgroundMusic);
	}

	public GameObject GetCurrentScreen()
	{
		return m_CurrentScreen;
	}

	public GameObject GetPreviousScreen()
	{
		return m_PreviousScreen;
	}

	/// <summary>
	/// When a screen was stored by SwitchToScreen's prevScreen argument, this closes the current
	/// screen, shows the stored one again and calls Resume on it; the screen argument is then
	/// ignored.
	/// </summary>
	public void ReturnOrSwitchToScreen(ScreenId screen)
	{
		if(m_PreviousScreen != null)
		{
			CloseCurrentScreen();
			m_PreviousScreen.SetActive(true);		
			m_CurrentScreen = m_PreviousScreen;
			m_PreviousScreen = null;		
			
			m_CurrentScreen.GetComponent<GameScreen>().Resume();
		}
		else
		{	
			SwitchToScreen(screen);
		}
	}

	public bool IsTVScreen()
	{
		// For example, 1920x1080 gives 1.78 and counts as landscape, while a square 1.0 or any
		// portrait ratio does not.
		float aspectRatio = (float)Screen.width / Screen.height;

		if(aspectRatio > 1.0f)
		{
			return true;
		}

		return false;
	}
	
	public void SwitchToScreen(ScreenId screen, GameObject prevScreen = null)
	{
		// Switching to the screen already shown only logs a warning and still reloads the screen.
		if(m_CurrentScreen != null && screen == m_CurrentScreen.GetComponent<GameScreen>().m_ScreenId)
		{
			Debug.LogWarning("Trying to switch from screen '" + m_CurrentScreen.GetComponent<GameScreen>().m_ScreenId + "' to screen '" + screen + "'! Probably by mistake.");
		}
		
		// Only one hidden previous screen is kept, so an older stored one is destroyed immediately
		// before a new switch.
		if(m_PreviousScreen != null)
		{
			NGUITools.DestroyImmediate(m_PreviousScreen);
		}

		// With prevScreen given, it is hidden and kept for a later return, and clearing
		// m_CurrentScreen lets OpenNewScreen proceed at once; otherwise the current screen is
		// asked to close.
		if(prevScreen != null)
		{
			m_PreviousScreen = prevScreen;
			m_PreviousScreen.SetActive(false);
			m_CurrentScreen = null;
		}
		else
		{
			CloseCurrentScreen();
		}
		
		// The coroutine is started by its string name, which ties it to the method name
		// OpenNewScreen.
		StartCoroutine("OpenNewScreen", screen);
	}


	
	public void CloseCurrentScreen()
	{
		if(m_CurrentScreen != null)
		{
			// Remembers the closing screen's id so that the next UnloadScreen knows which asset to
			// release.
			m_CurrentScreen.GetComponent<GameScreen>().m_IsClosing = true;
			m_CurrentScreen.GetComponent<GameScreen>().Close();
			m_ScreenToUnload = m_CurrentScreen.GetComponent<GameScreen>().m_ScreenId;
		}
	}
	
	
	
	/// <summary>
	/// The portrait or landscape field is chosen from the aspect ratio at unload time; unused
	/// assets are released even when no screen id is pending.
	/// </summary>
	public void UnloadScreen()
	{
		if(m_ScreenToUnload != ScreenId.None)
		{
			if(m_ScreenToUnload == ScreenId.Main) 
			{ 
				if(IsTVScreen())
				{
					Resources.UnloadAsset(m_MainScreen_Landscape); 
				}
				else
				{
					Resources.UnloadAsset(m_MainScreen);
				}
			}

			if(m_ScreenToUnload == ScreenId.ChapterScreen) 
			{ 
				if(IsTVScreen())
				{
					Resources.UnloadAsset(m_ChapterScreen_Landscape); 
				}
				else
				{
					Resources.UnloadAsset(m_ChapterScreen); 
				}
			}
			
			if(m_ScreenToUnload == ScreenId.LevelScreen) 
			{ 
				if(IsTVScreen())
				{
					Resources.UnloadAsset(m_LevelScreen_Landscape); 
				}
				else
				{
					Resources.UnloadAsset(m_LevelScreen); 
				}
			}
			
			if(m_ScreenToUnload == ScreenId.PuzzleScreen) 
			{ 
				if(IsTVScreen())
				{
					Resources.UnloadAsset(m_PuzzleScreen_Landscape); 
				}
				else
				{
					Resources.UnloadAsset(m_PuzzleScreen); 
				}
			}
			
			if(m_ScreenToUnload == ScreenId.ChallengeScreen) 
			{ 
				if(IsTVScreen())
				{
					Resources.UnloadAsset(m_ChallengeScreen_Landscape); 
				}
				else
				{
					Resources.UnloadAsset(m_ChallengeScreen); 
				}
			}
			
			if(m_ScreenToUnload == ScreenId.PurchaseScreen) 
			{ 
				if(IsTVScreen())
				{
					Resources.UnloadAsset(m_PurchaseScreen_Landscape); 
				}
				else
				{
					Resources.UnloadAsset(m_PurchaseScreen); 
				}
			}
			
			if(m_ScreenToUnload == ScreenId.NewRankScreen) 
			{ 
				if(IsTVScreen())
				{
					Resources.UnloadAsset(m_NewRankScreen_Landscape); 
				}
				else
				{
					Resources.UnloadAsset(m_NewRankScreen); 
				}
			}
			
			m_ScreenToUnload = ScreenId.None;
		}
		
		Resources.UnloadUnusedAssets();
	}
	
	
	
	public IEnumerator OpenNewScreen(ScreenId screen)
	{
		// Polls once per frame until m_CurrentScreen is null, so a new screen is never
		// instantiated while another one is still current.
		while(m_CurrentScreen != null)
		{
			yield return null;
		}
		
		UnloadScreen();
		
		string ScreenToLoad = string.Empty;
		
		if(screen == ScreenId.Main)
		{
			ScreenToLoad = "Screen_MainMenu";
		}
		
		if(screen == ScreenId.ChapterScreen)
		{
			ScreenToLoad = "Screen_Chapters";
		}
		
		if(screen == ScreenId.LevelScreen)
		{
			ScreenToLoad = "Screen_Levels";
		}
		
		if(screen == ScreenId.PuzzleScreen)
		{
			ScreenToLoad = "Screen_Puzzle";
		}
		
		if(screen == ScreenId.ChallengeScreen)
		{
			ScreenToLoad = "Screen_Challenge";
		}
		
		if(screen == ScreenId.PurchaseScreen)
		{
			ScreenToLoad = "Screen_PurchaseFullGame";
		}
		
		if(screen == ScreenId.NewRankScreen)
		{
			ScreenToLoad = "Screen_NewRank";
		}

		if(IsTVScreen())
		{
			// For example, PuzzleScreen on a landscape display loads
			// "UIScreens/Screen_Puzzle_Landscape".
			ScreenToLoad += "_Landscape";
		}
		
		GameObject ScreenPrefab = null;
		
		ScreenPrefab = Resources.Load("UIScreens/" + ScreenToLoad) as GameObject;
		
		// If the load fails, m_CurrentScreen stays null, and no screen is open until the next
		// switch.
		if(ScreenPrefab == null)
		{
			Debug.LogError("Could not load UIScreen " + ScreenToLoad + "! Check if prefab is existing and correct name is used.");
		}
		else
		{
			m_CurrentScreen = NGUITools.AddChild(m_UIRoot, ScreenPrefab);
		}

		if(m_CurrentScreen != null)
		{
			GameScreen Screen = m_CurrentScreen.GetComponent<GameScreen>();

			if(Screen == null)
			{
				Debug.LogError("Error opening screen. Screen prefab " + ScreenToLoad + " does not seem to have GameScreen script attached!");
			}
			else
			{
				// The requested id is stamped before Open, and later switch checks and unloads
				// rely on it.
				Screen.m_ScreenId = screen;
				Screen.Open();
			}
		}
	}

	void Update()
	{
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
		{
			if (Input.GetKeyDown(KeyCode.Escape)) 
			{
			}
		}
	}

	public void BackgroundClicked()
	{
		// Does nothing when no screen is current, for example while a new screen is still waiting
		// to open.
		if(m_CurrentScreen)
		{
			m_CurrentScreen.GetComponent<GameScreen>().BackgroundClicked();
		}
	}
}
