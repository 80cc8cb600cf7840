/*
 * Declares a MonoBehaviour that has no members of its own.
 */
using UnityEngine;

public class BundleGrantingLauncher : MonoBehaviour
{
}
