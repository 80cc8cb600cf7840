/*
 * Accepts a card dropped onto it and gives the card to the first associated owner that can gain
 * it, optionally moving it through an intermediate mover first. If that receiver is a
 * PlayerCardOwner that refuses ownership from a drop, the card goes back to its previous mover and
 * a fizzle effect plays while the match operation lock is held. The effect callback releases the
 * lock and asks that owner to return its focused cards. Hovering turns on hover highlights for
 * owners that can gain the card and that implement IHoverStateHighlightController.
 */
using MatchLogic;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent( typeof( HighlightView ) )]
public class PlayerCardDropTarget : MonoBehaviour, ICardDropTarget
{
	public HighlightView highlight;
	
	[Header( "References" )] 
	[SerializeField]
	protected List<BaseCardOwner> associatedOwners = new List<BaseCardOwner>();

	[SerializeField] private CardMover optionalIntermediateMover;
	[SerializeField] private float defaultHoverScale = 0.65f;
	private PlayerCardOwner receivingPlayerCardOwner;
	/// <summary>
	/// When true, drops are accepted even if the component is disabled or no owner can gain the
	/// card.
	/// </summary>
	public bool ShouldForceAllowReceivedDrops { get; set; }

	protected virtual void Awake()
	{
		highlight = gameObject.GetComponent<HighlightView>();
	}

	public virtual bool CanReceiveDrop( Card3D card )
	{
		if( ShouldForceAllowReceivedDrops )
		{
			return true;
		}
		// With a null list only the enabled flag matters; an empty list always refuses.
		return associatedOwners != null 
			? enabled && associatedOwners.Any(owner => owner.CanGainCard( card ))
			: enabled;
	}

	public virtual void OnHoverEnter( Card3D card )
	{
		foreach( var owner in associatedOwners )
		{
			if( owner.CanGainCard( card ) )
			{
				if (owner is IHoverStateHighlightController controller)
				{
					controller.SetHoverHighlight( true );
				}
			}
		}
	}

	/// <summary>
	/// Clears the hover highlight on every controller owner, including ones that never lit it on
	/// enter.
	/// </summary>
	public virtual void OnHoverExit( Card3D card )
	{
		foreach( var owner in associatedOwners )
		{
			if (owner is IHoverStateHighlightController controller)
			{
				controller.SetHoverHighlight( false );
			}
		}
	}

	public virtual bool OnReceiveDrop( Card3D card )
	{
		if( !CanReceiveDrop( card ) )
		{
			return false;
		}
		if( highlight )
		{
			highlight.SetHighlight( HighlightView.HighlightState.OFF );
		}
		BaseCardOwner receiver = associatedOwners.FirstOrDefault( owner => owner.CanGainCard( card ) );
		if( receiver == null )
		{
			// With a non-null list this is reached only when drops are force-allowed.
			receiver = associatedOwners[0]; // for checking the fallback case
		}

		// If this is a PlayerCardOwner with a cleanup condition, fizzle the drop instead		
		if( receiver is PlayerCardOwner playerCardOwner && !playerCardOwner.CanGainOwnershipFromDrop( card ) )
		{
			// Kept for OnFizzleFxCompleteCallback, which runs after this method has returned.
			this.receivingPlayerCardOwner = playerCardOwner;
			// return card to spot before play fizzle
			card.positioner.GoToPreviousMover();
			// Held until the fizzle FX completes; the callback's RemoveLock is the matching
			// release.
			MonoSingleton<MatchManager>.instance.OpLock.AddLock();
			ManagerSingleton<FXManager>.instance.SpawnAttackResponseFX( ActionVFX.PlayFizzle, card, OnFizzleFxCompleteCallback );
			return false;
		}
		
		// Intermediate Step for Cards positioning
		if( optionalIntermediateMover )
		{
			// Set before SetOwnership, so the card is placed here before its new owner handles it.
			card.positioner.SetMover( optionalIntermediateMover );
		}
		
		card.SetOwnership( receiver, true );
		return true;
	}

	private void OnFizzleFxCompleteCallback()
	{
		MonoSingleton<MatchManager>.instance.OpLock.RemoveLock();
		
		// If a duplicate card dupe was explicitly waiting on a fx completion callback, it can complete now
		if( receivingPlayerCardOwner != null )
			receivingPlayerCardOwner.ReturnFocusedCards();
	}

	public virtual float GetDropScaleFactor()
	{
		return defaultHoverScale;
	}
}
