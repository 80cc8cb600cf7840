using System;
using UnityEngine;

/// <summary>
/// Highlight states combine as bit flags. The droppable mesh shows only while DROPPABLE is set.
/// </summary>
public class HighlightView : MonoBehaviour
{
	[Flags]
	public enum HighlightState : short
	{
		OFF = 0,
		SELECTABLE = 0x0001,
		DROPPABLE = 0x0002,
		DRAGGABLE_UP = 0x0004,
		USABLE = 0x0008,
		DRAGGABLE_DOWN = 0x0010,
		SELECTED = 0x0020,
		INSPECTING = 0x0040,
	}

	[SerializeField]
	private bool colliderStateTiedToVisibility = true;
	[SerializeField]
	private bool disableHighlightOnAwake = true;
	
	[Header("References")]
	[SerializeField]
	private GameObject droppableMesh;
	[SerializeField]
	private Animator animController;

	protected HighlightState currentHighlightState;
	public HighlightState CurrentHighlight => currentHighlightState;

	public Animator HighlightAnim => animController;
	public Collider boxCollider;

	public virtual void Awake()
	{
		if( disableHighlightOnAwake )
		{
			SetHighlight( HighlightState.OFF );
		}

		if( boxCollider == null )
		{
			boxCollider = gameObject.GetComponent<Collider>();
		}

		// The collider starts disabled so that it is enabled only by a later highlight and never
		// stays on from initialization.
		if( boxCollider && droppableMesh )
		{
			//turn off collider to protect against initializeing in an on state and remaining on 
			//we want 'on' states to initialize after protection has turned us back on, so they should win
			boxCollider.enabled = false;
		}
	}

	public virtual void SetHighlight( HighlightState newState )
	{
		// When tied to visibility, the collider is active for any state except OFF.
		if( boxCollider && colliderStateTiedToVisibility)
		{
			boxCollider.enabled = (newState != HighlightState.OFF );
		}
		currentHighlightState = newState;
		if( droppableMesh != null )
		{
			droppableMesh.SetActive( newState.HasFlag( HighlightState.DROPPABLE ) );
		}
	}

	public void AddHighlight( HighlightState newState )
	{
		//this allows the highlight to function as a bitfield
		newState |= currentHighlightState;
		SetHighlight( newState );
	}

	public void ClearHighlights()
	{
		SetHighlight( HighlightState.OFF );
	}
}
