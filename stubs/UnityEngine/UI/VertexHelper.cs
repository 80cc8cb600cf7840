// Stand-in for the Unity engine: VertexHelper, the vertex and index lists a Graphic fills for its mesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int start = vertices.Count;
            vertices.AddRange(verts);
            foreach (int i in indices)
                this.indices.Add(start + i);
        }
    }
}
