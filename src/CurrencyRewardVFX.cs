/*
 * Plays a fly-to-target particle animation for each currency reward and a collect burst when it
 * arrives. Every Init overload ends in the dictionary form, and item arrays are first summed per
 * currency by ConvertItemDataToDict. For each positive amount, Init picks a tier template and a
 * target transform, and SpawnEffect plays a sound, instantiates the curve animation with the
 * particle under it, and plays it with a command that starts OnEffectComplete. That coroutine
 * spawns the collect effect, stops emission, runs the caller's onComplete, and destroys both
 * instances four seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LANNOLIX.Commands;
using SharedLogicUtils.source.DataTypes;
using static SharedLogicUtils.source.DataTypes.ItemData;

public class CurrencyRewardVFX : MonoBehaviour
{
    /// <summary>
    /// Sentinel meaning no start point was given; SpawnEffect then starts the curve at the effect
    /// holder's local origin instead of converting a screen point.
    /// </summary>
    private readonly Vector2 USE_DEFAULT_SCREEN_POINT = new Vector2(float.MaxValue, float.MaxValue);

    [Header("References")]
    public Transform effectHolder;
    public Transform softCurrencyTarget;
    public Transform hardCurrencyTarget;
    public Transform tradeCurrencyTarget;

    [Header("Templates")]
    public MoveToWithCurveAnim effectCurveTemplate;
    public ParticleSystem softCurrencyCollectTemplate;
    public ParticleSystem hardCurrencyCollectTemplate;
    public ParticleSystem traderCurrencyCollectTemplate;
    public ParticleSystem[] softCurrencyTierTemplates;
    public ParticleSystem[] hardCurrencyTierTemplates;
    public ParticleSystem[] traderCurrencyTierTemplates;

    private Camera canvasCamera;


    void Start()
    {
        _ = DebugLayover.instance;

        // Camera used to turn screen points into world points; it stays null when there is no
        // parent canvas or the canvas has no world camera.
        canvasCamera = gameObject.GetComponentInParent<Canvas>()?.worldCamera;
    }

    public Dictionary<CurrencyType, long> ConvertItemDataToDict(ItemData[] items)
    {
        Dictionary<CurrencyType, long> currencyData = new Dictionary<CurrencyType, long>();

        // Items of any other type are left out, so the result may be empty.
        foreach (ItemData itemData in items) {
            if (itemData.itemType == ItemType.SoftCurrency)
                FillCurrency(CurrencyType.softCurrency, itemData.amount, ref currencyData);
            else if (itemData.itemType == ItemType.HardCurrency)
                FillCurrency(CurrencyType.hardCurrency, itemData.amount, ref currencyData);
            else if (itemData.itemType == ItemType.TradeCurrency)
                FillCurrency(CurrencyType.tradeCurrency, itemData.amount, ref currencyData);
        }

        return currencyData;
    }

    public void Init(ItemData[] items, ICommand onComplete = null)
    {
        Init(ConvertItemDataToDict(items), USE_DEFAULT_SCREEN_POINT, onComplete);
    }

    public void Init(ItemData[] items, Vector2 startScreenPoint, ICommand onComplete = null)
    {
        Init(ConvertItemDataToDict(items), startScreenPoint, onComplete);
    }

    public void Init(Dictionary<CurrencyType, long> currencyAmounts, ICommand onComplete = null)
    {
        Init(currencyAmounts, USE_DEFAULT_SCREEN_POINT, onComplete);
    }

    public void Init(Dictionary<CurrencyType, long> currencyAmounts, Vector2 startScreenPoint, ICommand onComplete = null)
    {
        // onComplete is executed once per effect spawned, so a reward with two currencies runs it
        // twice.
        foreach (var kvPair in currencyAmounts)
        {
            // ignore any items with zero or less value
            if (kvPair.Value <= 0) continue;
            int tier;
            // The amount chooses the index into the tier template array: 499 uses index 1 and 500
            // or more uses index 2, so an array needs three entries to cover large amounts.
            if (kvPair.Value < 500)
                tier = 1;
            else
                tier = 2;

            CurrencyEffect data = new CurrencyEffect();
            data.startScreenPoint = startScreenPoint;
            data.currencyType = kvPair.Key;
            data.onComplete = onComplete;
            switch (kvPair.Key)
            {
                case CurrencyType.softCurrency:
                    // An index past the end of the array leaves particleTemplate null, which the
                    // check below catches.
                    if (tier < softCurrencyTierTemplates.Length)
                    {
                        data.particleTemplate = softCurrencyTierTemplates[tier];
                        data.collectTemplate = softCurrencyCollectTemplate;
                        data.targetPos = softCurrencyTarget.position;
                    }
                    break;
                case CurrencyType.hardCurrency:
                    if (tier < hardCurrencyTierTemplates.Length)
                    {
                        data.particleTemplate = hardCurrencyTierTemplates[tier];
                        data.collectTemplate = hardCurrencyCollectTemplate;
                        data.targetPos = hardCurrencyTarget.position;
                    }
                    break;
                case CurrencyType.tradeCurrency:
                    if (tier < traderCurrencyTierTemplates.Length)
                    {
                        data.particleTemplate = traderCurrencyTierTemplates[tier];
                        data.collectTemplate = traderCurrencyCollectTemplate;
                        data.targetPos = tradeCurrencyTarget.position;
                    }
                    break;
            }

            if (data.particleTemplate == null)
            {
                Debug.LogError(string.Format("Couldn't Find template for tier {0} currency {1}", tier, kvPair.Key));
                // Returns instead of continuing, so currencies still to come in the loop get no
                // effect.
                return;
            }

            SpawnEffect(data);
        }
    }

    private void SpawnEffect(CurrencyEffect effectData)
    {
        switch (effectData.currencyType)
        {
            case CurrencyType.softCurrency:
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.coinCollect);
                break;
            case CurrencyType.hardCurrency:
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.crystalCollect);
                break;
            case CurrencyType.tradeCurrency:
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.creditsCollect);
                break;
        }

        MoveToWithCurveAnim curveObj = Instantiate(effectCurveTemplate, effectHolder);
        Transform curveTr = curveObj.transform;

        if (effectData.startScreenPoint != USE_DEFAULT_SCREEN_POINT)
        {
            Vector3 startPos;
            // Converts the screen point into a world position on the effect holder's rectangle
            // through canvasCamera.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(effectHolder as RectTransform, effectData.startScreenPoint, canvasCamera, out startPos);
            curveTr.position = startPos;
        }
        else
        {
            curveTr.ClearLocalTransform();
        }

        curveObj.ToPosition = effectData.targetPos;
        // CurrencyEffect is a struct, so the instances are stored on it before it is passed to
        // Command.Obtain; the value handed over is a copy that carries them.
        effectData.curveInstance = curveObj;

        ParticleSystem particle = Instantiate(effectData.particleTemplate, curveTr);
        particle.transform.ClearLocalTransform();
        effectData.particleInstance = particle;

        var command = Command.Obtain<CurrencyRewardVFX, CurrencyEffect>(
            this,
            effectData,
            delegate (CurrencyRewardVFX self, CurrencyEffect d) {
                // The completion coroutine runs on AnywhereCoroutine.Instance, not on this
                // component.
                LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(self.OnEffectComplete(d));
            }
        );
        curveObj.Play(command);
    }

    IEnumerator OnEffectComplete(CurrencyEffect effectData)
    {
        // A destroyed curve object compares false in Unity, so in that case nothing is spawned,
        // executed or destroyed.
        if (effectData.curveInstance)
        {
            //Spawn the collect effect at the target position.
            Instantiate(effectData.collectTemplate, effectData.curveInstance.transform);

            // Only stops emission; particles already emitted keep playing through the four-second
            // wait before the objects are destroyed.
            effectData.particleInstance.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            effectData.onComplete?.Execute();

            yield return new WaitForSeconds(4);

            Destroy(effectData.particleInstance.gameObject);
            Destroy(effectData.curveInstance.gameObject);
        }
    }

    public static void FillCurrency(
        CurrencyType type,
        long addedAmount,
        ref Dictionary<CurrencyType, long> currency
    )
    {
        long currAmount;
        // Adds to an existing total, e.g. 100 then 50 of soft currency gives 150; a first
        // occurrence is inserted as it is.
        if (currency.TryGetValue(type, out currAmount))
        {
            currency[type] = currAmount + addedAmount;
        }
        else
        {
            currency.Add(type, addedAmount);
        }
    }

    private struct CurrencyEffect
    {
        public MoveToWithCurveAnim curveInstance;
        public ParticleSystem particleInstance;
        public ParticleSystem particleTemplate;
        public ParticleSystem collectTemplate;
        public Vector2 startScreenPoint;
        public Vector3 targetPos;
        public CurrencyType currencyType;
        public ICommand onComplete;
    }
}
