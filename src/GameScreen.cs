/*
 * Base class for UI screens. Start anchors the screen's UIPanel to the shared UI root with anchors
 * refreshed on enable, and Close destroys the screen's GameObject. Most other virtual methods are
 * empty hooks for subclasses, and analytics hits use the name of m_ScreenId.
 */
using UnityEngine;

public class GameScreen : MonoBehaviour {
	
	public	ScreenSystem.ScreenId	m_ScreenId;
	public	bool					m_IsClosing = false;
	
	public	virtual	void	Start ()
	{
		if (gameObject != null)
		{
			// Without a ScreenSystem instance, uiRoot stays null and only a warning is logged.
			UIRoot uiRoot = (ScreenSystem.m_Instance ? ScreenSystem.m_Instance.m_UIRoot.GetComponent<UIRoot>() : null);
			if (uiRoot != null)
			{
				UIPanel panel = null;
				if (GetComponent<UIPanel>() != null)
				{
					panel = GetComponent<UIPanel>();
					
					panel.SetAnchor(uiRoot.transform);
					panel.updateAnchors = UIRect.AnchorUpdate.OnEnable;
				}
				else
				{
					Debug.LogWarning("Game Screen seems to have no UIPanel");
				}
			}
			else
			{
				Debug.LogWarning("UI Root is null!");
			}
		}
	}
	
	public	virtual	void	Close()
	{
		NGUITools.Destroy(gameObject);
	}
	
	public	virtual	void	Open()
	{
	}

	protected void AddScreenHitToAnalytics()
	{
		if(!Analytics.gua.analyticsDisabled)
		{
			Analytics.gua.sendAppScreenHit(m_ScreenId.ToString());
		}
	}

	public	virtual	void	Resume()
	{
		
	}
	
	// Checks if tweenfinish callback isn't set. This was, at the very least,
	// causing issues for closing in FB.
	public	virtual	void	CheckTween(TweenAlpha tween)
	{
		// Only warns; the tween is still played by the caller when no finish callback is set.
		if(tween.onFinished == null)
		{
			Debug.LogWarning("Tween Callback for " + name + " not set. Something will probably break...");
		}
	}
	
	public virtual	void	HandleSystemKey(string key)
	{
		if (key == "back")
		{
		}
	}
	
	public	virtual	void	OnBack()
	{
		
	}
	
	public	virtual	void	BackgroundClicked()
	{
		
	}
}
