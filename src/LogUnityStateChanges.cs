/*
 * Holds empty Unity lifecycle and parent-change callbacks, and can format the object's hierarchy
 * path.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Text;
using LANNOLIX.Extensions;

public class LogUnityStateChanges : MonoBehaviour
{
    [SerializeField, Range(0, 16)]
    private int parentPrintDepth;

    private void Awake() {}

    private void Start() {}

    private void OnEnable() {}

    private void OnDisable() {}

    private void OnDestroy() {}

    private void OnTransformParentChanged()
    {
    }

    private void OnBeforeTransformParentChanged()
    {
    }

    /// <summary>
    /// Builds the name by passing parentPrintDepth and a single reused StringBuilder to
    /// GetHierarchyPath.
    /// </summary>
    private string PrintedName => gameObject.transform.GetHierarchyPath(parentPrintDepth, nameBuilder);
    private StringBuilder nameBuilder = new StringBuilder();
}
