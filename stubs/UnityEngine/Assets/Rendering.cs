// Stand-in for Unity's engine: Renderer, SkinnedMeshRenderer, ParticleSystem, Camera, Canvas, CanvasGroup, DrivenRectTransformTracker.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
    }

    /// <summary>Keeps blend-shape weights by index.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        private Dictionary<int, float> m_Weights;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (m_Weights == null) m_Weights = new Dictionary<int, float>();
            m_Weights[index] = value;
        }

        public float GetBlendShapeWeight(int index)
        {
            float value;
            return m_Weights != null && m_Weights.TryGetValue(index, out value) ? value : 0f;
        }
    }

    /// <summary>Keeps whether it plays; with withChildren, the particle systems below it follow.</summary>
    public class ParticleSystem : Component
    {
        private bool m_Playing;

        public bool isPlaying { get { return m_Playing; } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.m_Playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.m_Playing = false;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
                return new[] { this };
            var systems = new List<ParticleSystem> { this };
            foreach (ParticleSystem system in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(system, this))
                    systems.Add(system);
            return systems;
        }
    }

    /// <summary>A camera: nothing is drawn; WorldToViewportPoint is a plain orthographic mapping.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public float aspect
        {
            get { return Screen.height > 0 ? Screen.width / (float)Screen.height : 1f; }
        }

        /// <summary>(0,0) bottom-left to (1,1) top-right of a view orthographicSize high, centred on the camera; z is the depth.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 relative = position - transform.position;
            float height = 2f * orthographicSize;
            return new Vector3(0.5f + relative.x / (height * aspect), 0.5f + relative.y / height, relative.z);
        }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Canvas : Behaviour
    {
    }

    /// <summary>Alpha and blocksRaycasts for the UI below it.</summary>
    public class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool blocksRaycasts { get; set; } = true;
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        AnchorMinX = 256,
        AnchorMinY = 512,
        AnchorMaxX = 1024,
        AnchorMaxY = 2048,
    }

    /// <summary>Marks RectTransform properties as driven by a script (an editor aid in Unity; nothing to do here).</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}
