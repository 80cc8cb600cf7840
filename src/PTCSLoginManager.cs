/*
 * Drives login through a LoginWebView. Initialize looks the view up among child objects when none
 * was assigned in the inspector. LoginAsync points every child Canvas at the main camera. On a
 * successful login it passes the view's access token to the Friend helper. Logout hands off to the
 * view.
 */
using RainierClientSDK.source.Friend;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANNOLIX.PTCS;
using UnityEngine;

public class PTCSLoginManager : ManagerSingleton<PTCSLoginManager>
{
	[SerializeField]
	LoginWebView loginWebView = null;

	public override List<Type> Dependencies
	{
		get
		{
			return new List<Type>() { };
		}
	}

	protected override System.Collections.IEnumerator Initialize()
	{
		if(loginWebView == null)
		{
			loginWebView = gameObject.GetComponentInChildren<LoginWebView>();
		}

		yield return null;
	}

	private async void Login()
	{
		await LoginAsync();
	}

	private async Task LoginAsync()
	{
		Camera cam = Camera.main;
		Canvas[] allCanvases = transform.GetComponentsInChildren<Canvas>();
		foreach (Canvas c in allCanvases)
		{
			c.worldCamera = cam;
		}

		if (await loginWebView.LoginAsync())
		{
			Friend.helper.SetAuthToken(loginWebView.accessToken);
		}
	}

	private void Logout()
	{
		loginWebView.Logout();
	}
}
