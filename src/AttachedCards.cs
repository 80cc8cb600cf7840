/*
 * Attaches no behavior: its Start and Update callbacks have empty bodies.
 */
using UnityEngine;

public class AttachedCards : MonoBehaviour
{
	void Start()
    {
    }

    void Update()
    {

    }
}
