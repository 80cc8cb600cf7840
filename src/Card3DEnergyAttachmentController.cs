/*
 * Groups energy cards attached to a parent card into per-type lists keyed by icon name, with a
 * separate name list that fixes column order, and animates each one under the parent's energy
 * holder. Cards enter through MoverStart, which builds an attachment object and calls AddItem, and
 * leave through MoverEnd and RemoveItem. In expanded mode each card gets its own column; in
 * condensed mode each non-empty type gets one column that shows its first card's pip and a pooled
 * count text. RefreshAttachments re-animates cards, hides pips beyond the fourth type once six or
 * more types are present, and spawns or despawns a pooled extra icon in the fifth column.
 */
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;

public class Card3DEnergyAttachmentController : Card3DAttachmentController
{
    /// <summary>
    /// Maps an energy icon name to the attachments of that type, in attach order; index 0 of each
    /// list holds the type's pip and count text.
    /// </summary>
    public Dictionary<string, List<Card3DAttachmentObject>> _energyDictList =
        new Dictionary<string, List<Card3DAttachmentObject>>();
    /// <summary>
    /// Icon names in column order; the integer type indices used by the text and refresh methods
    /// are positions in this list.
    /// </summary>
    public List<string> _energyAuxiliaryList = new List<string>();

    [SerializeField] private Ease ease = Ease.Linear;

    /// <summary>
    /// Pooled extra icon shown when six or more energy types are attached; tracked together with
    /// _isExtraIconEnabled.
    /// </summary>
    private Transform _extraIcon;

    [SerializeField] private float attachDuration = 0f;

    public override void Initialize()
    {
        // Both lists must be filled before any AddItem, since the position and offset methods look
        // up every name in the name list as a dictionary key.
        _maxNormalCount = 5;

        PopulateAuxiliaryList();
        PopulateDictionaryLists();
    }

    public override void Reset()
    {
        base.Reset();
        // Pooled text and the extra icon are returned before the lists are cleared, because the
        // lists are the only route to the spawned text objects.
        DespawnExtraIcon();
        DespawnAllEnergyText();
        _energyDictList.Clear();
        _energyAuxiliaryList.Clear();
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        // Cards coming from a stack view, another energy attachment or a hand reparent get zero
        // time, which also makes ApplyAnimation below instant; with the default attachDuration of
        // 0 every card is instant.
        float animTime = (positioner.LastMoverType == MoverType.StackCardView ||
                          positioner.LastMoverType == MoverType.AttachedCardEnergy ||
                          positioner.LastMoverType == MoverType.ReparentHandSlot) ? 0f : attachDuration;

        Card3DAttachmentObject newObject = new Card3DAttachmentObject(positioner.card, animTime);
        AddItem(newObject);

        // Scale and curve height are set after AddItem, so AddItem and any column re-animation it
        // triggers do not read these two values from this object.
        newObject._scaleAmount = 7f;
        newObject._curveHeight = 3f;
        newObject._localCard.view.attachments.SetCurrentAttachmentParameters(newObject, Card3DAttachments.AttachmentType.Energy, (positioner.card.view.cardViewMode == CardViewMode.ICON), false);

        base.MoverStart(positioner);
        // Runs after base.MoverStart and targets the parent card's energy holder, using the new
        // object's animate time.
        ApplyAnimation(newObject, this._currentParentCard.view.attachments._energyHolderTM, ease, (animTime == 0), -1f);
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        // Unity's implicit bool treats destroyed positioners or cards as missing, so torn-down
        // cards are ignored instead of searched for.
        if (!positioner || !positioner.card || positioner.card.cardInfo == null)
        {
            return;
        }

        var attachmentData = FindAttachmentDataForCard(positioner);
        if (attachmentData != null)
        {
            RemoveItem(attachmentData);
        }
    }

