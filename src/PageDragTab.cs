/*
 * Acts as a tab in page drag navigation. It is a silencable toggle that gives the selection marker
 * a RectTransform to move to, and it recolors its label and optional count text when its state
 * changes. SetText sets the localized label by resource ID and forces an immediate layout rebuild
 * so the text rect reports its new width. It then copies that width onto this tab's sizeDelta.
 */
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JetBrains.Annotations;

public class PageDragTab : SilencableToggle, ISelectionMarkerTargetProvider
{
  [Header("Tab References")]
  [SerializeField] private RectTransform selectionMarkerTarget;

  [SerializeField] private LocText locTextObj;
  [SerializeField] private TextMeshProUGUI textObj;
  [SerializeField] private TextMeshProUGUI optionalCountTxt;
  
  [SerializeField] private Color textSelectedCol = Color.white;
  [SerializeField] private Color textUnselectCol = Color.white;
  
  public RectTransform GetTarget()
  {
    return selectionMarkerTarget;
  }

  public void SetText(string locTextID)
  {
    if (locTextObj != null) {
      locTextObj.SetTextByID(locTextID);
      if (textObj != null) {
        LayoutRebuilder.ForceRebuildLayoutImmediate(textObj.rectTransform);
      }
    }  
    
    if (rectTransform != null) {
      Vector2 size = rectTransform.sizeDelta;
      size.x = textObj.rectTransform.rect.width;
      rectTransform.sizeDelta = size;
    }
  }

  private RectTransform _rectTransform;
  public RectTransform rectTransform {
    get {
      // Unity's overloaded bool is false for a destroyed component, so GetComponent is skipped
      // then and the cached value, possibly null, is returned.
      if(this && _rectTransform == null) {
        _rectTransform = gameObject.GetComponent<RectTransform>();
      }

      return _rectTransform;
    }
    private set { _rectTransform = value; }
  }

  private Toggle _toggle;
  public Toggle toggle {
    get {
      if(this && _toggle == null)
      {
        _toggle = gameObject.GetComponent<Toggle>();
      }

      return _toggle;
    }
    private set { _toggle = value; }
  }

  /// <summary>
  /// Calls the silent state setter, so a page change driven by code updates the tab without raising
  /// toggle events.
  /// </summary>
  public void SetSilentToggle(bool isOn) {
    SetState_Silent(isOn);
  }

  protected override void UpdateToggleGraphics(bool isOn){
      if(isOn)
      {
          textObj.color = textSelectedCol;

          if(optionalCountTxt) {
            optionalCountTxt.color = textSelectedCol;
          }
      }
      else
      {
          textObj.color = textUnselectCol;

          if(optionalCountTxt) {
            optionalCountTxt.color = textUnselectCol;
          }
      }
  }

  public string GetLocTextID()
  {
    return locTextObj.resourceId;
  }
}
