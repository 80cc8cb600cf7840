/*
 * Fills one titled group of mulligan cards and wires each card's click to a callback through
 * pooled commands, which Cleanup later returns.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using UnityEngine;
using static MulliganController;

public class MulliganDrawGroup : MonoBehaviour
{
	[SerializeField]
	private TMPro.TextMeshProUGUI groupTitle;
	[SerializeField]
	private List<CardUI> cards = new List<CardUI>();

	private List<ICommand> currCommands = new List<ICommand>();

	/// <summary>
	/// cards must hold at least as many entries as cardSourceIds. The title formats the LocText's
	/// own resource ID with the mulligan number.
	/// </summary>
	public void Setup(Mulligan thisMulligan, int mulliganNumber, Action<CardUI> onCardClicked)
	{
		var locText = groupTitle.gameObject.GetComponent<LocText>();
		if (locText)
			locText.SetTextByIDFormat(locText.resourceId, mulliganNumber);

		int i = 0;
		foreach (var sourceId in thisMulligan.cardSourceIds)
		{
			cards[i].Init(sourceId);
			var command = Command.Obtain(cards[i], onCardClicked, (card, clickAction) => clickAction(card));
			// Kept from auto-recycling so the command survives repeated clicks until Cleanup
			// recycles it.
			command.AutoRecycle = false;
			currCommands.Add(command);
			cards[i].AddClickListener(command.Execute);
			cards[i].RefreshAttachedClickListeners();
			++i;
		}
	}

	public void Cleanup()
	{
		foreach (var card in cards)
			card.RemoveAllClickListeners();

		foreach (var command in currCommands)
			command.Recycle();

		currCommands.Clear();

	}
}
