using UnityEngine;
using System.Collections.Generic;

public class Getter : MonoBehaviour
{
    /// <summary>
    /// Searches t and its children, including inactive ones by default, and returns the first T.
    /// </summary>
    public static Component GetComponent<T>(Transform t, bool inactive = true)
    {
		Debug.Assert(t != null, "Object has no transform");
        return t.GetComponentInChildren(typeof(T), inactive);
    }

	/// <summary>
	/// Gets a component of type t with the name name,
	/// searches through all components and returns first one that matches
	/// </summary>
	public static Component GetComponentByName<T>(Transform t, string name)
	{
		//Get all types Components in t (which include the Transforms of its children)
		var components = t.GetComponentsInChildren(typeof(T), true);

		//Find object with the right name
		Component comp = null;
		// When names repeat, the first match in hierarchy order wins.
		foreach (Component candidate in components)
		{
			if (candidate.name == name)
			{
				comp = candidate;
				break;
			}
		}

		//If component could not be found, then maybe the child object has not been 
		//instatiated and does not have this component on itself (only in its prefab)
		if (comp == null)
		{
			//So try and find if there is a Transform Child Object with that component Name
			Transform childtransform = GetChild(t, name);
			if (childtransform)
			{
				//Then Add a Component of T to that child Transform Object,
				//This is for the case where the prefab has not yet been
				//instantiated fully.
				return childtransform.gameObject.AddComponent(typeof(T));
			}
			return null;
		}
		else
		{
			return comp;
		}
	}
    /// <summary>
    /// Search in inactive layers in the game objet
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="name"></param>
    public static Transform GetChild(Transform transform, string name)
    {
        // Includes the transform itself and inactive descendants; the first name match is
        // returned.
        Transform[] transforms = transform.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in transforms)
        {
            if (child.name == name)
            {
                return child;
            }
        }
        return null;
    }

	public static Transform[] GetChildrenByName(Transform transform, string name)
	{
		// Collects every match, including the transform itself; an empty array means none.
		Transform[] transforms = transform.GetComponentsInChildren<Transform>(true);
		List<Transform> children = new List<Transform>();
		foreach (Transform child in transforms)
		{
			if (child.name == name)
			{
				children.Add(child);
			}
		}
		return children.ToArray();
	}

    /// <summary>
    /// Finds a component in scene under an object
    /// </summary>
    /// <param name="T">Component type</param>
    /// <param name="name">Name of the object with component under it</param>
    /// <returns></returns>
    public static T FindComponent<T>(string name = "")
    {
        // GameObject.Find only sees active objects. If nothing is found, the result is default(T).
        GameObject namedObject = GameObject.Find(name);
		T t = default(T);
		if (namedObject != null)
		{
			t = namedObject.GetComponent<T>();
		}
        return t;
    }
	#region OBJECT INSTANTIATION
	/// <summary>
	/// Finds Clone object with name by searching scene
	/// </summary>
	/// <param name="name">Name of object</param>
	/// <returns></returns>
	public static GameObject FindClone(string name)
	{
		// Instantiated objects get "(Clone)" appended to their name.
		return GameObject.Find(name + "(Clone)");
	}

	/// <summary>
	/// Attach an object t onto a transform, dont change the object's transform values afterwards
	/// </summary>
	/// <param name="t">Transform the object will parented to</param>
	/// <param name="original">Object to instatiate</param>
	/// <returns></returns>
	public static GameObject InstantiateChild(GameObject original, Transform t)
	{
		GameObject clone = Instantiate(original, t);
		// Position and scale are reset locally; rotation is kept as instantiated.
		clone.transform.localPosition = Vector3.zero;
		clone.transform.localScale = Vector3.one;

		return clone;
	}
	#endregion
}
