/*
 * Hosts an InfiniteWheel in a modal drawer and reports the chosen entry. Setup keeps the container
 * and data, then sets the wheel up with Count - 1 as its highest value, starting at the high end,
 * with labels taken from wheelElements. SubmitClicked passes the selected wedge's WrappedIndex to
 * onSelectOption and closes the container.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Logging;
using UnityEngine;
using UnityEngine.UI;

public class InfiniteWheelModalOption : ModalDrawerOption {
    public class InfiniteWheelSetupData : ModalOptionSetupData {
        public List<string> wheelElements = new List<string>();
        public Action<int> onSelectOption;

        /// <summary>
        /// Max is exclusive: min 1 and max 4 give "1", "2" and "3", so the wheel's highest value is
        /// 2.
        /// </summary>
        public InfiniteWheelSetupData(int min, int max, Action<int> onSelectOption) {
            wheelElements.Clear();
            for (int currElement = min; currElement < max; currElement++)
            {
                wheelElements.Add(currElement.ToString());
            }

            this.onSelectOption = onSelectOption;
        }
        /// <summary>
        /// Keeps the caller's list itself, so later changes to it show up here.
        /// </summary>
        public InfiniteWheelSetupData(List<string> options, Action<int> onSelectOption) {
            wheelElements = options;
            this.onSelectOption = onSelectOption;
        }

        public override ModalDrawerEntryType EntryType() {
            return ModalDrawerEntryType.InfiniteWheel;
        }
    }

    [SerializeField] 
    private InfiniteWheel infiniteWheel;

    private InfiniteWheelSetupData data;
    private ModalElementContainer parentContainer;

    public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData) {
        base.Setup(parentDrawer, setupData);
        parentContainer = parentDrawer;
            
        if(setupData is InfiniteWheelSetupData wheelSetupData) {
            data = wheelSetupData;
            // An empty list passes -1 as the highest value.
            infiniteWheel.SetupWheel(wheelSetupData.wheelElements.Count - 1, InfiniteWheel.WheelStartPoint.HighIndex, GetLabelForIndex);
        }
    }

    private string GetLabelForIndex(int index)
    {
        // Indexes wheelElements directly, so the wheel must pass indices within 0..Count-1.
        return data.wheelElements[index];
    }

    public void SubmitClicked() {
        // Ignored during the momentum phase; the snap that follows does not block a submit.
        if(infiniteWheel.IsMomentumActive) {
            return;
        }

        // A null callback is skipped, and the container closes either way.
        data.onSelectOption?.Invoke(infiniteWheel.GetSelectedElement().WrappedIndex);
        parentContainer.Close();
    }    
}
