/*
 * Runs a quit confirmation window that registers with controller input and whooshes on Start. OK
 * quits the application. Cancel plays the slide-out tweens, and TweenOutDarkLayerDone then runs
 * the optional close callback and destroys the window.
 */
using UnityEngine;

public class QuitWindow : MonoBehaviour
{
	public TweenAlpha m_TweenOutDarkLayer;
	public TweenPosition m_TweenOutWindow;

	public UIPlaySound m_WhooshSFX;

	public delegate void OnCloseCallbackFunction();

	public OnCloseCallbackFunction OnCloseCallback;
	
	public void Start()
	{
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(transform, true);

		m_WhooshSFX.Play();
	}
	
	public void OKButton()
	{		
		// Application.Quit has no effect in the editor, so only this warning shows there.
		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			Debug.LogWarning("Quit button has no functionality on PC Editor!");
		}
		
		Application.Quit();
	}
	
	public void CancelButton()
	{
		m_TweenOutDarkLayer.enabled = true;
		m_TweenOutDarkLayer.PlayForward();
		
		m_TweenOutWindow.enabled = true;
		m_TweenOutWindow.PlayForward();

		m_WhooshSFX.Play();
	}
	
	public void TweenOutDarkLayerDone()
	{
		if(OnCloseCallback != null)
		{
			OnCloseCallback();
		}
		
		NGUITools.Destroy(gameObject);
	}
}
