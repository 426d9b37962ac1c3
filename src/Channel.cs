/*
 * Holds the marker transforms a slider can rest on, indexed by the marker number Block keeps in
 * m_SliderPos.
 */
using UnityEngine;

public class Channel : MonoBehaviour {
	public Transform[] m_SliderPos;

	public Transform GetSliderPos(int index)
	{
		return m_SliderPos[index];
	}
}
