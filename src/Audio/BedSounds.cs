/*
 * Builds the bed sounds at runtime from noise and modelled wooden or ring impacts, then plays them
 * as one-shot 3D sources at a given point. Play picks a clip: the box bed gets a slide-shut or
 * slide-open clip, and any other shelter kind gets the swish. Each clip is built once by a
 * property getter and cached in a static field. Make cleans the raw samples and writes them into
 * an AudioClip through reflection. Fixed seeds mean every build of a clip comes out the same.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using DoubleBeds.Gameplay;

namespace DoubleBeds.Audio
{
    /// <summary>
    /// The generated sounds of the two shelters: the box bed's doors and the 4-poster's curtains.
    /// </summary>
    internal static class BedSounds
    {
        /// <summary>
        /// Sample rate for every clip and filter here; N turns seconds into sample counts at this
        /// rate.
        /// </summary>
        const int Rate = 44100;

        /// <summary>
        /// Null until first use; after that the built clip is reused.
        /// </summary>
        static AudioClip _slideShut, _slideOpen, _swish;
        static AudioMixerGroup _group;
        /// <summary>
        /// Realtime before which the mixer group is not searched for again.
        /// </summary>
        static float _nextGroupSearch;
        static MethodInfo _setData;

        /// <summary>shut=true closes the doors, false opens them.</summary>
        public static void Play(BedKind kind, bool shut, Vector3 at)
        {
            // Plays nothing when the kind is null or not a shelter, or when the sounds setting is
            // missing or off.
            if (kind == null || !kind.Shelter || Cfg.Sounds == null || !Cfg.Sounds.Value) return;
            // Falls back to 0.7 when the volume setting is missing.
            float vol = Cfg.Volume != null ? Cfg.Volume.Value : 0.7f;
            // Also plays nothing when the volume is zero or below, or when no main camera is
            // found.
            if (vol <= 0f || Utils.GetMainCamera() == null) return;
            try
            {
                var clip = kind == BedKind.Box ? (shut ? SlideShut : SlideOpen) : Swish;
                if (clip == null) return;
                var go = new GameObject("DoubleBeds_Sound");
                // Raised one unit above the given point.
                go.transform.position = at + Vector3.up;
                var src = go.AddComponent<AudioSource>();
                src.clip = clip;
                // Fully 3D: the sound is at full level within 1.5 m and fades linearly to silence
                // at 14 m.
                src.spatialBlend = 1f;
                src.rolloffMode = AudioRolloffMode.Linear;
                src.minDistance = 1.5f;
                src.maxDistance = 14f;
                src.dopplerLevel = 0f;
                // Opening plays 6% higher, which also makes it play slightly shorter than the clip
                // length.
                src.pitch = shut ? 1f : 1.06f;
                // For example, a volume of 0.7 gives 0.56; any volume above 1 is capped and gives
                // 0.8.
                src.volume = Mathf.Clamp01(vol) * 0.8f;
                src.outputAudioMixerGroup = Group;
                src.Play();
                // The object lives for the clip length plus 0.2 s, so each call cleans up its own
                // source.
                UnityEngine.Object.Destroy(go, clip.length + 0.2f);
            }
            catch (Exception e) { DoubleBedsPlugin.Log?.LogDebug("bed sound: " + e.Message); }
        }

        // The game's own SFX mixer group, so the game's effects volume applies.
        static AudioMixerGroup Group
        {
            get
            {
                // Once found, the group is returned straight away. Until then the search runs at
                // most every 2 s, and null is returned in between, so the source plays with no
                // mixer group.
                if (_group != null || Time.realtimeSinceStartup < _nextGroupSearch) return _group;
                _nextGroupSearch = Time.realtimeSinceStartup + 2f;
                AudioMan am = AudioMan.instance;
                if (am != null && am.m_masterMixer != null)
                    foreach (AudioMixerGroup g in am.m_masterMixer.FindMatchingGroups("Master"))
                        if (g != null && g.name == "SFX") { _group = g; break; }
                return _group;
            }
        }

        /// <summary>
        /// Each clip is built on its first request only.
        /// </summary>
        static AudioClip SlideShut { get { return _slideShut != null ? _slideShut : (_slideShut = Make("DoubleBeds_SlideShut", Slide(true))); } }
        static AudioClip SlideOpen { get { return _slideOpen != null ? _slideOpen : (_slideOpen = Make("DoubleBeds_SlideOpen", Slide(false))); } }
        static AudioClip Swish { get { return _swish != null ? _swish : (_swish = Make("DoubleBeds_Swish", Curtain())); } }

        static AudioClip Make(string name, float[] data)
        {
            // Remove DC offset and fade the ends to avoid clicks.
            Dsp.DcBlock(data, Rate);
            // A 2 ms fade-in and a 40 ms fade-out, which at 44100 Hz are 88 and 1764 samples.
            Dsp.Fades(data, Rate, 2f, 40f);
            // Non-finite samples are zeroed, then the peak is scaled to 0.75.
            data = Dsp.Normalize(data, 0.75f);
            // Mono and not streamed, with one sample per array entry.
            var clip = AudioClip.Create(name, data.Length, 1, Rate, false);
            SetData(clip, data);
            return clip;
        }

        // Bound by reflection to the float[], int overload.
        static void SetData(AudioClip clip, float[] data)
        {
            // Looked up once and cached; the explicit parameter types pick the (float[], int)
            // overload.
            if (_setData == null) _setData = typeof(AudioClip).GetMethod("SetData", BindingFlags.Public | BindingFlags.Instance,
                null, new[] { typeof(float[]), typeof(int) }, null);
            if (_setData == null) throw new MissingMethodException("AudioClip.SetData(float[], int)");
            // An offset of 0 writes from the start of the clip.
            _setData.Invoke(clip, new object[] { data, 0 });
        }

        /// <summary>
        /// Always at least one sample; for example, 1.75 s gives 77175 samples.
        /// </summary>
        static int N(float seconds) { return Math.Max(1, (int)(seconds * Rate)); }

        // ---- box bed: wooden doors sliding in their runners ----
        static float[] Slide(bool shut)
        {
            // Different fixed seeds for shut and open, so the two clips differ but stay the same
            // on every build.
            var rng = new Rng(shut ? 9311 : 9312);
            // The buffer is 1.75 s while the rub fills only 1.25 s; the tail holds the closing
            // knocks, the last of which ends near 1.57 s.
            float[] o = new float[N(1.75f)];
            // The slide is a filtered rub whose drag is modulated by slow noise, giving it grit.
            var low = default(Biquad);  low.Lowpass(700f, 0.8f, Rate);
            var mid = default(Biquad);  mid.Bandpass(1600f, 1.2f, Rate);
            var grit = new OnePole(25f, Rate);
            for (int i = 0; i < N(1.25f); i++)
            {
                float t = i / (float)Rate;
                // Rises over the first 0.12 s and falls over the last 0.25 s; at t = 1.125 s the
                // fall factor is Smooth(0.5) = 0.5.
                float env = Dsp.Smooth(t / 0.12f) * Dsp.Smooth((1.25f - t) / 0.25f);
                // Noise low-passed at 25 Hz gives drag = 0.6 + 6.4·|lp|; for example, lp = 0.1
                // gives 1.24.
                float drag = 0.6f + 0.8f * Math.Abs(grit.LP(rng.Signed())) * 8f;   // grit -> drag = granularity
                o[i] += env * drag * (0.7f * low.Process(rng.Signed()) + 0.25f * mid.Process(rng.Signed()));
            }
            // ---- small wooden knocks scattered along the slide.
            var wood = new Mode[] { new Mode(180, 40, 1f), new Mode(420, 22, 0.7f), new Mode(760, 13, 0.45f), new Mode(1300, 8, 0.3f) };
            // Fourteen 60 ms knocks, pitched 1.6 times higher with ±8% detune, each start placed
            // between 0.1 and 1.15 s, at a gain of 0.08 to 0.14.
            for (int k = 0; k < 14; k++)
                Dsp.Mix(o, Dsp.Knock(Rate, 0.06f, 0.4f, Dsp.Detune(wood, 1.6f, 0.08f, ref rng), 0.5f, ref rng),
                    N(0.1f + rng.Value() * 1.05f), 0.08f + 0.06f * rng.Value());
            if (shut)
            {
                // Closing: the final, heavier impact, and a lighter click right after it.
                Dsp.Mix(o, Dsp.Knock(Rate, 0.35f, 0.9f, Dsp.Detune(wood, 1f, 0.03f, ref rng), 0.35f, ref rng), N(1.22f), 1.1f);
                Dsp.Mix(o, Dsp.Knock(Rate, 0.20f, 0.7f, Dsp.Detune(wood, 1.08f, 0.03f, ref rng), 0.3f, ref rng), N(1.262f), 0.45f);
            }
            return o;
        }

        // ---- 4-poster: curtains and their rings along the rail ----
        static float[] Curtain()
        {
            var rng = new Rng(5521);
            float[] o = new float[N(1.5999999f)];
            var air  = default(Biquad);  air.Bandpass(2400f, 0.6f, Rate);
            var body = default(Biquad);  body.Lowpass(900f, 0.7f, Rate);
            for (int i = 0; i < N(1.30f); i++)
            {
                float t = i / (float)Rate;
                // The level wobbles between 0.8 and 1.0 with sin(9t), about 1.4 cycles a second.
                float env = Dsp.Smooth(t / 0.25f) * Dsp.Smooth((1.3f - t) / 0.45f) * (0.8f + 0.2f * Dsp.Sin(t * 9f));
                o[i] += env * (0.55f * air.Process(rng.Signed()) + 0.35f * body.Process(rng.Signed()));
            }
            // the rings of a curtain rail: light, high, nine of them over the run.
            var ring = new Mode[] { new Mode(1900, 9, 1f), new Mode(3300, 6, 0.5f), new Mode(5100, 4, 0.25f) };
            // Ring k starts at 0.08 + 0.12k s plus up to 0.05 s of jitter, so the ninth lands
            // between 1.04 and 1.09 s.
            for (int k = 0; k < 9; k++)
                Dsp.Mix(o, Dsp.Knock(Rate, 0.05f, 0.25f, Dsp.Detune(ring, 1f, 0.1f, ref rng), 0.2f, ref rng, 6000f),
                    N(0.08f + k * 0.12f + rng.Value() * 0.05f), 0.12f);
            return o;
        }
    }

    /// <summary>
    /// A 32-bit xorshift generator; its state must never be zero, or it would stay zero.
    /// </summary>
    internal struct Rng
    {
        uint _s;
        public Rng(int seed)
        {
            _s = (uint)seed * 0x9E3779B1u ^ 0x9E3779B9u;   // decorrelates nearby seeds
            if (_s == 0) _s = 1;
            // The first four outputs are discarded so that small seeds are spread out.
            for (int i = 0; i < 4; i++) NextU();
        }
        public uint NextU() { _s ^= _s << 13; _s ^= _s >> 17; _s ^= _s << 5; return _s; }
        /// <summary>
        /// The top 24 bits are scaled into [0, 1).
        /// </summary>
        public float Value() { return (NextU() >> 8) * (1f / 16777216f); }
        public float Signed() { return Value() * 2f - 1f; }
        public float Range(float a, float b) { return a + (b - a) * Value(); }
        /// <summary>
        /// Returns a factor in 1 ± amount.
        /// </summary>
        public float Vary(float amount) { return 1f + amount * Signed(); }
    }

    /// <summary>
    /// A second-order filter in transposed direct form II. Type 0 is lowpass, 1 is highpass, and
    /// any other value is bandpass.
    /// </summary>
    internal struct Biquad
    {
        float _b0, _b1, _b2, _a1, _a2, _z1, _z2;
        public void Lowpass(float f, float q, int sr) { Calc(0, f, q, sr); }
        public void Highpass(float f, float q, int sr) { Calc(1, f, q, sr); }
        public void Bandpass(float f, float q, int sr) { Calc(2, f, q, sr); }
        void Calc(int type, float f, float q, int sr)
        {
            // Frequency is clamped to between 10 Hz and 0.45·sr (19845 Hz at 44100); q is held at
            // 0.1 or above.
            f = Math.Max(10f, Math.Min(f, sr * 0.45f));
            q = Math.Max(0.1f, q);
            double w = 2.0 * Math.PI * f / sr, cs = Math.Cos(w), sn = Math.Sin(w), al = sn / (2.0 * q);
            double a0 = 1 + al, b0, b1, b2;
            if (type == 0) { b0 = (1 - cs) / 2; b1 = 1 - cs; b2 = b0; }
            else if (type == 1) { b0 = (1 + cs) / 2; b1 = -(1 + cs); b2 = b0; }
            else { b0 = al; b1 = 0; b2 = -al; }
            // All coefficients are divided by a0, so Process needs no division.
            _b0 = (float)(b0 / a0); _b1 = (float)(b1 / a0); _b2 = (float)(b2 / a0);
            _a1 = (float)(-2 * cs / a0); _a2 = (float)((1 - al) / a0);
        }
        /// <summary>
        /// _z1 and _z2 carry state between calls, so each signal needs its own instance.
        /// </summary>
        public float Process(float x)
        {
            float y = _b0 * x + _z1; _z1 = _b1 * x - _a1 * y + _z2; _z2 = _b2 * x - _a2 * y;
            return y;
        }
    }

    internal struct OnePole
    {
        float _a, _y;
        /// <summary>
        /// Smoothing coefficient; 25 Hz at 44100 gives about 0.00356.
        /// </summary>
        public OnePole(float f, int sr) { _a = (float)(1 - Math.Exp(-2 * Math.PI * f / sr)); _y = 0f; }
        public float LP(float x) { _y += _a * (x - _y); return _y; }
        /// <summary>
        /// LP and HP update the same _y state.
        /// </summary>
        public float HP(float x) { _y += _a * (x - _y); return x - _y; }
    }

    internal struct Resonator
    {
        float _c1, _c2, _g, _y1, _y2;
        public void Set(float f, float tauSeconds, float amp, int sr)
        {
            f = Math.Max(20f, Math.Min(f, sr * 0.45f));
            // Per-sample pole radius from the decay time; a 40 ms decay gives r ≈ 0.99943.
            double r = Math.Exp(-1.0 / (Math.Max(0.0001f, tauSeconds) * sr));
            double w = 2.0 * Math.PI * f / sr;
            _c1 = (float)(2.0 * r * Math.Cos(w)); _c2 = (float)(-r * r);
            // Gain is scaled by sin(w), which evens out the response across frequency.
            _g = (float)(amp * Math.Sin(w));
        }
        public float Process(float x) { float y = _c1 * _y1 + _c2 * _y2 + _g * x; _y2 = _y1; _y1 = y; return y; }
    }

    /// <summary>
    /// The decay time is given in milliseconds and stored in seconds.
    /// </summary>
    internal struct Mode { public float F, Tau, Amp; public Mode(float f, float tauMs, float amp) { F = f; Tau = tauMs * 0.001f; Amp = amp; } }

    internal static class Dsp
    {
        public const float TwoPi = (float)(Math.PI * 2.0);
        public static float Exp(float x) { return (float)Math.Exp(x); }
        public static float Sin(float x) { return (float)Math.Sin(x); }
        /// <summary>
        /// Smoothstep: input is clamped to [0, 1], then eased, with 0.5 giving 0.5.
        /// </summary>
        public static float Smooth(float x) { x = x < 0 ? 0 : (x > 1 ? 1 : x); return x * x * (3 - 2 * x); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        public static float AD(float t, float attack, float tau) { return t < 0 ? 0 : (t < attack ? t / attack : Exp(-(t - attack) / tau)); }
        public static float Swell(float x, float peak, float shape)
        {
            if (x <= 0) return 0;
            float a = x / peak; return (float)(Math.Pow(a, shape) * Math.Exp(shape * (1 - a)));
        }
        public static float Peak(float[] b) { float p = 0; for (int i = 0; i < b.Length; i++) { float a = Math.Abs(b[i]); if (a > p) p = a; } return p; }
        public static float[] Normalize(float[] b, float target)
        {
            for (int i = 0; i < b.Length; i++) if (float.IsNaN(b[i]) || float.IsInfinity(b[i])) b[i] = 0;
            // An all-silent buffer is returned unscaled; the scaling works in place on the same
            // array.
            float p = Peak(b); if (p < 1e-9f) return b;
            float k = target / p; for (int i = 0; i < b.Length; i++) b[i] *= k; return b;
        }
        public static void Mix(float[] dst, float[] src, int offset, float gain)
        {
            // Samples that would land before index 0 are skipped, and those past the end are
            // dropped.
            for (int i = 0; i < src.Length; i++) { int j = offset + i; if (j < 0) continue; if (j >= dst.Length) break; dst[j] += src[i] * gain; }
        }
        public static void MixWrapped(float[] dst, float[] src, int offset, float gain)
        {
            int n = dst.Length; int off = ((offset % n) + n) % n;
            for (int i = 0; i < src.Length; i++) dst[(off + i) % n] += src[i] * gain;
        }
        public static void Fades(float[] b, int sr, float inMs, float outMs)
        {
            // The fade-in is capped at a quarter of the length and the fade-out at half.
            int n = b.Length, fi = Math.Min(n / 4, (int)(inMs * 0.001f * sr)), fo = Math.Min(n / 2, (int)(outMs * 0.001f * sr));
            for (int i = 0; i < fi; i++) b[i] *= 0.5f - 0.5f * (float)Math.Cos(Math.PI * i / fi);
            for (int i = 0; i < fo; i++) b[n - 1 - i] *= 0.5f - 0.5f * (float)Math.Cos(Math.PI * i / fo);
        }
        public static void DcBlock(float[] b, int sr, float f = 30f)
        {
            var hp = new OnePole(f, sr);
            for (int i = 0; i < b.Length; i++) b[i] = hp.HP(b[i]);
        }
        public static void DcBlockLoop(float[] b, int sr, float f = 30f)
        {
            var hp = new OnePole(f, sr);
            for (int i = 0; i < b.Length; i++) hp.HP(b[i]);
            // The first pass only warms the filter state, so the output starts from the state at
            // the buffer's end.
            for (int i = 0; i < b.Length; i++) b[i] = hp.HP(b[i]);
        }
        public static float[] FoldLoop(float[] longBuf, int loopLen)
        {
            // The last splice samples are crossfaded into the start with equal-power sine and
            // cosine gains.
            int n = longBuf.Length, splice = n - loopLen;
            float[] o = new float[loopLen];
            for (int i = 0; i < loopLen; i++)
            {
                if (i < splice)
                {
                    float x = (i + 0.5f) / splice;
                    o[i] = longBuf[i] * (float)Math.Sin(x * Math.PI * 0.5) + longBuf[loopLen + i] * (float)Math.Cos(x * Math.PI * 0.5);
                }
                else o[i] = longBuf[i];
            }
            return o;
        }
        // an impact decaying on a set of resonant modes, excited for contactMs by a raised-sine half-wave
        public static float[] Knock(int sr, float seconds, float contactMs, Mode[] modes, float noise, ref Rng rng, float noiseLp = 6000f)
        {
            // At least 8 samples long.
            int n = Math.Max(8, (int)(seconds * sr));
            float[] o = new float[n];
            var res = new Resonator[modes.Length];
            for (int m = 0; m < modes.Length; m++) res[m].Set(modes[m].F, modes[m].Tau, modes[m].Amp, sr);
            int contactN = Math.Max(1, (int)(contactMs * 0.001f * sr));
            float omega = (float)Math.PI / (2f * contactN);
            var shaper = default(Biquad); shaper.Lowpass(noiseLp, 0.7f, sr);
            for (int i = 0; i < n; i++)
            {
                float half = 0f, burst = 0f;
                // A half-sine contact pulse, with a noise burst shaped by it, only during the
                // contact samples.
                if (i < contactN) { half = Sin((i + 0.5f) * (float)Math.PI / contactN); burst = rng.Signed() * half; }
                float excite = (half + noise * 2f * burst) * omega;
                float y = 0;
                for (int m = 0; m < res.Length; m++) y += res[m].Process(excite);
                o[i] = y + noise * 0.3f * shaper.Process(burst);
            }
            // Peak is set to 1, so the gain passed to Mix sets the level.
            return Normalize(o, 1f);
        }
        public static Mode[] Detune(Mode[] modes, float scale, float spread, ref Rng rng)
        {
            var o = new Mode[modes.Length];
            // Frequency is scaled by scale·(1 ± spread), and amplitude varies by ±15%.
            for (int i = 0; i < modes.Length; i++) { o[i] = modes[i]; o[i].F *= scale * rng.Vary(spread); o[i].Amp *= rng.Vary(0.15f); }
            return o;
        }
    }
}
