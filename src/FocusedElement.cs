using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Coroutines;

/// <summary>
/// Lifts a UI element above a blocker layer while a tutorial step focuses it, and remembers the
/// parent and sibling index needed to put it back.
/// </summary>
public class FocusedElement
{
    public List<Selectable> elements = new List<Selectable>();//elements that make up whole of transform
	private List<Color> originalColors = new List<Color>();
	private MenuButtonController mbc;
	public int position;//parent transform sibling index
    public bool isOverlay;//is this an ingame overlay?
    public bool isPopup;//is this an ingame popup?
    public Transform transform;//top level focused element
    public Transform parent;//parentTransform
    public Vector3 guidancePos; //where the top element is on the screen

    private bool focusOnly;
    private bool tinted;

    private UnityEngine.Events.UnityAction extraAction;//legacy, ideally if you need an action on a main element it should be wrapped in focusedElement, and not done via button.onclick because then the blocker wont work for all the other elements within it
	private WaitForSeconds waitTick = new WaitForSeconds(.1f);

	public FocusedElement(Selectable mainElement, List<Selectable> children, MenuButtonController mbc, bool isOverlay, bool isPopup, bool focusOnly = false, bool noClick = false, bool useParent = false)
	{
        SetSelectableFocusedElement(mainElement, children, mbc, isOverlay, isPopup, focusOnly, noClick, useParent);
	}

	public FocusedElement(Selectable mainElement, MenuButtonController mbc, bool isOverlay, bool isPopup, bool focusOnly = false, bool noClick = false, bool useParent = false)
	{
		SetSelectableFocusedElement(mainElement, null, mbc, isOverlay, isPopup, focusOnly, noClick, useParent);
	}
    //create element from selectable
	private void SetSelectableFocusedElement(Selectable mainElement, List<Selectable> children, MenuButtonController menu, bool overlay, bool popup, bool focus = false, bool noClick = false, bool useParent = false)
	{
		isOverlay = overlay;
		isPopup = popup;
		focusOnly = focus;
		elements.Add(mainElement);//set using the selectable for the element if yours is different, add to elements list here and unblocking will work
		if (children != null)
			elements.AddRange(children);//get all other selectable elements
        if (useParent)
        {
            transform = mainElement.transform.parent;
        }
        else
        {
            transform = mainElement.transform;
        }
        RectTransform rTransform = null;
        // Guidance points at the rect centre (bottom-left plus top-right over two) when it is a
        // RectTransform, else at its pivot.
        if ((rTransform = transform as RectTransform) != null)
        {
            Vector3[] corners = new Vector3[4];
            rTransform.GetWorldCorners(corners);
            guidancePos = (corners[0] + corners[2]) / 2f;
        }
        else
        {
            guidancePos = transform.position;
        }
		//get element data
        parent = transform.parent;
		position = transform.GetSiblingIndex();
		mbc = menu;
		// Disabled selectables drop their pressed or highlight tint, so the graphic is set to the
		// normal color by hand. A color is stored for every element so ReturnElement can index
		// them by element position.
		if (focusOnly)//just focus on selectable, dont unblock, and also change colors of button and remove colors
		{
			foreach (Selectable selectable in elements)
			{
				selectable.enabled = false;
				originalColors.Add(selectable.targetGraphic ? selectable.targetGraphic.color : Color.clear);
				if (selectable.transition == Selectable.Transition.ColorTint && selectable.targetGraphic)
				{
					selectable.targetGraphic.color = selectable.colors.normalColor;
					tinted = true;
				}
			}
		}
		else if (!noClick)//let the user get input from the ui element, and on interact unfocus
		{
			foreach (Selectable selectable in elements)
			{
                Button button;
                TMPro.TMP_InputField input;
                Toggle toggle;

                if ((button = selectable as Button) != null)//press button go back
				{
					button.onClick.AddListener(mbc.Unfocus);
				}
				else if ((input = selectable as TMPro.TMP_InputField) != null)//add string to inputfield go back
				{
					input.onSubmit.AddListener(mbc.Unfocus);
				}
				else if ((toggle = selectable as Toggle) != null)//toggle state go back
				{
					toggle.onValueChanged.AddListener(mbc.Unfocus);
				}
			}
		}
        if (isOverlay)//there is a second blocker for dialogues and popups (we know these as overlay)
        {
            transform.parent = ManagerSingleton<RainierManager>.instance._mainMenuController.overlayBlocker.transform;//set to appropriate blocker
        }
        else if (isPopup)
        {
            transform.parent = ManagerSingleton<RainierManager>.instance.popupBlocker.transform;//set to appropriate blocker
        }
        else
        {
            transform.parent = ManagerSingleton<RainierManager>.instance._mainMenuController.blocker.transform;//set to appropriate blocker
        }
        // Index 2 places the element above the blocker's first two children; the Transform
        // constructor uses index 1.
        transform.SetSiblingIndex(2);
	}
	
