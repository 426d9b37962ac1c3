/*
 * Modal prompt that records the player's analytics choice, then animates itself away. Either
 * button passes a flag to Player.EnableAnalytics and calls Close, which starts the out tweens and
 * the sound; TweenOutDarkLayerDone then runs OnCloseCallback, if set, and destroys the window.
 */
using UnityEngine;

public class AnalyticsWindow : MonoBehaviour
{
	public GameObject m_CancelButton;
	public TweenAlpha m_TweenOutDarkLayer;	
	public TweenPosition m_TweenOutWindow;	
	public UIPlaySound m_WhooshSFX;	
	public delegate void OnCloseCallbackFunction();
	public OnCloseCallbackFunction OnCloseCallback;

	public void Start()
	{
		// Cancel is preselected only under controller input, and the flag is set before the
		// element refresh is requested.
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{m_CancelButton.GetComponent<ControllableElement>().m_Selected = true;}
		
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(transform, true);
		m_WhooshSFX.Play();
	}

	public void OkButton()
	{
		Player.EnableAnalytics(false);
		Close();
	}
	
	public void CancelButton()
	{
		Player.EnableAnalytics(true);
		Close();
	}

	//--------------
	public void Close()
	{
		m_TweenOutDarkLayer.enabled = true;
		m_TweenOutDarkLayer.PlayForward();	

		m_TweenOutWindow.enabled = true;
		m_TweenOutWindow.PlayForward();

		m_WhooshSFX.Play();
	}

	//--------------
	public void TweenOutDarkLayerDone()
	{
		if(OnCloseCallback != null)
		{OnCloseCallback();}

		NGUITools.Destroy(gameObject);
	}		
}
