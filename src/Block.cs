/*
 * Models one three-row block of a sliding lock puzzle. BlockDefinition holds a block's layout as
 * data, generated at random or read from a four-letter string. The Block component builds row
 * pieces from that layout, animates arrival, rotation and refused rotation, and answers which rows
 * can take something in from the left or right. Rotation is kept as a flag instead of reordering
 * rows, so CanIntake and IsSliderExtended map rows 0 and 2, and left and right, through that flag.
 * Sliders report snaps through OnSliderMoved, which updates the stored marker and asks
 * MagicLockPuzzle to recompute limits. UpdateSliderMovement then sets how far each slider may
 * move, given the neighbouring block.
 */
using UnityEngine;

public class Block : MonoBehaviour
{
	/// <summary>
	/// Indexed by the ERowDefinition value: E is Empty, L Left, R Right, B Both, s SmallSlider and
	/// S LargeSlider. A block's string form is one orientation letter followed by one of these per
	/// row.
	/// </summary>
	private const string ROW_LETTERS = "ELRBsS";

	/// <summary>
	/// Serializable plain layout of a block: the three row kinds in stored top-to-bottom order, the
	/// rotation flag, and each small slider's starting marker, 1 or 2.
	/// </summary>
	[System.Serializable]
	public class BlockDefinition
	{
		public ERowDefinition[] m_Rows = new ERowDefinition[3];
		public bool m_Rotated = false;
		public int[] m_SliderPos = new int[3] { 1, 1, 1 };

		/// <summary>
		/// Expects at least four characters, and any first character other than 'R' means
		/// unrotated. Example: "RLEs" gives a rotated block with rows Left, Empty, SmallSlider.
		/// Slider positions are not part of the string and keep their current values.
		/// </summary>
		public void ReadFromString(string blockString)
		{
			m_Rotated = (blockString[0].CompareTo('R') == 0);
			for (int i = 0; i < 3; ++i)
			{
				char c = blockString[1 + i];
				int rowIdx = ROW_LETTERS.IndexOf(c);
				m_Rows[i] = (ERowDefinition)rowIdx;
			}
		}

		/// <summary>
		/// Returns the row as seen after rotation: a rotated block is read bottom to top, and its
		/// Left and Right openings swap sides. Example: rows Left, Empty, SmallSlider rotated give
		/// GetRow(0) SmallSlider and GetRow(2) Right.
		/// </summary>
		public ERowDefinition GetRow(int index)
		{
			if (!m_Rotated)
				return m_Rows[index];

			var row = m_Rows[2 - index];
			if (row == ERowDefinition.Left)
				return ERowDefinition.Right;
			else if (row == ERowDefinition.Right)
				return ERowDefinition.Left;

			return row;
		}

		/// <summary>
		/// Inverse of ReadFromString, writing U for unrotated; rows are written in stored order
		/// whatever the rotation.
		/// </summary>
		public string GetBlockAsString()
		{
			string result = string.Empty;
			result += m_Rotated ? "R" : "U";
			result += ROW_LETTERS[(int)m_Rows[0]];
			result += ROW_LETTERS[(int)m_Rows[1]];
			result += ROW_LETTERS[(int)m_Rows[2]];
			return result;
		}