    private Card3DAttachmentObject FindAttachmentDataForCard(CardPositioner positioner)
    {
        // keep this extra search incase cardinfo is missing the icon (happens when destroy + stack)
        if (!_energyDictList.ContainsKey(positioner.card.cardInfo.cardEntity.cardEnergyIcon))
        {
            // Fallback path: matches by card reference across every type list and returns the
            // first hit, or null when the card is in none.
            foreach (var energyList in _energyDictList)
            {
                int index = energyList.Value.FindIndex(c => c._localCard == positioner.card);

                if (index >= 0)
                {
                    return energyList.Value[index];
                }
            }
        }
        else
        {
            return _energyDictList[positioner.card.cardInfo.cardEntity.cardEnergyIcon]
                .Find(attachment => attachment._localCard == positioner.card);
        }

        return null;
    }

    /// <summary>
    /// Rebuilds pip, text and extra-icon visibility and re-animates every card except
    /// attachmentObject, which is instead treated as the card currently moving in.
    /// </summary>
    public override void RefreshAttachments(Card3DAttachmentObject attachmentObject = null, bool forceRefresh = false, bool instant = false)
    {
        // With no moving object and no force, a refresh is skipped whenever any attachment exists,
        // so callers wanting a full pass must set forceRefresh.
        if (!forceRefresh && attachmentObject == null &&_totalListCount > 0)
        {
            return;
        }

        int totalTypeCount = 0;
        int maxEnergyTypeCount = 5;
        bool hasMoreThanOne = false;
        bool spawnExtraIcon = false;
        bool despawnExtraIcon = false;

        int count = GetTotalSlotCount();

        _pendingDisableList.Clear();
        _pendingTextEnableReferenceList.Clear();
        _pendingTextDisableReferenceList.Clear();

        // Six or more non-empty types switch to the overflow layout: only four type columns keep
        // pips and the extra icon fills the next column; e.g. 6 types leave types five and six
        // hidden.
        if (count >= maxEnergyTypeCount + 1)
        {
            if (!_isExtraIconEnabled)
            {
                spawnExtraIcon = true;
            }
            maxEnergyTypeCount = 4;
        }
        else
        {
            if (_isExtraIconEnabled)
            {
                despawnExtraIcon = true;
            }
        }

        // totalTypeCount counts non-empty types already handled, so within this loop it is the
        // column index of the current type.
        for (int i = 0; i < _energyAuxiliaryList.Count; i++)
        {
            int energyTypeCount = _energyDictList[_energyAuxiliaryList[i]].Count;

            hasMoreThanOne = false;

            for (int j = 0; j < energyTypeCount; j++)
            {
                Card3DAttachmentObject energyAttachment = _energyDictList[_energyAuxiliaryList[i]][j];

                if (energyAttachment != attachmentObject)
                {
                    // Cards are re-animated instantly when requested, otherwise over 0.35 seconds,
                    // after their running animations are stopped.
                    energyAttachment._timeToAnimateToPosition = (instant) ? 0f : 0.35f;
                    energyAttachment._localCard.positioner.StopAllAnimations();
                    ApplyAnimation(energyAttachment, this._currentParentCard.view.attachments._energyHolderTM, ease, true);

                    if (_currentAttachmentState == AttachmentCurrentState.Condensed)
                    {
                        if (energyTypeCount > 1)
                        {
                            // Types past the column limit are hidden entirely; within the limit, a
                            // multi-card type shows its first card's pip with a count text and
                            // hides the rest.
                            if (totalTypeCount >= maxEnergyTypeCount)
                            {
                                _pendingDisableList.Add(energyAttachment._localCard.view.attachments.GetCurrentAttachment(Card3DAttachments.AttachmentType.Energy));
                            }
                            else if (j == 0)
                            {
                                // Text enabling is deferred to EnableTextOverlay; hasMoreThanOne
                                // keeps this type out of the pending disable list.
                                _pendingTextEnableReferenceList.Add(i);
                                hasMoreThanOne = true;
                                TogglePipVisibility(energyAttachment, true);
                            }
                            else
                            {
                                _pendingDisableList.Add(energyAttachment._localCard.view.attachments.GetCurrentAttachment(Card3DAttachments.AttachmentType.Energy));
                            }
                        }
                        else
                        {
                            if (totalTypeCount >= maxEnergyTypeCount)
                            {
                                _pendingDisableList.Add(energyAttachment._localCard.view.attachments.GetCurrentAttachment(Card3DAttachments.AttachmentType.Energy));
                            }
                            else if (j == 0)
                            {
                                // A single-card type within the limit shows its pip; no text is
                                // queued for it, so it lands in the disable list below.
                                TogglePipVisibility(energyAttachment, true);
                            }
                        }
                    }
                    else
                    {
                        TogglePipVisibility(energyAttachment, true);
                    }
                }
                else
                {
                    if (_currentAttachmentState == AttachmentCurrentState.Condensed)
                    {
                        if (energyTypeCount > 1)
                        {
                            // The moving card of a multi-card type is recorded, its pip hidden and
                            // the count written at once; its type index is then dropped from the
                            // pending enable list so the count is not rewritten.
                            _currentItemOffset = i;
                            _currentMovingObject = attachmentObject;
                            TogglePipVisibility(attachmentObject, false);
                            EnableTextForEnergyType(i, _energyDictList[_energyAuxiliaryList[i]].Count);
                            _pendingTextEnableReferenceList.Remove(i);
                        }
                        else
                        {
                            // _maxNormalCount is 5, so a lone moving card is recorded only when
                            // its type sits at name index 5 or later.
                            if (i >= _maxNormalCount)
                            {
                                _currentItemOffset = i;
                                _currentMovingObject = attachmentObject;
                            }
                        }
                    }
                }
            }

            // Empty types take no column and get no text change, since their list has no index 0
            // to hold text.
            if (energyTypeCount > 0)
            {
                totalTypeCount++;
                if (!hasMoreThanOne)
                {
                    _pendingTextDisableReferenceList.Add(i);
                }
            }
        }

        // Queued hides run first, then text updates, then text removals, after which the extra
        // icon state is flipped.
        DisableItemsInDisableList();
        EnableTextOverlay();
        DisableTextOverlay();

        if (spawnExtraIcon)
        {
            SpawnExtraIcon();
            _isExtraIconEnabled = true;
        }
        else if (despawnExtraIcon)
        {
            DespawnExtraIcon();
            _isExtraIconEnabled = false;
        }
    }

