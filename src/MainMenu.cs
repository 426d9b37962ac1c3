/*
 * Runs the title menu: after the fade-in finishes, TweenInDone starts the logo drop and slam, then
 * slides the play, challenge and store buttons in using timed Invoke calls. MenuButton opens or
 * closes a grid of four option buttons made from one prefab. Their click handlers toggle music and
 * sound or open language and analytics popups, which report back through close callbacks that
 * clear the matching open flag. Update swaps the logo texture when the language changes and keeps
 * a controller selection alive. Most handlers do nothing once m_IsClosing is set.
 */
using UnityEngine;

public class MainMenu : GameScreen 
{
	public TweenAlpha 	m_TweenIn;
	public TweenAlpha 	m_TweenOut;
	
	public GameObject	m_OptionsButtonPrefab;
	public GameObject	m_OptionsButton;
	public UIGrid		m_OptionsGrid;
	private bool		m_OptionsOpen = false;
	/// <summary>
	/// Holds the live option buttons in creation order (language, music, sound, analytics), so
	/// ToggleMusic and ToggleSound can find their own button by index 1 and 2; it is empty while
	/// the grid is closed.
	/// </summary>
	private BetterList<GameObject> m_OptionsButtons = new BetterList<GameObject>();


	public GameObject	m_LanguageSelectionWindowPrefab;	
	private GameObject 	m_LanguageSelectionWindow;	
	private bool		m_LanguageMenuOpen = false;

	public GameObject	m_AnalyticsWindowPrefab;	
	private GameObject 	m_AnalyticsWindow;	
	private bool		m_AnalyticsWindowOpen = false;

	public GameObject	m_QuitWindowPrefab;
	public GameObject	m_QuitButton;
	private GameObject 	m_QuitWindow;
	private bool		m_QuitMenuOpen = false;
	
	/// <summary>
	/// Static, so it outlasts this screen object: only the first fade-in of the menu in a run gets
	/// the longer logo and button delays, and StartLogoTween clears it.
	/// </summary>
	private static bool s_useExtraDelay = true;
	
	public UIProgressBar m_ChallengeProgress;

	public GameObject	m_LogoContainer;
	public UIPlaySound	m_LogoSlam;

	public ParticleSystem m_LogoSlamFX;
	public ParticleSystem m_LogoSlamFX2;

	public TweenPosition	m_LogoPositionTween;
	public TweenRotation	m_LogoRotationTween;

	public ControllableElement m_ElementPlayButton;
	public TweenPosition m_PlayButtonEntryTween;
	public TweenPosition m_ChallengeButtonEntryTween;
	public TweenPosition m_StoreButtonEntryTween;

	public UITexture m_LogoTexture;
	public string m_CurrentLanguage;

	public GameObject[] m_Badges;

	/// <summary>
	/// Frames left before the controller element list is rebuilt; -1 or 0 means no rebuild is
	/// pending. MenuButton sets it to 2.
	/// </summary>
	private int m_UpdateElementsNeeded = -1;

	public override void Start() 
	{
		base.Start();

		// iOS builds hide the quit button.
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			NGUITools.SetActive(m_QuitButton, false);
		}

		// Fills the bar with rank divided by 1000, capped at full. For example, rank 250 gives
		// 0.25, and any rank of 1000 or more gives 1.
		float timeLeft = ChallengeScreen.GetRankForXP(Player.GetPlayerChallengeModeXP()) / 1000f;
		m_ChallengeProgress.value = Mathf.Min(timeLeft,1f);

		if(Player.GetIsFullGame())
		{
			NGUITools.SetActive(m_StoreButtonEntryTween.gameObject,false);
		}

