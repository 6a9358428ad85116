// Stand-in for Unity's audio: it only holds what the game's scripts call. Nothing sounds: a source plays for its
// clip's length in time, and each sound that would be heard is written down in AudioListener.Heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
        /// <summary>The names of the clips played that would be heard, in order (the start reads and clears it).</summary>
        public static readonly List<string> Heard = new List<string>();

        // The sounds started this frame: heard (or not) at its end, as Unity mixes after the scripts have run, so a
        // mute or volume set later in the same frame counts.
        static readonly List<(AudioSource source, AudioClip clip, float scale)> Started = new List<(AudioSource, AudioClip, float)>();

        static AudioListener()
        {
            StandIn.Resetting += () =>
            {
                volume = 1f;
                pause = false;
                Heard.Clear();
                Started.Clear();
            };
            StandIn.FrameEnded += Mix;
        }

        internal static void Hear(AudioSource source, AudioClip clip, float volumeScale) => Started.Add((source, clip, volumeScale));

        static void Mix()
        {
            foreach (var (source, clip, scale) in Started)
                if (source != null && !source.mute && source.volume * scale > 0f && volume > 0f && !pause)
                    Heard.Add(clip.name);
            Started.Clear();
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool loop;

        // Seconds of the clip still to play; run down at each frame's start by the unscaled time, unless the
        // listener is paused.
        float _left;
        static readonly List<AudioSource> Sounding = new List<AudioSource>();

        static AudioSource()
        {
            StandIn.FrameStarting += Run;
            StandIn.Resetting += Sounding.Clear;
        }

        public bool isPlaying => _left > 0f && !AudioListener.pause;

        bool On => enabled && gameObject.activeInHierarchy;

        public void Play()
        {
            Stop();
            if (clip == null || !On) return;
            _left = clip.length;
            if (_left > 0f) Sounding.Add(this);
            AudioListener.Hear(this, clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null && On) AudioListener.Hear(this, clip, volumeScale);
        }

        public void Stop()
        {
            _left = 0f;
            Sounding.Remove(this);
        }

        static void Run()
        {
            if (AudioListener.pause) return;
            for (int i = Sounding.Count - 1; i >= 0; i--)
            {
                var s = Sounding[i];
                // A source destroyed or switched off stops.
                if (s != null && s.On)
                {
                    s._left -= Time.unscaledDeltaTime * Math.Abs(s.pitch);
                    if (s._left > 1e-5f) continue;
                    if (s.loop && s.clip != null && s.clip.length > 0f)
                    {
                        while (s._left <= 1e-5f) s._left += s.clip.length;
                        continue;
                    }
                }
                if (s is not null) s._left = 0f;
                Sounding.RemoveAt(i);
            }
        }
    }
}
