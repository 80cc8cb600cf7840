/*
 * Shows one button per requested energy type for a text selection overlay, each with its hi-res
 * icon. Clicking a button selects that option index on the overlay and closes the container.
 * Buttons and icons are fixed serialized lists paired by index, and unused buttons are hidden.
 * Static helpers turn text entries into EnergyType values, logging an error and falling back to
 * RAINIER when parsing fails.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.UI;

public class EnergyTextSelectModalOption : ModalDrawerOption
{
    /// <summary>
    /// Paired by index with energyIcons; the number of options must not exceed the length of either
    /// list.
    /// </summary>
    public List<Button> energyOptionButtons = new List<Button>();
    public List<RawImage> energyIcons = new List<RawImage>();

    public class EnergyTextSelectSetupData : ModalOptionSetupData
    {
        public TextSelectionOverlay textSelectionOverlay;

        public List<EnergyType> energyOptions;

        public EnergyTextSelectSetupData(TextSelectionOverlay textSelectOverlay, List<EnergyType> options)
        {
            this.textSelectionOverlay = textSelectOverlay;
            this.energyOptions = options;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.EnergyTypeSelection;
        }
    }

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        if (setupData is EnergyTextSelectSetupData textSelectSetupData)
        {
            int walker;
            for (walker = 0; walker < textSelectSetupData.energyOptions.Count; walker++)
            {
                energyOptionButtons[walker].gameObject.SetActive(true);
                // Old listeners are removed so that a button reused by a later Setup fires only
                // its new selection.
                energyOptionButtons[walker].onClick.RemoveAllListeners();
                // walker is handed to Command.Obtain as data, not captured by the lambda; a
                // captured loop variable would hold its final value by click time.
                energyOptionButtons[walker].onClick.AddListener(Command.Obtain(walker, textSelectSetupData.textSelectionOverlay, parentDrawer, (clickIndex, overlay, container) =>
                { 
                    overlay.SelectOption(clickIndex);
                    container.Close();
                }).Execute); 
                RefreshableListenerUtility.RefreshAttachedListeners(energyOptionButtons[walker].gameObject);
                // The icon at the same index as the button shows that option's energy type.
                energyIcons[walker].texture = ManagerSingleton<ResourceManager>.instance.GetEnergyIconHiRes(textSelectSetupData.energyOptions[walker]);
            }

            // Continues from the option count to hide the remaining buttons.
            for (; walker < energyOptionButtons.Count; walker++)
            {
                energyOptionButtons[walker].gameObject.SetActive(false);
            }
        }
    }

    public static List<EnergyType> ConvertTextEntriesToEnergyTypeList(List<string> energyTextOptions)
    {
        var energyList = new List<EnergyType>();
        foreach(string energyTextOption in energyTextOptions)
        {
            energyList.Add(EnergyTextOptionToEnergyType(energyTextOption));
        }

        return energyList;
    }

    private static EnergyType EnergyTextOptionToEnergyType(string energyName)
    {
        EnergyType energyType;
        // Enum.TryParse is case sensitive here and also accepts numeric strings.
        if(Enum.TryParse(energyName, out energyType))
        {
            return energyType;
        }
        
        Debug.LogError("Couldn't parse enum value from energyName input: " + energyName);
        // Unparsable names still produce an entry, so the list stays the same length as the input.
        return EnergyType.RAINIER;
    }
}