		if(ScreenSystem.m_Instance.IsTVScreen())
		{
		}
	}
	
	// DEBUG
	public GameObject m_DebugWindowPrefab;
	
	public void DebugButton()
	{
		if(m_IsClosing)
			return;

		NGUITools.AddChild(ScreenSystem.m_Instance.m_UIRoot.gameObject, m_DebugWindowPrefab);
	}

	public void Update()
	{
		// Also runs on the first frame whenever the stored value differs from the player's
		// language, so the logo is loaded without an explicit init call.
		if(m_CurrentLanguage != Player.GetLanguage())
		{
			m_CurrentLanguage = Player.GetLanguage();

			// The path uses Localization.language, not the player's language string. If no logo
			// exists for that language, the English logo is used.
			Texture2D tex = Resources.Load("UITextures/Logos/Logo_" + Localization.language) as Texture2D;

			if(tex)
			{
				m_LogoTexture.mainTexture = tex;
			}
			else
			{
				m_LogoTexture.mainTexture = Resources.Load("UITextures/Logos/Logo_English") as Texture2D;
			}
		}

		// Counts down once per Update, so a value of 2 makes the rebuild happen two frames after
		// MenuButton changed the grid.
		if(m_UpdateElementsNeeded > 0)
		{
			m_UpdateElementsNeeded--;

			if(m_UpdateElementsNeeded == 0)
			{
				ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
			}
		}

		
		// reset focus (in case of select by tap on previous frame)
		if(ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement == null)
		{
			// Without controller input allowed, nothing is selected, but the element list is still
			// rebuilt on every frame that has no selection.
			if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
				ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement = m_ElementPlayButton;
			
			ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
		}
	}

	
	public override void Open()
	{
		m_TweenOut.enabled = false;
		m_TweenIn.enabled = true;
		m_TweenIn.PlayForward();


		// Base-class analytics hit, recorded on each open.
		AddScreenHitToAnalytics();
	}
	
	public override void Close()
	{
		// base.Close is not called here; it runs from TweenOutDone, so the screen only finishes
		// closing after the fade-out has played.
		CheckTween(m_TweenOut);
		
		m_TweenIn.enabled = false;
		m_TweenOut.enabled = true;
		m_TweenOut.PlayForward();
	}
	
	public void TweenOutDone()
	{
		base.Close();
	}

	public void TweenInDone()
	{
		// First entry of the run: the logo waits 0.7 s after the fade-in. Later entries start it
		// at once.
		if(s_useExtraDelay)
		{
			Invoke("StartLogoTween", 0.7f);
		}
		else
		{
			StartLogoTween();
		}
	}

	private void StartLogoTween()
	{
		m_LogoPositionTween.enabled = true;
		m_LogoPositionTween.ResetToBeginning();
		m_LogoPositionTween.PlayForward();
		
		m_LogoRotationTween.enabled = true;
		m_LogoRotationTween.ResetToBeginning();
		m_LogoRotationTween.PlayForward();

		// The slam sound and particles are timed 0.7 s after the logo tweens restart, so they fire
		// partway through the logo motion.
		Invoke("PlaySlamEffect", 0.7f);

		// Buttons enter 1 s after the logo on the first entry and 0.7 s after it later. Clearing
		// the flag here makes every later TweenInDone take the short path.
		if(s_useExtraDelay)
		{
			s_useExtraDelay = false;
			Invoke("StartButtonTweens", 1f);
		}
		else
		{
			Invoke ("StartButtonTweens", 0.7f);
		}
	}

	public void StartButtonTweens()
	{
		// Each tween is rewound before being enabled, so the buttons replay their entry from the
		// start on every visit instead of staying at their end positions.
		m_PlayButtonEntryTween.ResetToBeginning();
		m_ChallengeButtonEntryTween.ResetToBeginning();
		m_StoreButtonEntryTween.ResetToBeginning();
		
		m_PlayButtonEntryTween.enabled = true;
		m_ChallengeButtonEntryTween.enabled = true;
		m_StoreButtonEntryTween.enabled = true;
		
		m_PlayButtonEntryTween.PlayForward();
		m_ChallengeButtonEntryTween.PlayForward();
		m_StoreButtonEntryTween.PlayForward();
	}
	
	public void PlaySlamEffect()
	{
		m_LogoSlam.Play();
		
		// Both particle systems are optional and are skipped when unassigned. The slam sound is
		// not optional.
		if(m_LogoSlamFX)
		{
			m_LogoSlamFX.gameObject.SetActive(true);
			m_LogoSlamFX.Play();
		}
		if(m_LogoSlamFX2)
		{
			m_LogoSlamFX2.gameObject.SetActive(true);
			m_LogoSlamFX2.Play();
		}
	}

	public void StartPlaying()
	{
		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.ChapterScreen, null);
	}

	public void ChallengeMode()
	{
		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.ChallengeScreen, null);
	}

	public void MenuButton()
	{
		if(m_IsClosing)
			return;

		// Opening builds the four buttons in a fixed order; the indices used just after each Add,
		// and in the toggle handlers, depend on that order.
		if(m_OptionsOpen == false)
		{
			m_OptionsButtons.Add(NGUITools.AddChild(m_OptionsGrid.gameObject, m_OptionsButtonPrefab) );
			m_OptionsButtons[0].GetComponent<OptionsButton>().Init("language");
			UIEventListener.Get(m_OptionsButtons[0].gameObject).onClick += ToggleLanguage;
			
			m_OptionsButtons.Add( NGUITools.AddChild(m_OptionsGrid.gameObject, m_OptionsButtonPrefab) );
			m_OptionsButtons[1].GetComponent<OptionsButton>().Init("music");
			UIEventListener.Get(m_OptionsButtons[1].gameObject).onClick += ToggleMusic;
			
			m_OptionsButtons.Add( NGUITools.AddChild(m_OptionsGrid.gameObject, m_OptionsButtonPrefab) );
			m_OptionsButtons[2].GetComponent<OptionsButton>().Init("sound");
			UIEventListener.Get(m_OptionsButtons[2].gameObject).onClick += ToggleSound;
			
			m_OptionsButtons.Add( NGUITools.AddChild(m_OptionsGrid.gameObject, m_OptionsButtonPrefab) );
			m_OptionsButtons[3].GetComponent<OptionsButton>().Init("analytics");
			UIEventListener.Get(m_OptionsButtons[3].gameObject).onClick += OpenAnalyticsWindow;
			
			m_OptionsGrid.Reposition();
			m_OptionsOpen = true;
		}
		else
		{
			// Closing destroys every created button and Release empties the list. This makes a
			// later open start again from index 0.
			for(int i= 0; i < m_OptionsButtons.size; i++)
			{
				NGUITools.Destroy(m_OptionsButtons[i].gameObject);
			}
			
			m_OptionsButtons.Release();
			m_OptionsGrid.Reposition();
			m_OptionsOpen = false;
		}
		
		// Keeps controller focus on the options button whether the grid was just opened or closed.
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			m_OptionsButton.GetComponent<ControllableElement>().m_Selected = true;
		}
		
		// The rebuild is skipped while a language or analytics window is open, because their close
		// handlers rebuild the element list themselves.
		if(m_LanguageMenuOpen == false && m_AnalyticsWindowOpen == false)
		{
			m_UpdateElementsNeeded = 2;
		}
	}

	public void RestoreButton()
	{
		if(m_IsClosing)
			return;

		// Only collapses the options grid; there is no effect when it is already closed.
		if(m_OptionsOpen)
		{
			MenuButton();
		}
	}

	public void QuitButton()
	{
		if(m_IsClosing)
			return;
		
		// The options grid is collapsed first, so it is not left open behind the quit window.
		if(m_OptionsOpen)
		{
			MenuButton();
		}
		
		// Guards against stacking a second quit window. The flag is cleared only through
		// OnQuitWindowClosed.
		if (m_QuitMenuOpen == false)
		{
			m_QuitWindow = NGUITools.AddChild(ScreenSystem.m_Instance.m_UIRoot.gameObject, m_QuitWindowPrefab);
			QuitWindow window = m_QuitWindow.GetComponent<QuitWindow>();
			window.OnCloseCallback += OnQuitWindowClosed;
			m_QuitMenuOpen = true;
		}
	}


	public void ShopButton()
	{
		if(m_IsClosing)
			return;
	
		if(m_OptionsOpen)
		{
			MenuButton();
		}

		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.PurchaseScreen, null);
	}
	
	public void OnQuitWindowClosed()
	{
		m_QuitMenuOpen = false;
	}
	
	public void OpenAnalyticsWindow(GameObject go)
	{
		// The flag is set before calling MenuButton, so the toggle below collapses the grid
		// without scheduling an element rebuild.
		m_AnalyticsWindowOpen = true;
		
		if(m_IsClosing)
			return;
		
		MenuButton();
		
		m_AnalyticsWindow = NGUITools.AddChild(ScreenSystem.m_Instance.m_UIRoot.gameObject, m_AnalyticsWindowPrefab);
		AnalyticsWindow awindow = m_AnalyticsWindow.GetComponent<AnalyticsWindow>();
		// When the window closes, its callback clears the flag and restores controller focus.
		awindow.OnCloseCallback += OnAnalyticsWindowWindowClosed;
	}

	public void OnAnalyticsWindowWindowClosed()
	{
		m_AnalyticsWindowOpen = false;
		
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			m_OptionsButton.GetComponent<ControllableElement>().m_Selected = true;
		}
		
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
	}
	
	public void ToggleLanguage(GameObject go)
	{
		// As in OpenAnalyticsWindow, the flag is raised first so the MenuButton call below skips
		// scheduling a rebuild.
		m_LanguageMenuOpen = true;
		
		if(m_IsClosing)
			return;
		
		MenuButton();
		
		m_LanguageSelectionWindow = NGUITools.AddChild(ScreenSystem.m_Instance.m_UIRoot.gameObject, m_LanguageSelectionWindowPrefab);
		LanguageSelectionWindow lswindow = m_LanguageSelectionWindow.GetComponent<LanguageSelectionWindow>();
		lswindow.Init();
		lswindow.OnCloseCallback += OnLanguageSelectionWindowClosed;
	}
	
	public void OnLanguageSelectionWindowClosed()
	{
		m_LanguageMenuOpen = false;
		
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			m_OptionsButton.GetComponent<ControllableElement>().m_Selected = true;
		}
		
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
	}
	
	public void ToggleSound(GameObject go)
	{
		if(m_IsClosing)
			return;

		// Flips the saved setting and saves the profile at once. Init is re-run on the sound
		// button (index 2), so it is rebuilt for the new state.
		Player.EnableSound(!Player.IsSoundEnabled());
		m_OptionsButtons[2].GetComponent<OptionsButton>().Init("sound");
		Player.SavePlayerProfile();
	}
	
	public void ToggleMusic(GameObject go)
	{
		if(m_IsClosing)
			return;

		// Same pattern as ToggleSound, using the music button at index 1.
		Player.EnableMusic(!Player.IsMusicEnabled());
		m_OptionsButtons[1].GetComponent<OptionsButton>().Init("music");
		Player.SavePlayerProfile();
	}

	public override void HandleSystemKey(string key)
	{
		if(m_IsClosing)
			return;
	}

	public override void OnBack()
	{
		if(m_IsClosing)
			return;
		
		// Back closes the topmost popup first, using that window's own OK or Cancel action, so its
		// close callback runs as usual.
		if(m_LanguageMenuOpen)
		{
			m_LanguageSelectionWindow.GetComponent<LanguageSelectionWindow>().OKButton();
		}
		else if(m_AnalyticsWindowOpen)
		{
			m_AnalyticsWindow.GetComponent<AnalyticsWindow>().CancelButton();
		}
		else
		{
			// The first back press with no popup open shows the quit prompt. A second press while
			// the prompt is still open quits the application.
			if(m_QuitMenuOpen == false)
			{
				// add quit prompt
				QuitButton();
				
			}
			else
			{
				Application.Quit();
			}
		}
	}
	
	
	public override void BackgroundClicked()
	{
		if(m_IsClosing)
			return;
		
		// Tapping the background collapses an open options grid; otherwise it has no effect.
		if(m_OptionsOpen)
		{
			MenuButton();
		}
	}
}
