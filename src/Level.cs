using UnityEngine;

/// <summary>
/// A level entry under a Chapter object.
/// </summary>
public class Level : MonoBehaviour
{
}
