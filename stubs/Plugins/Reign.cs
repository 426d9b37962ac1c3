// Stand-in for the Reign ad plug-in (an ad service, not rebuilt): an interstitial is created, cached
// and shown at once, each step reported a frame later through the callbacks.
using UnityEngine;

namespace Reign
{
	public enum InterstitialAdAPIs
	{
		AdMob,
	}

	public enum InterstitialAdEvents
	{
		ReceivedAd,
		FailedToReceiveAd,
		Shown,
		Closed,
		FailedToShow,
	}

	public delegate void InterstitialAdEventCallbackMethod(InterstitialAdEvents adEvent, string eventMessage);
	public delegate void InterstitialAdCreatedCallbackMethod(bool success);

	public class InterstitialAdDesc
	{
		public bool Testing;
		public InterstitialAdEventCallbackMethod EventCallback;
		public InterstitialAdAPIs WP8_AdAPI;
		public string WP8_AdMob_UnitID;
		public InterstitialAdAPIs iOS_AdAPI;
		public string iOS_AdMob_UnitID;
		public InterstitialAdAPIs Android_AdAPI;
		public string Android_AdMob_UnitID;
		public string Android_Amazon_ApplicationKey;
	}

	public class InterstitialAd
	{
		private readonly InterstitialAdDesc m_Desc;
		public int ShowCount;

		internal InterstitialAd(InterstitialAdDesc desc)
		{
			m_Desc = desc;
		}

		public void Cache()
		{
			Report(InterstitialAdEvents.ReceivedAd);
		}

		public void Show()
		{
			ShowCount++;
			// Only Closed is reported, with no Shown before it. A real interstitial reports Shown,
			// then Closed when the player dismisses it.
			Report(InterstitialAdEvents.Closed);
		}

		private void Report(InterstitialAdEvents adEvent)
		{
			if (m_Desc.EventCallback != null)
			{
				Engine.RunNextFrame(() => m_Desc.EventCallback(adEvent, null));
			}
		}
	}

	public static class InterstitialAdManager
	{
		public static InterstitialAd CreateAd(InterstitialAdDesc desc, InterstitialAdCreatedCallbackMethod createdCallback)
		{
			InterstitialAd ad = new InterstitialAd(desc);
			if (createdCallback != null)
			{
				Engine.RunNextFrame(() => createdCallback(true));
			}
			return ad;
		}
	}
}
