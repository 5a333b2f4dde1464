// Stand-in for the Unity engine: AudioClip, AudioSource and the (otherwise empty) UnityEngine.Audio
// namespace. Nothing is heard; play state follows unscaled time (audio ignores timeScale). Headless; no drawing.
using System;

namespace UnityEngine.Audio
{
    /// <summary>Placeholder so that `using UnityEngine.Audio;` compiles; the game uses no type from it.</summary>
    internal static class AudioNamespace { }
}

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Seconds: samples / frequency.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A clip of lengthSamples samples per channel at frequency Hz (silent until SetData).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create needs positive lengthSamples, channels and frequency");
            return new AudioClip
            {
                name = name ?? "",
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        /// <summary>Writes interleaved samples starting at sample offsetSamples.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, this.data.Length - start);
            if (n > 0) Array.Copy(data, 0, this.data, start, n);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, this.data.Length - start);
            if (n > 0) Array.Copy(this.data, start, data, 0, n);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float startedAt, pausedPosition, oneShotsUntil = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get => vol; set => vol = Math.Clamp(value, 0f, 1f); }
        float vol = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }

        static float Now => Time.unscaledTime;
        float Rate => Math.Max(Math.Abs(pitch), 1e-6f);

        bool ClipPlaying()
        {
            if (!playing || paused) return false;
            if (clip == null) { playing = false; return false; }
            if (!loop && (Now - startedAt) * Rate >= clip.length) playing = false;
            return playing;
        }

        /// <summary>True while the clip plays (for its length, or always when looping) or a one-shot is still sounding.</summary>
        public bool isPlaying => isActiveAndEnabled && (ClipPlaying() || Now < oneShotsUntil);

        /// <summary>Playback position in seconds within the clip.</summary>
        public float time
        {
            get
            {
                if (paused) return pausedPosition;
                if (!ClipPlaying() || clip.length <= 0f) return 0f;
                float t = (Now - startedAt) * Rate;
                return loop ? t % clip.length : Math.Min(t, clip.length);
            }
            set
            {
                if (paused) pausedPosition = value;
                else startedAt = Now - value / Rate;
            }
        }

        /// <summary>Starts the clip on awake when playOnAwake is set and a clip is assigned.</summary>
        internal override void OnEngineAwake()
        {
            if (playOnAwake && clip != null) Play();
        }

        public void Play()
        {
            paused = false;
            if (clip == null) { playing = false; return; }
            playing = true;
            startedAt = Now;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            oneShotsUntil = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!ClipPlaying()) return;
            pausedPosition = time;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt = Now - pausedPosition / Rate;
        }

        /// <summary>Plays clip once over whatever plays, without changing the source's clip.</summary>
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotsUntil = Math.Max(oneShotsUntil, Now + clip.length / Rate);
        }
    }
}
