// Stand-in for the engine's Camera: view settings as state, Camera.main, and a real perspective projection for
// WorldToViewportPoint. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> enabledCameras = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get; set; } = 1f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                enabledCameras.RemoveAll(c => c.destroyed);
                foreach (Camera c in enabledCameras) if (c.owner != null && c.owner.tag == "MainCamera") return c;
                return null;
            }
        }

        internal override void EngineEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }
        internal override void EngineDisable() { enabledCameras.Remove(this); }

        // x, y from 0 to 1 across the view (0.5, 0.5 at its centre); z the distance along the camera's forward axis.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float z = local.z;
            float tanHalf = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            if (Math.Abs(z) < 1e-8f) z = z < 0f ? -1e-8f : 1e-8f;
            float x = local.x / (z * tanHalf * aspect), y = local.y / (z * tanHalf);
            return new Vector3(0.5f + 0.5f * x, 0.5f + 0.5f * y, local.z);
        }
    }
}
