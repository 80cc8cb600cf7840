/*
 * Shows or hides the nav bar by enabling its Canvas, and keeps intentToShow apart from the actual
 * visibility. A temporary Hide keeps the intent, so Refresh can show the bar again with its
 * current back-arrow state.
 */
using UnityEngine;

public class MainMenuNavBar : HUBGroupController
{
    /// <summary>
    /// False when there is no Canvas, so Hide returns early in that case.
    /// </summary>
    bool showing { get { return canvas != null && canvas.enabled; } }
    Canvas canvas;
    bool intentToShow = false;

    public GameObject backBtnHolder;

    public void Awake()
    {
        canvas = GetComponent<Canvas>();
    }

    public void Hide(bool temporary = false)
    {
        // Only a permanent hide clears the intent; a temporary hide lets a later Refresh bring the
        // bar back.
        if (!temporary)
        {
            intentToShow = false;
        }

        if (!showing)
        {
            return;
        }

        canvas.enabled = false;
    }

    public void Show(bool showBackArrow)
    {
        // The back arrow and the intent are updated even when the bar is already showing.
        backBtnHolder.SetActive(showBackArrow);
        intentToShow = true;

        if (showing)
        {
            return;
        }

        canvas.enabled = true;
    }

    public void Refresh()
    {
        if (intentToShow)
        {
            Show(backBtnHolder.activeSelf);
        }
        else
        {
            Hide();
        }
    }
}