    private static void TogglePipVisibility(Card3DAttachmentObject cObject, bool isActive)
    {
        cObject._localCard.view.attachments.ToggleCurrentAttachment(Card3DAttachments.AttachmentType.Energy, isActive);
    }

    public override void ConditionalRefreshAttachments(int index)
    {
        // Re-animates every card of the types from index onward over 0.35 seconds; an index equal
        // to the count runs no iterations.
        if (index > _energyAuxiliaryList.Count)
        {
            return;
        }

        for (int i = index; i < _energyAuxiliaryList.Count; i++)
        {
            for (int j = 0; j < _energyDictList[_energyAuxiliaryList[i]].Count; j++)
            {
                Card3DAttachmentObject energyAttachment = _energyDictList[_energyAuxiliaryList[i]][j];
                energyAttachment._timeToAnimateToPosition = 0.35f;
                energyAttachment._localCard.positioner.StopAllAnimations();
                ApplyAnimation(energyAttachment, this._currentParentCard.view.attachments._energyHolderTM, ease);
            }
        }
    }

    public override int GetAttachmentCount()
    {
        return _totalListCount;
    }

    /// <summary>
    /// Counts non-empty types ahead of the card's type, e.g. Colorless with cards, Darkness empty,
    /// card is Fire: result 1. A name not in the list matches no index and counts every non-empty
    /// type.
    /// </summary>
    public override int GetColumnOffset(Card3DAttachmentObject attachmentObject)
    {
        int number = 0;
        for (int i = 0; i < _energyAuxiliaryList.Count; i++)
        {
            if (i == _energyAuxiliaryList.IndexOf(GetEnergyIconName(attachmentObject)))
            {
                break;
            }
            else
            {
                if (_energyDictList[_energyAuxiliaryList[i]].Count > 0)
                {
                    number += 1;
                }
            }
        }

        return number;
    }

