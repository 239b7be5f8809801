/*
 * Pages through instruction panels, hiding the current one and showing the next or previous, and
 * wraps at both ends.
 */
using UnityEngine;
using System.Timers;


public class UIInstructions : MonoBehaviour
{
    public  GameObject[] panels;

    /// <summary>
    /// Starts at 0, so panel 0 is treated as the one shown first; with three panels, Previous from
    /// 0 goes to 2.
    /// </summary>
    private int index = 0;

    void Start()
    {
        // This only warns: the click handlers index panels without checks, so at least one must be
        // assigned.
        if (panels == null || panels.Length == 0)
        {
            Debug.LogWarning("No Instruction Panels Specified!!");
        }
    }

    public void NextClicked()
    {
        panels[index].SetActive(false);
        IncrementIndex();
        panels[index].SetActive(true);
    }

    public void PreviousClicked()
    {
        panels[index].SetActive(false);
        DecrementIndex();
        panels[index].SetActive(true);
    }

    void IncrementIndex()
    {
        index++;

        if(index >= panels.Length)
        {
            index = 0;
        }
    }

    void DecrementIndex()
    {
        index--;

        if(index < 0)
        {
            index = (panels.Length - 1);
        }
    }

   
}
