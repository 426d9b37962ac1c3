/*
 * Chapter entry in a scroll list: InitChapter fills the name, star count, progress bar and trophy
 * from Player data, and a click opens the level screen, or the purchase screen when the chapter is
 * locked.
 */
using UnityEngine;

public class ChapterButton : MonoBehaviour
{
	public UILabel m_ChapterNameLabel;
	public UILabel m_StarCountLabel;
	public UIProgressBar m_ProgressBar;	
	public GameObject m_Trophy;	

	//cache
	private string m_ChapterID;
	private UIDragScrollView m_DragScrollView;

	//--------
	public void Start()
	{		
		m_DragScrollView = GetComponent<UIDragScrollView>();		
	}		

	//--------
	public void InitChapter(UIScrollView scrollview, string chapterID)
	{
		m_ChapterID = chapterID;

		// If Start has not run yet, the drag component is still null and no scroll view is
		// assigned.
		if(m_DragScrollView)
		{m_DragScrollView.scrollView = scrollview;}

		// "Easy 2" and "Medium 2" reuse their base chapter key with " 2" appended; other IDs look
		// up "Chapter_" plus the ID.
		if(chapterID == "Easy 2") 
		{ m_ChapterNameLabel.text = Localization.Get("Chapter_Easy") + " " + 2; }
		else if(chapterID == "Medium 2") 
		{ m_ChapterNameLabel.text = Localization.Get("Chapter_Medium") + " " + 2;	}
		else
		{ m_ChapterNameLabel.text = Localization.Get("Chapter_" + chapterID);}

		int starcount = Player.GetChapterStarCount(chapterID);		
		// One-digit counts are padded with a space, so 7 gives " 7/60"; 30 stars put the bar at
		// 0.5, and only exactly 60 shows the trophy.
		m_StarCountLabel.text = (starcount < 10 ? " " : string.Empty) + starcount + "/60";	//assumes 60 stars possible
		m_ProgressBar.value = starcount / 60f;
		m_Trophy.SetActive(starcount == 60);		
	}

	//--------
	public void ChapterButtonClicked()
	{
		bool chapterUnlocked = Player.IsChapterUnlocked(m_ChapterID);

		Player.SetChapterID(m_ChapterID);

		if(chapterUnlocked)
		{			
			ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.LevelScreen, null);
		}
		else
		{			
			// The level screen is queued so it can follow the purchase screen.
			Player.SetQueuedScreen(ScreenSystem.ScreenId.LevelScreen);
			ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.PurchaseScreen, ScreenSystem.m_Instance.GetCurrentScreen().gameObject);
		}
	}
}
