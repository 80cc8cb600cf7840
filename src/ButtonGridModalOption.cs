/*
 * Builds a grid of simple buttons. Setup sets the column count, creates one button prefab per
 * setup entry under contentParent and sets up each button with the same parent drawer. Cleanup
 * destroys every spawned button and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonGridModalOption : ModalDrawerOption
{
	#region Public Behavior

	public class ButtonGridSetupData : ModalOptionSetupData
	{
		public List<SimpleButtonModalOption.SimpleButtonSetupData> ButtonSetupList;
		public int NumColumns = 2;

		public ButtonGridSetupData(List<SimpleButtonModalOption.SimpleButtonSetupData> buttonSetupList, int numColumns)
		{
			NumColumns = numColumns;
			ButtonSetupList = buttonSetupList;
		}

		public override ModalDrawerEntryType EntryType()
		{
			return ModalDrawerEntryType.ButtonGrid;
		}
	}

	public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
	{
		base.Setup(parentDrawer, setupData);


		// The soft cast means setup data of another type skips all button creation without an
		// error.
		var buttonSetupData = setupData as ButtonGridSetupData;

		if (buttonSetupData != null)
		{
			gridSizeController.SetColumnCount(buttonSetupData.NumColumns);
			// Setup does not remove earlier buttons, so Cleanup has to run between setups or the
			// buttons pile up.
			foreach (var buttonData in buttonSetupData.ButtonSetupList)
			{
				var simpleButtonOption = Instantiate(simpleButtonPrefab, contentParent);
				simpleButtonOption.Setup(parentDrawer, buttonData);
				spawnedButtons.Add(simpleButtonOption);
			}
		}
	}

	public override void Cleanup()
	{
		base.Cleanup();

		foreach (var button in spawnedButtons)
		{
			Destroy(button.gameObject);
		}
		spawnedButtons.Clear();
	}

	public List<SimpleButtonModalOption> GetSpawnedButtons()
	{
		// Returns the internal list, not a copy. A caller that edits it changes what Cleanup
		// destroys.
		return spawnedButtons;
	}
	#endregion

	#region Private Behavior
	// Inspector
	[SerializeField]
	DynamicFixedColumnGridLayout gridSizeController;
	[SerializeField]
	RectTransform contentParent;
	[SerializeField]
	SimpleButtonModalOption simpleButtonPrefab;

	// Internal
	List<SimpleButtonModalOption> spawnedButtons = new List<SimpleButtonModalOption>();

	#endregion
}
