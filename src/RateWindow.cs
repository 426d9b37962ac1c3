/*
 * Runs the rate-the-app prompt, logging analytics events for show, rate and leave-me-alone. Each
 * button stores the SuppressRateAppScreen preference and closes through CloseWindow. CloseWindow
 * resets the level number and plays the slide-out tweens. TweenOutDarkLayerDone then runs the
 * optional close callback and destroys the window.
 */
using UnityEngine;

public class RateWindow : MonoBehaviour
{
	public TweenAlpha m_TweenOutDarkLayer;
	public TweenPosition m_TweenOutWindow;
	
	public UIPlaySound m_WhooshSFX;
	
	public delegate void OnCloseCallbackFunction();
	
	public OnCloseCallbackFunction OnCloseCallback;


	public void Start()
	{
		m_WhooshSFX.Play();
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(transform, true);

		Analytics.gua.sendEventHit("RateWindow", "Show", null, -1);
	}
	
	public void RateTheApp()
	{
		Analytics.gua.sendEventHit("RateWindow", "RateApp", null, -1);
		
		if (Application.platform == RuntimePlatform.Android) 
		{
			string deviceModel = SystemInfo.deviceModel;
			
			// On Android, the device models listed here open a different store link scheme; every
			// other Android device opens the standard market link.
			if(deviceModel == "Amazon AFTB" || deviceModel == "Amazon AFTM" || deviceModel == "Amazon KFSAWA" || deviceModel == "Amazon KFSAWI" || deviceModel == "Amazon KFASWI" || deviceModel == "Amazon KFARWI" || deviceModel == "Amazon KFTHWA" || deviceModel == "Amazon KFTHWI" || deviceModel == "Amazon KFAPWA" || deviceModel == "Amazon KFAPWI" || deviceModel == "Amazon KFSOWI" || deviceModel == "Amazon KFSOWI" || deviceModel == "Amazon KFJWA" || deviceModel == "Amazon KFJWI" || deviceModel == "Amazon KFTT" || deviceModel == "Amazon KFOT" || deviceModel == "Amazon SD4930UR")
			{
                Application.OpenURL ("amzn://apps/android?asin=YOUR_AMAZON_ASIN");
			}
			else
			{
				Application.OpenURL ("market://details?id=com.WelvaVo.UnlockIt");
			}
		} 
		else if (Application.platform == RuntimePlatform.WindowsEditor) 
		{
			Application.OpenURL ("http://play.google.com/store/apps/details?id=com.WelvaVo.UnlockIt");
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Application.OpenURL ("itms-apps://itunes.apple.com/app/idYOUR_APPSTORE_ID");
		}

		// SuppressRateAppScreen is set to 1 after rating or declining and to 0 by RemindMeLater.
		PlayerPrefs.SetInt("SuppressRateAppScreen", 1);

		// CloseWindow runs 0.5 seconds later and is invoked by its method name, so renaming that
		// method silently breaks this delayed close.
		Invoke("CloseWindow", 0.5f);
	}
	
	public void RemindMeLater()
	{
		PlayerPrefs.SetInt("SuppressRateAppScreen", 0);

		CloseWindow();
	}
	
	public void LeaveMeAlone()
	{
		PlayerPrefs.SetInt("SuppressRateAppScreen", 1);

		Analytics.gua.sendEventHit("RateWindow", "LeaveMeAlone", null, -1);

		CloseWindow();
	}
	
	public void CloseWindow()
	{
		// Every close path goes through here, so the level number is reset to -1 however the
		// prompt is dismissed.
		Player.SetLevelNr(-1);
	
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
