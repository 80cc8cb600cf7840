/*
 * Shows one currency amount in a localized text and animates increases by counting up from the
 * previous amount. Each display waits for the inventory manager, joins an optional named group in
 * a static registry, reads the cached currencies and then follows Commerce update events. Those
 * updates are handed to the main-thread dispatcher before the text is refreshed.
 * targetCurrencyAmount holds the value last shown or being counted to. A running transition
 * coroutine is what IsAnimating and CurrencyCounterSfx observe, and static helpers refresh or
 * toggle auto update for a whole group.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Controller;
using LANNOLIX.Localization;
using UnityEngine;

public class CurrencyDisplay : MonoBehaviour
{
    #region Constants
    public const string GROUP_NAME_MAIN_HUB = "mainHub";
    #endregion

    #region Static vars
    /// <summary>
    /// Maps a group name to its member displays; it is filled in Start, emptied in OnDestroy and
    /// shared by all instances.
    /// </summary>
    private static Dictionary<string, List<CurrencyDisplay>> _currencyDisplayGroups = new Dictionary<string, List<CurrencyDisplay>>();
    #endregion

    #region Inspector vars
    [SerializeField] private CurrencyType showCurrencyType;
    [SerializeField] private LocText currencyText;
    /// <summary>
    /// Seconds a count-up takes; decreases never animate.
    /// </summary>
    [SerializeField] private float transitionDuration = 1.5f;
    #endregion

    #region Instance vars
    private ReadOnlyDictionary<CurrencyType, long> currentCurrency = new ReadOnlyDictionary<CurrencyType, long>(new Dictionary<CurrencyType, long>());
    private long targetCurrencyAmount;
    private bool didInit;
    [SerializeField] private bool autoUpdate = true;
    private Coroutine transitionCoroutine;
	#endregion

    public string groupName;

	#region Property accessors
	public CurrencyType currencyType { get { return showCurrencyType; } }
    public bool IsAnimating { get { return transitionCoroutine != null; } }
    public bool IsVisible { get; private set; }
    public bool AllowAutoUpdate { get; set; } = true;
    /// <summary>
    /// Increases arrive automatically only when both the inspector flag and the runtime switch
    /// allow it.
    /// </summary>
    public bool AutoUpdates { get { return AllowAutoUpdate && autoUpdate; } }
    #endregion

    private IEnumerator Start()
    {
        //CurrencyDisplays may start BEFORE the PlayerInventoryManager exists.
        while (PlayerInventoryManager.instance == null)
        {
            yield return null;
        }

        if (!string.IsNullOrEmpty(groupName))
        {
            if (!_currencyDisplayGroups.TryGetValue(groupName, out List<CurrencyDisplay> groupDisplays))
            {
                groupDisplays = new List<CurrencyDisplay>();
                _currencyDisplayGroups[groupName] = groupDisplays;
            }

            groupDisplays.Add(this);
        }

        currentCurrency = Commerce.GetCachedCurrency();
        Commerce.OnCurrencyUpdated += ProcessCommerceCurrencyUpdate;
        // didInit is set only after subscribing, so OnDestroy unsubscribes just when Start got
        // this far; a display destroyed while still waiting never subscribed.
        didInit = true;

        // A missing currency gives 0, so the text shows zero until an update arrives.
        currentCurrency.TryGetValue(showCurrencyType, out long showVal);
        SetToTargetAmount(showVal);
    }

	private void ProcessCommerceCurrencyUpdate(ReadOnlyDictionary<CurrencyType, long> currencies)
	{
        if (currentCurrency.TryGetValue(showCurrencyType, out long currencyAmount))
        {
            if (currencyAmount != targetCurrencyAmount)
            {
                // Decreases are always applied, but increases only when AutoUpdates is true, so
                // callers can hold back a count-up and trigger it later through
                // UpdateCurrencyAmount or UpdateCurrencyDisplays.
                bool autoProcess = false;
                if (currencyAmount > targetCurrencyAmount)
                {
                    autoProcess = AutoUpdates;
                }
                else
                {
                    autoProcess = true;
                }

                if (autoProcess)
                {
                    // The refresh is queued on UnityMainThreadDispatcher rather than run inside
                    // the event handler.
                    UnityMainThreadDispatcher.Instance().Enqueue(() => { UpdateCurrencyAmount(); });
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (didInit)
        {
            Commerce.OnCurrencyUpdated -= ProcessCommerceCurrencyUpdate;
        }

		if (!string.IsNullOrEmpty(groupName) && _currencyDisplayGroups.TryGetValue(groupName, out List<CurrencyDisplay> groupDisplays) && groupDisplays.Contains(this))
		{
			groupDisplays.Remove(this);
		}
	}

    private void OnEnable()
    {
        CalcVisibility();
    }

    private void OnDisable()
    {
        // Disabling an object stops its coroutines, so an unfinished count-up is completed by
        // snapping the text to its end value; this also clears transitionCoroutine, so IsAnimating
        // becomes false.
        if (transitionCoroutine != null)
        {
            SetToTargetAmount(targetCurrencyAmount);
        }

        IsVisible = false;
    }

    public void UpdateCurrencyAmount()
    {
        currentCurrency.TryGetValue(showCurrencyType, out long currencyAmount);
        // Hidden displays snap, so no count-up plays unseen; visible ones count up on an increase
        // and snap on a decrease or an equal amount.
        if (!IsVisible)
        {
            SetToTargetAmount(currencyAmount);
        }
        else
        {
            if (currencyAmount > targetCurrencyAmount)
            {
                // The new count-up starts from the previous target rather than from the partly
                // counted value, so a second increase mid-count jumps to the earlier end first.
                StopTransition();
                transitionCoroutine = StartCoroutine(TransitionToTargetAmount(currencyAmount));
            }
            else
            {
                SetToTargetAmount(currencyAmount);
            }
        }
    }

    public static List<CurrencyDisplay> GetCurrencyDisplaysByGroup(string groupName)
    {
        // Returns null for a group with no registered display.
        _currencyDisplayGroups.TryGetValue(groupName, out var groupDisplays);
        return groupDisplays;
    }

    public static void UpdateCurrencyDisplays(List<CurrencyDisplay> currencyDisplays)
    {
        if (currencyDisplays != null)
        {
            foreach (var currencyDisplay in currencyDisplays)
            {
                if (currencyDisplay != null)
                {
                    currencyDisplay.UpdateCurrencyAmount();
                }
            }
        }
    }

    public static void SetCurrencyDisplaysAllowAutoUpdate(List<CurrencyDisplay> currencyDisplays, bool allowAutoUpdate)
    {
        if (currencyDisplays != null)
        {
            foreach (var currencyDisplay in currencyDisplays)
            {
                if (currencyDisplay != null)
                {
                    currencyDisplay.AllowAutoUpdate = allowAutoUpdate;
                }
            }
        }
    }

    private void StopTransition()
    {
        if (transitionCoroutine != null)
        {
            StopCoroutine(transitionCoroutine);
            transitionCoroutine = null;
        }
    }

    private IEnumerator TransitionToTargetAmount(long endAmount)
    {
        // The target moves to the end value at once, so updates arriving mid-count compare against
        // the new amount.
        long startAmount = targetCurrencyAmount;
        targetCurrencyAmount = endAmount;

        for (float time = 0; time < transitionDuration; time += Time.smoothDeltaTime)
        {
            // Example: from 100 to 250 over 1.5 s, at 0.75 s the factor is 0.5 and 175 is shown;
            // the cast truncates toward zero.
            long delta = (long)Mathf.Lerp(startAmount, targetCurrencyAmount, time / transitionDuration);
            currencyText.SetTextByIDFormat(currencyText.startResourceId, delta);
            yield return null;
        }

        // The loop can end short of a factor of 1, so the exact end value is written afterwards.
        currencyText.SetTextByIDFormat(currencyText.startResourceId, targetCurrencyAmount);
        transitionCoroutine = null;
    }

    private void SetToTargetAmount(long endAmount)
    {
        StopTransition();
        currencyText.SetTextByIDFormat(currencyText.startResourceId, endAmount);
        targetCurrencyAmount = endAmount;
    }

    private void CalcVisibility()
    {
        IsVisible = false;
        // Visibility needs this component active and enabled plus an active, enabled parent
        // Canvas. It is recomputed on enable and on parent change, not when the canvas is toggled
        // later.
        if (!isActiveAndEnabled)
        {
            return;
        }

        Canvas parentCanvas = GetComponentInParent<Canvas>();
        if (parentCanvas == null
            || !parentCanvas.isActiveAndEnabled)
        {
            return;
        }

        IsVisible = true;
    }

    private void OnTransformParentChanged()
    {
        CalcVisibility();
    }
}
