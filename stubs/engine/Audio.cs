// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): AudioClip holds its samples (Create, SetData,
// GetData); AudioSource plays nothing but records every play request in AudioSource.Played (stand-in only);
// AudioMixer / AudioMixerGroup are named objects.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        float[] m_data = Array.Empty<float>();
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public bool loadInBackground => false;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be greater than zero");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };
        }

        internal override void AfterClone() => m_data = (float[])m_data.Clone();

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) { Debug.LogError("AudioClip.SetData failed; invalid data or offset"); return false; }
            int start = offsetSamples * channels, n = Math.Min(data.Length, m_data.Length - start);
            Array.Copy(data, 0, m_data, start, n);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) { Debug.LogError("AudioClip.GetData failed; invalid data or offset"); return false; }
            int start = offsetSamples * channels, n = Math.Min(data.Length, m_data.Length - start);
            Array.Copy(m_data, start, data, 0, n);
            return true;
        }

        public bool LoadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        // Stand-in only: one entry per Play / PlayOneShot / PlayClipAtPoint, for the host to read.
        public struct PlayRecord
        {
            public string Source, Clip, MixerGroup;
            public float Volume, Pitch, Time;
            public Vector3 Position;
            public override string ToString() => $"{Source}: {Clip} vol {Volume:0.###} pitch {Pitch:0.###}" + (MixerGroup != null ? $" ({MixerGroup})" : "");
        }
        public static readonly List<PlayRecord> Played = new List<PlayRecord>();

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop, mute, playOnAwake = true, bypassEffects, ignoreListenerVolume;
        public float spatialBlend, spread, dopplerLevel = 1f, panStereo, reverbZoneMix = 1f;
        public float minDistance = 1f, maxDistance = 500f;
        public int priority = 128;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public AudioMixerGroup outputAudioMixerGroup;
        [NonSerialized] bool m_playing;
        [NonSerialized] double m_playStart;

        public bool isPlaying =>
            m_playing && clip != null && (loop || (Time.s_time - m_playStart) * Math.Abs(pitch == 0f ? 1f : pitch) < clip.length);
        public float time
        {
            get => isPlaying ? (float)((Time.s_time - m_playStart) * pitch % Math.Max(clip.length, 1e-6f)) : 0f;
            set => m_playStart = Time.s_time - value / (pitch == 0f ? 1f : pitch);
        }

        void Record(AudioClip c, float vol) => Played.Add(new PlayRecord
        {
            Source = name, Clip = c != null ? c.name : null, Volume = vol, Pitch = pitch, Time = UnityEngine.Time.time,
            Position = transform != null ? transform.position : Vector3.zero,
            MixerGroup = outputAudioMixerGroup != null ? outputAudioMixerGroup.name : null
        });

        public void Play()
        {
            if (clip == null) return;
            m_playing = true;
            m_playStart = Time.s_time;
            Record(clip, volume);
        }
        /// <summary>
        /// The delay is ignored and playback starts at once, unlike Unity, where Play(ulong) waits
        /// that many samples and PlayDelayed waits that many seconds.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) Record(c, volume * volumeScale); }
        public void Stop() => m_playing = false;
        /// <summary>
        /// Pause keeps no position. After UnPause, time and isPlaying count from the first Play as
        /// if the clip had played on, unlike Unity, which resumes where it paused.
        /// </summary>
        public void Pause() => m_playing = false;
        public void UnPause() => m_playing = clip != null;

        public static void PlayClipAtPoint(AudioClip c, Vector3 position) => PlayClipAtPoint(c, position, 1f);
        /// <summary>
        /// Only a record is added, unlike Unity, which creates a temporary "One shot audio"
        /// GameObject with an AudioSource at the position and destroys it when the clip ends.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume)
        {
            if (c == null) return;
            Played.Add(new PlayRecord { Source = "One shot audio", Clip = c.name, Volume = volume, Pitch = 1f, Time = UnityEngine.Time.time, Position = position });
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : UnityEngine.Object
    {
        public AudioMixer audioMixer { get; internal set; }
        internal string m_path;
        // Stand-in only: Unity's groups are assets; host stand-ins create them by name.
        public AudioMixerGroup(string name) { this.name = name; m_path = name; }
    }

    public class AudioMixer : UnityEngine.Object
    {
        readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Stand-in only: a mixer with a "Master" group and the named groups below it (e.g. "SFX", "Music").
        public AudioMixer(string name, params string[] groups)
        {
            this.name = name;
            m_groups.Add(new AudioMixerGroup("Master") { audioMixer = this });
            foreach (string g in groups)
                m_groups.Add(new AudioMixerGroup(g) { audioMixer = this, m_path = "Master/" + g });
        }

        // The groups whose path ("Master/SFX") contains the sub-path, as Unity matches them.
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            m_groups.FindAll(g => g && (string.IsNullOrEmpty(subPath) || g.m_path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)).ToArray();
        /// <summary>
        /// Any name is stored and true is returned, unlike Unity, where only exposed parameters can
        /// be set and an unknown name gives false.
        /// </summary>
        public bool SetFloat(string n, float value) { m_floats[n] = value; return true; }
        public bool GetFloat(string n, out float value) => m_floats.TryGetValue(n, out value);
        public bool ClearFloat(string n) => m_floats.Remove(n);
    }
}
