/*
 * Drives one pin of the lock puzzle through its button end piece and a draggable slider. InitStart
 * greys out and disables the end-piece button and subscribes to its press events. InitActive then
 * spawns a left or right slider, ties its drag snaps to OnSliderPushedIn and OnSliderPulledOut,
 * and turns the button red. SetLocked switches the sprite between red and yellow, and locking also
 * stops dragging and pulls a pushed-in slider back out. An unlocked press toggles the slider
 * between the pin's position and m_InsidePos.
 */
using UnityEngine;

public class Pin : MonoBehaviour
{
	public enum EPinStatus
	{
		Inactive = 0,
		Active,
	};
	
	public Transform m_InsidePos;
	
	private UIButton m_PushButton;
	
	/// <summary>
	/// Starts locked, so presses on an active pin only play the cannot-be-pushed sound until
	/// SetLocked(false) is called.
	/// </summary>
	private bool m_IsLocked = true;
	
	public bool m_IsActive = false;
	public bool m_IsLeft = true;
	private GameObject m_PinObject;
	public GameObject m_EndPiece;
	
	private EPinStatus m_Status = EPinStatus.Inactive;
	private DragableBlock m_DragSetup;
	
	private bool m_PushedIn = false;

	public static string laufey = "YOUR_LICENSE_KEY_PART";


	public void InitStart()
	{
		m_PushButton = m_EndPiece.GetComponent<UIButton>();
		
		m_PushButton.normalSprite = "pinpusher_grey";
		m_PushButton.isEnabled = false;
		m_PushButton.enabled = false;
		
		UIButtonScale tempButtonScale = m_EndPiece.GetComponent<UIButtonScale>();
		tempButtonScale.enabled = false;
		
		m_PushButton.SetState(UIButtonColor.State.Disabled, true);

		RegisterAsButtonListener();
	}

	// Update is called once per frame
	void Update ()
	{
		if(m_Status != EPinStatus.Active)
		{
			return;
		}	
		
		// Restores green every frame while pushed in; for example, SetLocked(false) on a pushed-in
		// pin sets yellow, and the next frame turns it green again.
		if(m_PushedIn && m_PushButton.normalSprite != "pinpusher_green")
		{
			m_PushButton.normalSprite = "pinpusher_green";
		}
	}

	public bool IsActive()
	{
		return m_Status == EPinStatus.Active;
	}

	public void SetLocked(bool locked)
	{
		m_IsLocked = locked;
		
		if(m_EndPiece != null)
		{
			UIButton tempButton = m_EndPiece.GetComponent<UIButton>();
		
			tempButton.normalSprite = locked ? "pinpusher_red" : "pinpusher_yellow";
		}
		
		// Until InitActive runs there is no slider or drag setup, so SetLocked then only changes
		// the sprite.
		if(m_PinObject == null)
		{
			return;
		}
		
		if(locked)
		{
			// Disable dragging
			m_DragSetup.SetMovementAbilities(null, null);
			
			// Locking a pushed-in pin snaps the slider back to the pin's own position and clears
			// m_PushedIn, which also plays the pin sound.
			if(m_PushedIn)
			{
				m_PinObject.transform.position = this.transform.position;
				OnSliderPulledOut();
			}
		}
	}

	public bool IsInside ()
	{
		return m_PushedIn;
	}

	public void InitActive ()
	{
		// Makes repeat calls no-ops, so the slider is never spawned twice and the snap handlers
		// are never subscribed twice.
		if(IsActive())
		{
			return;
		}
		
		m_Status = EPinStatus.Active;
		
		// With m_IsLeft true this loads "PuzzleElements/Pin_Slider_Left"; otherwise it loads the
		// "_Right" prefab.
		m_PinObject = GameObject.Instantiate(Resources.Load("PuzzleElements/Pin_Slider_" + (m_IsLeft ? "Left" : "Right"))) as GameObject;
		m_PinObject.transform.parent = transform;
		m_PinObject.transform.position = transform.position;
		m_PinObject.transform.localScale = transform.localScale;
		
		m_DragSetup = m_PinObject.GetComponent<DragableBlock>();
		m_DragSetup.OnSnapToMin += OnSliderPulledOut;
		m_DragSetup.OnSnapToMax += OnSliderPushedIn;
		
		UIButton tempButton = m_EndPiece.GetComponent<UIButton>();
		
		tempButton.normalSprite = "pinpusher_red";
		tempButton.SetState(UIButtonColor.State.Normal, true);
		tempButton.isEnabled = true;
		tempButton.enabled = true;
		
		UIButtonScale tempButtonScale = m_EndPiece.GetComponent<UIButtonScale>();
		tempButtonScale.enabled = true;
	}

	public void OnSliderPulledOut()
	{
		MagicLockPuzzle.PlayPushedPinSFX();
		m_PushedIn = false;		
	}

	public void OnSliderPushedIn()
	{
		UIButton tempButton = m_EndPiece.GetComponent<UIButton>();
		
		tempButton.normalSprite = "pinpusher_green";
		
		m_PushedIn = true;
		MagicLockPuzzle.PlayPushedPinSFX();
	}
	
	private void RegisterAsButtonListener()
	{
		if(m_EndPiece == null)
		{
			return;
		}
		
		UIButton PinButton = m_EndPiece.GetComponent<UIButton>();
		if(PinButton != null)
		{
			UIEventListener.Get(PinButton.gameObject).onPress += OnPinButtonPressed;
		}
	}

    public void OnPinButtonPressed(GameObject go, bool bDown)
	{
		// Only the press-down edge acts; the release event is ignored.
		if(bDown) 
		{ 
			OnPinButtonTouched(go); 
		}
	}
	
    public void OnPinButtonTouched(GameObject go) 
	{
		if(!IsActive())
		{
			return;
		}

		if(m_IsLocked)
		{
			MagicLockPuzzle.PlayPinCannotBePushedSFX();
			return;
		}
		
		if(!m_PushedIn)
		{
			m_PinObject.transform.position = m_InsidePos.position;
			OnSliderPushedIn();
		}
		else
		{
			m_PinObject.transform.position = this.transform.position;
			OnSliderPulledOut();
		}
		
		// Runs only after a real move, not for inactive or locked presses.
		MagicLockPuzzle.OnPinMoved();
    }
}
