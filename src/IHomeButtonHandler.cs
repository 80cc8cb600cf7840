/*
 * Given the navigation object and the default action, the implementer returns whether it will
 * handle the home press itself.
 */
using System;

public interface IHomeButtonHandler
{
    public bool WillHandleHomePress(MainMenuNavigation navigation, Action defaultAction);
}
