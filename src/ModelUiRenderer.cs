/*
 * Draws a 3D mesh inside the UI by filling the VertexHelper with vertex and index streams from a
 * ModelUiMeshPool, sized to the graphic's pixel-adjusted rect and pivot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModelUiRenderer : MaskableGraphic
{
	#region Members
	[SerializeField]
	private Mesh mesh;

	[SerializeField]
	private ModelUiMeshPool fallbackTestMeshPool;
	#endregion

	#region Functions
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		RectTransform rect = this.transform as RectTransform;
		Rect adjustedRect = GetPixelAdjustedRect();

		// The pool comes from the ResourceManager singleton when one exists and from the
		// serialized fallback otherwise; without either, the method returns before clearing or
		// adding anything.
		ModelUiMeshPool modelMeshPool = (ManagerSingleton<ResourceManager>.instance ? ManagerSingleton<ResourceManager>.instance.uiMeshPool : fallbackTestMeshPool);

		if (!modelMeshPool)
		{
			return;
		}

		vh.Clear();
		List<UIVertex> stream = modelMeshPool.GetVertexStream(mesh, adjustedRect.size, rect.pivot);
		List<int> indices = modelMeshPool.GetIndexStream(mesh);
		vh.AddUIVertexStream(stream, indices);
	}

	public void ForceRebuildVerts()
	{
		this.SetVerticesDirty();
		this.SetMaterialDirty();
	}

	protected override void OnRectTransformDimensionsChange()
	{
		base.OnRectTransformDimensionsChange();
		// Marks the material dirty in addition to the base handling of the size change.
		this.SetMaterialDirty();
	}
	#endregion
}
