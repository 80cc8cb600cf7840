// The game's own debug overlay: spawns UI rows from their prefabs for setup models and recycles them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DebugUiElementPool
{
    private readonly Transform unusedElementParent;
    /// <summary>
    /// Searched in list order; when several prefabs match a type, the earliest is used.
    /// </summary>
    private readonly List<DebugLayoverUiElement> prefabs;
    /// <summary>
    /// Inactive elements parked under unusedElementParent, awaiting reuse by exact type.
    /// </summary>
    private readonly List<DebugLayoverUiElement> unusedElements = new List<DebugLayoverUiElement>();
    private readonly List<DebugLayoverUiElement> activeElements = new List<DebugLayoverUiElement>();

    public DebugUiElementPool(Transform unusedElementParent, List<DebugLayoverUiElement> prefabs)
    {
        this.unusedElementParent = unusedElementParent;
        this.prefabs = prefabs ?? new List<DebugLayoverUiElement>();
    }

    /// <summary>
    /// Takes an unused element of the model's element type (or a new one from its prefab), puts it under the
    /// parent, links it to the group and sets it up from the model.
    /// </summary>
    public DebugLayoverUiElement ActivateAndSetupLayoverElement(DebugLayoverUiElementSetup setup, Transform parent, DebugLayoverUiGroup group)
    {
        Type targetType = setup.TargetTypeForSetup;
        // Drops entries whose Unity objects were destroyed, so a destroyed element is never handed
        // out.
        unusedElements.RemoveAll(e => !e);
        DebugLayoverUiElement element = unusedElements.FirstOrDefault(e => e.GetType() == targetType);
        if (element)
        {
            unusedElements.Remove(element);
        }
        else
        {
            // An exact type match is preferred; failing that, the first prefab whose type derives
            // from the target is used.
            DebugLayoverUiElement prefab = prefabs.FirstOrDefault(p => p && p.GetType() == targetType)
                                           ?? prefabs.FirstOrDefault(p => p && targetType.IsInstanceOfType(p));
            if (!prefab)
            {
                Debug.LogError($"No debug UI prefab of type {targetType.Name} is registered for '{setup.DisplayName}'.");
                // Callers get null, after the error is logged.
                return null;
            }
            element = UnityEngine.Object.Instantiate(prefab, parent, false);
        }

        // Reparenting applies to reused elements too; SetAsLastSibling puts each activated row
        // after those already under the parent, in call order.
        element.transform.SetParent(parent, false);
        element.transform.SetAsLastSibling();
        element.gameObject.SetActive(true);
        element.LinkToGroup(group);
        element.Setup(setup);
        activeElements.Add(element);
        return element;
    }

    public void RecycleActivatedUiElementsWithParent(Transform parent)
    {
        // Copied to a list first because the loop removes from activeElements, which the lazy
        // query reads.
        foreach (DebugLayoverUiElement element in ActiveElementsWithParent(parent).ToList())
        {
            activeElements.Remove(element);
            element.Cleanup();
            element.gameObject.SetActive(false);
            element.transform.SetParent(unusedElementParent, false);
            unusedElements.Add(element);
        }
    }

    public void ExecuteActionOnUiElementsOfType<T>(Transform parent, Action<T> action) where T : DebugLayoverUiElement
    {
        // The snapshot lets the action activate or recycle elements without disturbing the loop.
        foreach (T element in ActiveElementsWithParent(parent).OfType<T>().ToList())
        {
            action(element);
        }
    }

    private IEnumerable<DebugLayoverUiElement> ActiveElementsWithParent(Transform parent)
    {
        activeElements.RemoveAll(e => !e);
        // Matches direct children only; rows nested deeper under the parent are not included.
        return activeElements.Where(e => e.transform.parent == parent);
    }
}
