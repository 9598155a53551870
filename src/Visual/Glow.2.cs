using DoubleBeds.Gameplay;
using UnityEngine;

namespace DoubleBeds.Visual
{
    // Drives a Light's intensity: steady base value with a low-frequency flicker, slowly dimmed
    // while the parent bed is more than half closed. Drop this on the same GameObject as the
    // Light component.
    public class Glow : MonoBehaviour
    {
        public float Base = 1.0f;
        public float Flicker = 0.15f;
        public float Speed = 2.0f;
        public float Sleeping = 0.45f;

        private Light _light;
        private DoubleBed _bed;
        private float _seed;
        private float _dim = 1.0f;

        private void Awake()
        {
            _light = GetComponent<Light>();
            _bed = GetComponentInParent<DoubleBed>();
            // A per-instance offset into the noise keeps several lamps from flickering in step.
            _seed = Random.value * 100f;
        }

        private void Update()
        {
            if (_light == null)
                return;

            bool sleeping = _bed != null && _bed.Closedness > 0.5f;
            // Dim changes by at most 0.5 per second, so going from 1 to 0.45 takes 1.1 seconds.
            _dim = Mathf.MoveTowards(_dim, sleeping ? Sleeping : 1.0f, Time.deltaTime * 0.5f);

            // The wobble is roughly -0.5..0.5, so Flicker 0.15 swings intensity between about 0.85
            // and 1.15 of Base times dim.
            float wobble = Mathf.PerlinNoise(Time.time * Speed + _seed, _seed) - 0.5f;
            _light.intensity = Base * _dim * (1f + Flicker * 2f * wobble);
        }
    }
}
