using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// System for initializing interstitial ads and keeping track of the banner ad state.
/// </summary>
public class AdSystem : MonoBehaviour 
{ 
	/// <summary>
	/// Seconds to wait after a failed banner or interstitial load before it is tried again.
	/// </summary>
	private const float RetryTime = 3f;

	//Same for Android and IOS!!
	private const string ANDROID_INTERSTITIAL_AD_UNIT_ID = "ca-app-pub-0000000000000000/0000000000";
	const string ANDROID_BANNERS_AD_UNIT_ID = "<not using banners>";

	private const string IOS_INTERSTITIAL_AD_UNIT_ID = "ca-app-pub-0000000000000000/0000000000";	
	const string IOS_BANNERS_AD_UNIT_ID = "<none yet>";

	//-------
	public static AdSystem m_instance = null;

	public ScreenSystem m_ScreenSystem;

	//--------
	private bool  m_bShowBannerAd;                  // Whether we should show banner ad or not
    private bool  m_BannerLoadingInProgress;        // Keep track of whether the banner is in the loading stage or not
	private bool  m_BannerIsLoaded;                 // Keep track of whether the banner is loaded
	//cached variables
	private float m_RetryBannerLoadingTimer = -1;   // Amount of time to wait before trying to load banner again after load failure
	private float m_BannerLoadingTimeout = -1;      // Keeps track of how long the banner has been in the loading stage
	private bool  m_RetryBannerShowOnLoad;          // Whether to show the banner when a retried load is requested
	private bool  m_DiscardLoadRequest;             // Discard load request?
	private bool  m_bBannerAdShowing;               // Is banner ad still showing?
	private bool  m_UnloadBanner;

	private bool  m_InterstitialActive;
	private bool  m_InterstitialLoaded = false;
	private bool  m_InterstitialRetryAllowed = false;
	public delegate void InterstitialClosedCallback();
	public InterstitialClosedCallback m_InterstitialFinishedListener;
	private bool m_ShowCustomAd = false;
	private GameObject m_BannerAdPC = null;
	public GameObject m_BannerAdPrefab;    
	private GameObject m_Fading;

	private Reign.InterstitialAd m_InterstitialAd;
    private Reign.InterstitialAdDesc m_InterstitialDescription = new Reign.InterstitialAdDesc();

	/// <summary>
	/// Init only runs here, so Start must run before any other AdSystem call that relies on the
	/// interstitial description.
	/// </summary>
	void Start()
	{
		m_instance = this;
		Init();
	}

	//-----------------------
	public void Init()
    {
		// Owners of the full game get no ad setup at all; m_InterstitialDescription then keeps its
		// defaults.
		if(Player.GetIsFullGame())
		{return;}

        m_Fading = null;
		
        m_InterstitialDescription.Testing = false;
        m_InterstitialDescription.EventCallback = AdEventCallback;
		
        m_InterstitialDescription.WP8_AdAPI = Reign.InterstitialAdAPIs.AdMob;
        m_InterstitialDescription.WP8_AdMob_UnitID = ANDROID_INTERSTITIAL_AD_UNIT_ID;
		
        m_InterstitialDescription.iOS_AdAPI = Reign.InterstitialAdAPIs.AdMob;
        m_InterstitialDescription.iOS_AdMob_UnitID = ANDROID_INTERSTITIAL_AD_UNIT_ID;
		
        m_InterstitialDescription.Android_AdAPI = Reign.InterstitialAdAPIs.AdMob;
        m_InterstitialDescription.Android_AdMob_UnitID = ANDROID_INTERSTITIAL_AD_UNIT_ID;
		m_InterstitialDescription.Android_Amazon_ApplicationKey = "YOUR_AMAZON_APPLICATION_KEY";
    }

	//-----------------------
    void AdEventCallback(Reign.InterstitialAdEvents adEvent, string eventMessage)
    {
        Debug.Log("Ad Event Callback: " + adEvent);
        if (adEvent == Reign.InterstitialAdEvents.FailedToReceiveAd)
        {
            Debug.LogError(eventMessage);
        }

        if (adEvent == Reign.InterstitialAdEvents.ReceivedAd)
        {
            m_InterstitialLoaded = true;
            m_InterstitialRetryAllowed = false;
        }

		// A failed show is treated like a close so the waiting listener is still called and the
		// game can continue.
		if (adEvent == Reign.InterstitialAdEvents.Closed || adEvent == Reign.InterstitialAdEvents.FailedToShow)
		{
			OnInterstitialClosed();
		}
    }

