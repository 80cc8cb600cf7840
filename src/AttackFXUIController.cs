/*
 * Unity component whose Start and Update callbacks contain no code.
 */
using UnityEngine;

public class AttackFXUIController : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
