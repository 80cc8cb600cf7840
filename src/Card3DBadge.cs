/*
 * A card badge that shows a text value, with a graphic that Show and Hide toggle and a height used
 * for stacking. Text can be set at once or stored as pending and applied later with
 * ApplyPendingText.
 */
using TMPro;
using UnityEngine;

public class Card3DBadge : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    protected GameObject graphic;

    [Header("Variables")]
    public float height = 1f;
    public bool isShowing { get; private set; } = true;

    private TextMeshPro textMesh;
    private string pendingText;

    protected virtual void Awake()
    {
        textMesh = GetComponentInChildren<TextMeshPro>();
        // Starts with empty text, so both the shown and pending values count as zero.
        SetText("");
    }

    public void SetText (string text)
    {
        pendingText = text;
        if (textMesh)
        {
            textMesh.text = text;
        }
    }

    public void SetPendingText(string text)
    {
        pendingText = text;
    }

    public void ApplyPendingText()
    {
        if (textMesh)
        {
            textMesh.text = pendingText;
        }
    }

    public bool IsTextZero()
    {
        // Empty or "0" text counts as zero; DamageBadge combines this with IsPendingTextZero to
        // decide whether it may show.
        return textMesh.text.IsNullOrEmpty() || textMesh.text.Equals("0");
    }


    public bool IsPendingTextZero()
    {
        return pendingText.IsNullOrEmpty() || pendingText.Equals("0");
    }

    public virtual void OnAdd(string initialTxt = "")
    {
        
    }

    public virtual void OnRemove()
    {
        Destroy(gameObject);
    }

    public virtual void Show()
    {
        isShowing = true;
        graphic.SetActive(true);
    }

    public virtual void Hide()
    {
        isShowing = false;
        graphic.SetActive(false);
    }

    /// <summary>
    /// Only the local y is set; x and z are reset to zero.
    /// </summary>
    public virtual void SetPos(float y)
    {
        transform.localPosition = new Vector3(0, y, 0);
    }

    public void PointArrowAtElement()
    {
        FTUEMatchManager.Instance.SetArrowPos(transform);
    }
}
