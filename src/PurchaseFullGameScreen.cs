/*
 * Shows the full-game purchase screen. Open refreshes product info, fades the screen in, fills in
 * the price and gives controller focus to the buy button. TweenInDone then drops the logo in and
 * slams it. The buy and restore actions show a loading plane, and either purchase callback hides
 * it again. Back closes a thank-you window first, or otherwise returns to the previous screen.
 */
using UnityEngine;

public class PurchaseFullGameScreen : GameScreen 
{
	public TweenAlpha 	m_TweenIn;
	public TweenAlpha 	m_TweenOut;
	
	public UIPlaySound		m_LogoSlam;
	public ParticleSystem	m_LogoSlamFX;
	public ParticleSystem	m_LogoSlamFX2;
	
	public TweenPosition	m_LogoPositionTween;
	public TweenRotation	m_LogoRotationTween;

	public GameObject m_LoadingPlane;

	public GameObject m_BuyButton;

	public TweenRotation	m_ImpactTween;

	public UISprite m_PricePlaceholder;
	public GameObject m_PriceInCurrency;

	private string m_CurrencyString;
	
	public override void Open()
	{
		PaymentSystem.UpdateProductInfo();

		
		m_TweenOut.enabled = false;
		m_TweenIn.enabled = true;
		m_TweenIn.PlayForward();


		AddScreenHitToAnalytics();

		InitCurrency();
		
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			m_BuyButton.GetComponent<ControllableElement>().m_Selected = true;
		}
		
		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
	}
	
	public override void Close()
	{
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
		m_LogoPositionTween.enabled = true;
		m_LogoPositionTween.ResetToBeginning();
		m_LogoPositionTween.PlayForward();
		
		m_LogoRotationTween.enabled = true;
		m_LogoRotationTween.ResetToBeginning();
		m_LogoRotationTween.PlayForward();
		
		Invoke("PlaySlamEffect", 0.7f);
	}

	public void InitCurrency()
	{
		PaymentSystem.SProductDesc desc = PaymentSystem.GetProductByIdx(0);
		m_CurrencyString = desc.price;
		
		// Without a price string, the placeholder sprite is shown instead of the price label.
		if(m_CurrencyString == null || m_CurrencyString.Length == 0)
		{
			NGUITools.SetActive(m_PricePlaceholder.gameObject, true);
		}
		else
		{
			m_PriceInCurrency.GetComponent<UILabel>().text = m_CurrencyString;
			NGUITools.SetActive(m_PricePlaceholder.gameObject, false);
		}
	}
	
	public void PlaySlamEffect()
	{
		m_LogoSlam.Play();
		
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

		// The impact tween is rewound each time, so it replays on every slam.
		m_ImpactTween.enabled = true;
		m_ImpactTween.ResetToBeginning();
		m_ImpactTween.PlayForward();
	}
	
	public override void OnBack()
	{
		if(Player.m_ThankYouWindowOpen)
		{
			Player.CloseThankYouWindow();
		}
		else if(ScreenSystem.m_Instance.GetPreviousScreen() != null)
		{
			// With a previous screen that is not the chapter screen, back does nothing here.
			if(ScreenSystem.m_Instance.GetPreviousScreen().GetComponent<ChapterScreen>() != null)
			{
				ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.ChapterScreen, null);
			}
		}
		else
		{
			ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.Main, null);
		}
	}
	
	public void OnPurchaseButton()
	{
		if(m_LoadingPlane != null)
		{
			NGUITools.SetActive(m_LoadingPlane, true);
		}

		// Records the buy tap before the purchase request is sent.
		Analytics.gua.sendEventHit("PurchaseScreen", "Buy", null, -1);

		PaymentSystem.PurchaseProduct("full_game", PurchaseSucceded, PurchaseFailed);
	}

	public void RestorePurchases()
	{
		if(m_LoadingPlane != null)
		{
			NGUITools.SetActive(m_LoadingPlane, true);
		}
	
		
		// Uses the same callbacks as a purchase, so either outcome only hides the loading plane.
		PaymentSystem.RestorePurchases(PurchaseSucceded, PurchaseFailed);
	}
	
	public void PurchaseFailed()
	{
		if(m_LoadingPlane != null)
		{
			NGUITools.SetActive(m_LoadingPlane, false);
		}
	}
	
	public void PurchaseSucceded()
	{
		if(m_LoadingPlane != null)
		{
			NGUITools.SetActive(m_LoadingPlane, false);
		}
	}

	public override void HandleSystemKey(string key)
	{
		if(m_IsClosing)
			return;
	}
}
