// Stand-in for Unity's Camera (UnityEngine): holds its settings; there is no renderer, so Render() leaves a
// blank image (the background colour) in the target texture.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic, allowHDR = true, allowMSAA = true;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// rect is not applied here, unlike Unity, where pixelWidth and pixelHeight are the
        /// viewport's share of the target.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        // The first enabled camera tagged "MainCamera" on an active GameObject.
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindAll<Camera>(typeof(Camera), false))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public static Camera[] allCameras => Object.FindAll<Camera>(typeof(Camera), false).FindAll(c => c.enabled).ToArray();

        public void Render()
        {
            RenderTexture target = targetTexture != null ? targetTexture : RenderTexture.active;
            // Any flag other than SolidColor clears to transparent black, unlike Unity, which
            // draws the skybox for Skybox and keeps the colour buffer for Depth and Nothing.
            target?.Clear(clearFlags == CameraClearFlags.SolidColor ? backgroundColor : new Color(0, 0, 0, 0));
        }

        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;

        // Pinhole projection with Unity's conventions (pixels from the bottom left, z = depth in world units).
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            if (orthographic)
                return new Vector3(0.5f + l.x / (2f * orthographicSize * aspect), 0.5f + l.y / (2f * orthographicSize), l.z);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = l.z == 0f ? 1e-6f : l.z;
            return new Vector3(0.5f + l.x / (z * t * aspect) * 0.5f, 0.5f + l.y / (z * t) * 0.5f, l.z);
        }
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0f));
        /// <summary>
        /// Rays start at the camera position in perspective, or on its local z = 0 plane when
        /// orthographic, not on the near clip plane as in Unity.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 v)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (orthographic)
                return new Ray(transform.TransformPoint(new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, 0f)), transform.forward);
            Vector3 d = new Vector3((v.x - 0.5f) * 2f * t * aspect, (v.y - 0.5f) * 2f * t, 1f);
            return new Ray(transform.position, transform.TransformDirection(d));
        }
    }
}
