/*
 * Shows an energy cost as a row of icons, marking which units the attached energy covers. Setup
 * turns the cost into a list, matches attached energy against it greedily, can append one extra
 * colorless overcharge slot, then fills pooled icon images in order, cloning more under
 * contentParent only when needed and hiding the leftovers.
 */
using System.Collections.Generic;
using LANNOLIXParsing;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class EnergyCostDisplay : MonoBehaviour, IEnergyCostDisplay {
	[SerializeField] private RawImage clonedEnergyInstance = null;
	[SerializeField] private Transform contentParent = null;

	private List<RawImage> energyIcons = new List<RawImage>();

	public void Setup(string energyCost, string attachedEnergy, bool showOverchargePlus, bool isOverchargePowered, Color iconColor) {
		Setup(EnergyFulfillmentHelper.ConvertCostStringToList(energyCost), attachedEnergy, showOverchargePlus, isOverchargePowered, iconColor);
	}

	public void Setup(List<KeyValuePair<EnergyType, int>> energyCost, string attachedEnergy, bool showOverchargePlus, bool isOverchargePowered, Color iconColor, bool alwaysFill = false) {
		// On the first call the template image becomes slot zero, so it is reused as a visible
		// icon.
		if (energyIcons.Count == 0) {
			energyIcons.Add(clonedEnergyInstance);
		}
		List<KeyValuePair<EnergyType, bool>> satisfiedCost = EnergyFulfillmentHelper.CalculateSatisfiedEnergy_Greedy(energyCost, EnergyFulfillmentHelper.GetAttachedEnergyList(attachedEnergy),out int totalEnergyProvided);

			if (showOverchargePlus)
			satisfiedCost.Add(new KeyValuePair<EnergyType, bool>(EnergyType.Colorless, isOverchargePowered));

		int totalShown = 0;
		foreach (KeyValuePair<EnergyType, bool> en in satisfiedCost) {
			// The pool only grows: with 3 pooled icons and 5 entries, two clones are added; a
			// later call with 2 entries hides the extra three below.
			if (energyIcons.Count <= totalShown) {
				energyIcons.Add(Instantiate(clonedEnergyInstance, contentParent));
			}

			ManagerSingleton<ResourceManager>.instance.AssignEnergyIcon(energyIcons[totalShown], en.Key, alwaysFill || en.Value, en.Key == EnergyType.Colorless);

			// With alwaysFill, every icon is white; otherwise only satisfied ones are, and unmet
			// ones take iconColor.
			if (alwaysFill)
				energyIcons[totalShown].color = Color.white;
			else
				energyIcons[totalShown].color = en.Value ? Color.white : iconColor;

			energyIcons[totalShown].gameObject.SetActive(true);
			totalShown++;
		}
		for (; totalShown < energyIcons.Count; totalShown++) {
			energyIcons[totalShown].gameObject.SetActive(false);
		}
		// Rebuilds the layout at once so shown and hidden icons are placed without waiting for the
		// next layout pass.
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)contentParent);
	}
}
