/*
 * Shows a pooled list of emote buttons, one per name and icon pair, and serves as their selection
 * listener. Setup sizes the pool, then passes each button this listener, its icon and its name.
 * When a button reports a name, the emote is played through AvatarManager and the container from
 * the last Setup is closed. Cleanup only hides the buttons, so the next Setup reuses them.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmoteListModalOption : ModalDrawerOption, IEmoteSelectionListener
{
    [System.Serializable]
    public class EmoteSetupData : ModalOptionSetupData
    {
        /// <summary>
        /// Paired by index with Icons.
        /// </summary>
        public List<string> Names = new List<string>();
        public List<Texture> Icons = new List<Texture>();

        public EmoteSetupData()
        {
            
        }
        
        /// <summary>
        /// Only names are filled here; Icons stays empty, so Setup with this data shows no buttons,
        /// since Min(n, 0) is 0.
        /// </summary>
        public EmoteSetupData(List<string> emoteNames)
        {
            Names = emoteNames;
        }
        
        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.EmoteList;
        }
    }
    
    [SerializeField] private Transform listParent;
    [SerializeField] private EmoteOptionButton emoteButtonPrefab;
    private List<EmoteOptionButton> createdButtons = new List<EmoteOptionButton>();
    private ModalElementContainer parentContainer;
    
    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        // Stored before the type check, and base.Setup is not called.
        parentContainer = parentDrawer;
        if (setupData is EmoteSetupData emoteData)
        {
            // Only complete pairs are shown: 4 names and 3 icons show 3 buttons.
            int dataSize = Mathf.Min(emoteData.Names.Count, emoteData.Icons.Count);
            EnableCorrectNumberOfOptions(dataSize);
            for (var i = 0; i < dataSize; i++)
            {
                createdButtons[i].Setup(this, emoteData.Icons[i], emoteData.Names[i]);
            }
        }
    }

    private void EnableCorrectNumberOfOptions(int numOptions)
    {
        //spawn new buttons as necessary
        while (createdButtons.Count < numOptions)
        {
            var newButton = GameObject.Instantiate(emoteButtonPrefab, listParent);
            createdButtons.Add(newButton);
        }

        //turn on necessary number of buttons
        var walker = 0;
        // Buttons past numOptions stay in the pool, hidden, for later reuse.
        for (; walker < numOptions; walker++)
        {
            createdButtons[walker].gameObject.SetActive(true);
        }

        //turn off unused spawned buttons
        for (; walker < createdButtons.Count; walker++)
        {
            createdButtons[walker].gameObject.SetActive(false);
        }
    }

    public override void Cleanup()
    {
        foreach (var createdButton in createdButtons)
        {
            createdButton.gameObject.SetActive(false);
        }
        
        base.Cleanup();
    }
    
    public void EmoteSelected(string emoteName)
    {
        ManagerSingleton<AvatarManager>.instance.PlayEmote(emoteName, true);
        // Closes the container passed to the most recent Setup.
        parentContainer.Close();
    }
}
