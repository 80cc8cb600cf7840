/*
 * Generic base for a drawer entry that shows two columns, blue and red, each filled with copies of
 * one option prefab. Setup spawns one copy per setup entry in each column, sets each copy up with
 * the entry at the same index, then calls Setup_Custom for derived classes. Cleanup destroys every
 * spawned copy and empties both lists. Cleanup must run before the next Setup, because spawning
 * appends to the lists while setup indexes them from zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class SplitPanelModalOption<TOption, TSetup> : ModalDrawerOption
    where TOption : ModalDrawerOption
    where TSetup  : ModalDrawerOption.ModalOptionSetupData
{ 

    /// <summary>
    /// Derived data types must use TSetup itself as USetup for Setup to recognise them, because a
    /// class built over USetup is not a subtype of the one built over TSetup, even when USetup
    /// derives from TSetup.
    /// </summary>
    public abstract class SplitPanelSetupData<USetup> : ModalOptionSetupData
        where USetup : TSetup
    {
        public List<USetup> BlueColumnSetups;
        public List<USetup> RedColumnSetups;


        protected SplitPanelSetupData(List<USetup> blueColumnSetupList, List<USetup> redColumnSetupList)
        {
            BlueColumnSetups = blueColumnSetupList;
            RedColumnSetups = redColumnSetupList;
        }
    }

    [SerializeField] private TOption entryPrefab;

    [FormerlySerializedAs("positiveEffectParent")]
    [SerializeField] private RectTransform blueColumnContentParent;

    [FormerlySerializedAs("negativeEffectParent")]
    [SerializeField] private RectTransform redColumnContentParent;

    private List<TOption> blueColumnOptions = new List<TOption>();
    private List<TOption> redColumnOptions = new List<TOption>();

    /// <summary>
    /// Returns the live lists, so the result reflects later spawns and Cleanup.
    /// </summary>
    public (IEnumerable<TOption>, IEnumerable<TOption>) GetOptionsByColumn()
    {
        return (blueColumnOptions, redColumnOptions);
    }

    public IEnumerable<TOption> AllSpawnedOptions
    {
        get
        {
            foreach(var option in blueColumnOptions)
            {
                yield return option;
            }

            foreach(var option in redColumnOptions)
            {
                yield return option;
            }
        }
    }

    /// <summary>
    /// Sealed, so derived panels customise through Setup_Custom; setup data of any other type
    /// spawns nothing and skips Setup_Custom.
    /// </summary>
    public sealed override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

        if(setupData is SplitPanelSetupData<TSetup> splitPanelSetup)
        {
            var blueColumnCount = splitPanelSetup.BlueColumnSetups.Count;
            var redColumnCount = splitPanelSetup.RedColumnSetups.Count;

            SpawnOptions(blueColumnContentParent, blueColumnCount, ref blueColumnOptions);
            SpawnOptions(redColumnContentParent, redColumnCount, ref redColumnOptions);

            for(int i = 0; i < blueColumnCount; ++i)
            {
                blueColumnOptions[i].Setup(parentDrawer, splitPanelSetup.BlueColumnSetups[i]);
            }

            for (int i = 0; i < redColumnCount; ++i)
            {
                redColumnOptions[i].Setup(parentDrawer, splitPanelSetup.RedColumnSetups[i]);
            }

            Setup_Custom(splitPanelSetup);
        }
    }

    protected virtual void Setup_Custom(SplitPanelSetupData<TSetup> splitPanelSetup)
    {
        //Optionally overridden;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        foreach(var option in AllSpawnedOptions)
        {
            UnityEngine.Object.Destroy(option.gameObject);
        }

        blueColumnOptions.Clear();
        redColumnOptions.Clear();
    }

    /// <summary>
    /// Appends numOptions new prefab copies under parent; a null list is replaced first, which is
    /// why the list is passed by ref.
    /// </summary>
    private void SpawnOptions(RectTransform parent, int numOptions, ref List<TOption> trackerList)
    {
        if(trackerList == null)
        {
            trackerList = new List<TOption>();
        }

        for(int i = 0; i < numOptions; ++i)
        {
            trackerList.Add(Instantiate(entryPrefab, parent));
        }
    }
}
