/*
 * Shows one currency row of the reward view. Init shows the starting amount, and
 * BeginCurrencyStream counts the text down while spawning icons that reparent to the target and
 * fly to it.
 */
using System.Collections;
using _Rainier._Core.Scripts.Utils;
using RainierClientSDK.source.Commerce;
using TMPro;
using UnityEngine;
using UnityCurrencyType = SharedLogicUtils.source.DataTypes.CurrencyType;

public class MatchRewardItem : MonoBehaviour
{
    [SerializeField]
    private UnityCurrencyType currencyType;
    
    [SerializeField]
    private Transform rewardIconSpawnPoint;

    [SerializeField]
    private MatchRewardIcon iconPrefab;

    [SerializeField]
    private TextMeshProUGUI amountText;

    [SerializeField]
    private float currencyStreamDuration = 1.5f;

    [SerializeField]
    private float iconSpawnInterval = .1f;

    private int startRewardAmount;

    public UnityCurrencyType RewardType => currencyType;
    
    public virtual void Init(int rewardAmount)
    {
        startRewardAmount = rewardAmount;
        UpdateAmountText(rewardAmount);
    }

    protected virtual void UpdateAmountText(int amt)
    {
        amountText.text = $"x{amt}";
    }

    /// <summary>
    /// The currency refresh is started without waiting on it, and the stream animation begins in
    /// the same frame.
    /// </summary>
    public void BeginCurrencyStream(Transform target)
    {
        _Rainier._Core.Scripts.Utils.AsyncWrapper.WrapperAsync(RainierClientSDK.source.Commerce.Commerce.GetCurrencyAsync(err => { }));
        StartCoroutine(StreamCurrency(target));
    }
    
    private IEnumerator StreamCurrency(Transform target)
    {
        var iconSpawnTimer = 0f;
        
        for (float t = 0; t < currencyStreamDuration; t += Time.smoothDeltaTime)
        {
            // Mathf.Lerp clamps t, which is in seconds here, to 0..1; for example, from 100 the
            // text reads 50 at 0.5 s and 0 from 1 s onward.
            UpdateAmountText((int)Mathf.Lerp(startRewardAmount, 0, t));
            
            iconSpawnTimer += Time.smoothDeltaTime;
            // Resetting the timer to 0 drops any time past the interval, giving about one icon per
            // 0.1 s, some 15 over the default 1.5 s.
            if (iconSpawnTimer >= iconSpawnInterval)
            {
                SpawnIcon(target);
                iconSpawnTimer = 0f;
            }
            
            yield return null;
        }
    }
    
    /// <summary>
    /// Reparenting while keeping the world position triggers the icon's OnTransformParentChanged,
    /// which starts its flight from the spawn point toward the target.
    /// </summary>
    private void SpawnIcon(Transform targetParent)
    {
        var icon = Instantiate(iconPrefab, rewardIconSpawnPoint);
        icon.transform.SetParent(targetParent, true);
    }
}
