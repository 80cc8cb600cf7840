/*
 * Animates the three category models and the customization menus. Initialize snaps the models to
 * their grouped poses and closes the item menu. SetCategory then moves them between the grouped
 * overview and a focused row where the chosen model sits at x = 0. The item menu and the render
 * texture height are tweened by their own coroutines. Each coroutine handle is kept so that a new
 * request stops the running one first. Tweens start from the current values, so an interrupted
 * animation continues from wherever it stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeckCustomizationObjectAnimation : MonoBehaviour
{
   [Header("Internal References")]
   [SerializeField] private HUBDeckCustomizationController customizationMngr;
   // objects for each category
   public Transform[] categoryObjTransforms;
   /// <summary>
   /// Its height is tweened by AnimRenderTextureYPosition.
   /// </summary>
   [SerializeField] private RectTransform renderTextureObj;
   [SerializeField] private RectTransform itemsMenu;
   [SerializeField] private Image accentImage;
   [SerializeField] private Transform scrollingObj;
   [SerializeField] private Animator categoryObjAnim;
   [SerializeField] private Image[] modelButtons;

   [Header("Designer Variables")]
   [SerializeField] private float slideObjsDuration; // sum of all the slide objs anim times
   /// <summary>
   /// Governs the item menu tween, the render texture tween and the regrow delay in
   /// ReturnItemToDefaultAnim.
   /// </summary>
   [SerializeField] private float menuOpenDuration;
   /// <summary>
   /// Horizontal gap between neighbours in the focused row. With category 1 focused, the deck goes
   /// to -spacing and the coin to +spacing.
   /// </summary>
   [SerializeField] private float categoryObjSpacing;
   [SerializeField] private float itemMenuOpenHeight;
   [SerializeField] private float itemMenuCloseHeight;
   public float RTCloseHeight;
   public float RTOpenHeight;
   public float RTPurchaseConfirmHeight;
   [SerializeField] private AnimationCurve scrollTransition;
   [SerializeField] private AnimationCurve menuOpenCurve;
   [SerializeField] private AnimationCurve menuCloseCurve;
   [SerializeField] private AnimationCurve RTCloseCurve;
   [SerializeField] private AnimationCurve RTPurchaseCurve;

   [Header("Grouped View Positions")]
   [SerializeField] private Transform groupedTransDeck;
   [SerializeField] private Transform groupedTransSleeve;
   [SerializeField] private Transform groupedTransCoin;

   [Header("Focused View Positions")]
   [SerializeField] private Transform focusedTransDeck;
   [SerializeField] private Transform focusedTransSleeve;
   [SerializeField] private Transform focusedTransCoin;

   private CanvasGroup itemMenuCG;
   private Coroutine itemMenuCo, renderTexturePosCo, backButtonCo, item0anim, item1anim, item2anim;

   void Start()
   {
      // Cached here, so before Start runs the menu methods skip the canvas alpha.
      itemMenuCG = itemsMenu.GetComponent<CanvasGroup>();
   }

   /// <summary>
   /// Assumes categoryObjTransforms holds at least three entries, in the order deck, sleeve, coin,
   /// matching the grouped and focused anchors.
   /// </summary>
   public void Initialize()
   {
      SetTransformInstantly(categoryObjTransforms[0], groupedTransDeck.localPosition, groupedTransDeck.localEulerAngles,
         groupedTransDeck.localScale);
      SetTransformInstantly(categoryObjTransforms[1], groupedTransSleeve.localPosition, groupedTransSleeve.localEulerAngles,
         groupedTransSleeve.localScale);
      SetTransformInstantly(categoryObjTransforms[2], groupedTransCoin.localPosition, groupedTransCoin.localEulerAngles,
         groupedTransCoin.localScale);

      SetItemMenuOpenInstantly(false);
   }

   private void SetItemMenuOpenInstantly(bool isOpen)
   {
      // Keeps the current width and changes only the height.
      itemsMenu.sizeDelta = isOpen ? new Vector2(itemsMenu.sizeDelta.x, itemMenuOpenHeight) : new Vector2(itemsMenu.sizeDelta.x, itemMenuCloseHeight);
      accentImage?.SetAlpha(isOpen ? 0.5f : 0f);
      if (itemMenuCG != null)
      {
         itemMenuCG.alpha = isOpen ? 1 : 0;
      }
   }

   private void SetTransformInstantly(Transform objTrans, Vector3 pos, Vector3 rot, Vector3 scale)
   {
      objTrans.localPosition = pos;
      objTrans.localEulerAngles = rot;
      objTrans.localScale = scale;
   }

   /// <summary>
   /// Only isOpen affects the animation.
   /// </summary>
   public void AnimItemMenuOpen(bool isOpen, bool isPurchaseConfirm)
   {
      if (itemMenuCo != null)
      {
         StopCoroutine(itemMenuCo);
      }
      itemMenuCo = StartCoroutine(ItemsMenuAnim(isOpen));
   }

   public void AnimRenderTextureYPosition(float yPos, AnimationTypes animationType)
   {
      if (renderTexturePosCo != null)
      {
         StopCoroutine(renderTexturePosCo);
      }
      renderTexturePosCo = StartCoroutine(RenderTextureYSizeAnim(yPos, animationType));
   }

   /// <summary>
   /// Leaves each model wherever it was stopped. The next animations read their start values from
   /// that pose.
   /// </summary>
   private void StopAnimCoroutines()
   {
      if (item0anim != null)
         StopCoroutine(item0anim);
      if (item1anim != null)
         StopCoroutine(item1anim);
      if (item2anim != null)
         StopCoroutine(item2anim);

      item0anim = item1anim = item2anim = null;
   }

   public void SetCategory(int category)
   {
      StopAnimCoroutines();

      // -1 returns to the grouped overview and makes the models clickable again.
      if (category == -1)
      {
         foreach (var b in modelButtons)
         {
            b.raycastTarget = true;
         }
         // The model that slides back is chosen from customizationMngr.SelectedCategory, not from
         // the argument.
         switch (customizationMngr.SelectedCategory)
         {
            case 0:
               // Pins the focused model's x to 0, where the focused layout placed it, before it
               // slides to its grouped pose.
               categoryObjTransforms[0].localPosition = new Vector3(0, groupedTransDeck.localPosition.y, groupedTransDeck.localPosition.z);
               item0anim = StartCoroutine(SelectedAnim(categoryObjTransforms[0], groupedTransDeck.localPosition,
                  groupedTransDeck.localEulerAngles, groupedTransDeck.localScale));
               // The other models jump to their grouped poses at zero scale and grow back late in
               // menuOpenDuration.
               item1anim = StartCoroutine(ReturnItemToDefaultAnim(categoryObjTransforms[1], groupedTransSleeve.localPosition,
                  groupedTransSleeve.localEulerAngles, groupedTransSleeve.localScale));
               item2anim = StartCoroutine(ReturnItemToDefaultAnim(categoryObjTransforms[2], groupedTransCoin.localPosition,
                  groupedTransCoin.localEulerAngles, groupedTransCoin.localScale));
               break;
            case 1:
               categoryObjTransforms[1].localPosition = new Vector3(0, groupedTransSleeve.localPosition.y, groupedTransSleeve.localPosition.z);
               item0anim = StartCoroutine(ReturnItemToDefaultAnim(categoryObjTransforms[0], groupedTransDeck.localPosition,
                  groupedTransDeck.localEulerAngles, groupedTransDeck.localScale));
               item1anim = StartCoroutine(SelectedAnim(categoryObjTransforms[1], groupedTransSleeve.localPosition,
                  groupedTransSleeve.localEulerAngles, groupedTransSleeve.localScale));
               item2anim = StartCoroutine(ReturnItemToDefaultAnim(categoryObjTransforms[2], groupedTransCoin.localPosition,
                  groupedTransCoin.localEulerAngles, groupedTransCoin.localScale));
               break;
            case 2:
               categoryObjTransforms[2].localPosition = new Vector3(0, groupedTransCoin.localPosition.y, groupedTransCoin.localPosition.z);
               item0anim = StartCoroutine(ReturnItemToDefaultAnim(categoryObjTransforms[0], groupedTransDeck.localPosition,
                  groupedTransDeck.localEulerAngles, groupedTransDeck.localScale));
               item1anim = StartCoroutine(ReturnItemToDefaultAnim(categoryObjTransforms[1], groupedTransSleeve.localPosition,
                  groupedTransSleeve.localEulerAngles, groupedTransSleeve.localScale));
               item2anim = StartCoroutine(SelectedAnim(categoryObjTransforms[2], groupedTransCoin.localPosition,
                  groupedTransCoin.localEulerAngles, groupedTransCoin.localScale));
               break;
         }
      }
      else
      {
         // Raycasts are off while a category is focused, so the models cannot be clicked.
         foreach (var b in modelButtons)
         {
            b.raycastTarget = false;
         }

         switch (category)
         {
            case 0:
               // Each model's x is categoryObjSpacing times its index minus the focused index.
               // Focusing category 2 puts the deck at -2 × spacing and the sleeve at -spacing.
               item0anim = StartCoroutine(SelectedAnim(categoryObjTransforms[0],
                  new Vector3(0, focusedTransDeck.localPosition.y, focusedTransDeck.localPosition.z),
                  focusedTransDeck.localEulerAngles, focusedTransDeck.localScale));
               item1anim = StartCoroutine(NotSelectedAnim(categoryObjTransforms[1],
                  new Vector3(categoryObjSpacing, focusedTransSleeve.localPosition.y, focusedTransSleeve.localPosition.z),
                  focusedTransSleeve.localEulerAngles, focusedTransSleeve.localScale));
               item2anim = StartCoroutine(NotSelectedAnim(categoryObjTransforms[2],
                  new Vector3(categoryObjSpacing * 2, focusedTransCoin.localPosition.y, focusedTransCoin.localPosition.z),
                  focusedTransCoin.localEulerAngles, focusedTransCoin.localScale));
               break;
            case 1:
               item0anim = StartCoroutine(NotSelectedAnim(categoryObjTransforms[0],
                  new Vector3(-categoryObjSpacing, focusedTransDeck.localPosition.y, focusedTransDeck.localPosition.z),
                  focusedTransDeck.localEulerAngles, focusedTransDeck.localScale));
               item1anim = StartCoroutine(SelectedAnim(categoryObjTransforms[1],
                  new Vector3(0, focusedTransSleeve.localPosition.y, focusedTransSleeve.localPosition.z),
                  focusedTransSleeve.localEulerAngles, focusedTransSleeve.localScale));
               item2anim = StartCoroutine(NotSelectedAnim(categoryObjTransforms[2],
                  new Vector3(categoryObjSpacing, focusedTransCoin.localPosition.y, focusedTransCoin.localPosition.z),
                  focusedTransCoin.localEulerAngles, focusedTransCoin.localScale));
               break;
            case 2:
               item0anim = StartCoroutine(NotSelectedAnim(categoryObjTransforms[0],
                  new Vector3(-categoryObjSpacing * 2, focusedTransDeck.localPosition.y, focusedTransDeck.localPosition.z),
                  focusedTransDeck.localEulerAngles, focusedTransDeck.localScale));
               item1anim = StartCoroutine(NotSelectedAnim(categoryObjTransforms[1],
                  new Vector3(-categoryObjSpacing, focusedTransSleeve.localPosition.y, focusedTransSleeve.localPosition.z),
                  focusedTransSleeve.localEulerAngles, focusedTransSleeve.localScale));
               item2anim = StartCoroutine(SelectedAnim(categoryObjTransforms[2],
                  new Vector3(0, focusedTransCoin.localPosition.y, focusedTransCoin.localPosition.z),
                  focusedTransCoin.localEulerAngles, focusedTransCoin.localScale));
               break;
         }
      }
   }

   /// <summary>
   /// Linear tween over slideObjsDuration. Rotation is slerped between quaternions rather than
   /// Euler angles. The final assignments land exactly on the end pose even when the last step fell
   /// short.
   /// </summary>
   IEnumerator SelectedAnim(Transform item, Vector3 endPos, Vector3 endRot, Vector3 endScale)
   {
      var startPos = item.localPosition;
      var startScale = item.localScale;

      var newStartRot = item.localRotation;
      var newEndRot = Quaternion.Euler(endRot);

      for (var f = 0f; f < slideObjsDuration; f += Time.smoothDeltaTime)
      {
         item.localPosition = Vector3.Lerp(startPos, endPos, f / slideObjsDuration);
         item.localRotation = Quaternion.Slerp(newStartRot, newEndRot, f / slideObjsDuration);
         item.localScale = Vector3.Lerp(startScale, endScale, f / slideObjsDuration);
         yield return new WaitForEndOfFrame();
      }

      item.localPosition = endPos;
      item.localEulerAngles = endRot;
      item.localScale = endScale;
   }

   /// <summary>
   /// Vector3.Lerp clamps t, so the scale reaches zero at a quarter of slideObjsDuration and stays
   /// zero until the loop ends. The model then waits a further three quarters and jumps to its end
   /// pose at full scale. With a duration of 1 s that jump comes at about 1.75 s.
   /// </summary>
   IEnumerator NotSelectedAnim(Transform item, Vector3 endPos, Vector3 endRot, Vector3 endScale)
   {
      var durationShort = slideObjsDuration * .25f;

      var startScale = item.localScale;
      var tempEndScale = Vector3.zero;

      // scale down first
      for (var f = 0f; f < slideObjsDuration; f += Time.smoothDeltaTime)
      {
         item.localScale = Vector3.Lerp(startScale, tempEndScale, f / durationShort);
         yield return new WaitForEndOfFrame();
      }

      // wait for others to move
      yield return new WaitForSeconds(slideObjsDuration - durationShort);

      item.localPosition = endPos;
      item.localEulerAngles = endRot;
      item.localScale = endScale;
   }

   /// <summary>
   /// The model is hidden at its final pose and waits 75% of menuOpenDuration, then grows over the
   /// last 25%. For example, 0.4 s gives a 0.3 s wait and a 0.1 s grow.
   /// </summary>
   IEnumerator ReturnItemToDefaultAnim(Transform item, Vector3 endPos, Vector3 endRot, Vector3 endScale)
   {
      item.localPosition = endPos;
      item.localEulerAngles = endRot;
      item.localScale = Vector3.zero;

      var tempDuration = menuOpenDuration * .25f;
      yield return new WaitForSeconds(menuOpenDuration * .75f);

      for (var f = 0f; f < tempDuration; f += Time.deltaTime)
      {
         item.localScale = Vector3.Lerp(Vector3.zero, endScale, f / tempDuration);
         yield return new WaitForEndOfFrame();
      }

      item.localScale = endScale;
   }

   IEnumerator ItemsMenuAnim(bool isOpen)
   {
      var tempCurve = isOpen ? menuOpenCurve : menuCloseCurve;
      var endH = isOpen ? itemMenuOpenHeight : itemMenuCloseHeight;

      // The start values come from the current state, so reversing mid-tween continues smoothly. A
      // missing canvas group or accent image counts as alpha 0.
      var startSD = itemsMenu.sizeDelta;
      var endSD = new Vector2(itemsMenu.sizeDelta.x, endH);

      var startACanvas = itemMenuCG == null ? 0 : itemMenuCG.alpha;
      var endACanvas = isOpen ? 1 : 0;

      var startAAccent = accentImage == null ? 0 : accentImage.color.a;
      var endAAccent = isOpen ? 0.5f : 0f;

      for (var f = 0f; f < menuOpenDuration; f += Time.smoothDeltaTime)
      {
         var t = tempCurve.Evaluate(f / menuOpenDuration);
         // LerpUnclamped lets curve values outside 0–1 overshoot the height. The alpha values use
         // clamped Lerp and stay in range.
         itemsMenu.sizeDelta = Vector2.LerpUnclamped(startSD, endSD, t);
         accentImage?.SetAlpha(Mathf.Lerp(startAAccent, endAAccent, t));
         if (itemMenuCG != null)
         {
            itemMenuCG.alpha = Mathf.Lerp(startACanvas, endACanvas, t);
         }
         yield return new WaitForEndOfFrame();
      }

      itemsMenu.sizeDelta = endSD;
      accentImage?.SetAlpha(endAAccent);
      if (itemMenuCG != null)
      {
         itemMenuCG.alpha = endACanvas;
      }

      // Marks that no menu tween is running.
      itemMenuCo = null;
   }

   /// <summary>
   /// The curve depends on animationType, but the duration is always menuOpenDuration. Open reuses
   /// the item menu's open curve.
   /// </summary>
   IEnumerator RenderTextureYSizeAnim(float ySize, AnimationTypes animationType)
   {
      AnimationCurve animCurve = null;
      switch (animationType)
      {
         case AnimationTypes.Open:
            animCurve = menuOpenCurve;
            break;
         case AnimationTypes.Close:
            animCurve = RTCloseCurve;
            break;
         case AnimationTypes.Purchase:
            animCurve = RTPurchaseCurve;
            break;
      }

      var startHeight = renderTextureObj.sizeDelta.y;
      var endHeight = ySize;

      for (var f = 0f; f < menuOpenDuration; f += Time.smoothDeltaTime)
      {
         renderTextureObj.SetSizeDeltaY(
            Mathf.LerpUnclamped(startHeight, endHeight, animCurve.Evaluate(f / menuOpenDuration)));
         // Steps once per frame, whereas the other tweens wait for the end of the frame.
         yield return null;
      }

      renderTextureObj.SetSizeDeltaY(ySize);
      renderTexturePosCo = null;
   }

   /// <summary>
   /// Meant to be run as a coroutine. It turns on the first spawnCount items one by one, 0.025 s
   /// apart, and turns on unowned items only when showUnowned is set. Skipped or already active
   /// items still take their delay, so 20 items take about 0.5 s. Items are never switched off
   /// here. spawnCount must not exceed itemList.Count.
   /// </summary>
   public IEnumerator SpawnItemsAnim(List<CustomizationItem> itemList, int spawnCount, bool showUnowned)
   {
      for (var i = 0; i < spawnCount; i++)
      {
         var activeObject = itemList[i].isOwned || showUnowned;
         if (!itemList[i].gameObject.activeSelf && activeObject)
         {
            itemList[i].gameObject.SetActive(true);
         }
         yield return new WaitForSeconds(.025f);
      }
   }

   public void SelectObj(int selectedObj)
   {
      // Drives the Animator's integer parameter "Object".
      categoryObjAnim.SetInteger("Object", selectedObj);
   }

   /// <summary>
   /// The ZOOM aliases share values with Open and Close, so they choose the same curves.
   /// </summary>
   public enum AnimationTypes
   {
      Open,
      Close,
      Purchase,
      ZOOM_TO_FOCUSED = Open,
      ZOOM_TO_OVERVIEW = Close
   }
}
