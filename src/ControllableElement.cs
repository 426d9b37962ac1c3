/*
 * Handles controller navigation for a UI or puzzle element: a highlight that follows selection,
 * and a Click that turns a controller press into the element's own action. Several flags can be
 * true at once. Focus moves through ScreenSystem.m_Instance.m_ControllerInput, whose
 * m_SelectedElement and m_LastSelectedBlock let a block hand focus to a slider and back.
 */
using UnityEngine;

public class ControllableElement : MonoBehaviour
{
	public UISprite m_HighlightTexture;
	public bool m_SimpleButton = true;
	public bool m_PuzzleBlock = false;
	public bool m_PuzzleEndPiece = false;
	public bool m_SolveButton = false;	
	public bool m_PuzzleSlider = false;
	public bool m_Selected = false;
	private UIButton m_Button;
	private Color m_BlockColor;
	public enum ElementType { SimpleButton, PuzzleBlock, PuzzleEndPiece, PuzzleSolveButton, PuzzleSlider, None };
	public ElementType m_ElementType = ElementType.None;

	//--------
	void Start()
	{
		// An element starts highlighted only when it is flagged m_Selected and controller input is
		// allowed.
		m_Button = GetComponent<UIButton>();	
		if(m_Selected && ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{
			Select();
		}
		else
		{Unselect();}
	}

	//--------
	public void Select()
	{
		// Only these three kinds set m_Selected; end pieces and solve buttons just show the
		// highlight.
		if(m_SimpleButton || m_PuzzleBlock || m_PuzzleSlider)
		{
			m_Selected = true;
			NGUITools.SetActive(m_HighlightTexture.gameObject, true);			

			// A chapter button also notifies the current screen's ChapterScreen component.
			ChapterButton chapButton = gameObject.GetComponent<ChapterButton>();
			if(chapButton != null)
			{
				ScreenSystem.m_Instance.GetCurrentScreen().GetComponent<ChapterScreen>().UpdateChapterButtonAfterControllerInput(chapButton);
			}
		}		
		else if(m_PuzzleEndPiece)
		{
			NGUITools.SetActive(m_HighlightTexture.gameObject, true);
		}
		else if(m_SolveButton)
		{
			NGUITools.SetActive(m_HighlightTexture.gameObject, true);			
		}
	}

	//--------
	public void Unselect()
	{
		if(m_SimpleButton || m_PuzzleEndPiece || m_SolveButton || m_PuzzleBlock || m_PuzzleSlider)
		{
			m_Selected = false;
			if(m_HighlightTexture != null)
				NGUITools.SetActive(m_HighlightTexture.gameObject, false);
		}
	}

	//--------
	public void BackKey()
	{
		if(!ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed)
		{return;}

		// Backing out of a slider returns focus to the block that opened it, then refreshes all
		// elements.
		if(ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement.m_PuzzleSlider)
		{		
			ScreenSystem.m_Instance.m_ControllerInput.m_LastSelectedBlock.m_Selected = true;
			ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement.Unselect();
			ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(null, true);
		}
	}

	//--------
	public void Click()
	{
		// These checks are independent, so each matching flag runs its own action; the first three
		// need a UIButton.
		if(m_SimpleButton && m_Button != null)
		{
			m_Button.SendMessage("OnClick");
		}
		if(m_PuzzleEndPiece && m_Button != null)
		{
			gameObject.SendMessage("OnPress", true);
		}
		if(m_SolveButton && m_Button != null)
		{			
			gameObject.SendMessage("OnClick", true);			
		}
		if(m_PuzzleBlock)
		{			
			// Opens the block's first non-null slider instead; the block rotates only when every
			// slider slot is empty.
			bool rotatePuzzle = true;
			//Check for sliders to select first, other wise just rotate the block
			foreach(GameObject slider in GetComponent<Block>().m_Sliders)
			{
				if(slider != null)
				{					
					// This is remembered so BackKey can return focus here.
					ScreenSystem.m_Instance.m_ControllerInput.m_LastSelectedBlock = ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement; 
					//setup the sliders to be opened
					ScreenSystem.m_Instance.m_ControllerInput.m_SelectedElement.Unselect();
					slider.GetComponent<ControllableElement>().m_Selected = true;												
					ScreenSystem.m_Instance.m_ControllerInput.UpdateElements(transform, true);

					rotatePuzzle = false;
					break;
				}	
			}

			if(rotatePuzzle)
			{GetComponent<Block>().RotateBlock();}
		}
		if(m_PuzzleSlider)
		{			
			// The slider must sit two levels below its Block.
			transform.parent.parent.GetComponent<Block>().RotateBlock();
		}
	}
}
