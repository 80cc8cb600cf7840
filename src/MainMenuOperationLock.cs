/*
 * Counted, named lock for menu operations with a watchdog: each add, and each remove that leaves
 * locks held, restarts a ten-second coroutine on AnywhereCoroutine, and if that expires with locks
 * still held it logs their ids as an exception and clears them all.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LANNOLIX.Coroutines;
using UnityEngine;

public class MainMenuOperationLock
{
	Coroutine timeoutCoroutine;
	int lockCount = 0;
	/// <summary>
	/// One WaitForSeconds instance is reused by every timeout run.
	/// </summary>
	YieldInstruction waitToClear = new WaitForSeconds(10f);
	List<string> storedLocks = new List<string>();

	public void AddMenuLock(string id)
	{
		StopTimeout();
		StartTimeout();
		lockCount++;
		storedLocks.Add(id);
	}

	public void RemoveMenuLock(string id)
	{
		StopTimeout();
		int last = storedLocks.LastIndexOf(id);
		// An unknown id changes no count; otherwise only the latest matching entry is removed.
		if (last > -1)
		{
			lockCount--;
			storedLocks.RemoveAt(last);
		}
		if (lockCount > 0)
		{
			StartTimeout();
		}
	}

	IEnumerator LockTimeout()
	{
		yield return waitToClear;
		if (lockCount > 0)
		{
			StringBuilder sb = new StringBuilder("OpLock Timeout. Force clearing these locks: " + storedLocks[0]);
			for (int i = 1; i < storedLocks.Count; i++)
			{
				sb.Append(", " + storedLocks[i]);
			}
			Debug.LogException(new System.Exception(sb.ToString()));
			ClearLock();
		}
		timeoutCoroutine = null;
	}

	void StartTimeout()
	{
		timeoutCoroutine = AnywhereCoroutine.Instance.StartCoroutine(LockTimeout());
	}

	void StopTimeout()
	{
		if (timeoutCoroutine != null)
		{
			AnywhereCoroutine.Instance.StopCoroutine(timeoutCoroutine);
			timeoutCoroutine = null;
		}
	}

	public bool IsLocked()
	{
		return (lockCount > 0);
	}

	void ClearLock()
	{
		lockCount = 0;
		storedLocks.Clear();
	}
}
