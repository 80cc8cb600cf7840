/*
 * Opens the shared generic modal drawer under the select_emote header, with the serialized emote
 * setup as its only option.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmotePanelSetup : MonoBehaviour
{
    [SerializeField]
    private EmoteListModalOption.EmoteSetupData emoteSetup;
    
    public void SetupEmoteDrawer()
    {
        ManagerSingleton<RainierManager>.instance.genericModalDrawer.SetupModalDrawer(
            "select_emote", 
            null, 
            new List<ModalDrawerOption.ModalOptionSetupData>() { emoteSetup });
    }
}
