/*
 * Shows a modal entry that lists several mulligans, with a localized message above them that takes
 * the mulligan count as its argument. Setup spawns one MulliganDrawGroup page per mulligan and
 * passes on the card click callback. Cleanup tears all of those pages down again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LANNOLIX.Localization;
using Random = UnityEngine.Random;
using UnityEngine.Events;

public class LandscapeMulliganModalOption : ModalDrawerOption {
    public class LandscapeMulliganSetupData : ModalOptionSetupData {
        public string LocID;
        public List<MulliganController.Mulligan> Mulligans;
        public Action<CardUI> OnCardClick;
        public LandscapeMulliganSetupData(string locID, List<MulliganController.Mulligan> mulligans, Action<CardUI> onCardClick) {
            this.LocID = locID;
            this.Mulligans = mulligans;
            this.OnCardClick = onCardClick;
        }
        public override ModalDrawerEntryType EntryType() {
            return ModalDrawerEntryType.LandscapeMulligan;
        }
    }
    [SerializeField] SimpleMessageModalOption actionMessage;
    List<MulliganDrawGroup> spawnedGroups = new();
    [SerializeField] MulliganDrawGroup mulliganPagePrefab;
    [SerializeField] RectTransform contentParent;
    public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData) {
        base.Setup(parentDrawer, setupData);
        if(setupData is LandscapeMulliganSetupData data) {
            this.actionMessage.SetupForLoc(data.LocID, new object[]{data.Mulligans.Count});
            // Pages are numbered from 1, in list order.
            int index = 1;
            foreach(MulliganController.Mulligan mulligan in data.Mulligans) {
                // Setup appends to spawnedGroups without clearing it, so Cleanup has to run before
                // reuse or the old pages stay.
                MulliganDrawGroup spawnedPage = Instantiate(this.mulliganPagePrefab, this.contentParent);
                spawnedPage.Setup(mulligan, index, data.OnCardClick);
                spawnedGroups.Add(spawnedPage);
                index++;
            }
        }
    }
    public override void Cleanup() {
        base.Cleanup();
        // Each group gets its own Cleanup before its object is destroyed, and the list is emptied
        // afterwards.
        foreach( MulliganDrawGroup drawGroup in this.spawnedGroups) {
            drawGroup.Cleanup();
            Destroy(drawGroup.gameObject);
        }
        this.spawnedGroups.Clear();
    }
}
