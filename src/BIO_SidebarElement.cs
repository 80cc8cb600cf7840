/*
 * Common base that lets the sidebar set up each element through one abstract call.
 */
using UnityEngine;

public abstract class BIO_SidebarElement : MonoBehaviour {
    public abstract void Initialize();
}