		/// <summary>
		/// Weighted pick over a total of 29: 0–7 is a small slider, 8–9 both, 10–14 left or right,
		/// 15–20 empty, and 21–28 a large slider. Buckets are tested in this order, each
		/// subtracting its weight, so changing one weight shifts every later bucket.
		/// </summary>
		private ERowDefinition GetRandomRow()
		{
			int bothOdds = 2;
			int slotOdds = 5;
			int blockOdds = 6;
			int sliderSmallOdds = 8;
			int sliderLargeOdds = 8;

			int margin = bothOdds + slotOdds + blockOdds + sliderSmallOdds + sliderLargeOdds;
			// Integer Random.Range excludes the upper bound, giving 0 to margin - 1.
			int valueToUse = Random.Range(0, margin);
			// SMALL SLIDER
			if (valueToUse < sliderSmallOdds)
			{
				return ERowDefinition.SmallSlider;
			}

			valueToUse -= sliderSmallOdds;
			// BOTH ROWS
			if (valueToUse < bothOdds)
			{
				return ERowDefinition.Both;
			}

			valueToUse -= bothOdds;
			// BLOCK WITH LEFT OR RIGHT OPENING
			if (valueToUse < slotOdds)
			{
				// Each side gets half of this bucket: 1 picks Left and 0 picks Right.
				return ((Random.Range(0, 2) > 0) ? ERowDefinition.Left : ERowDefinition.Right);
			}

			valueToUse -= slotOdds;
			// NO OPENINGS
			if (valueToUse < blockOdds)
			{
				return ERowDefinition.Empty;
			}

			valueToUse -= blockOdds;
			// LARGE SLIDER
			if (valueToUse < sliderLargeOdds)
			{
				return ERowDefinition.LargeSlider;
			}

			valueToUse -= sliderLargeOdds;

			// Reached only if the tested weights do not add up to margin.
			Debug.LogError("Something went wrong with the odds during block creation. Please fix your math. Rand: " + valueToUse);
			return ERowDefinition.Empty;
		}

		/// <summary>
		/// Rolls each row independently. Only small sliders get a random start marker, 1 or 2;
		/// other rows keep what m_SliderPos already holds.
		/// </summary>
		public void GenerateRandom(bool useSimpleSetup)
		{
			for (int i = 0; i < 3; ++i)
			{
				m_Rows[i] = GetRandomRow();

				if (m_Rows[i] == ERowDefinition.SmallSlider)
				{
					m_SliderPos[i] = Random.Range(1, 3);
				}
			}

			if (useSimpleSetup)
			{
				// Applied after rolling, so the middle row is Empty in simple setups even if a
				// slider marker was drawn for it.
				m_Rows[1] = ERowDefinition.Empty;
			}
		}
	}

	public enum ERowDefinition
	{
		Empty = 0,
		Left = 1,
		Right = 2,
		Both = 3,

		SmallSlider = 4,
		LargeSlider = 5,
		LAST = 7
	}

	/// <summary>
	/// One parent object per row; pieces made by AddObjToRow are parented here and take its
	/// position and scale.
	/// </summary>
	public GameObject[] m_Rows;
	/// <summary>
	/// Per-row channel and slider objects, null where a row has no slider; indexed by stored row,
	/// not rotated row.
	/// </summary>
	public Channel[] m_Channels = new Channel[3];
	public GameObject[] m_Sliders = new GameObject[3];
	/// <summary>
	/// Logical marker of each row's slider. Small sliders use 1 and 2; large sliders use 1 when
	/// retracted and 2 or 0 when extended.
	/// </summary>
	public int[] m_SliderPos = new int[3] { 1, 1, 1 };

	public DragableBlock m_DragSetup;
	public TweenScale m_RotateScale;
	public TweenRotation m_RotateFW;
	public TweenRotation m_RotateBW;
	public TweenPosition m_ComeInTween;
	public TweenPosition m_BumpTween;
	public TweenPosition m_NoRotateTween;
	public AudioSource m_BumpSFX;
	public AudioSource m_BlockMove;
	public AudioSource m_BlockFallIn;

	/// <summary>
	/// True while the block is turned 180 degrees.
	/// </summary>
	bool m_IsRotated = false;

	// Used to store where the block is currently, since it's the same GameObject
	public int m_Index = -1;

	/// <summary>
	/// Offset added to the local position for the refused-rotation nudge.
	/// </summary>
	Vector3 m_NoRotateTweenRange = new Vector3(2.0f, 2.0f);

	/// <summary>
	/// Time of the first press of a possible double tap, or -1 when none is pending.
	/// </summary>
	float m_LastPressTime = -1.0f;