	//-----------------------
	public void ShowInterstitial(float maxWaitTime, InterstitialClosedCallback callbackFunc)
	{
		// Listeners are combined with +=, so several callers waiting on one interstitial are all
		// called once when it closes, then cleared.
		m_InterstitialFinishedListener += callbackFunc;

		if(Player.GetIsFullGame())
		{
			OnInterstitialClosed();
			return;
		}

		// Started by name so it can be stopped by name; the string must match the coroutine
		// method.
		StartCoroutine("ShowInterstitialWithRetryTime", maxWaitTime);
	}

	//-------------------
	private IEnumerator ShowInterstitialWithRetryTime(float maxWaitTime)
	{
		if(Player.GetIsFullGame())
		{
			Debug.LogError("ShowInterstitialWithRetryTime called despite being ad-free. This should never happen!");
		}

		float timer = maxWaitTime;
		if (!m_ShowCustomAd)
		{
			// Waits up to maxWaitTime of unscaled time for the ad to arrive, e.g. maxWaitTime 2
			// shows nothing until ReceivedAd or about 2 seconds pass.
			while (!m_InterstitialLoaded && timer > 0)
			{
				timer -= RealTime.deltaTime;
				yield return null;
			}
		}
		ShowInterstitial();
	}

	//----------------
	private IEnumerator Interstitial_AutoContinue()
	{
		if(Player.GetIsFullGame())
		{
			Debug.LogError("Interstitial_AutoContinue called despite being ad-free. This should never happen!");
		}

		yield return new WaitForSeconds(0.5f);
		OnInterstitialClosed();
	}

	//-------------------
	private void ShowInterstitial()
	{
		if(Player.GetIsFullGame())
		{
			OnInterstitialClosed();
			return;
		}

		m_InterstitialRetryAllowed = false;
		CancelInvoke("LoadInterstitial");
		
		// If nothing loaded in time, the listener is called at once instead of blocking the
		// player.
		if (m_InterstitialLoaded)
		{
			m_InterstitialAd.Show();
		}
		else
		{
			OnInterstitialClosed();
		}
	}


	//-------------
	private void ShowNagScreen()
	{
		OnInterstitialClosed();
	}

	//----------------
	private void OnInterstitialClosed()
    {
		// Unity's overloaded bool check, so a destroyed fading object also counts as absent.
		if(m_Fading)
		{
			NGUITools.DestroyImmediate(m_Fading);
			m_Fading = null;
		}

		if (m_InterstitialFinishedListener != null)
		{
			m_InterstitialFinishedListener();
			// Cleared after calling, so one close never reaches a listener twice.
			m_InterstitialFinishedListener = null;
		}
    }    

	//--------------
	private void InterstitialLoadingCallback(bool success)
    {
        if( !success)
        {
            Debug.LogWarning("Interstitial Loading FAILED");
            m_InterstitialLoaded = false;
            // Retries after RetryTime seconds, until a show attempt or a received ad clears the
            // flag, so a failed load doesn't loop forever.
            if (m_InterstitialRetryAllowed)
            {
                Invoke("LoadInterstitial", RetryTime);
            }
        }
        else
        {
            Debug.Log("Interstitial created");
            m_InterstitialAd.Cache();
        }
    }

	//---------------
	public void LoadInterstitial()
	{
		if(Player.GetIsFullGame())
		{return;}

        m_InterstitialLoaded = false;
        m_InterstitialRetryAllowed = true;
		m_ShowCustomAd = false;
		Debug.Log("Loading Interstitial on " + Application.platform);

        // Creating a new ad replaces the old reference; the loaded flag stays false until
        // ReceivedAd arrives through AdEventCallback.
        m_InterstitialAd = Reign.InterstitialAdManager.CreateAd(m_InterstitialDescription, InterstitialLoadingCallback);		
	}	

	//---------------------
	public void Update()
	{
		if(Player.GetIsFullGame())
		{return;}

		UpdateInterstitial();		
		UpdateBanner();			
	}

	//-------------------------
	void UpdateInterstitial()
	{
		if (!m_InterstitialActive)
		{return;}
	}

