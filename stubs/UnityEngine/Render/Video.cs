// Stand-in for the Unity engine: UnityEngine.Video (VideoClip, VideoPlayer and enums). No frame is decoded;
// a clip is its size and length, and playback is a clock on unscaled time. Headless; no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    /// <summary>A film. Clips cannot be loaded from files here: hosts and tests make one with the public
    /// constructor, e.g. <c>new VideoClip("Intro", 1920, 1080, 12.5)</c>.</summary>
    public sealed class VideoClip : Object
    {
        public VideoClip(string name, uint width, uint height, double length)
        {
            this.name = name ?? "";
            this.width = width;
            this.height = height;
            this.length = length;
        }

        public uint width { get; }
        public uint height { get; }
        /// <summary>Seconds.</summary>
        public double length { get; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public RenderTexture targetTexture { get; set; }

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        /// <summary>Seconds into the clip.</summary>
        public double time { get; set; }
        public double length => clip != null ? clip.length : 0.0;

        bool preparing;

        static readonly List<VideoPlayer> live = new List<VideoPlayer>();

        void Track() { if (!live.Contains(this)) live.Add(this); }

        /// <summary>Starts the clip on awake when playOnAwake is set and a clip is assigned.</summary>
        internal override void OnEngineAwake()
        {
            if (playOnAwake && clip != null) Play();
        }

        /// <summary>Readies the clip; prepareCompleted is raised at the start of the next frame.</summary>
        public void Prepare()
        {
            if (clip == null || isPrepared) return;
            preparing = true;
            Track();
        }

        /// <summary>Plays from the current time; loopPointReached is raised when the clip's length has run
        /// (time advances by unscaled frame time × playbackSpeed). Without looping, playback then stops.</summary>
        public void Play()
        {
            if (clip == null) return;
            isPrepared = true;
            preparing = false;
            isPlaying = true;
            isPaused = false;
            Track();
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            isPrepared = false;
            preparing = false;
            time = 0.0;
        }

        void Tick()
        {
            if (isPlaying && isActiveAndEnabled)
            {
                time += Time.unscaledDeltaTime * playbackSpeed;
                double len = length;
                if (time >= len)
                {
                    if (isLooping && len > 0.0) time %= len;
                    else { time = len; isPlaying = false; }
                    loopPointReached?.Invoke(this);
                }
            }
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
        }

        internal static void TickAll()
        {
            foreach (var p in live.ToArray())
            {
                if (p == null) { live.Remove(p); continue; }
                p.Tick();
            }
        }

        internal static void ResetAll() => live.Clear();
    }
}