    public override void AddItem(Card3DAttachmentObject attachmentObject)
    {
        string energyIconName = GetEnergyIconName(attachmentObject);
        // Names outside the twelve defaults get a new list and are appended to the name list, so
        // they take the last columns.
        if (_energyDictList.ContainsKey(energyIconName))
        {
            _energyDictList[energyIconName].Add(attachmentObject);
        }
        else
        {
            _energyDictList.Add(energyIconName, new List<Card3DAttachmentObject> { attachmentObject });
            if (!_energyAuxiliaryList.Contains(energyIconName))
            {
                _energyAuxiliaryList.Add(energyIconName);
            }
        }
        
        base.AddItem(attachmentObject);
        // Offset is the type list's count minus one, taken after the add, so the first card of a
        // type gets 0 and the third gets 2.
        attachmentObject._localIndex = GetOffset(attachmentObject);

        if (!_needsRefresh)
        {
            // Types after this one shift in expanded layout, so they are re-animated unless a full
            // refresh is already pending.
            ConditionalRefreshAttachments(_energyAuxiliaryList.IndexOf(GetEnergyIconName(attachmentObject)) + 1);
        }
    }

    public override void RemoveItem(Card3DAttachmentObject attachmentObject, bool bypassRefresh = false)
    {
        // Any count text is despawned before removal, since a list's new first card may later need
        // its own.
        attachmentObject.TryDespawningPooledText();
        _energyDictList[GetEnergyIconName(attachmentObject)].Remove(attachmentObject);
        attachmentObject.Cleanup();
        base.RemoveItem(attachmentObject, bypassRefresh);
    }

    public override void RemoveAllItems()
    {
        for (int i = 0; i < _energyAuxiliaryList.Count; i++)
        {
            // Runs backwards because RemoveItem deletes from this same list; bypassRefresh defers
            // layout until all are gone.
            for (int j = _energyDictList[_energyAuxiliaryList[i]].Count - 1; j >= 0; j--)
            {
                Card3DAttachmentObject energyAttachment = _energyDictList[_energyAuxiliaryList[i]][j];
                RemoveItem(energyAttachment, true);
            }
        }
    }

    public override int GetOffset(Card3DAttachmentObject attachmentObject)
    {
        // Clamped to 0..100, so an empty list still yields 0 rather than -1.
        return Mathf.Clamp(_energyDictList[GetEnergyIconName(attachmentObject)].Count - 1, 0, 100);
    }

    public override Vector3 GetPositionFromOffset(Card3DAttachmentObject attachmentObject)
    {
        int number = 0;
        // In expanded mode the position counts every card before this one, including earlier
        // cards of its own type; in condensed mode it counts non-empty types before it, so one
        // column is used per type.
        if (_currentAttachmentState != AttachmentCurrentState.Condensed)
        {
            for (int i = 0; i < _energyAuxiliaryList.Count; i++)
            {
                if (GetEnergyIconName(attachmentObject) == _energyAuxiliaryList[i])
                {
                    number += _energyDictList[_energyAuxiliaryList[i]].IndexOf(attachmentObject);
                    break;
                }
                else
                {
                    number += _energyDictList[_energyAuxiliaryList[i]].Count;
                }
            }
        }
        else
        {
            string energyIconName = GetEnergyIconName(attachmentObject);

            for (int i = 0; i < _energyAuxiliaryList.Count; i++)
            {
                if (energyIconName == _energyAuxiliaryList[i])
                {
                    break;
                }
                else
                {
                    if (_energyDictList[_energyAuxiliaryList[i]].Count > 0)
                    {
                        number += 1;
                    }
                }
            }
        }

        // Only x is set and it grows negative: each column is twice _energyExtentValue times the
        // parent's lossy scale wide; e.g. expanded with two Colorless cards ahead, a Darkness card
        // at index 0 sits at column 2.
        return new Vector3(number * (Card3DAttachments._energyExtentValue * 2f * this._currentParentCard.view.GetLossyScale()) * -1f, 0, 0);
    }