	/// <summary>
	/// Row kinds copied from the definition in stored order; rotation never reorders them.
	/// </summary>
	ERowDefinition[] m_RowDefinitions = new ERowDefinition[3];

    public static string loki = "YOUR_LICENSE_KEY_PART";
    /// <summary>
    /// Hooks block drag snaps to OnMoved and makes the rotation scale tween relative. It starts at
    /// the current scale and ends at the current scale times the configured values; for example,
    /// scale 1.5 with to.x 0.8 animates x from 1.5 to 1.2.
    /// </summary>
    void Start()
	{
		m_DragSetup.OnSnapToMax += OnMoved;

		m_RotateScale.from.x = transform.localScale.x;
		m_RotateScale.from.y = transform.localScale.y;
		m_RotateScale.to.x = transform.localScale.x * m_RotateScale.to.x;
		m_RotateScale.to.y = transform.localScale.y * m_RotateScale.to.y;
	}

	/// <summary>
	/// Meant to run once per block. It builds row pieces, applies a stored rotation instantly and
	/// offsets tweens by the current position, so a second call would add pieces and shift the
	/// tweens again.
	/// </summary>
	public void InitBlock(BlockDefinition blockSetup, int index)
	{
		SetIndex(index);

		for (int i = 0; i < 3; ++i)
		{
			m_RowDefinitions[i] = blockSetup.m_Rows[i];

			// Empty rows get no pieces; Both places a Left and a Right piece in the same row.
			switch (blockSetup.m_Rows[i])
			{
				case ERowDefinition.Left:
					AddObjToRow("Left", i);
					break;
				case ERowDefinition.Right:
					AddObjToRow("Right", i);
					break;
				case ERowDefinition.Both:
					AddObjToRow("Left", i);
					AddObjToRow("Right", i);
					break;
				case ERowDefinition.SmallSlider:
					AddSlider(i, ERowDefinition.SmallSlider, blockSetup.m_SliderPos[i]);
					break;
				case ERowDefinition.LargeSlider:
					AddSlider(i, ERowDefinition.LargeSlider, blockSetup.m_SliderPos[i]);
					break;
			}
		}

		if (blockSetup.m_Rotated)
		{
			m_IsRotated = true;
			// A preset rotation snaps straight to 180 degrees without tweens, and sprites are
			// flipped at once to match.
			transform.Rotate(new Vector3(0.0f, 0.0f, 180.0f));
			FlipChildrenSprites();
		}

		// The inspector bump values act as offsets and become absolute positions around where the
		// block was placed.
		m_BumpTween.from += gameObject.transform.localPosition;
		m_BumpTween.to += gameObject.transform.localPosition;

		// The block drops in from the configured y and z but keeps its own x.
		Vector3 from = m_ComeInTween.from;
		from.x = gameObject.transform.localPosition.x;
		m_ComeInTween.from = from;

		m_ComeInTween.to = gameObject.transform.localPosition;
		// Staggers arrivals by index: block 3 takes 0.3 s longer than block 0.
		m_ComeInTween.duration += 0.1f * m_Index;
		m_ComeInTween.enabled = true;
		m_ComeInTween.PlayForward();

		// The fall-in sound is given a time 0.2 s before the come-in tween ends.
		SoundSystem.PlaySoundEffect(m_BlockFallIn, m_ComeInTween.duration - 0.2f);
	}

	/// <summary>
	/// Restarts the bump tween from its beginning, so repeated bumps each play in full.
	/// </summary>
	public void PlayBump()
	{
		m_BumpTween.enabled = true;
		m_BumpTween.ResetToBeginning();
		m_BumpTween.PlayForward();
	}

	public AudioSource GetBumpSound()
	{
		return m_BumpSFX;
	}