	//---------------------------------
	void OnApplicationPause(bool pauseStatus)
	{
		//If we go to full game then we don't want to destroy our ads, as the objects will be gone and will cause a crash on tablet devices
		if(Player.GetIsFullGame())
		{return;}

		//Destroy banners after resuming
		if (!pauseStatus)
		{
			// Banner state is reset after resume because the platform may have dropped the banner
			// while paused.
			UnloadBannerImmediately();
			Init();

			m_BannerLoadingInProgress = false;
			m_RetryBannerLoadingTimer = -1;
			m_BannerLoadingTimeout = -1;
			m_bBannerAdShowing = false;
		}
	}

	//----------------
	private void UpdateBanner()
	{
		// Banner is kept in the wanted state every frame: shown if requested and not
		// retry-waiting, hidden otherwise.
		if (m_bShowBannerAd)
		{
			if (m_bBannerAdShowing)
			{
				if (m_BannerLoadingInProgress)
				{
					m_BannerLoadingInProgress = false;
				}
			}
			if (m_BannerLoadingTimeout > 0)
			{
				m_BannerLoadingTimeout -= RealTime.deltaTime;
			}

			if (!m_bBannerAdShowing && !m_BannerLoadingInProgress && m_RetryBannerLoadingTimer < 0.0f)
			{
				ShowBanner();
			}

			// A load that takes longer than the 4 second timeout is abandoned and started again.
			if (m_BannerLoadingInProgress && m_BannerLoadingTimeout < 0)
			{
				m_BannerLoadingInProgress = false;
				LoadBanner(false);
			}
		}
		else
		{
			HideBanner();
		}

		if(m_RetryBannerLoadingTimer > 0)
		{
			m_RetryBannerLoadingTimer -= RealTime.deltaTime;
			// The retry fires on the frame the timer crosses zero; -1 marks "no retry pending".
			if (m_RetryBannerLoadingTimer < 0)
			{
				LoadBanner(m_RetryBannerShowOnLoad);
			}
		}
	}

	//--------------------
	public void LoadBanner(bool bShowOnLoad)
	{
		if(Player.GetIsFullGame())
		{return;}

		m_RetryBannerShowOnLoad = bShowOnLoad;

		// A new load request cancels a pending unload, so the load result is kept.
		m_DiscardLoadRequest = false; // if we were in the process of being deactivated let us show this time
		m_UnloadBanner = false; // reset this since new call has been made

		if (bShowOnLoad && m_BannerIsLoaded)
		{
			ShowBanner();
		}

		if (!m_BannerIsLoaded)
		{
			m_bBannerAdShowing = false;
		}

		// If a banner ad is already loading, then don't load another one.
		// If a banner ad is being shown, then don't load another one as well.
		if (m_BannerLoadingInProgress || m_BannerIsLoaded)
		{return;}

		m_BannerLoadingInProgress = true;
		m_RetryBannerLoadingTimer = -1;
		// Seconds before UpdateBanner treats the load as stuck.
		m_BannerLoadingTimeout = 4;

		if (Application.platform == RuntimePlatform.Android)
		{
			OnSuccessfulBannerLoad();
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			OnSuccessfulBannerLoad();
		}
		else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
		{
			if (m_BannerAdPC == null)
			{
				m_BannerAdPC = NGUITools.AddChild(m_ScreenSystem.m_UIRoot, m_BannerAdPrefab);
				m_BannerAdPC.GetComponent<UIWidget>().SetAnchor(m_ScreenSystem.m_UIRoot);
				NGUITools.SetActive(m_BannerAdPC, false);
			}

			StartCoroutine("PCDebugTestAdLoading");
		}
	}

	//------------------------
	IEnumerator PCDebugTestAdLoading()
	{
		// Pretend to load stuff and randomly succeed or fail
		float waitTime = UnityEngine.Random.Range(1f,3f);
		yield return new WaitForSeconds(waitTime);

		bool succeeded = UnityEngine.Random.Range(0f,3f) > 1f;
		if(succeeded)
		{
			OnPCBannerAdLoaded(TextAnchor.UpperCenter);
		}else{
			OnPCBannerAdFailed();
		}
	}

	//------------------------
	public void OnAndroidBannerAdLoaded()
	{
		OnSuccessfulBannerLoad();
	}

