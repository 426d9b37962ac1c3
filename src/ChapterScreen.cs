/*
 * Lists seven chapter buttons in a scrollable grid and moves the scroll view or controller focus
 * to the player's current chapter. Start creates the buttons and maps the saved chapter ID to an
 * index. The first Update resizes the grid cells from the container size. JumpToChapter is where
 * scrolling happens and m_CurrentChapter changes.
 */
using UnityEngine;
using System;

public class ChapterScreen : GameScreen {
	
	
	
	public TweenAlpha	m_TweenIn;
	public TweenAlpha	m_TweenOut;
	
	public UIGrid						m_ChapterGrid;
	
	/// <summary>
	/// Index into m_Chapters; if the saved chapter ID matches none of the names, the serialized
	/// value is kept.
	/// </summary>
	public int							m_CurrentChapter;
	
	public GameObject					m_ChapterButtonPrefab;
	
	public UIScrollView					m_ScrollView;
	
	public UIWidget				m_ChapterContainer;
	
	public GameObject					m_UpButton;
	public GameObject					m_DownButton;
	
	private BetterList<GameObject>		m_Chapters = new BetterList<GameObject>();
	private bool justStarted = true;
	
	public	override	void	Open()
	{
		m_TweenOut.enabled = false;
		m_TweenIn.enabled = true;
		m_TweenIn.PlayForward();
	}
	
	public	override	void	Close()
	{
		CheckTween(m_TweenOut);
		
		m_TweenIn.enabled = false;
		m_TweenOut.enabled = true;
		m_TweenOut.PlayForward();
	}
	
	public	void	TweenOutDone()
	{
		base.Close();
	}
	
	public	void	TweenInDone()
	{
	}
	
	public override void Start()
	{
		base.Start();
		
		// The order of these calls sets each chapter's index and must match the ID-to-index checks
		// below.
		AddChapter("Beginner");
		AddChapter("Easy");
		AddChapter("Easy 2");
		AddChapter("Medium");
		AddChapter("Medium 2");
		AddChapter("Hard");
		AddChapter("Expert");

		string currentChapterID = Player.GetChapterID();
		if (currentChapterID == "Beginner") m_CurrentChapter = 0;
		if (currentChapterID == "Easy") m_CurrentChapter = 1;
		if (currentChapterID == "Easy 2") m_CurrentChapter = 2;
		if (currentChapterID == "Medium") m_CurrentChapter = 3;
		if (currentChapterID == "Medium 2") m_CurrentChapter = 4;
		if (currentChapterID == "Hard") m_CurrentChapter = 5;
		if (currentChapterID == "Expert") m_CurrentChapter = 6;

		// The up and down buttons are hidden for these two device models.
		if(SystemInfo.deviceModel.Equals("Amazon AFTB") || SystemInfo.deviceModel.Equals("Amazon AFTM"))
		{
			NGUITools.SetActive(m_UpButton, false);
			NGUITools.SetActive(m_DownButton, false);
		}
		
		// With controller input the current chapter gets focus; otherwise the view springs to it
		// at strength 10.
		if (ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			m_Chapters[m_CurrentChapter].GetComponent<ControllableElement>().m_Selected = true;
		}
		else
		{
			JumpToChapter(m_CurrentChapter, 10);
		}

		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
	}

	void SetToStart()
	{
		m_ChapterGrid.Reposition();
		
		m_ScrollView.ResetPosition();	
	}
	
	private void AddChapter(string chapterID)
	{
		m_Chapters.Add(NGUITools.AddChild(m_ChapterGrid.gameObject, m_ChapterButtonPrefab));
		
		m_Chapters[m_Chapters.size-1].GetComponent<ChapterButton>().InitChapter(m_ScrollView, chapterID);
		
		m_ChapterGrid.Reposition();
	}
	
	public override void OnBack()
	{

		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.Main);
	}
	
	
	
	/// <summary>
	/// Steps one chapter; JumpToChapter ignores out-of-range indices, so these do nothing at either
	/// end of the list.
	/// </summary>
	public void UpButton()
	{
		JumpToChapter(m_CurrentChapter-1, 10);
	}
	public void DownButton()
	{
		JumpToChapter(m_CurrentChapter+1, 10);
	}
	
	public void ManualClick()
	{
		if(m_Chapters.size > 0)
		{
			m_Chapters[0].GetComponent<ChapterButton>().SendMessage("OnScroll", 0.10f);
		}
	}
	
	/// <summary>
	/// Finds the index of the button that received controller focus and scrolls to it at strength
	/// 5.
	/// </summary>
	public void UpdateChapterButtonAfterControllerInput(ChapterButton button)
	{
		for(int i = 0; i < m_Chapters.size; i++)
		{
			ChapterButton b = m_Chapters[i].GetComponent<ChapterButton>();
			
			if(b != null && b == button)
			{
				JumpToChapter(i, 5);
			}
		}
	}	
	
	private void Update()
	{
		// Sizing is done in the first Update, after Start has created the buttons. Cells are 80%
		// of the container width and 110% of the first button's height, so a 1000-wide container
		// gives 800-wide cells and buttons.
		if(justStarted)
		{
			justStarted = false;
		
			float width = m_ChapterContainer.width;
		
			float newWidth = width * 0.80f;
					
			m_ChapterGrid.cellWidth = newWidth;
		
			foreach(GameObject chap in m_Chapters)
			{
				chap.GetComponent<UIWidget>().width = (int)newWidth;
			}			
		
			float newHeight = m_Chapters[0].GetComponent<UIWidget>().height * 1.10f;
		
			m_ChapterGrid.cellHeight = newHeight;
		
			m_ChapterGrid.Reposition();	
			
			ManualClick();
		}
	}

	public void JumpToChapter(int newChapter, float scrollstrength) 
	{	
		if(newChapter < 0) {
			return;
		}
		if(newChapter >= m_Chapters.size) {
			return;
		}
		
		Vector3 relativeWayPoint = m_ScrollView.transform.worldToLocalMatrix.MultiplyPoint3x4(m_Chapters[newChapter].transform.position);
		
		SpringPanel sp = SpringPanel.Begin (m_ScrollView.gameObject, -relativeWayPoint, scrollstrength);
		sp.onFinished += OnScrollFinished;
		
		m_CurrentChapter = newChapter;
	}
	
	public void OnScrollFinished(){
	}
	
	public	override	void	HandleSystemKey(string key)
	{
		
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player)
		{
			if (key == "back")
			{
			}
		}
	}
}