    public override Vector3 GetPositionFromDisablingOffset(Card3DAttachmentObject attachmentObject)
    {
        int number = GetColumnOffset(attachmentObject);
        // Columns past 4 are pinned to 4, the same x that GetExtraIconPosition uses for the extra
        // icon.
        if (number > 4)
        {
            number = 4;
        }

        return new Vector3(number * (Card3DAttachments._energyExtentValue * 2f * this._currentParentCard.view.GetLossyScale()) * -1f, 0, 0);
    }

    public string GetEnergyIconName(Card3DAttachmentObject attachmentObject)
    {
        // A null object or card yields string.Empty instead of reading card info.
        if (attachmentObject == null || attachmentObject._localCard == null)
        {
            return string.Empty;
        }

        return attachmentObject._localCard.cardInfo.cardEntity.cardEnergyIcon;
    }

    /// <summary>
    /// Order here is the left-to-right column order; names must match the keys added in
    /// PopulateDictionaryLists.
    /// </summary>
    public void PopulateAuxiliaryList()
    {
        _energyAuxiliaryList.Add("Colorless");
        _energyAuxiliaryList.Add("Darkness");
        _energyAuxiliaryList.Add("Dragon");
        _energyAuxiliaryList.Add("Fairy");
        _energyAuxiliaryList.Add("Fighting");
        _energyAuxiliaryList.Add("Fire");
        _energyAuxiliaryList.Add("Grass");
        _energyAuxiliaryList.Add("Lightning");
        _energyAuxiliaryList.Add("Metal");
        _energyAuxiliaryList.Add("Psychic");
        _energyAuxiliaryList.Add("Rainbow");
        _energyAuxiliaryList.Add("Water");
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so this must run only on an empty dictionary, as
    /// after Reset.
    /// </summary>
    public void PopulateDictionaryLists()
    {
        _energyDictList.Add("Colorless", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Darkness", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Dragon", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Fairy", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Fighting", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Fire", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Grass", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Lightning", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Metal", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Psychic", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Rainbow", new List<Card3DAttachmentObject>());
        _energyDictList.Add("Water", new List<Card3DAttachmentObject>());
    }

    /// <summary>
    /// Counts are read at flush time from the type's list, so they reflect all adds and removals
    /// made during the refresh.
    /// </summary>
    public void EnableTextOverlay()
    {
        for (int i = 0; i < _pendingTextEnableReferenceList.Count; i++)
        {
            int energyTypeCount = _energyDictList[_energyAuxiliaryList[_pendingTextEnableReferenceList[i]]].Count;
            EnableTextForEnergyType(_pendingTextEnableReferenceList[i], energyTypeCount);
        }
    }

    public void DisableTextOverlay()
    {
        for (int i = 0; i < _pendingTextDisableReferenceList.Count; i++)
        {
            DisableTextForEnergyType(_pendingTextDisableReferenceList[i]);
        }
    }

    private void DisableTextForEnergyType(int eType)
    {
        _energyDictList[_energyAuxiliaryList[eType]][0].TryDespawningPooledText();
    }

    /// <summary>
    /// The type's first card holds the text; an existing text object is reused and only its number
    /// changed, where 0 writes empty text.
    /// </summary>
    private void EnableTextForEnergyType(int eType, int count)
    {
        Card3DAttachmentObject countHolder = _energyDictList[_energyAuxiliaryList[eType]][0];

        if (countHolder._spawnedText)
        {
            TMPro.TextMeshPro text = countHolder._spawnedText.GetComponentInChildren<TMPro.TextMeshPro>();

            if (text)
            {
                text.text = (count == 0) ? "" : count.ToString();
            }
        }
        else 
        {
            // New text comes from the TextObjects pool, spawned far above the board, given the
            // holder card's layer and parented under its energy attachment.
            Transform spawnedObject = PathologicalGames.PoolManager.Pools["TextObjects"].Spawn(ManagerSingleton<ResourceManager>.instance._textItemCounterPrefab, new Vector3(0, 1000, 0), Quaternion.identity);
            if (spawnedObject)
            {
                spawnedObject.name = "EnergyTextCountObject";
                spawnedObject.gameObject.SetLayerRecursively(countHolder._localCard.gameObject.layer);
                _CoreUtils.ParentAndClear(countHolder._localCard.view.attachments.GetCurrentAttachment(Card3DAttachments.AttachmentType.Energy), spawnedObject);

                countHolder._spawnedText = spawnedObject;

                TMPro.TextMeshPro text = spawnedObject.GetComponentInChildren<TMPro.TextMeshPro>();

                if (text)
                {
                    text.text = count.ToString();
                }
            } 
        }
    }

    public override void SingleItemDisable(Card3DAttachmentObject attachObject, int eType)
    {
        // Hides the pip and clears the moving-object marker.
        TogglePipVisibility(attachObject, false);
        _currentMovingObject = null;
    }

    /// <summary>
    /// Number of non-empty energy types, e.g. three Fire and one Water give 2; this drives the
    /// extra-icon threshold.
    /// </summary>
    private int GetTotalSlotCount()
    {
        int count = 0;
        for (int i = 0; i < this._energyAuxiliaryList.Count; i++)
        {
            if (_energyDictList[this._energyAuxiliaryList[i]].Count > 0)
            {
                count += 1;
            }
        }
        return count;
    }


    private void SpawnExtraIcon()
    {
        // The extra icon is pooled from EnergyCachedPlus, spawned off-screen, then parented under
        // the energy holder with identity local rotation and unit scale.
        _extraIcon = PoolManager.Pools["EnergyCachedPlus"].Spawn(ManagerSingleton<ResourceManager>.instance._energyPrefab, new Vector3(0f, 1000f, 0f), _initialItemSpawnPointRotation);
        if (_extraIcon)
        {
            Transform baseObject = _CoreUtils.FindTransformChildByName(_extraIcon.gameObject, "EnergyAttach");
            SetEnergyPlusTexture(baseObject);

            _extraIcon.SetParent(this._currentParentCard.view.attachments._energyHolderTM);
            _extraIcon.localPosition = GetExtraIconPosition();
            _extraIcon.localScale = Vector3.one;
            _extraIcon.localRotation = Quaternion.identity;
            _extraIcon.gameObject.SetLayerOnAll(gameObject.layer);
            _CoreUtils.TweenMaterialAlpha(_extraIcon, "shadow_energy", 0, 0.55f, 0.75f);
        }
    }

    private void SetEnergyPlusTexture(Transform energyObject)
    {
        Renderer render = energyObject.GetComponent<Renderer>();

        if (render)
        {
            // Uses the shared energy atlas and the Colorless sprite's UVs, so the icon draws as a
            // Colorless pip.
            render.material.mainTexture = ManagerSingleton<ResourceManager>.instance._AtlasManager.storedAtlases["Energy"].atlasTexture;
        }

        Card3DViewController._atlasManager.SetUVOnMaterial(energyObject, "Energy", Card3DViewController._atlasManager.GetSpriteUVCoordinates("Energy", CondensedCardConfig.EnergyDefinition.GetEnergySpriteNameByType(EnergyType.Colorless)));
    }

    private void DespawnExtraIcon()
    {
        if (_extraIcon)
        {
            PoolManager.Pools["EnergyCachedPlus"].Despawn(_extraIcon, ManagerSingleton<ResourceManager>.instance._EnergyPool.transform);
        }
    }

    private Vector3 GetExtraIconPosition()
    {
        // Fixed at column 4, the fifth column, next to the four type columns kept in overflow
        // layout.
        return new Vector3(4 * (Card3DAttachments._energyExtentValue * 2f * this._currentParentCard.view.GetLossyScale()) * -1f, 0f, 0);
    }

    private void DespawnAllEnergyText() 
    {
        if (_energyDictList != null)
        {
            // Null and empty lists are skipped; every attachment is asked to despawn, whether or
            // not it holds text.
            foreach (var value in _energyDictList.Values)
            {
                if (value != null && value.Count != 0)
                {
                    foreach (var attachment in value)
                    {
                        attachment.TryDespawningPooledText();
                    }
                }
            }
        }
    }
}
