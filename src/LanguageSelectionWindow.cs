/*
 * Init must run before the language buttons respond, because it hooks their clicks. Start plays
 * the whoosh and hands controller focus to the window. OKButton starts both tween-outs and saves
 * the profile, and TweenOutDarkLayerDone runs the close callback and then destroys the window.
 */
using UnityEngine;

/// <summary>
/// Language picker: each language button is named after its language. Choosing one sets the
/// localization and the player's language; OK closes the window.
/// </summary>
public class LanguageSelectionWindow : MonoBehaviour
{
	public GameObject m_OKButton;
	public GameObject[] m_LanguageButtons;
	public UILabel m_CurrentLanguageLabel;
	public TweenAlpha m_TweenOutDarkLayer;
	public TweenPosition m_TweenOutWindow;
	public UIPlaySound m_WhooshSFX;
	public delegate void OnCloseCallbackFunction();
	public OnCloseCallbackFunction OnCloseCallback;

	public void Init()
	{
		foreach (GameObject button in m_LanguageButtons)
		{
			UIEventListener.Get(button).onClick += LanguageClicked;
		}
		m_CurrentLanguageLabel.text = Localization.language;
	}

	public void Start()
	{
		m_WhooshSFX.Play();
		// The OK button is marked as selected only when controller input is allowed, and this
		// happens before UpdateElements is called on the window.
		if(ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{m_OKButton.GetComponent<ControllableElement>().m_Selected = true;}

		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(transform, true);
	}

	public void LanguageClicked(GameObject button)
	{
		// Player.SetLanguage stores the name in lower case. The label reads Localization.language
		// back instead of repeating the button name.
		Localization.language = button.name;
		Player.SetLanguage(button.name);
		m_CurrentLanguageLabel.text = Localization.language;
	}

	//--------------
	public void OKButton()
	{
		m_TweenOutDarkLayer.enabled = true;
		m_TweenOutDarkLayer.PlayForward();

		m_TweenOutWindow.enabled = true;
		m_TweenOutWindow.PlayForward();

		m_WhooshSFX.Play();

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