	/// <summary>
	/// Same format as BlockDefinition.GetBlockAsString, but it reflects the current rotation,
	/// including turns made by the player.
	/// </summary>
	public string GetBlockAsString()
	{
		string result = string.Empty;
		result += m_IsRotated ? "R" : "U";
		result += ROW_LETTERS[(int)m_RowDefinitions[0]];
		result += ROW_LETTERS[(int)m_RowDefinitions[1]];
		result += ROW_LETTERS[(int)m_RowDefinitions[2]];
		return result;
	}

	

	/// <summary>
	/// Creates the channel, then the slider, and places the slider on the channel marker for
	/// initialPos. Limits are cleared here, so the slider stays put until UpdateSliderMovement
	/// grants a range.
	/// </summary>
	void AddSlider(int rowIndex, ERowDefinition sliderDefinition, int initialPos)
	{
		m_Channels[rowIndex] = AddObjToRow("Channel", rowIndex).GetComponent<Channel>();

		string sliderObjName = "Slider_Large";
		if (sliderDefinition == ERowDefinition.SmallSlider)
		{
			sliderObjName = "Slider_Small";
		}

		m_Sliders[rowIndex] = AddObjToRow(sliderObjName, rowIndex);
		m_SliderPos[rowIndex] = initialPos;
		m_Sliders[rowIndex].transform.position = m_Channels[rowIndex].GetSliderPos(m_SliderPos[rowIndex]).position;

		BlockSlider sliderSetup = m_Sliders[rowIndex].GetComponent<BlockSlider>();
		sliderSetup.InitSlider(this, sliderDefinition == ERowDefinition.SmallSlider, rowIndex);
		sliderSetup.SetMovementLimits(null, null);
	}

	/// <summary>
	/// Controller counterpart of dragging a slider. It never places a slider itself but calls
	/// MoveToMax, which heads for the max limit set by UpdateSliderMovement. A null max limit means
	/// the slider is locked, so nothing happens.
	/// </summary>
	public void MoveSlider(int rowIndex, ControllerInput.MoveDirection dir)
	{
		if (m_RowDefinitions[rowIndex] != ERowDefinition.SmallSlider && m_RowDefinitions[rowIndex] != ERowDefinition.LargeSlider)
		{
			return;
		}

		BlockSlider sliderSetup = m_Sliders[rowIndex].GetComponent<BlockSlider>();
		if (sliderSetup.m_DragSetup.m_MaxPos == null)
		{
			return;
		}

		if (m_RowDefinitions[rowIndex] == ERowDefinition.SmallSlider)
		{
			// Small slider input is mirrored on a rotated block; in unrotated terms, marker 1
			// moves with Right and marker 2 with Left.
			if (m_IsRotated)
			{
				if (dir == ControllerInput.MoveDirection.Left)
				{
					dir = ControllerInput.MoveDirection.Right;
				}
				else
				{
					dir = ControllerInput.MoveDirection.Left;
				}
			}

			if (m_SliderPos[rowIndex] == 2 && dir == ControllerInput.MoveDirection.Left)
			{
				sliderSetup.m_DragSetup.MoveToMax();
			}
			else if (m_SliderPos[rowIndex] == 1 && dir == ControllerInput.MoveDirection.Right)
			{
				sliderSetup.m_DragSetup.MoveToMax();
			}
		}
		else if (m_RowDefinitions[rowIndex] == ERowDefinition.LargeSlider)
		{
			// Large slider input depends only on index parity. Even-index blocks extend with Right
			// and retract with Left; odd-index blocks do the reverse.
			if (m_Index % 2 == 0)
			{
				if (!IsSliderExtended_NoRotationCorrection(rowIndex) && dir == ControllerInput.MoveDirection.Right)
				{
					sliderSetup.m_DragSetup.MoveToMax();
				}
				else if (IsSliderExtended_NoRotationCorrection(rowIndex) && dir == ControllerInput.MoveDirection.Left)
				{
					sliderSetup.m_DragSetup.MoveToMax();
				}
			}
			else
			{
				if (!IsSliderExtended_NoRotationCorrection(rowIndex) && dir == ControllerInput.MoveDirection.Left)
				{
					sliderSetup.m_DragSetup.MoveToMax();
				}
				else if (IsSliderExtended_NoRotationCorrection(rowIndex) && dir == ControllerInput.MoveDirection.Right)
				{
					sliderSetup.m_DragSetup.MoveToMax();
				}
			}
		}
	}

