using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// UI card with a clickable button; shows name and bundle text until the art bundle load starts.
/// </summary>
public class CardUI : Card
{
    [Header("References")]
    [SerializeField]
    TextMeshProUGUI tempCardText;
    [SerializeField]
    private Button cardButton;

    protected override void LoadTextVersion()
    {
        tempCardText.gameObject.SetActive(true);
        // The text fallback shows the localized name and the image bundle name, for cards that
        // have no loaded art.
        tempCardText.text = dataRow.LocalizedCardName + "\n\n" + dataRow.GetImageAssetBundleName();
    }

    public void AddClickListener(UnityEngine.Events.UnityAction onClick)
    {
        cardButton.onClick.AddListener(onClick);
    }

    public void RemoveClickListener(UnityEngine.Events.UnityAction onClick)
    {
        cardButton.onClick.RemoveListener(onClick);
    }

    public void SetButtonInteractivity(bool canInteract)
    {
        if (cardButton)
        {
            cardButton.interactable = canInteract;
        }
    }

    public void RemoveAllClickListeners()
    {
        cardButton.onClick.RemoveAllListeners();
    }

    public void RefreshAttachedClickListeners()
    {
        RefreshableListenerUtility.RefreshAttachedListeners(cardButton.gameObject);
    }

    /// <summary>
    /// Takes the passed in vfxObjectRoot object and sets its parent to this Card.
    /// Will also adjust all transform values to be 0.
    /// </summary>
    /// <param name="vfxObjectRoot"> You are passing in ownership of this object to this Card object! You should already have instantiated the passed in object and not be referencing it anymore outside of this function call. </param>
    public void AttachVFX(Transform vfxObjectRoot)
    {
        // The VFX is reset to identity relative to the card and, when it is a RectTransform,
        // stretched to fill it.
        vfxObjectRoot.SetParent(transform);

        vfxObjectRoot.localPosition = Vector3.zero;
        vfxObjectRoot.localRotation = Quaternion.identity;
        vfxObjectRoot.localScale = Vector3.one;

        RectTransform rect = vfxObjectRoot as RectTransform;
        if (rect != null)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
        }
    }

    protected override void LoadAssetBundle()
    {
        base.LoadAssetBundle();

        // The text version is hidden once the bundle load begins.
        tempCardText.gameObject.SetActive(false);
    }
}
