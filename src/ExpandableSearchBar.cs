using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Expanding search bar object that operates by itself and relies on an animation to expand/collapse
/// </summary>
public class ExpandableSearchBar : MonoBehaviour {
	
	[SerializeField] private Animator searchBarEnabler;
	[SerializeField] private TMPro.TMP_InputField searchInput;
	[SerializeField] private Image clickableBarBG;
	[SerializeField] private GameObject clearButton;
	[SerializeField] private GameObject suggestedSearchOpts;

	[Tooltip("Automatically collapse if the search field is cleared while being empty.")]
	[SerializeField]
	private bool autoCollapseOnEmptyClearSearch = true;

	/// <summary>
	/// Expands and shows the search bar
	/// To be called EXTERNALLY
	/// </summary>
	public void OpenSearch() {
		// The animator is optional; expanding without it still focuses and enables input.
		if (searchBarEnabler != null)
			searchBarEnabler.SetBool("Visible", true);

		// NOTE/WARNING: Must happen BEFORE search field is interacted with (below), else both fields get interacted with (or something like that)
		OnOpen();
		
		// focus the search box so they can type right away
		searchInput.ActivateInputField();

		// enable collapsing
		clickableBarBG.raycastTarget = true;

		if (suggestedSearchOpts != null)
			suggestedSearchOpts.transform.gameObject.SetActive(true);

		// After OnOpen the text is empty here unless a subclass keeps it, so the clear button
		// normally starts hidden.
		if (clearButton) 
			clearButton.SetActive(searchInput.text.Length != 0);
	}

	/// <summary>
	/// Collapse the search bar, in prep to search
	/// To be called EXTERNALLY
	/// </summary>
	public void CloseSearch(string searchText) {
		Collapse(searchText);
	}

	/// <summary>
	/// Clears the search field, or collapses the search bar if the field is already empty
	/// To be called EXTERNALLY
	/// </summary>
	public void ClearSearch() {
		// if already empty, only attempt to collapse on specific settings. Otherwise, clear the search
		if (searchInput.text == "") {
			if (autoCollapseOnEmptyClearSearch)
				Collapse("");
		} else {
			searchInput.text = "";
			OnClear();
		}
	}
	
	/// <summary>
	/// Handles internal preparations to start collapsing the search bar
	/// To be called INTERNALLY
	/// </summary>
	void Collapse(string searchText) {
		//hide controls now
		if (clearButton != null) {
			clearButton.SetActive(false);
		}

		if (searchBarEnabler != null) {
			searchBarEnabler?.SetBool("Visible", false);
		}

		// disable collapsing
		clickableBarBG.raycastTarget = false;
		OnClose(searchText);
	}

	/// <summary>
	/// Called by the caller to display updates from the TMP searchbox
	/// </summary>
	public virtual void SearchTermUpdated(string updatedText) {
		if (clearButton != null) {
			clearButton.SetActive(updatedText.Length > 0);
		}

		if (suggestedSearchOpts != null)
			suggestedSearchOpts.transform.gameObject.SetActive(updatedText.Length == 0);
	}

	protected virtual void OnOpen() {
		searchInput.text = "";
		if (clearButton != null) {
			clearButton.SetActive(false);
		}
	}

	protected virtual void OnClose(string searchText) {
		
	}
	
	protected virtual void OnClear() {
		
	}

}