	/// <summary>
	/// Answers whether row rowIndex, counted from outside the block, is open to entry from the left
	/// (fromLeft) or right. A rotated block swaps rows 0 and 2 and the side before checking stored
	/// rows. Example: on a rotated block, row 0 from the left checks stored row 2 from the right,
	/// which a Right opening accepts.
	/// </summary>
	public bool CanIntake(int rowIndex, bool fromLeft)
	{
		if (m_IsRotated)
		{
			fromLeft = !fromLeft;
			if (rowIndex == 0)
			{
				rowIndex = 2;
			}
			else if (rowIndex == 2)
			{
				rowIndex = 0;
			}
		}

		if (m_RowDefinitions[rowIndex] == ERowDefinition.Both)
		{
			return true;
		}
		else if (m_RowDefinitions[rowIndex] == ERowDefinition.Left && fromLeft == true)
		{
			return true;
		}
		else if (m_RowDefinitions[rowIndex] == ERowDefinition.Right && fromLeft == false)
		{
			return true;
		}
		else if (m_RowDefinitions[rowIndex] == ERowDefinition.SmallSlider)
		{
			// A small slider accepts from the left at marker 2 and from the right at marker 1.
			if (m_SliderPos[rowIndex] == 2 && fromLeft == true)
			{
				return true;
			}
			else if (m_SliderPos[rowIndex] == 1 && fromLeft == false)
			{
				return true;
			}
		}
		else if (m_RowDefinitions[rowIndex] == ERowDefinition.LargeSlider)
		{
			// Flips the side back, so for a large slider rotation only swaps the row. It accepts
			// from the left at marker 2, from the right at marker 0, and from neither while
			// retracted at 1.
			if (m_IsRotated)
			{
				fromLeft = !fromLeft;
			}

			if (m_SliderPos[rowIndex] == 2 && fromLeft == true)
			{
				return true;
			}
			else if (m_SliderPos[rowIndex] == 0 && fromLeft == false)
			{
				return true;
			}
		}

		return false;
	}

	public float GetDragDistance()
	{
		return m_DragSetup.GetDistanceToStart();
	}

