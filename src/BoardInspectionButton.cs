/*
 * Adds an animated show-or-hide toggle to a board inspection trigger through its
 * AnimatedSetActive.
 */
using UnityEngine;

public class BoardInspectionButton : BoardInspectionTrigger
{
    [SerializeField] private AnimatedSetActive activeSetter;

    public void SetButtonVisibility(bool show)
    {
        if (show)
            activeSetter.Show();
        else
            activeSetter.Hide();
    }
}
