/*
 * Page toggle that shows or hides one page through its AnimatedSetActive, so the page animates in
 * and out; the toggle group calls these during page swaps.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class StackCardPageToggle : GraphicColorChangeToggle
{
    [SerializeField] private AnimatedSetActive ControlledPage;

    public void ShowControlledPage()
    {
        ControlledPage.Show();
    }

    public void HideControlledPage()
    {
        ControlledPage.Hide();
    }
}
