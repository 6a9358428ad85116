// Stand-in for Unity's video player: it only holds what the game's scripts call. No picture is decoded; a film
// is prepared on the frame after it is asked for and then runs in unscaled time to its end.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoClip : Object
    {
        public uint width { get; }
        public uint height { get; }
        public double length { get; }

        public VideoClip(string name, int width, int height, double length)
        {
            this.name = name;
            this.width = (uint)width;
            this.height = (uint)height;
            this.length = length;
        }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoClip clip;
        public VideoRenderMode renderMode;
        public RenderTexture targetTexture;
        public bool isLooping;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        bool _preparing;
        double _time;
        // The players preparing or playing, run at each frame's start.
        static readonly List<VideoPlayer> Running = new List<VideoPlayer>();

        static VideoPlayer()
        {
            StandIn.FrameStarting += Run;
            StandIn.Resetting += Running.Clear;
        }

        public double length => clip != null ? clip.length : 0.0;
        public double time { get => _time; set => _time = Math.Clamp(value, 0.0, length); }

        /// <summary>Ready on a following frame (prepareCompleted), or errorReceived then when there is no clip.</summary>
        public void Prepare()
        {
            if (isPrepared) return;
            _preparing = true;
            Watch();
        }

        void Watch()
        {
            if (!Running.Contains(this)) Running.Add(this);
        }

        /// <summary>Plays from the current time; an unprepared player is prepared first.</summary>
        public void Play()
        {
            Prepare();
            Watch();
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = isPaused = isPrepared = _preparing = false;
            _time = 0.0;
        }

        static void Run()
        {
            foreach (var p in Running.ToArray())
            {
                if (p == null || !p.enabled || !p.gameObject.activeInHierarchy)
                {
                    if (p == null) Running.Remove(p);
                    continue;
                }
                if (p._preparing)
                {
                    // Playback starts the frame after the film is ready.
                    p._preparing = false;
                    if (p.clip == null)
                    {
                        p.isPlaying = false;
                        p.errorReceived?.Invoke(p, "VideoPlayer cannot prepare: it has no clip.");
                    }
                    else
                    {
                        p.isPrepared = true;
                        p.prepareCompleted?.Invoke(p);
                    }
                }
                else if (p.isPlaying && p.isPrepared)
                {
                    p._time += Time.unscaledDeltaTime;
                    if (p._time >= p.length)
                    {
                        if (p.isLooping && p.length > 0.0) p._time %= p.length;
                        else
                        {
                            p._time = p.length;
                            p.isPlaying = false;
                        }
                        p.loopPointReached?.Invoke(p);
                    }
                }
                if (!p._preparing && !p.isPlaying) Running.Remove(p);
            }
        }
    }
}
