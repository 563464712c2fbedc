using UnityEngine;

public class Players : MonoBehaviour
{
    /// <summary>
    /// Shown while the power panel is open.
    /// </summary>
    public GameObject Part;
}
