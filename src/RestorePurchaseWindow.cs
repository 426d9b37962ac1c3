/*
 * Asks whether to restore purchases. OK starts the restore and Cancel skips it; both then slide
 * the window out and destroy it after the callback runs.
 */
using UnityEngine;

public class RestorePurchaseWindow : MonoBehaviour
{
	public TweenAlpha m_TweenOutDarkLayer;
	public TweenPosition m_TweenOutWindow;
	
	public UIPlaySound m_WhooshSFX;
	
	public delegate void OnCloseCallbackFunction();
	
	public OnCloseCallbackFunction OnCloseCallback;
	
	public void Start()
	{
		m_WhooshSFX.Play();
	}
	
	public void OkButton()
	{		
		// Starts the restore with no callbacks and closes right away, without waiting for a
		// result.
		PaymentSystem.RestorePurchases (null, null);

		Close();
	}
	
	public void CancelButton()
	{
		Close();
	}
	
	public void Close()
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
