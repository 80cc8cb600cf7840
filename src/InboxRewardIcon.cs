/*
 * Shows the reward attached to one inbox message and claims it when its action button is pressed.
 * Populate reads the action kind and metadata from the payload and, for the two item kinds, looks
 * the item set up in the item set database so a pooled graphics loader can be spawned under
 * itemGraphicsHolder. OnClickActionButton starts ClaimActionCoroutine on a shared coroutine
 * runner. The coroutine pauses periodic inbox updates, claims through the inbox service, shows the
 * granted items, and refreshes the cached messages. Cleanup returns the loader to the pool and
 * clears the stored message state; it runs on disable and on destroy.
 */
using Platform.Sdk.Models.Inbox;
using Newtonsoft.Json;
using RainierClientSDK.source.Inbox;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Inbox;
using SharedLogicUtils.source.Services.Query.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class InboxRewardIcon : MonoBehaviour
{
	[SerializeField]
	public Transform itemGraphicsHolder;

	private ItemSetGraphicsLoader itemSetGraphics;

	private string messageId;

	private string metadata;

	private InboxMessageInfo _myInfo;

	public InboxDataPayloadAction.Action action { get; private set; }

	public Action<InboxRewardIcon> OnActionPerformed;

	/// <summary>
	/// Returns any loader spawned by an earlier call to the pool before spawning a new one, so
	/// repeated Populate calls leave at most one loader under the holder. Initialize runs only when
	/// the spawn returned a loader.
	/// </summary>
	void SetupItemSetGraphics(ItemSet itemSet)
	{
		if ((bool) this.itemSetGraphics)
		{
			MonoSingleton<ItemSetGraphicTemplates>.instance.DespawnItemSetGraphicLoaderAndReturnToPool(this.itemSetGraphics.transform);
			this.itemSetGraphics = null;
		}
		this.itemSetGraphics = MonoSingleton<ItemSetGraphicTemplates>.instance.SpawnItemSetGraphicLoader(itemSet, this.itemGraphicsHolder);
		if ((bool) this.itemSetGraphics)
		{
			this.itemSetGraphics.Initialize(itemSet);
		}
	}

	public void Populate(InboxMessageInfo inboxMessageInfo, InboxDataPayload payload)
	{
		_myInfo = inboxMessageInfo;
		messageId = _myInfo?.messageId;
		// When the payload or its action is null, action and metadata keep their previous values;
		// Cleanup resets them to the default.
		if (payload != null && payload.action != null)
		{
			action = payload.action.action;
			metadata = payload.action.metadata;
		}

		switch (action)
		{
			case InboxDataPayloadAction.Action.SINGLE_ITEM:
				if (string.IsNullOrEmpty(metadata))
				{
					break;
				}
				// For SINGLE_ITEM the metadata is a JSON item set, but only its itemSetId is used
				// here; the graphics come from the database entry. An id missing from the database
				// leaves the icon without graphics.
				ItemSet itemSet = JsonConvert.DeserializeObject<ItemSet>(metadata);
				string itemSetId = itemSet.itemSetId;
				if (ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(itemSetId, out ItemSet databaseSet))
				{
					itemSet = databaseSet;
					SetupItemSetGraphics(itemSet);
				}
				break;
			case InboxDataPayloadAction.Action.ITEMSET:
				{
					// For ITEMSET the metadata is the item set id itself, not JSON.
					string id = metadata;
					if (id != null && ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(id, out ItemSet setFromId))
					{
						SetupItemSetGraphics(setFromId);
					}
					break;
				}
			default:
				break;
		}
	}

	public void OnClickActionButton()
	{
		switch (action)
		{
			case InboxDataPayloadAction.Action.SINGLE_ITEM:
				if (!string.IsNullOrEmpty(metadata))
				{
					// Unlike Populate, this claims with the items in the deserialized metadata
					// rather than with the database entry.
					ItemSet itemSet = JsonConvert.DeserializeObject<ItemSet>(metadata);
					AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ClaimActionCoroutine(itemSet.itemSet.ToArray()));
				}
				break;
			case InboxDataPayloadAction.Action.ITEMSET:
				{
					string id = metadata;
					if (id != null && ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(id, out ItemSet setFromId))
					{
						AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ClaimActionCoroutine(setFromId.itemSet.ToArray()));
					}
					break;
				}
			default:
				break;
		}
	}

	private IEnumerator ClaimActionCoroutine(SharedLogicUtils.source.DataTypes.ItemData[] itemData)
	{
		// Periodic updates stay paused until the claim ends. On success the overlay's close
		// command releases the pause; on every other path the last line of this coroutine releases
		// it.
		HUBOverflowInboxController.RequestPauseForPeriodicUpdate(this);
		ManagerSingleton<RainierManager>.instance.popupBlocker.Show(new ClickBlocker.ShowParam
		{
			style = ClickBlocker.Style.PROGRESS_INDETERMINANT,
			locIdForHeader = "Global_Loading"
		});
		// The empty delegate is the error callback. Failures are detected afterwards through
		// IsFaulted or a null result, after polling once per frame until the task completes.
		Task<InboxServiceResponse> claimTask = Inbox.ClaimInboxRewards(_myInfo, delegate
		{
		});
		while (!claimTask.IsCompleted)
		{
			yield return null;
		}
		ManagerSingleton<RainierManager>.instance.popupBlocker.Hide();
		if (!claimTask.IsFaulted && claimTask.Result != null)
		{
			InboxServiceResponse result = claimTask.Result;
			if (result.success && result.redeemedItemData != null && result.redeemedItemData.Count > 0)
			{
				bool needDeckCacheRefresh = false;
				if (result.grantedDecks != null)
				{
					needDeckCacheRefresh = result.grantedDecks.Count > 0;
				}

				List<ItemData> grantedRewards = new List<ItemData>();
				// Collects only the granted items with a positive amount across all redeemed
				// entries. For example, entries holding amounts {3, 0} and {1} yield two rewards.
				foreach (InboxServiceResponse.ClaimResponseData redeemedItemDatum in result.redeemedItemData)
				{
					foreach (ItemData itemData2 in redeemedItemDatum.grantedItemData)
					{
						if (itemData2.amount > 0)
						{
							grantedRewards.Add(itemData2);
						}
					}
				}
				// Runs when the granting overlay closes. It releases the update pause and notifies
				// OnActionPerformed, which is never called on the failure path.
				ICommand postOverlayCloseCommand = Command.Obtain(this, delegate(InboxRewardIcon self)
				{
					HUBOverflowInboxController.ReleasePauseForPeriodicUpdate(self);
					if (self.OnActionPerformed != null)
					{
						self.OnActionPerformed(self);
					}
				});
				Task overlayTask = ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.ActivateAsync(grantedRewards.ToArray(), "Global_Loading", ActionGroupType.INBOX_MESSAGE, postOverlayCloseCommand.Execute);
				while (!overlayTask.IsCompleted)
				{
					yield return null;
				}
				// Granting any deck refreshes the deck customization cache before the inbox
				// message cache is updated.
				if (needDeckCacheRefresh)
				{
					Task<Dictionary<string, int>> cacheTask = RainierClientSDK.Inventory.InventoryService.GetDeckCustomizationsAsync(new Dictionary<string, int>(), delegate
					{
					});
					while (!cacheTask.IsCompleted)
					{
						yield return null;
					}
				}
				yield return ManagerSingleton<InboxManager>.instance.UpdateCachedMessages();
				yield break;
			}
		}
		yield return ManagerSingleton<InboxManager>.instance.UpdateCachedMessages();
		HUBOverflowInboxController.ReleasePauseForPeriodicUpdate(this);
	}

	/// <summary>
	/// Cleanup is also called from OnDestroy; the second call finds itemSetGraphics null and does
	/// not despawn again.
	/// </summary>
	private void OnDisable()
	{
		Cleanup();
	}

	private void OnDestroy()
	{
		Cleanup();
	}

	public void Cleanup()
	{
		if (this.itemSetGraphics)
		{
			MonoSingleton<ItemSetGraphicTemplates>.instance.DespawnItemSetGraphicLoaderAndReturnToPool(this.itemSetGraphics.transform);
			this.itemSetGraphics = null;
		}
		_myInfo = null;
		action = default(InboxDataPayloadAction.Action);
		metadata = null;
		messageId = null;
	}
}
