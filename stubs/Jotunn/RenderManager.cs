// Stand-in for Jotunn's RenderManager (Jotunn.Managers): no renderer, so a render request gives a blank
// (transparent) sprite of the asked size.
using UnityEngine;

namespace Jotunn.Managers
{
    public class RenderManager
    {
        private static RenderManager _instance;
        public static RenderManager Instance => _instance ?? (_instance = new RenderManager());

        /// <summary>
        /// Only Target, Width and Height are used; Rotation, FieldOfView, DistanceMultiplier,
        /// ParticleSimulationTime and UseCache are ignored, whereas Jotunn uses them to frame the
        /// rendered icon and to cache it.
        /// </summary>
        public Sprite Render(RenderRequest renderRequest)
        {
            int w = Mathf.Max(1, renderRequest.Width), h = Mathf.Max(1, renderRequest.Height);
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            var pixels = new Color32[w * h];
            tex.SetPixels32(pixels);
            tex.Apply();
            tex.name = renderRequest.Target != null ? renderRequest.Target.name + "_icon" : "icon";
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
            sprite.name = tex.name;
            return sprite;
        }

        public Sprite Render(GameObject target, Quaternion rotation) => Render(new RenderRequest(target) { Rotation = rotation });

        public class RenderRequest
        {
            public GameObject Target { get; set; }
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public int Width { get; set; } = 128;
            public int Height { get; set; } = 128;
            public float FieldOfView { get; set; } = 0.5f;
            public float DistanceMultiplier { get; set; } = 1f;
            public float ParticleSimulationTime { get; set; } = 5f;
            public bool UseCache { get; set; }

            public RenderRequest(GameObject target) { Target = target; }
        }
    }
}
