/*
 * Keeps a LocText showing the collection amount: Start writes the current amount, then registers a
 * callback so each change reformats the text's start resource with the new number.
 */
using LANNOLIX.Localization;
using UnityEngine;

[RequireComponent(typeof(LocText))]
public class UpdateTextForCollectionAmount : MonoBehaviour
{
    public LocText text;

    private void Start()
    {
        UpdateText(MonoSingleton<PopulateCollectionDrawer>.instance.GetCurrentCollectionAmount());
        MonoSingleton<PopulateCollectionDrawer>.instance.AddCollectionChangedCallback(OnCollectionChanged);
    }

    private void OnCollectionChanged(int newCollectionAmount)
    {
        UpdateText(newCollectionAmount);
    }

    private void UpdateText(int amount)
    {
        text.SetTextByIDFormat(text.startResourceId, amount);
    }
}
