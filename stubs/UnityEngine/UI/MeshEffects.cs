// Stand-in for Unity's engine: UnityEngine.UI mesh effects (BaseMeshEffect, VertexHelper, UIVertex).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>One vertex of a UI mesh.</summary>
    public struct UIVertex
    {
        public Vector3 position;
    }

    /// <summary>
    /// A UI mesh under construction: a plain list of vertices (four per glyph quad, in the order they were
    /// added). GetUIVertexStream hands out that list as it is.
    /// </summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();

        public int currentVertCount { get { return m_Vertices.Count; } }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Vertices[i] = vertex;
        }

        /// <summary>Fills <paramref name="stream"/> with the vertices.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(m_Vertices);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>An effect that changes the mesh of the Graphic on its object.</summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
