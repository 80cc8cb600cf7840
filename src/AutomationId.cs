/*
 * Component that only attaches a string Id to its game object.
 */
using UnityEngine.EventSystems;
using UnityEngine;

using Newtonsoft.Json;


using UnityEngine.SceneManagement;

using UnityEngine.UI;

class AutomationId : MonoBehaviour
{
	public string Id; 
	
}
