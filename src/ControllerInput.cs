/*
 * Turns gamepad and keyboard input into navigation over a list of ControllableElement components.
 * UpdateElements rebuilds that list, either from the whole scene or from one subtree, and adopts
 * the element that is flagged as selected. Update reads the InControl action set built by
 * AddInputBindings and turns stick flicks and D-pad or arrow presses into one MoveDirection per
 * press. It routes that step to MoveSelection or MoveSlider. MoveSelection feeds UpdateSelection,
 * which either pushes a selected puzzle block into an empty cell or hands focus to the nearest
 * element found by GetClosestElement, while Select clicks the current element and Back is routed
 * by element type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using InControl;

public class ControllerInput : MonoBehaviour {
	/// <summary>
	/// Minimum stick deflection, measured as vector magnitude, that counts as a push; the stick
	/// must drop back under it before another push is read, so one flick gives one step.
	/// </summary>
	private const float STICK_THRESHOLD = 0.05f;
	/// <summary>
	/// Direction of a single navigation step; None means no step this frame.
	/// </summary>
	public enum MoveDirection {
		Left,
		Right,
		Up,
		Down,
		None
	}
	
	//Will track Controller Input
	#region Player Actions
	private PlayerActions m_PlayerActions;
	/// <summary>
	/// Refreshed from InputManager.ActiveDevice on every enabled frame, so stick values come from
	/// whichever device is active.
	/// </summary>
	private InputDevice m_Device;
	private InputControl m_PlayerControl;
	/// <summary>
	/// Gates navigation, selection and UpdateElements, and is set from Start by
	/// SetControllerInputAllowed. Back handling in Update still runs when this is false, but the
	/// slider and puzzle-piece cases then do nothing.
	/// </summary>
	public bool m_ControllerInputAllowed;
	private TwoAxisInputControl m_FilteredDirection;

	/// <summary>
	/// Current focus and the origin for every navigation step. It is only replaced when a new
	/// element is found or flagged, so it can outlive a rebuilt m_AllElements.
	/// </summary>
	public ControllableElement m_SelectedElement;
	public ControllableElement m_LastSelectedBlock;
	
	public PlayerAction Select;
	public PlayerAction Back;
	public PlayerAction Left;
	public PlayerAction Right;
	public PlayerAction Up;
	public PlayerAction Down;
	public PlayerTwoAxisAction Move;
	#endregion

	#region local variables
	/// <summary>
	/// Navigation candidates, rebuilt by UpdateElements; GetClosestElement searches only this list.
	/// </summary>
	private BetterList<ControllableElement> m_AllElements = new BetterList<ControllableElement>();
	/// <summary>
	/// Set by MoveSelection just before it calls UpdateSelection, which reads it to pick the
	/// neighbour cell of a puzzle block; calling UpdateSelection directly would use whatever step
	/// came last.
	/// </summary>
	private MoveDirection m_LastMovementDir;
	private bool m_InPuzzleMode = false;
	/// <summary>
	/// Latch set when a stick push is consumed and cleared once the stick returns under
	/// STICK_THRESHOLD; while it is set, further stick motion produces no step.
	/// </summary>
	private bool WaitingForStickRelease;
	/// <summary>
	/// Latch for the four direction actions: it is set on the first press and cleared by a release
	/// of any of them.
	/// </summary>
	private bool WaitingForDPadRelease;
	#endregion
	
	#region initialization
	// Use this for initialization
	void Awake () {
		// Created in Awake so it exists before the first Update; its 0.5 state threshold applies
		// to the filtered stick value.
		m_FilteredDirection = new TwoAxisInputControl();
		m_FilteredDirection.StateThreshold = 0.5f;
	}
	
	public void Start(){
		// Permission is decided before bindings are created, and AddInputBindings has to run
		// before the first Update, because Update reads m_PlayerActions for Back even when
		// navigation is off.
		SetControllerInputAllowed();

		AddInputBindings();
	}

	public void SetControllerInputAllowed()
	{
		bool useController = false;
		bool useXbox = false;
		string[] ar = Input.GetJoystickNames();
		// Any device known to InControl counts as a connected controller.
		if (InputManager.Devices.Count > 0) 
		{
			useController = true;
		}
		
		string deviceModel = SystemInfo.deviceModel;
		if (deviceModel == "Amazon AFTB" || deviceModel == "Amazon AFTM")
		{
			useXbox = true;
		}
		
		if (useXbox)
		{
			m_ControllerInputAllowed = true;
		}
		else
		{
			m_ControllerInputAllowed = true;
		}
	}

#endregion

	#region public methods

	/// <summary>
	/// With Target null, every active Transform in the scene is scanned; otherwise Target and its
	/// children are. Puzzle blocks are dropped when Target has a Block, sliders are kept only when
	/// Target has a Block, end pieces showing the grey pusher sprite are dropped, and the solve
	/// button is kept only while the puzzle is solved with empty index 0. When setSelected is
	/// false, the flagged element is adopted without calling Select on it.
	/// </summary>
	public void UpdateElements(Transform Target = null, bool setSelected = true){
		if (!m_ControllerInputAllowed){
			return;
		}

		// Empties the previous list so elements from an earlier scan are no longer candidates.
		m_AllElements.Release();
		Transform[] TempElements = null;
		if (Target == null){
			TempElements = GameObject.FindObjectsOfType(typeof(Transform)) as Transform[];
		}
		else {
			TempElements = Target.gameObject.GetComponentsInChildren<Transform>();
		}
		
		foreach (Transform element in TempElements){

			ControllableElement cE = element.GetComponent<ControllableElement>();
		
			//Check if the element is alreay in the List
			if (m_AllElements.Contains(cE)){
				continue;
			}

			if (cE != null){
				//Block clicked
				if (Target != null && Target.GetComponent<Block>() != null){
					if (cE.m_PuzzleBlock)
					{
						continue;
					}
				}

				if (cE.m_PuzzleSlider)
				{
					if (Target == null)
						continue;

					if (Target.GetComponent<Block>() == null )
						continue;
				}

				if (cE.m_PuzzleEndPiece && cE.gameObject.GetComponent<UISprite>().spriteName == "pinpusher_grey"){
					continue;
				}

				if (cE.m_SolveButton && (MagicLockPuzzle.IsPuzzleSolved() == false || MagicLockPuzzle.GetEmptyIndex() != 0)){
					continue;
				}

				m_AllElements.Add(cE);
			}
		}
		
		// Only the first flagged element is adopted; if none is flagged, m_SelectedElement keeps
		// its previous value.
		foreach (ControllableElement element in m_AllElements){
			if (element.m_Selected){
				m_SelectedElement = element;
				if (setSelected){
					m_SelectedElement.Select();
				}
				break;
			}
		}
	}
#endregion
	//Update Inputs
	bool m_bEnabled = true;
	/// <summary>
	/// Master switch checked first in Update; while it is false no input is read at all, Back
	/// included.
	/// </summary>
	public void EnableInput(bool enable)
	{
		m_bEnabled = enable;
	}

	public void Update () {
		if (m_bEnabled == false)
			return;

		//Only work if controller input is allowed
		if (m_ControllerInputAllowed) {
			m_Device = InputManager.ActiveDevice;

			MoveDirection analogStickMovementDirection = MoveDirection.None;


			// The dominant axis decides the step: a stick at (0.3, -0.6) has the larger |y| and a
			// negative y, so the step is Down. Equal axes fall to the vertical branch.
			if (m_PlayerActions.MoveAnalogStick.WasPressed && WaitingForStickRelease == false){
				if (m_Device.Direction.Value.magnitude > STICK_THRESHOLD){
					WaitingForStickRelease = true;
					if (Mathf.Abs(m_Device.Direction.Value.normalized.x) > Mathf.Abs (m_Device.Direction.Value.normalized.y)){
						if (m_Device.Direction.Value.normalized.x > 0f){
							analogStickMovementDirection = MoveDirection.Right;
						}
						else {
							analogStickMovementDirection = MoveDirection.Left;
						}
					}
					else {
						if (m_Device.Direction.Value.normalized.y > 0f){
							analogStickMovementDirection = MoveDirection.Up;
						}
						else {
							analogStickMovementDirection = MoveDirection.Down;
						}
					}
				}		
			}

			// Re-arms stick input only once the magnitude falls under STICK_THRESHOLD again.
			if (WaitingForStickRelease){
				if (m_Device.Direction.Value.magnitude < STICK_THRESHOLD){
					WaitingForStickRelease = false;
				}
			}

			#region analog input for menu nav
			m_FilteredDirection.Filter( m_Device.Direction, Time.deltaTime );

			// Direction actions are tested after the stick and overwrite its step, and later
			// checks win among them, so Up and Right pressed in the same frame give Right.
			if (WaitingForDPadRelease == false )
			{
				if( m_PlayerActions.Up.WasPressed )
				{
					WaitingForDPadRelease = true;
					analogStickMovementDirection = MoveDirection.Up;
				}
				if ( m_PlayerActions.Down.WasPressed )
				{
					WaitingForDPadRelease = true;
					analogStickMovementDirection = MoveDirection.Down;
				}
				if ( m_PlayerActions.Left.WasPressed )
				{
					WaitingForDPadRelease = true;
					analogStickMovementDirection = MoveDirection.Left;
				}
				if ( m_PlayerActions.Right.WasPressed )
				{
					WaitingForDPadRelease = true;
					analogStickMovementDirection = MoveDirection.Right;
				}
			}
			else if(  
			         m_PlayerActions.Up.WasReleased || 
			         m_PlayerActions.Down.WasReleased || 
			         m_PlayerActions.Left.WasReleased || 
			         m_PlayerActions.Right.WasReleased 
			         )
			{
				WaitingForDPadRelease = false;
			}
			#endregion

			// Up and Down always move the selection, even from a slider.
			if (analogStickMovementDirection == MoveDirection.Up || analogStickMovementDirection == MoveDirection.Down)
			{
				MoveSelection(analogStickMovementDirection);
			}

			if (analogStickMovementDirection == MoveDirection.Left || analogStickMovementDirection == MoveDirection.Right)
			{
				// Left and Right on a selected slider move the slider itself rather than the
				// selection.
				if (m_SelectedElement != null && m_SelectedElement.m_PuzzleSlider)
				{
					MoveSlider(analogStickMovementDirection);
				}
				else 
				{
					MoveSelection(analogStickMovementDirection);
				}
			}



			// Select acts on press, while Back below acts on release.
			if (m_PlayerActions.Select.WasPressed) {
				ClickElement ();
			}
		}

		// For a puzzle block or end piece, Back deselects it, moves focus to the puzzle screen's
		// back button and re-scans the whole scene to adopt the new selection. On a slider it goes
		// to the element's BackKey; any other element, or no selection, goes to the current
		// screen's GameScreen.OnBack.
		if (m_PlayerActions.Back.WasReleased){
			if (m_SelectedElement != null){
				if (m_SelectedElement.m_PuzzleSlider){
					if (m_ControllerInputAllowed){
						BackOnElement();
					}
				}
				else if (m_SelectedElement.m_PuzzleBlock || m_SelectedElement.m_PuzzleEndPiece){
					if (m_ControllerInputAllowed){
						m_SelectedElement.Unselect();
						ScreenSystem.m_Instance.GetCurrentScreen().GetComponent<PuzzleScreen>().SelectBackButton();
						UpdateElements(null, true);
					}
				}
				else {
					ScreenSystem.m_Instance.GetCurrentScreen().GetComponent<GameScreen>().OnBack();
				}
			}
			else {
				ScreenSystem.m_Instance.GetCurrentScreen().GetComponent<GameScreen>().OnBack();
			}
		}
	}
	
	/// <summary>
	/// Maps the step to a world-axis unit vector (Up = +y, Right = +x). None leaves a zero vector,
	/// whose dot product with every element is 0, so GetClosestElement finds nothing and the
	/// selection stays.
	/// </summary>
	public void MoveSelection (MoveDirection dir){
		Vector3 direction = new Vector3(0f,0f,0f);
		switch (dir){
		case MoveDirection.Up:
			direction.y = 1;
			break;
		case MoveDirection.Down:
			direction.y = -1;
			break;
		case MoveDirection.Left:
			direction.x = -1;
			break;
		case MoveDirection.Right:
			direction.x = 1;
			break;
		}

		m_LastMovementDir = dir;
		UpdateSelection(direction);
	}

	public void ClickElement(){
		if (m_SelectedElement != null){
			m_SelectedElement.Click();
		}
	}

	public void BackOnElement(){
		if (m_SelectedElement != null){
			m_SelectedElement.BackKey();
		}
	}
	
	/// <summary>
	/// For a selected puzzle block, a step first tries to move the block itself. That happens when
	/// the cell in m_LastMovementDir is empty, the nearest element that way is not the solve
	/// button, and DragableBlock.CanMove allows it; the selection then stays put. Otherwise focus
	/// passes to the nearest element in the given direction, and nothing changes if none qualifies.
	/// </summary>
	public void UpdateSelection(Vector3 direction){
		// With nothing selected there is no element to move from.
		if (m_SelectedElement == null){
			return;
		}

		//Changes for autonomous block
		if (m_SelectedElement.m_PuzzleBlock){

			// A puzzle block is expected to carry both a Block and a DragableBlock component.
			Block blockComponent = m_SelectedElement.gameObject.GetComponent<Block>();

			//Direction left for analog input
			if (m_LastMovementDir == MoveDirection.Left)
			{
				if (blockComponent.IsBlockNextToEmptySpace(MagicLockPuzzle.BlockDirection.Left)){
					//Only do it if there is no pusher to move towards
					if (!ElementInDirectionIsSolveButton(direction)
					    && m_SelectedElement.gameObject.GetComponent<DragableBlock>().CanMove())
					    {
					    	m_SelectedElement.gameObject.GetComponent<DragableBlock>().MoveAutomatically();
					    	return;
					    }
				}
			}

			//Direction right for analog input
			if (m_LastMovementDir == MoveDirection.Right)
			{
				if (blockComponent.IsBlockNextToEmptySpace(MagicLockPuzzle.BlockDirection.Right)){
					//Only do it if there is no pusher to move towards
					if (!ElementInDirectionIsSolveButton(direction)
					    && m_SelectedElement.gameObject.GetComponent<DragableBlock>().CanMove())
					    {
					    	m_SelectedElement.gameObject.GetComponent<DragableBlock>().MoveAutomatically();
					    	return;
					    }
				}
			}

			//Direction up for analog input
			if (m_LastMovementDir == MoveDirection.Up)
			{
				if (blockComponent.IsBlockNextToEmptySpace(MagicLockPuzzle.BlockDirection.Above)){
					//Only do it if there is no pusher to move towards
					if (!ElementInDirectionIsSolveButton(direction)
					    && m_SelectedElement.gameObject.GetComponent<DragableBlock>().CanMove())
					    {
					    	m_SelectedElement.gameObject.GetComponent<DragableBlock>().MoveAutomatically();
					    	return;
					    }
				}
			}

			//Direction down for analog input
			if (m_LastMovementDir == MoveDirection.Down)
			{
				if (blockComponent.IsBlockNextToEmptySpace(MagicLockPuzzle.BlockDirection.Below)){
					//Only do it if there is no pusher to move towards
					if (!ElementInDirectionIsSolveButton(direction)
					    && m_SelectedElement.gameObject.GetComponent<DragableBlock>().CanMove())
					    {
					    	m_SelectedElement.gameObject.GetComponent<DragableBlock>().MoveAutomatically();
					    	return;
					    }
				}
			}
		}



		ControllableElement newSelectedElement = GetClosestElement(direction);
		if (newSelectedElement == null){
			return;
		}
		
		m_SelectedElement.Unselect();
		m_SelectedElement = newSelectedElement;
		m_SelectedElement.Select();
	}
	
	/// <summary>
	/// A solve button in the step's direction blocks the automatic push, so the same step moves
	/// focus onto the button instead.
	/// </summary>
	public bool ElementInDirectionIsSolveButton(Vector3 direction){
		ControllableElement newSelectedElement = GetClosestElement(direction);
		if (newSelectedElement == null){
			return false;
		}
		
		if (newSelectedElement.m_SolveButton){
			return true;
		}
		
		return false;
	}

	//This is different, so slider don't take into consideration the canmove status of the row
	public void MoveSlider (MoveDirection dir){
		// Called only from Update, for Left or Right while a slider is selected. It needs a
		// BlockSlider on the selected element, does nothing while either drag limit is unset, and
		// hands the row index and raw direction to the owning block.
		BlockSlider blockSlider = m_SelectedElement.gameObject.GetComponent<BlockSlider>();
		if (blockSlider.m_DragSetup.m_MaxPos == null || blockSlider.m_DragSetup.m_MinPos == null){
			return;
		}

		//Force moving without seeing if we can move or not
		blockSlider.GetBlock().MoveSlider(blockSlider.GetRowIndex(), dir);
	}
	
	/// <summary>
	/// Works in two passes. The first keeps elements whose direction from the selection lies within
	/// 45 degrees of the step, which means a dot product of unit vectors above cos 45° ≈ 0.707; the
	/// second returns the nearest of those. Moving Right (1,0,0), an element offset by (2,1) has a
	/// unit vector of (0.894,0.447) and a dot of 0.894, so it qualifies, while one at (1,2) gives
	/// 0.447 and is skipped. m_SelectedElement must be set.
	/// </summary>
	public ControllableElement GetClosestElement(Vector3 direction){
		//Calculate the angle from our direction vector to the element vector to see which has the closest angle
		float threshold = Mathf.Cos(45 * Mathf.Deg2Rad);
		
		//We will caculate all elements logic to see if they're in our Direction (inside the Threshold)
		BetterList<ControllableElement> elementsInThreshold = new BetterList<ControllableElement>();

		if (m_AllElements.size == 0){
			return null;
		}

		//Pre-build our list for faster nearest element lookup
		foreach (ControllableElement controllableElement in m_AllElements){
			if (controllableElement != m_SelectedElement){
				Vector3 elementPos = controllableElement.transform.position - m_SelectedElement.transform.position;
				elementPos.Normalize();
				float dot = Vector3.Dot(direction,elementPos);
				if (dot > threshold){
					elementsInThreshold.Add(controllableElement);
				}
			}
		}

		if ( elementsInThreshold.size == 0)
			return null;
		
		// -1 means no distance yet, so the first candidate is always taken; on equal distances the
		// earlier entry wins.
		float lowestDist = -1.0f;
		ControllableElement newSelectedElement = null;
		
		//Find nearest element
		foreach (ControllableElement controllableElement in elementsInThreshold){
			Vector3 elementPos = controllableElement.transform.position - m_SelectedElement.transform.position;
			if (lowestDist < 0.0f || elementPos.magnitude < lowestDist){
				lowestDist = elementPos.magnitude;
				newSelectedElement = controllableElement;
			}
		}

		return newSelectedElement;
	}

#region Input handling
	
	/// <summary>
	/// Arrow keys and the D-pad share the four direction actions. MoveAnalogStick is bound to all
	/// four left-stick directions and only signals that the stick moved, while Update reads the
	/// actual direction from the device.
	/// </summary>
	public void AddInputBindings()
	{
		m_PlayerActions = new PlayerActions();
		m_PlayerActions.MoveAnalogStick.AddDefaultBinding( InputControlType.LeftStickUp );
		m_PlayerActions.MoveAnalogStick.AddDefaultBinding( InputControlType.LeftStickDown );
		m_PlayerActions.MoveAnalogStick.AddDefaultBinding( InputControlType.LeftStickRight );
		m_PlayerActions.MoveAnalogStick.AddDefaultBinding( InputControlType.LeftStickLeft );
		
		
		m_PlayerActions.Left.AddDefaultBinding( Key.LeftArrow );
		m_PlayerActions.Left.AddDefaultBinding( InputControlType.DPadLeft );
		
		m_PlayerActions.Right.AddDefaultBinding( Key.RightArrow );
		m_PlayerActions.Right.AddDefaultBinding( InputControlType.DPadRight );
		
		m_PlayerActions.Up.AddDefaultBinding( Key.UpArrow );
		m_PlayerActions.Up.AddDefaultBinding( InputControlType.DPadUp );
		
		m_PlayerActions.Down.AddDefaultBinding( Key.DownArrow );
		m_PlayerActions.Down.AddDefaultBinding( InputControlType.DPadDown );
		
		m_PlayerActions.Select.AddDefaultBinding( Key.Space );
		m_PlayerActions.Select.AddDefaultBinding( InputControlType.Action1 );
		m_PlayerActions.Select.AddDefaultBinding( InputControlType.Button0 );
		
		m_PlayerActions.Back.AddDefaultBinding( Key.Backspace );
		m_PlayerActions.Back.AddDefaultBinding( Key.Escape );
		m_PlayerActions.Back.AddDefaultBinding( InputControlType.Button1 );
		m_PlayerActions.Back.AddDefaultBinding( InputControlType.Action2 );
	}
#endregion
}


/// <summary>
/// Named InControl action set; it only creates the actions, and ControllerInput.AddInputBindings
/// attaches their bindings.
/// </summary>
public class PlayerActions : PlayerActionSet
{
	public PlayerAction Left;
	public PlayerAction Right;
	public PlayerAction Up;
	public PlayerAction Down;
	public PlayerAction Select;
	public PlayerAction Back;
	public PlayerAction BackOnSlider;
	public PlayerAction MoveAnalogStick;
	
	
	public PlayerActions()
	{
		//Navigation
		Left = CreatePlayerAction( "Left" );
		Right = CreatePlayerAction( "Right" );
		Up = CreatePlayerAction( "Up" );
		Down = CreatePlayerAction( "Down" );
		Select = CreatePlayerAction( "Select" );
		Back = CreatePlayerAction( "Back" );
		BackOnSlider = CreatePlayerAction( "BackOnSlider" );
		MoveAnalogStick = CreatePlayerAction( "MoveAnalogStick" );
	}
}
