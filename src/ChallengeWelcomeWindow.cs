/*
 * Welcome window for challenges. OK starts the out tweens and the sound and saves the seen flag;
 * TweenOutDarkLayerDone later runs OnCloseCallback, if set, before destroying the window.
 */
using UnityEngine;

public class ChallengeWelcomeWindow : MonoBehaviour
{
	public GameObject m_OKButton;
	public TweenAlpha m_TweenOutDarkLayer;	
	public TweenPosition m_TweenOutWindow;	
	public UIPlaySound m_WhooshSFX;	
	public delegate void OnCloseCallbackFunction();
	public OnCloseCallbackFunction OnCloseCallback;

	public void Start()
	{
		m_WhooshSFX.Play();
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{m_OKButton.GetComponent<ControllableElement>().m_Selected = true;}
		
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(transform, true);
	}

	//--------------
	public void OKButton()
	{
		m_TweenOutDarkLayer.enabled = true;
		m_TweenOutDarkLayer.PlayForward();	

		m_TweenOutWindow.enabled = true;
		m_TweenOutWindow.PlayForward();

		m_WhooshSFX.Play();

		// The flag is set and saved at the click, not after the tween, so the profile holds it
		// before the window is gone.
		Player.SetChallengeWelcomeWindow(true);
		Player.SavePlayerProfile();
	}

	//--------------
	public void TweenOutDarkLayerDone()
	{
		if(OnCloseCallback != null)
		{OnCloseCallback();}

		NGUITools.Destroy(gameObject);
	}		
}
