// Stand-in for Unity's Light (UnityEngine): holds its values; lights nothing.
namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

    /// <summary>
    /// These are plain fields here, where Unity's Light has properties.
    /// </summary>
    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f, spotAngle = 30f, innerSpotAngle = 21.8f, bounceIntensity = 1f;
        public float shadowStrength = 1f, shadowBias = 0.05f, shadowNormalBias = 0.4f, colorTemperature = 6570f;
        public LightShadows shadows = LightShadows.None;
        public LightRenderMode renderMode = LightRenderMode.Auto;
        public int cullingMask = -1;
        public bool useColorTemperature;
    }
}
