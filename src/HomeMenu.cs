using System.Collections.Generic;
using UnityEngine;

public class HomeMenu : MonoBehaviour
{
    public List<GameObject> Pages = new List<GameObject>();

    /// <summary>
    /// Back to the first page, so the menu opens the same way next time.
    /// </summary>
    public void ResetUI()
    {
        for (int i = 0; i < Pages.Count; i++)
        {
            Pages[i].SetActive(i == 0);
        }
    }
}
