/*
 * Spawns and despawns three kinds of card objects from object pools. Card3D comes from
 * ResourceManager's player card pool and is tracked in a static list until it is despawned.
 * CardBasic and CardUI come from PoolManager pools named "CardBasic" and "CardUI". Every spawn
 * uses position (0, 1000, 0) with no rotation. Each spawn method returns null if the pool gives
 * nothing back or the object lacks the expected component.
 */
using PathologicalGames;
using System.Collections.Generic;
using UnityEngine;

public class CardSpawner : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every spawner. Only Card3D spawns add to it, and only
    /// DespawnCard(Card3D) removes from it.
    /// </summary>
    public static List<Card3D> SpawnedCards = new List<Card3D>();
    public Card3D SpawnCard3D()
    {
        Card3D card = null;
        Transform newCard = ManagerSingleton<ResourceManager>.instance._PlayerCardPool.Spawn(ManagerSingleton<ResourceManager>.instance._cardPrefab, new Vector3(0f, 1000f, 0f), Quaternion.identity);
        if (newCard)
        {
            card = newCard.GetComponent<Card3D>();
        }

        // A card is tracked only when the component was found, so the list never holds null
        // entries from failed spawns.
        if (card)
        {
            SpawnedCards.Add(card);
        }

        return card;
    }

    public CardBasic SpawnCardBasic()
    {
        CardBasic cardBasic = null;
        Transform newCardBasic = PoolManager.Pools["CardBasic"].Spawn(ManagerSingleton<ResourceManager>.instance._cardBasicPrefab, new Vector3(0f, 1000f, 0f), Quaternion.identity);
        if (newCardBasic)
        {
            cardBasic = newCardBasic.GetComponent<CardBasic>();
        }

        return cardBasic;
    }

    public CardUI SpawnCardUI()
    {
        CardUI cardUI = null;
        Transform newCard = PoolManager.Pools["CardUI"].Spawn(ManagerSingleton<ResourceManager>.instance._cardUIPrefab, new Vector3(0f, 1000f, 0f), Quaternion.identity);
        if (newCard)
        {
            cardUI = newCard.GetComponent<CardUI>();
        }

        return cardUI;
    }

    /// <summary>
    /// Despawns the card and adds it back into the CardPool.
    /// </summary>
    public void DespawnCard(Card3D card)
    {
        if ( !card ) return;

        // The card is released before it leaves the list and returns to the pool. It is then
        // parented back under the pool's transform.
        card.Release();
        SpawnedCards.Remove(card);
        ManagerSingleton<ResourceManager>.instance._PlayerCardPool.Despawn(card.transform, ManagerSingleton<ResourceManager>.instance._PlayerCardPool.transform);
    }

    public void DespawnCard(CardUI card)
    {
        // Returns the UI card to the "CardUI" pool and parents it under ResourceManager's UI pool
        // transform.
        PoolManager.Pools["CardUI"].Despawn(card.transform, ManagerSingleton<ResourceManager>.instance._CardUIPool.transform);
    }

    public void DespawnCard(CardBasic card)
    {
        PoolManager.Pools["CardBasic"].Despawn(card.transform, ManagerSingleton<ResourceManager>.instance._CardBasicPool.transform);
    }
}
