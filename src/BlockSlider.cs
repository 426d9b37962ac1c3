/*
 * Links a row slider to its parent block. After InitSlider sets the parent, drag snaps are
 * reported to Block.OnSliderMoved, and presses and drags are forwarded so that handling a slider
 * also drives the block.
 */
using UnityEngine;

public class BlockSlider : MonoBehaviour {

	public DragableBlock m_DragSetup;
	public AudioSource m_SliderSFX;

	Block m_Parent;
	bool m_SmallSlider;

	int m_RowIndex = -1;

	void OnEnable()
	{
		m_DragSetup.OnSnapToMax += OnSliderMoved;
	}

	void OnDisable()
	{
		m_DragSetup.OnSnapToMax -= OnSliderMoved;
	}

	public int GetRowIndex()
	{
		return m_RowIndex;
	}

	public Block GetBlock()
	{
		return m_Parent;
	}

	public void OnSliderMoved()
	{
		m_SliderSFX.volume = 0.75f;
		m_SliderSFX.pitch = Random.Range(0.8f, 1.2f);
		SoundSystem.PlaySoundEffect(m_SliderSFX);
		
		m_Parent.OnSliderMoved(m_RowIndex);
	}

	public bool IsSmallSlider()
	{
		return m_SmallSlider;
	}

	public void InitSlider(Block parentBlock, bool smallSlider, int rowIndex)
	{
		m_Parent = parentBlock;
		m_SmallSlider = smallSlider;
		m_RowIndex = rowIndex;
	}

	void OnPress(bool pressed)
	{
		m_Parent.Press(pressed);
		m_DragSetup.m_Active = true;
	}

	public void OnDragEnd()
	{
		if (m_Parent.GetDragDistance() > 0.025f && !IsSmallSlider())
		{
			m_DragSetup.SnapBack();
		}

		m_Parent.StopDrag();
	}
	
	/// <summary>
	/// A large slider snaps back once its block has been dragged past 0.025 and stops forwarding
	/// once it has itself moved past 0.05. Small sliders always stay active and forward.
	/// </summary>
	public void OnDrag(Vector2 delta)
	{
		if (m_Parent.GetDragDistance() > 0.025f && !IsSmallSlider())
		{
			m_DragSetup.m_Active = false;
			m_DragSetup.SnapBack();
		}

		if (!IsSmallSlider() && m_DragSetup.GetDistanceToStart() > 0.05f)
		{
			return;
		}

		if (m_Parent.GetDragDistance() > 0.025f && !IsSmallSlider())
		{
			m_DragSetup.m_Active = false;
			m_DragSetup.SnapBack();
		}
		else
		{
			m_DragSetup.m_Active = true;
		}

		m_Parent.UpdateDrag(delta);
	}

	public void SetMovementLimits(Transform start, Transform end)
	{
		m_DragSetup.m_MinPos = start;
		m_DragSetup.m_MaxPos = end;
	}
}
