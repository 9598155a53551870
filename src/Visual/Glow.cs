/*
 * Sets a light's intensity each frame from Perlin-noise flicker. It eases toward the Sleeping
 * level while the parent bed's Closedness is above 0.5.
 */
using DoubleBeds.Gameplay;
using UnityEngine;

namespace DoubleBeds.Visual
{
    // Hearth glows: flicker; hush when the halves are closed.
    public class Glow : MonoBehaviour
    {
        public float Base = 1f;
        public float Flicker = 0.15f;
        public float Speed = 2f;
        public float Sleeping = 0.45f;

        private Light _light;
        private DoubleBed _bed;
        private float _seed;
        private float _dim = 1f;

        private void Awake()
        {
            _light = GetComponent<Light>();
            _bed = GetComponentInParent<DoubleBed>();
            // A per-instance offset keeps separate lights from flickering in step.
            _seed = Random.value * 100f;
        }

        private void Update()
        {
            if (_light == null) return;
            bool closed = _bed != null && _bed.Closedness > 0.5f;
            // Changes at 0.5 per second, so dimming from 1 to 0.45 takes about 1.1 seconds.
            _dim = Mathf.MoveTowards(_dim, closed ? Sleeping : 1f, Time.deltaTime * 0.5f);
            float n = Mathf.PerlinNoise(Time.time * Speed + _seed, _seed) - 0.5f;
            _light.intensity = Base * _dim * (1f + Flicker * 2f * n);
        }
    }
}