	/// <summary>
	/// Recomputes each slider's drag range: min is its current marker and max the marker it may go
	/// to, or both are null to lock it.
	/// </summary>
	public void UpdateSliderMovement()
	{
		for (int s = 0; s < 3; ++s)
		{
			if (m_Sliders[s] != null)
			{
				BlockSlider slider = m_Sliders[s].GetComponent<BlockSlider>();

				// Cleared first, so a slider stays locked unless a condition below grants a range.
				slider.SetMovementLimits(null, null);

				Block neighbour = MagicLockPuzzle.GetNeighbourBlock(m_Index);


				// With no neighbour, limits are granted only when controller input is allowed.
				if (ScreenSystem.m_Instance.m_ControllerInput.m_ControllerInputAllowed || neighbour != null)
				{
					// Row index translated through this block's rotation, used to query the
					// neighbour.
					int sliderRowIndex = s;
					if (m_IsRotated)
					{
						if (s == 0)
						{
							sliderRowIndex = 2;
						}
						else if (s == 2)
						{
							sliderRowIndex = 0;
						}
					}

					if (slider.IsSmallSlider())
					{
						// A small slider may toggle between markers 1 and 2 unless the neighbour
						// has a slider extended in that row; with no neighbour it is free.
						if (neighbour == null || !neighbour.IsSliderExtended(sliderRowIndex))
						{
							if (m_SliderPos[s] == 1)
							{
								slider.SetMovementLimits(m_Channels[s].GetSliderPos(1), m_Channels[s].GetSliderPos(2));
							}
							else
							{
								slider.SetMovementLimits(m_Channels[s].GetSliderPos(2), m_Channels[s].GetSliderPos(1));
							}
						}
					}
					else
					{
						// A large slider may move only if the neighbour can take it in that row:
						// from the left for even-index blocks and from the right for odd-index
						// ones. The far marker is 2 for even unrotated and odd rotated blocks, 0
						// otherwise; from an extended marker, the range leads back to 1.
						if (m_Index % 2 == 0)
						{
							if (neighbour != null && neighbour.CanIntake(sliderRowIndex, true))
							{
								if (m_IsRotated)
								{
									if (m_SliderPos[s] == 1)
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(1), m_Channels[s].GetSliderPos(0));
									}
									else
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(0), m_Channels[s].GetSliderPos(1));
									}
								}
								else
								{
									if (m_SliderPos[s] == 1)
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(1), m_Channels[s].GetSliderPos(2));
									}
									else
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(2), m_Channels[s].GetSliderPos(1));
									}
								}
							}
						}
						else
						{
							if (neighbour != null && neighbour.CanIntake(sliderRowIndex, false))
							{
								if (m_IsRotated)
								{
									if (m_SliderPos[s] == 1)
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(1), m_Channels[s].GetSliderPos(2));
									}
									else
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(2), m_Channels[s].GetSliderPos(1));
									}
								}
								else
								{
									if (m_SliderPos[s] == 1)
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(1), m_Channels[s].GetSliderPos(0));
									}
									else
									{
										slider.SetMovementLimits(m_Channels[s].GetSliderPos(0), m_Channels[s].GetSliderPos(1));
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Instantiates the PuzzleElements/objName prefab from Resources under row i, copying the row's
	/// world position and local scale.
	/// </summary>
	GameObject AddObjToRow(string objName, int i)
	{
		var newObject = (Instantiate(Resources.Load("PuzzleElements/" + objName)) as GameObject);
		newObject.transform.parent = m_Rows[i].transform;
		newObject.transform.position = m_Rows[i].transform.position;
		newObject.transform.localScale = m_Rows[i].transform.localScale;
		return newObject;
	}

	/// <summary>
	/// Double-tap rotation where only presses down count. A second press within 0.4 s of the first
	/// rotates. Example: presses at 10.0 and 10.3 rotate; a press at 10.6 instead would become a
	/// new first press.
	/// </summary>
	public void OnPress(bool isDown)
	{
		if (!isDown)
		{
			return;
		}

		if (m_LastPressTime > 0.0f)
		{
			float delta = RealTime.time - m_LastPressTime;
			if (delta > 0.4f)
			{
				m_LastPressTime = RealTime.time;
			}
			else
			{
				// Cleared so a third quick press starts a new pair instead of rotating again.
				m_LastPressTime = -1.0f;
				RotateBlock();
			}
		}
		else
		{
			m_LastPressTime = RealTime.time;
		}
	}

	/// <summary>
	/// Rotation is refused while this block or its neighbour has a slider extended, or while the
	/// puzzle reports pins inside this block. A refusal plays a short nudge and a sound instead.
	/// </summary>
	public void RotateBlock()
	{
		bool canRotate = true;
		if (IsAnySliderExtended())
		{
			canRotate = false;
		}

		Block blockNextTo = MagicLockPuzzle.GetNeighbourBlock(m_Index);
		if (blockNextTo != null && blockNextTo.IsAnySliderExtended())
		{
			canRotate = false;
		}

		if (MagicLockPuzzle.HasBlockPinsInside_ext(m_Index))
		{
			canRotate = false;
		}

		if (!canRotate)
		{
			m_NoRotateTween.from = gameObject.transform.localPosition;
			m_NoRotateTween.to = gameObject.transform.localPosition + m_NoRotateTweenRange;
			m_NoRotateTween.enabled = true;
			m_NoRotateTween.ResetToBeginning();
			m_NoRotateTween.PlayForward();
			MagicLockPuzzle.PlayPinCannotBePushedSFX();
		}
		else
		{
			BringToFront();
			// The flag flips at once, so intake and extension queries use the new orientation
			// before the animation ends.
			m_IsRotated = !m_IsRotated;

			// All three tweens are stopped first, so a rotation started mid-animation restarts
			// from the beginning.
			m_RotateScale.enabled = false;
			m_RotateFW.enabled = false;
			m_RotateBW.enabled = false;

			m_RotateScale.ResetToBeginning();
			m_RotateScale.enabled = true;
			m_RotateScale.PlayForward();

			// The forward tween turns into the rotated pose; the backward tween turns out of it.
			var rotationTween = m_IsRotated ? m_RotateFW : m_RotateBW;
			rotationTween.ResetToBeginning();
			rotationTween.enabled = true;
			rotationTween.PlayForward();

			// Depth stays raised for the whole turn, and sprites flip a quarter second in.
			Invoke("ReturnToBack", 0.75f);
			Invoke("FlipChildrenSprites", 0.25f);

			MagicLockPuzzle.OnBlockRotated(m_Index);
		}
	}

	/// <summary>
	/// Sets the vertical flip of each sprite under the block to match m_IsRotated and keeps its
	/// horizontal flip; for example, Horizontally becomes Both when rotated. Other flip values are
	/// left alone.
	/// </summary>
	private void FlipChildrenSprites()
	{
		UISprite[] all = GetComponentsInChildren<UISprite>();
		foreach (var sprite in all)
		{
			if (sprite.flip == UIBasicSprite.Flip.Nothing || sprite.flip == UIBasicSprite.Flip.Vertically)
			{
				sprite.flip = (m_IsRotated ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing);
			}
			else if (sprite.flip == UIBasicSprite.Flip.Horizontally || sprite.flip == UIBasicSprite.Flip.Both)
			{
				sprite.flip = (m_IsRotated ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Horizontally);
			}
		}
	}

	/// <summary>
	/// Raises the block's widgets by 20 so it draws above others while turning. ReturnToBack
	/// subtracts the same amounts, so the two must stay paired.
	/// </summary>
	void BringToFront()
	{
		UIWidget[] all = GetComponentsInChildren<UIWidget>();
		foreach (var widget in all)
		{
			widget.depth += 20;
		}
		GetComponent<UIWidget>().depth += 20;
	}

	void ReturnToBack()
	{
		UIWidget[] all = GetComponentsInChildren<UIWidget>();
		foreach (var widget in all)
		{
			widget.depth -= 20;
		}
		GetComponent<UIWidget>().depth -= 20;
	}

	public void SetMovementLimits(Transform start, Transform end)
	{
		m_DragSetup.m_MinPos = start;
		m_DragSetup.m_MaxPos = end;
	}

	public void SetIndex(int index)
	{
		m_Index = index;
	}

	/// <summary>
	/// Runs when a block drag snaps to its max limit: plays the move sound at a random pitch from
	/// 0.5 to 1.5 and reports the index to the puzzle.
	/// </summary>
	public void OnMoved()
	{
		m_BlockMove.pitch = Random.Range(0.5f, 1.5f);
		SoundSystem.PlaySoundEffect(m_BlockMove);
		
		MagicLockPuzzle.OnBlockMoved(m_Index);
	}

	public bool IsBlockNextToEmptySpace(MagicLockPuzzle.BlockDirection dir)
	{
		return MagicLockPuzzle.IsBlockNextToEmptySpace(m_Index, dir);
	}

	public bool IsLeftOrRightToEmptySpace()
	{
		return MagicLockPuzzle.IsBlockLeftOrRightToEmptySpace(m_Index);
	}

	public bool IsAboveOrBelowEmptySpace()
	{
		return MagicLockPuzzle.IsBlockAboveOrBelowEmptySpace(m_Index);
	}

	/// <summary>
	/// Feeds a press both to double-tap detection and to the drag component.
	/// </summary>
	public void Press(bool pressed)
	{
		OnPress(pressed);
		m_DragSetup.OnPress(pressed);
	}

	public void UpdateDrag(Vector2 delta)
	{
		m_DragSetup.OnDrag(delta);
	}

	/// <summary>
	/// Resetting the tap timer means a drag between two presses never counts as a double tap.
	/// </summary>
	public void StopDrag()
	{
		m_DragSetup.OnDragEnd();
		m_LastPressTime = -1.0f;
	}

	/// <summary>
	/// Called by BlockSlider after a snap, to keep the logical marker in step. Small sliders toggle
	/// between 1 and 2. Large sliders toggle between 1 and 2 on even-index blocks and between 1 and
	/// 0 on odd ones.
	/// </summary>
	public void OnSliderMoved(int rowIndex)
	{
		BlockSlider slider = m_Sliders[rowIndex].GetComponent<BlockSlider>();

		if (slider.IsSmallSlider())
		{
			if (m_SliderPos[rowIndex] == 1)
			{
				m_SliderPos[rowIndex] = 2;
			}
			else
			{
				m_SliderPos[rowIndex] = 1;
			}
		}
		else
		{
			if (m_Index % 2 == 0)
			{
				if (m_SliderPos[rowIndex] == 1)
				{
					m_SliderPos[rowIndex] = 2;
				}
				else
				{
					m_SliderPos[rowIndex] = 1;
				}
			}
			else
			{
				if (m_SliderPos[rowIndex] == 1)
				{
					m_SliderPos[rowIndex] = 0;
				}
				else
				{
					m_SliderPos[rowIndex] = 1;
				}
			}
		}

		// Block limits are refreshed before slider limits after every slider move.
		MagicLockPuzzle.UpdateMovementLimits();
		MagicLockPuzzle.UpdateSliderMovementLimits();
	}

	public bool IsAnySliderExtended()
	{
		for (int i = 0; i < 3; ++i)
		{
			if (IsSliderExtended(i))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// rowIndex is in outside terms and is mapped through rotation to the stored row. Marker 0
	/// counts as extended for any slider, and marker 2 only for a large slider; rows without a
	/// slider are never extended.
	/// </summary>
	public bool IsSliderExtended(int rowIndex)
	{
		int sliderRowIndex = rowIndex;
		if (m_IsRotated)
		{
			if (rowIndex == 0)
			{
				sliderRowIndex = 2;
			}
			else if (rowIndex == 2)
			{
				sliderRowIndex = 0;
			}
		}

		if (m_Sliders[sliderRowIndex] == null)
		{
			return false;
		}

		if (m_SliderPos[sliderRowIndex] == 0)
		{
			return true;
		}
		else
		{
			var slider = m_Sliders[sliderRowIndex].GetComponent<BlockSlider>();
			if (!slider.IsSmallSlider() && m_SliderPos[sliderRowIndex] == 2)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Same test on the stored row index with no rotation mapping; MoveSlider uses it because it
	/// works in stored rows.
	/// </summary>
	public bool IsSliderExtended_NoRotationCorrection(int rowIndex)
	{
		if (m_Sliders[rowIndex] == null)
		{
			return false;
		}

		if (m_SliderPos[rowIndex] == 0)
		{
			return true;
		}
		else
		{
			var slider = m_Sliders[rowIndex].GetComponent<BlockSlider>();
			if (!slider.IsSmallSlider() && m_SliderPos[rowIndex] == 2)
			{
				return true;
			}
		}

		return false;
	}
}
