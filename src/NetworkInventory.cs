/*
 * A Unity component whose Start and Update hooks are both empty, so it does nothing.
 */
using UnityEngine;
using LANNOLIX.Telemetry;

public class NetworkInventory : MonoBehaviour
{
	void Start()
	{

	}

	void Update()
	{

	}
}
