using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseButton : MonoBehaviour
{
	[SerializeField] GameObject buttonObj;
	[SerializeField] GameObject ownedIndicatorObj;
	[SerializeField] LocText costText;
	[SerializeField] Button buyButton;
	
	/// <summary>
	/// Shows either the owned mark or the buy button, never both. Price text and click handler are
	/// only set when the item is not owned; called without them, it shows an owned item.
	/// </summary>
	public void Setup(int cost, CurrencyType type, Button.ButtonClickedEvent buyEvent = null, bool owned = true)
	{
		ownedIndicatorObj.SetActive(owned);
		buttonObj.SetActive(!owned);
		if (!owned)
		{
			string iconAndNumberTxtID = RainierUIUtility.GetIconAndNumberLocForCurrency(type);
			costText.SetTextByIDFormat(iconAndNumberTxtID, cost);
			// Replaces the whole click event rather than adding a listener, so earlier handlers do
			// not pile up across repeated Setup calls.
			buyButton.onClick = buyEvent;
			RefreshableListenerUtility.RefreshAttachedListeners(buyButton.gameObject);
		}
	}

	public void Hide()
	{
		buttonObj.SetActive(false);
		ownedIndicatorObj.SetActive(false);
	}
}
