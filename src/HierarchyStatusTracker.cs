/*
 * Snapshots this object's transform hierarchy depth-first as one "depth|name : on/off" string per
 * transform and compares it against a baseline held in static fields, which every tracker shares.
 * A snapshot is taken on Start. Ticking saveToBaseline in the inspector re-snapshots and copies
 * the result to the baseline. The Equals key re-snapshots and compares, once a baseline exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class HierarchyStatusTracker : MonoBehaviour
{
    private static List<Transform> currTransforms = new List<Transform>();
    private static List<string> baselineStatus = new List<string>();

    private List<string> currHierarchyStatus = new List<string>();

    [SerializeField]
    private bool saveToBaseline = false;

    private void Start()
    {
        SaveHierarchyStatus();
    }

    private void Update()
    {
        if (saveToBaseline)
        {
            saveToBaseline = false;
            SaveHierarchyStatus();
            SaveToBaseline();
        }

        if (Input.GetKeyDown(KeyCode.Equals) && baselineStatus.Count > 0)
        {
            SaveHierarchyStatus();

            CompareToBaseline();
        }
    }

    public bool CompareToBaseline()
    {
        int numToTest = Mathf.Min(currHierarchyStatus.Count, baselineStatus.Count);
        bool numMismatch = (currHierarchyStatus.Count != baselineStatus.Count);

        // Starting at 1 leaves the root entry out of the comparison. The first differing entry is
        // logged with its transform as context and ends the check.
        for (int i = 1; i < numToTest; i++)
        {
            if (!currHierarchyStatus[i].Equals(baselineStatus[i]))
            {
                Debug.LogWarning(string.Format("Mismatch detected in {0} at {1}:\nbase> {2}\ncurr> {3}",
                    name,
                    i,
                    baselineStatus[i], 
                    currHierarchyStatus[i]),
                    currTransforms[i]);

                return false;
            }
        }

        if (numMismatch)
        {
            Debug.LogWarning(string.Format("All elements up to index {0} match, but there are an inequal number of children.", numToTest), transform);
            return false;
        }

        Debug.LogWarning("All elements match!");
        return true;
    }

    private void SaveToBaseline()
    {
        // A copy is stored because currHierarchyStatus is cleared and refilled on every snapshot.
        baselineStatus = new List<string>(currHierarchyStatus);
    }

    private void SaveHierarchyStatus()
    {
        currHierarchyStatus.Clear();
        currTransforms.Clear();

        Recursive_PushChildren(transform, 0, currHierarchyStatus);
    }

    private void Recursive_PushChildren(Transform t, int depth, List<string> currStatus)
    {
        // An inactive child named Lid one level below the root is recorded as "1|Lid : off", and
        // currTransforms gets its transform at the same index.
        currStatus.Add(string.Format("{0}|{1} : {2}", depth, t.name, t.gameObject.activeSelf ? "on" : "off"));
        currTransforms.Add(t);
        
        foreach (Transform child in t)
        {
            Recursive_PushChildren(child, depth + 1, currStatus);
        }
    }
}