	//------------------------
	public void OniOSBannerAdLoaded()
	{
		OnSuccessfulBannerLoad();
	}

	//------------------------
	public void OniOSAdMobBannerAdLoaded()
	{
		OnSuccessfulBannerLoad();
	}

	//------------------------
	private void OnSuccessfulBannerLoad()
	{
		m_BannerLoadingInProgress = false;
		m_BannerIsLoaded = true;

		// An unload that happened during loading wins: the loaded result is thrown away.
		if (m_DiscardLoadRequest)
		{
			m_DiscardLoadRequest = false;
			m_BannerIsLoaded = false;
		}
	}

	//-------------------------
	public void OnAndroidBannerAdFailed(string error)
	{
		OnFailedBannerLoad();
	}

	//------------------------
	public void OniOSAdMobBannerAdFailed(string error)
	{
		OnFailedBannerLoad();
	}

	//------------------------
	public void OniOSBannerAdFailed()
	{
		OnFailedBannerLoad();
	}

	//------------------------
	public void OnPCBannerAdFailed()
	{
		OnFailedBannerLoad();
	}

	//------------------------
	private void OnFailedBannerLoad()
	{
		m_BannerLoadingInProgress = false;
		m_BannerIsLoaded = false;
		
		// No retry is scheduled when the banner was unloaded on purpose.
		if (!m_DiscardLoadRequest)
		{
			m_RetryBannerLoadingTimer = RetryTime;
		}
	}

	//------------------------
	public void ShowBanner()
	{
		if(Player.GetIsFullGame())
		{return;}

		m_UnloadBanner = false; // reset this if request made to show banner

		// Showing an unloaded banner only starts a load; UpdateBanner shows it on a later frame.
		if (!m_BannerIsLoaded)
		{
			LoadBanner(false);
			return;
		}

		if (!m_bBannerAdShowing)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				m_bBannerAdShowing = true;
			}
			else if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
			{
				NGUITools.SetActive(m_BannerAdPC, true);		
				m_bBannerAdShowing = true;
			}
		}
	}

	//-----------------------
	public void HideBanner()
	{
		if (m_bBannerAdShowing)
		{
			if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
			{
				NGUITools.SetActive(m_BannerAdPC, false);
			}
		}
		m_bBannerAdShowing = false;
	}

	//-----------------------
	public void UnloadBanner()
	{
		if (m_bBannerAdShowing)
		{
			HideBanner();
		}
		// Delayed unload so a ShowBanner or LoadBanner during its second wait can cancel it by
		// clearing m_UnloadBanner.
		StartCoroutine("UnloadAfterWaitTime", 10f);
	}

	//-----------------------
	void UnloadBannerImmediately()
	{
		if (m_bBannerAdShowing)
		{
			HideBanner();
		}
		StartCoroutine("UnloadAfterWaitTime", 0f);
	}

	//-------------------
	IEnumerator UnloadAfterWaitTime(float waitTime)
	{
		// Two waits: the first skips if an unload is already pending, the second lets a new show
		// or load request clear the flag and cancel this one.
		yield return new WaitForSeconds(waitTime);
		if (m_UnloadBanner)
		{
			yield break;
		}

		m_UnloadBanner = true;
		yield return new WaitForSeconds(waitTime);

		if (!m_UnloadBanner)
		{
			yield break;
		}

		m_UnloadBanner = false;

		// Marks any load still in flight so its success is discarded.
		m_DiscardLoadRequest = true;
		m_BannerIsLoaded = false;
		//cached variables
		m_RetryBannerLoadingTimer = -1;   // Amount of time to wait before trying to load banner again after load failure
		m_BannerLoadingInProgress = false;
		// A banner shown during the first wait goes too, so UpdateBanner loads it again.
		HideBanner();

		if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
		{
			if (m_BannerAdPC != null)
			{
				NGUITools.Destroy(m_BannerAdPC);
			}
		}
		m_BannerAdPC = null;
	}

	//----------------------
	public void OnPCBannerAdLoaded(TextAnchor bannerpos)
	{
		OnSuccessfulBannerLoad();
	}

	//-----------------------
	public void GoAdFree()
	{
		// Hides first so the banner disappears at once, before the delayed unload finishes.
		HideBanner();
		UnloadBannerImmediately();
	}

	//------------
	public void OnInterstitialDebug()
	{
	}
}
