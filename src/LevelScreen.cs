/*
 * Shows the level grid for a chapter together with its star count out of 60. Start creates one
 * button per level, updates the star label and the all-stars effect, and schedules the rate-app
 * check. The first Update then sizes the grid cells from the grid widget's dimensions, and back
 * returns to the chapter screen.
 */
using UnityEngine;

public class LevelScreen : GameScreen {
	
	
	
	public	TweenAlpha	m_TweenIn;
	public	TweenAlpha	m_TweenOut;
	
	public	UIGrid		m_LevelGrid;
	
	private	BetterList<GameObject>		m_Levels = new BetterList<GameObject>();
	
	public	GameObject	m_LevelButtonPrefab;
	
	public	UILabel		m_LevelProgress;
	
	private	bool		justStarted = true;
	
	GameObject m_AppRateWindow = null;
	bool m_AppRateWindowOpen = false;

	public ParticleSystem m_AllStarsFX;
	
	public	override	void	Open()
	{
		m_TweenOut.enabled = false;
		m_TweenIn.enabled = true;
		m_TweenIn.PlayForward();
		
		if(!Analytics.gua.analyticsDisabled)
		{
			Analytics.gua.sendAppScreenHit("Level_" + Player.GetChapterID());
		}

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
		
		StartChapter("Beginner");
		
		int levelProgress = Player.GetChapterStarCount( Player.GetChapterID() );
		
		// Counts under 10 get a leading space, so 7 stars reads " 7/60".
		m_LevelProgress.text = ((levelProgress < 10) ? " " : "") + levelProgress + "/60";
		
		// The all-stars effect plays only at exactly 60 stars.
		if(levelProgress == 60)
		{	
			m_AllStarsFX.gameObject.SetActive(true);
			
			m_AllStarsFX.Play();
		}
		else
		{
			m_AllStarsFX.gameObject.SetActive(false);
		}
		
		if (ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			// The first level button's content takes controller focus.
			m_Levels[0].transform.GetChild(0).GetComponent<ControllableElement>().m_Selected = true;			
		}

		ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);

		// Invoke with zero delay runs the check later instead of inline.
		Invoke("CheckRateAppWindow", 0.0f);
	}
	
	private void Update()
	{
		if(justStarted)
		{
			justStarted = false;
		
			float height = m_LevelGrid.GetComponent<UIWidget>().height;		
			float width = m_LevelGrid.GetComponent<UIWidget>().width;
		
		float newSize;

		  // Portrait grids use 4 columns and landscape grids 5, with TV screens using a larger
		  // width divisor. The smaller of cell width and height sets the button size. Example: a
		  // 900x1600 grid gives 200 by about 305, so 200; a non-TV 1600x900 grid gives about 305
		  // by 231, so 231.
		  if(height > width)
		  {
			float cell_w_size = width / 4.50f;
			float cell_h_size = height / 5.25f;
			
			m_LevelGrid.maxPerLine = 4;
			m_LevelGrid.cellWidth = cell_w_size;
			m_LevelGrid.cellHeight = cell_h_size;
			
			if(cell_h_size < cell_w_size)
			{
				cell_w_size = cell_h_size;
			}
			
			newSize = cell_w_size;
		  }
		  else
		  {
				float cell_w_size = 0.0f;
				float cell_h_size = 0.0f;
				
			if (ScreenSystem.m_Instance.IsTVScreen())
			{
				cell_w_size = width / 7.50f;
				cell_h_size = height / 4.2f;
			
				m_LevelGrid.maxPerLine = 5;
				m_LevelGrid.cellWidth = cell_w_size;
				m_LevelGrid.cellHeight = cell_h_size;
			}
			else
			{
				cell_w_size = width / 5.25f;
				cell_h_size = height / 3.9f;
			
				m_LevelGrid.maxPerLine = 5;
				m_LevelGrid.cellWidth = cell_w_size;
				m_LevelGrid.cellHeight = cell_h_size;
			}
		
			if(cell_h_size < cell_w_size)
			{
				cell_w_size = cell_h_size;
			}
			
			newSize = cell_w_size;
		  }

			// Buttons take 85% of that size, and the particle system on the fourth child of each
			// button's content gets 1.5 times its start size; justStarted limits this to one pass,
			// so the scaling does not compound.
			foreach(GameObject lvl in m_Levels)
			{
				lvl.transform.GetChild(0).GetComponent<UIWidget>().width = (int)(newSize * 0.85f);
				
				float orgSize = lvl.transform.GetChild(0).transform.GetChild(3).GetComponent<ParticleSystem>().startSize;
				
				lvl.transform.GetChild(0).transform.GetChild(3).GetComponent<ParticleSystem>().startSize = orgSize * 1.5f;
				
			}				
				
			m_LevelGrid.Reposition();
		}
	}
	
	/// <summary>
	/// Skipped while closing or once the suppression preference is 1; otherwise the rate window
	/// opens only when the player's level number is 19.
	/// </summary>
	public void CheckRateAppWindow()
	{
		if(m_IsClosing)
		{
			return;
		}
		
		int suppressRateAppWin = PlayerPrefs.GetInt("SuppressRateAppScreen", 0);
	
		if(suppressRateAppWin == 1)
		{
			return;
		}
	
      	if(Player.GetLevelNr() == 19)
      	{
          m_AppRateWindow = NGUITools.AddChild(ScreenSystem.m_Instance.m_UIRoot.gameObject, Resources.Load("UIElements/RateWindow") as GameObject);
          m_AppRateWindow.GetComponent<RateWindow>().OnCloseCallback += OnRateWindowClosed;

          m_AppRateWindowOpen = true;
      }
	}
	
  	public void OnRateWindowClosed()
  	{
      	m_AppRateWindowOpen = false;
  	}
  
	/// <summary>
	/// Creates LEVELS_PER_CHAPTER buttons and initialises each one with its zero-based index.
	/// </summary>
	private void StartChapter(string chapterID)
	{	
		for(int i = 0; i < Player.LEVELS_PER_CHAPTER; i++) {
			m_Levels.Add(NGUITools.AddChild(m_LevelGrid.gameObject, m_LevelButtonPrefab));
			
			m_Levels[i].transform.GetChild(0).GetComponent<LevelButton>().InitLevelButton(i);
		}
	}
	
	public	override void OnBack()
	{

		ScreenSystem.m_Instance.SwitchToScreen(ScreenSystem.ScreenId.ChapterScreen);
	}
	
	public	void	SelectLevel()
	{
	}
	
	public	override	void	HandleSystemKey(string key)
	{
		if(m_IsClosing)
		{
			return;
		}
	}
}
