/*
 * Shows tooltipText while the hover event reports show, and clears the tooltip otherwise or when
 * there is no text.
 */
using UnityEngine;

public class UIDisplayToolTip : MonoBehaviour 
{
    public string tooltipText;

    public void OnTooltip( bool show)
    {
        if (tooltipText != null && show)
        {
            UITooltip.ShowText(tooltipText);
        }
        else
        {
            UITooltip.ShowText(null);
        }
    }
}
