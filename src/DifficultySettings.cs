using UnityEngine;

public partial class DifficultySettings : MonoBehaviour
{
    /// <summary>
    /// Each row of the difficulty table must have exactly ten columns.
    /// </summary>
    private const int REQUIRED_COLUMNS = 10;
    /// <summary>
    /// Text table of difficulty values that the rest of the game reads.
    /// </summary>
    public TextAsset DifficultyTable;
}
