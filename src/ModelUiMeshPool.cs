/*
 * Converts a readable 3D mesh into UI vertex and index lists fitted to a rect, and caches both.
 * Vertex streams are keyed by mesh name, rect size and pivot; index streams are keyed by mesh name
 * only. Repeated requests return the same list instances. Three reused buffers hold the raw mesh
 * data during each build.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModelUiMeshPool : MonoBehaviour
{
	#region Members
	private Dictionary<string, List<UIVertex>> meshPool = new Dictionary<string, List<UIVertex>>();
	private Dictionary<string, List<int>> indexPool = new Dictionary<string, List<int>>();

	private List<Vector3> reusedMeshBuffer = new List<Vector3>();
	private List<Vector2> reusedUvBuffer = new List<Vector2>();
	private List<Vector3> reusedNormalsBuffer = new List<Vector3>();
	#endregion

	#region Functions

	public List<UIVertex> GetVertexStream(Mesh mesh, Vector2 rectSize, Vector2 rectPivot)
	{
		// Values are rounded to two decimals, so sizes 100.004 and 100.001 both become 100.00 and
		// share one stream.
		string key = $"{mesh.name}_{rectSize.x:0.00}_{rectSize.y:0.00}_{rectPivot.x:0.00}_{rectPivot.y:0.00}";
		if (!meshPool.ContainsKey(key))
		{
			Debug.Log($"No prebuilt stream for {key} found. Building Vertex Stream now.");
			// The built list is cached even when it is the empty list returned for an unreadable
			// mesh.
			meshPool.Add(key, BuildVertexStream(mesh, rectSize, rectPivot));
		}
		else
		{
			Debug.Log($"Prebuilt stream for {key} found. Returning pooled element now.");
		}

		return meshPool[key];
	}

	private List<UIVertex> BuildVertexStream(Mesh sourceMesh, Vector2 size, Vector2 pivot)
	{
		if (!sourceMesh.isReadable)
		{
			Debug.LogError($"Mesh {sourceMesh.name} is not marked as Read/Write Enabled, and cannot be used with {nameof(ModelUiMeshPool)}");
			return new List<UIVertex>();
		}

		ClearReusableVertexStreamBuffers();

		sourceMesh.GetVertices(reusedMeshBuffer);
		sourceMesh.GetNormals(reusedNormalsBuffer);
		sourceMesh.GetUVs(0, reusedUvBuffer);

		float meshWidth = sourceMesh.bounds.size.x;
		float meshHeight = sourceMesh.bounds.size.y;

		List<UIVertex> result = new List<UIVertex>();
		int meshVertCount = reusedMeshBuffer.Count;

		// For a mesh centered on its origin with size (200,100), pivot (0,0) and mesh width 2, the
		// offset is (100,50) and the x scale is 100. Mesh x from -1..1 then maps to 0..200,
		// filling the rect from its bottom-left pivot.
		Vector3 centeredOffset = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0);
		Vector3 additiveVertexScaling = new Vector3(size.x / meshWidth, size.y / meshHeight, 1);

		for (int i = 0; i < meshVertCount; i++)
		{
			UIVertex vert = new UIVertex();
			vert.color = Color.white;
			// Normals are flipped, and every vertex gets the same fixed tangent.
			vert.normal = -reusedNormalsBuffer[i];
			vert.position = centeredOffset + Scale(reusedMeshBuffer[i], additiveVertexScaling);
			vert.uv0 = reusedUvBuffer[i];
			vert.tangent = new Vector4(1, 0, 0, -1);
			vert.color = new Color32(255, 255, 255, 255);
			result.Add(vert);
		}


		return result;
	}

	/// <summary>
	/// Vector3 is a struct, so lhs is a copy and the buffer entry stays unscaled.
	/// </summary>
	private Vector3 Scale(Vector3 lhs, Vector3 rhs)
	{
		lhs.Scale(rhs);
		return lhs;
	}

	public List<int> GetIndexStream(Mesh mesh)
	{
		// Only submesh 0 is read. Indices don't depend on rect size, so the mesh name alone keys
		// them.
		if (!indexPool.ContainsKey(mesh.name))
		{
			List<int> indexStream = new List<int>();
			mesh.GetIndices(indexStream, 0);
			this.indexPool.Add(mesh.name, indexStream);
		}
		return this.indexPool[mesh.name];
	}

	private void ClearReusableVertexStreamBuffers()
	{
		reusedMeshBuffer.Clear();
		reusedUvBuffer.Clear();
		reusedNormalsBuffer.Clear();
	}
	#endregion
}
