using UnityEngine;

public class DragableBlock : UIDragObject 
{
	[HideInInspector]	
	public float m_Threshold = 0.25f;			// Percentage of total distance that is needed to automatically
												// move block 	

	public bool m_Active = true;				// Is the block active (respond to input)?
	
	// Callback Functions
    public delegate void CallbackFunc();
    public CallbackFunc OnSnapToMax;
    public CallbackFunc OnSnapToMin;
	
	public Transform m_MinPos;					// Start transform - Drag start
	public Transform m_MaxPos;					// End transform - Must drag here to remove
	private float m_Distance;					// Distance between Min and Max pos
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Called when the block is pressed
	public void OnPress(bool pressed)
	{
		if ((m_MinPos==null)||(m_MaxPos==null))
		{
			return;
		}	
		base.OnPress(pressed);
	}
	
	// Called when the block is getting dragged.
	public void OnDrag(Vector2 delta)
	{
		if ((m_MinPos==null)||(m_MaxPos==null))
		{
			return;
		}
		
		if (!m_Active)
		{
			return;
		}

        // The dragging in NGUI drifts so we need to snap back	
        Vector3 lineVector = m_MaxPos.position - m_MinPos.position;       
		// m_Distance is refreshed only here, so OnDragEnd relies on at least one drag having
		// happened beforehand.
		m_Distance = lineVector.magnitude;
        lineVector.Normalize();
		Vector3 oldPoint = transform.position;
		
		// Call base drag event
		base.OnDrag(delta);
		
		Vector3 newPoint = transform.position;
		Vector3 deltaPoint = newPoint - oldPoint;
		// Only the part of the movement along the min–max line is kept. For example, a drag of
		// (3,4,0) on a line along +x moves the block by (3,0,0).
		newPoint = oldPoint + lineVector*Vector3.Dot(deltaPoint, lineVector);
				
		// Make sure the block isn't past the config over the max/min distances
		float distAlongLine = Vector3.Dot((newPoint - m_MinPos.position), lineVector);
        float distToStart = (newPoint - m_MinPos.position).magnitude;    
        if (distAlongLine < 0)
        {
           	newPoint = m_MinPos.position;
        }
		
		if (distToStart > m_Distance)
		{
			newPoint = m_MaxPos.position;
		}
		transform.position = newPoint;
	}

		
	// Called when the dragging is done.
	// Check if the remove block was dragged enough to simulate a remove
	public void OnDragEnd()
	{
		if ((m_MinPos==null)||(m_MaxPos==null))
		{
			return;
		}	
		
		
		float distToStart = (transform.position - m_MinPos.position).magnitude;		
		// With a threshold of 0.25 and a 4-unit line, moving more than 1 unit snaps the block to
		// max. A smaller move returns it to min.
		if (distToStart > m_Threshold*m_Distance)
		{
			transform.position = m_MaxPos.position;
			if (OnSnapToMax != null)
			{
				OnSnapToMax();
			}
		}
		else
		{
			transform.position = m_MinPos.position;
			if (OnSnapToMin != null)
			{
				OnSnapToMin();
			}
		}
	}
	
	// Snap the block to the starting position
	public void SnapBack()
	{ 
		if (m_MinPos != null)
		{
			transform.position = m_MinPos.position;
		}
	}
	
	// Move the block automatically to the max position
	public void MoveToMax()
	{
		// The OnSnapToMax callback still fires even when there is no max transform to move to.
		if (m_MaxPos != null)
		{
			transform.position = m_MaxPos.position;
		}
		if (OnSnapToMax != null)
		{
			OnSnapToMax();
		}
	}
	
	// Get the distance traveled between the start position and current position.
	public float GetDistanceToStart()
	{
		if (m_MinPos == null)
		{
			return 0;
		}

		return (transform.position - m_MinPos.position).magnitude;
	}
	
	public bool CanMove()
	{
		return ((m_MinPos != null) && (m_MaxPos != null));
	}
	
	public void SetMovementAbilities(Transform startPt, Transform endPt)
	{
		m_MinPos = startPt;
		m_MaxPos = endPt;
	}
	
	// Move the block automatically to the max position
	public void MoveAutomatically()
	{
		if (!CanMove())
		{
			return;
		}
		transform.position = m_MaxPos.position;
		if (OnSnapToMax != null)
		{
			OnSnapToMax();
		}
	}

	

}
