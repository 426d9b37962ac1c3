/*
 * Debug panel whose buttons and toggles trigger test actions: loading and showing ads, unlocking
 * levels, jumping to a level string, setting the challenge rank, resetting the profile and
 * switching the full-game and level-string modes. Start registers its children for controller
 * navigation and mirrors the full-game state into its toggle. OKButton plays the exit tweens, and
 * TweenOutDarkLayerDone destroys the window.
 */
using UnityEngine;

using InControl;

public class DebugWindow : MonoBehaviour {
	public TweenAlpha m_TweenOutDarkLayer;
	public TweenPosition m_TweenOutWindow;

	public UIToggle m_FullGameToggle;
	public UIToggle m_LevelStringsToggle;

	public UIPlaySound m_WhooshSFX;

	public void Init()
	{
		m_WhooshSFX.Play();
	}

	void Start(){
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(this.transform, true);
		if (Player.GetIsFullGame())
		{
			m_FullGameToggle.value = true;
		}
	}

	public void OKButton(){
		m_TweenOutDarkLayer.enabled = true;
		m_TweenOutDarkLayer.PlayForward();
		
		m_TweenOutWindow.enabled = true;
		m_TweenOutWindow.PlayForward();

		m_WhooshSFX.Play();
	}

	public void Button_LoadInterstitial(){
		AdSystem.m_instance.LoadInterstitial();
	}

	public void Button_ShowInterstitial(){
		AdSystem.m_instance.ShowInterstitial(1f, new AdSystem.InterstitialClosedCallback(InterstitialClosed));
	}

	public void InterstitialClosed()
	{
		Debug.Log("Interstitial closed!");
	}

	public void UnlockAllChapters(){
		Player.UnlockAllLevels();
	}

	public void RateApp()
	{
		Application.OpenURL( "amzn://apps/android?asin=YOUR_APP_ASIN" );
	}

	public void DebugTestLevel(string text){
		Player.m_LevelString = text;
		ScreenSystem.m_Instance.SwitchToScreen( ScreenSystem.ScreenId.PuzzleScreen, null );
		NGUITools.Destroy (gameObject);
	}

	/// <summary>
	/// Sets XP to the total needed for the rank after the typed one, so "3" stores
	/// GetTotalXPNeededForRank(4); non-numeric text only logs a warning.
	/// </summary>
	public void SetChallengeModeRank(string setToRank){
		int rank = -1;
		if( !int.TryParse( setToRank, out rank ) )
		{
			Debug.LogWarning("Cannot convert " + setToRank + " into a number. Aborting.");
			return;
		}

		int xpAdvanceToNextRank = ChallengeScreen.GetTotalXPNeededForRank(rank +1);
		Player.GetInstance().Debug_SetChallengeModeXP(xpAdvanceToNextRank);
	}

	/// <summary>
	/// Full-game state is reset before PlayerPrefs are wiped, then the Main scene is reloaded so
	/// play restarts from the cleared profile.
	/// </summary>
	public void ResetProfile(){
		PaymentSystem.ResetFullGame();
		PlayerPrefs.DeleteAll();
		Application.LoadLevel("Main");
	}

	public void ToggleFullGame (){
		Player.SetFullGame(m_FullGameToggle.value);
	}

	public void ChangeLevelStringMode (){
		Player.UseLevelStrings(m_LevelStringsToggle.value);
	}
	
	public void TweenOutDarkLayerDone (){
		NGUITools.Destroy (gameObject);
	}
}