	/// <summary>
	/// Transform-only focus has no selectables, so there is nothing to listen to and it is always
	/// focus-only.
	/// </summary>
	public FocusedElement(Transform elementTransform, MenuButtonController mbc, bool isOverlay = false, bool isPopup = false, bool isTopHUD = false)
	{
		this.isOverlay = isOverlay;
		this.isPopup = isPopup;
		focusOnly = true;
		transform = elementTransform;//transform we are going to intereact with
        // Uses the pivot, not the rect centre as the Selectable path does.
        guidancePos = transform.position;
		//get element data
        parent = transform.parent;
		position = transform.GetSiblingIndex();
		this.mbc = mbc;
		if (isOverlay)//there is a second blocker for dialogues and popups (we know these as overlay)
		{
			transform.parent = ManagerSingleton<RainierManager>.instance._mainMenuController.overlayBlocker.transform;//set to appropriate blocker
		}
        else if (isPopup)
        {
            transform.parent = ManagerSingleton<RainierManager>.instance.popupBlocker.transform;//set to appropriate blocker
        }
        else if (isTopHUD)
        {
            transform.parent = ManagerSingleton<RainierManager>.instance._mainMenuController.topBlocker.transform;//set to appropriate blocker
        }
		else
		{
			transform.parent = ManagerSingleton<RainierManager>.instance._mainMenuController.blocker.transform;//set to appropriate blocker
        }
		transform.SetSiblingIndex(1);
	}
	//return element to its original place
	public void ReturnElement()
	{
		// Restoring the parent before the sibling index keeps the index relative to the original
		// siblings.
		transform.parent = parent;//return ui element back to parent
		transform.SetSiblingIndex(position);

		// Runs on a global coroutine host because this class is not a MonoBehaviour.
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(PreventMultiClick());//clear previous if a button is quickly clicked after something opens that makes it appear the clicking can interect correctly, but in actual fact the second element is under it

		if (focusOnly)
		{
			for (int i = 0; i < elements.Count; i++)//restore colors individually as mutliple elements are focused
			{
				if (elements[i] && tinted && elements[i].transition == Selectable.Transition.ColorTint && elements[i].targetGraphic)
				{
					elements[i].targetGraphic.color = originalColors[i];
				}
			}
		}
		else
		{
			foreach (Selectable selectable in elements)//remove unfocus from button and extra
			{
				Button button;
				TMPro.TMP_InputField input;
				Toggle toggle;

				if ((button = selectable as Button) != null)
				{
					button.onClick.RemoveListener(mbc.Unfocus);
					if (extraAction != null)
					{
						button.onClick.RemoveListener(extraAction);
						extraAction = null;
					}
				}
				else if ((input = selectable as TMPro.TMP_InputField) != null)
				{
					input.onSubmit.RemoveListener(mbc.Unfocus);
				}
				else if ((toggle = selectable as Toggle) != null)
				{
					toggle.onValueChanged.RemoveListener(mbc.Unfocus);
				}
			}
		}
	}
	//this will prevent multi click if you still have the blocker because the element is further down in the hierarchy
	private IEnumerator PreventMultiClick()
	{
		// Each element is disabled for 0.1 s in turn, so with several elements the later ones stay
		// live until earlier ones finish.
		foreach (Selectable selectable in elements)
		{
			if (selectable)
			{
                selectable.enabled = false;
                yield return waitTick;
                selectable.enabled = true;
            }
		}
	}
    //this is used by mbc to pass any listeners to be removed at a later along with the unfocus
	public void AddButtonListener(UnityEngine.Events.UnityAction action)
	{
		foreach (Selectable selectable in elements)
		{
			Button button;
			if ((button = selectable as Button) != null)
			{
				extraAction = action;
				button.onClick.AddListener(extraAction);
			}
		}
	}
}
