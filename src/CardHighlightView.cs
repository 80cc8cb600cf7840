using _Rainier.Scripts.Decorators;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Handles displaying different highlight states according to the highlighted GameObject references configured on this prefab
/// </summary>
public class CardHighlightView : HighlightView
{
	[FormerlySerializedAs("interactableMesh"),SerializeField] private GameObject selectableHighlight;
	[SerializeField] private GameObject draggableHighlight;
	[SerializeField] private GameObject draggableHighlightDown;
	[SerializeField] private GameObject usableHighlight;
	[SerializeField] private GameObject selectingHandCardHighlight;
	[SerializeField] private GameObject inspectingBigCardHighlight;

	// The material for the card's usable highlight (which we do manipulation of the render queue at runtime for different behaviors).
	// The CardHighlightView component was picked for the materials setting because it has a reference to the card's usable highlight mesh renderer.
	[SerializeField] private int defaultRenderQueue = 3000;
	/// <summary>
	/// Resolved once in Awake from the first MeshRenderer under the usable highlight; stays null
	/// when that highlight is unassigned, which makes both render queue methods no-ops.
	/// </summary>
	private MeshRenderer vfxHighlightRenderer;

	public override void Awake()
	{
		// No highlights by default.
		currentHighlightState = HighlightState.OFF;

		if(usableHighlight != null)
		{
			vfxHighlightRenderer = usableHighlight.GetComponentInChildren<MeshRenderer>();
		}
	}

	/// <summary>
	/// Each highlight object is driven independently by its own flag, so combined states such as
	/// SELECTABLE with DRAGGABLE_UP show several highlights at once.
	/// </summary>
	public override void SetHighlight(HighlightState newState)
	{
		base.SetHighlight(newState);

		if(selectableHighlight != null)
		{
			selectableHighlight.SetActive(newState.HasFlag(HighlightState.SELECTABLE));
		}

		if(usableHighlight != null)
		{
			usableHighlight.SetActive(newState.HasFlag(HighlightState.USABLE));
		}

		if(draggableHighlight != null)
		{
			draggableHighlight.SetActive(newState.HasFlag(HighlightState.DRAGGABLE_UP));
		}

		if (draggableHighlightDown != null)
		{
			draggableHighlightDown.SetActive(newState.HasFlag(HighlightState.DRAGGABLE_DOWN));
		}

		if(selectingHandCardHighlight != null)
		{
			selectingHandCardHighlight.SetActive(newState.HasFlag(HighlightState.SELECTED));
		}

		if(inspectingBigCardHighlight != null)
		{
			inspectingBigCardHighlight.SetActive(newState.HasFlag(HighlightState.INSPECTING));
		}
	}

	/// <summary>
	/// Reading .material gives this renderer its own material instance, so the override changes
	/// only this card and not other cards sharing the asset.
	/// </summary>
	public void OverrideShaderRenderQueue(int renderQueueOverride)
	{
		if (vfxHighlightRenderer != null && vfxHighlightRenderer.material != null)
		{
			vfxHighlightRenderer.material.renderQueue = renderQueueOverride;
		}
	}

	/// <summary>
	/// Restores the serialized default of 3000 rather than whatever queue the material had before
	/// it was overridden.
	/// </summary>
	public void ResetRenderQueue()
	{
		if (vfxHighlightRenderer != null && vfxHighlightRenderer.material != null)
		{
			vfxHighlightRenderer.material.renderQueue = defaultRenderQueue;
		}
	}
}
