/*
 * Abstract navigation contract: Initialize stores the owning controller, and subclasses keep
 * currentScreen and implement moving to a screen, back, and home.
 */
using LANNOLIXCommand;
using UnityEngine;

public abstract class MainMenuNavigation : MonoBehaviour
{
	public virtual void Initialize(MainMenuController controller, HUBScreenController[] screens)
	{
		this.controller = controller;
	}

	public HUBScreenController currentScreen { get; protected set; }
	protected MainMenuController controller;
	public abstract void GoToScreen(HUBScreenController nextScreen);
	public abstract void GoToPreviousScreen();
	public abstract void GoToHomeScreen();
}
