/*
 * Recolors graphics and TextMeshPro labels to show a toggle's on, off and disabled states.
 * UpdateToggleGraphics runs from ImprovedToggle after each change and applies the on/off colors
 * and the optional label materials. OnInteractableChanged applies the disabled colors when
 * interactability is lost. Extra graphic groups, each with their own colors, are handled alongside
 * the main set.
 */
using System;
using System.Collections.Generic;
using LANNOLIX;
using LANNOLIX.Events;
using LANNOLIX.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class GraphicColorChangeToggle : ImprovedToggle
{

	/// <summary>
	/// One extra set of graphics with its own on, off and disabled colors; it has no text options.
	/// </summary>
	[Serializable]
	public class GraphicColorToggleOptions
	{
		[SerializeField]
		public Graphic[] modifiedGraphics;
		[SerializeField]
		public Color toggledCol = Color.white;
		[SerializeField]
		public Color notToggledCol = Color.black;
		[SerializeField]
		public Color disabledCol = Color.grey;
	}

	#region Members
	[Header("Graphics Display Options"), SerializeField]
	private Graphic[] colorChangeGraphics;
	[SerializeField]
	private Color toggledCol = Color.white;
	[SerializeField]
	private Color notToggledCol = Color.black;
	[SerializeField]
	private Color disabledCol = Color.grey;

	[SerializeField]
	private List<GraphicColorToggleOptions> additionalGroups = new List<GraphicColorToggleOptions>();

	[Header("Text Display Options")]
	[SerializeField]
	private TMPro.TextMeshProUGUI[] colorChangeLabels;
	[SerializeField]
	private Color toggledTextCol = Color.white;
	[SerializeField]
	private Color notToggledTextCol = Color.white;
	[SerializeField]
	private Color disabledTextCol = Color.white;
	[SerializeField]
	private Material toggledTextStyle;
	[SerializeField]
	private Material notToggledTextStyle;
	#endregion

	#region Functions
	protected override void OnInteractableChanged(bool newInteractability)
	{
		// Nothing happens unless the first main graphic is active and enabled, and the array must
		// be non-null.
		if (colorChangeGraphics.Length > 0 && colorChangeGraphics[0].isActiveAndEnabled)
		{
			if (!newInteractability)
			{
				for (int i = 0; i < colorChangeGraphics.Length; i++)
				{
					colorChangeGraphics[i].color = disabledCol;
				}

				for (int i = 0; i < colorChangeLabels.Length; i++)
				{
					colorChangeLabels[i].color = disabledTextCol;
					// Disabled labels take the not-toggled material.
					colorChangeLabels[i].fontMaterial = notToggledTextStyle;
				}

				foreach (GraphicColorToggleOptions group in additionalGroups)
				{
					foreach (Graphic graphic in group.modifiedGraphics)
					{
						graphic.color = group.disabledCol;
					}
				}
			}
			else
			{
				// Regaining interactability passes the current state to the OnToggleChanged hook,
				// so whatever a subclass does there runs again.
				OnToggleChanged(IsOn);
			}
		}
	}

	protected override void UpdateToggleGraphics(bool isOn)
	{
		base.UpdateToggleGraphics(isOn);

		// Each set is gated on its own first element being active and enabled, so a hidden main
		// graphic set doesn't stop the labels or the extra groups from updating.
		if (colorChangeGraphics.Length > 0 && colorChangeGraphics[0].isActiveAndEnabled)
		{
			for (int i = 0; i < colorChangeGraphics.Length; i++)
			{
				colorChangeGraphics[i].color = isOn ? toggledCol : notToggledCol;
			}
		}

		if (colorChangeLabels.Length > 0 && colorChangeLabels[0].isActiveAndEnabled)
		{
			for (int i = 0; i < colorChangeLabels.Length; i++)
			{
				colorChangeLabels[i].color = isOn ? toggledTextCol : notToggledTextCol;
			}

			// Materials are swapped only when both are assigned; otherwise labels keep their
			// current material.
			if (toggledTextStyle != null && notToggledTextStyle != null)
			{
				for (int i = 0; i < colorChangeLabels.Length; i++)
				{
					colorChangeLabels[i].fontMaterial = isOn ? toggledTextStyle : notToggledTextStyle;
				}
			}

		}

		foreach (GraphicColorToggleOptions group in additionalGroups)
		{
			// Each extra group is checked on its own first graphic, independently of the others.
			if (group.modifiedGraphics.Length > 0 && group.modifiedGraphics[0].isActiveAndEnabled)
			{
				foreach (Graphic graphic in group.modifiedGraphics)
				{
					graphic.color = isOn ? group.toggledCol : group.notToggledCol;
				}
			}
		}
	}
	#endregion
}
