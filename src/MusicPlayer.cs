/*
 * Plays every AudioClip in the Resources folder "Music" in name order, ignoring case, with gap
 * seconds of real-time silence between pieces, and wraps back to the first after the last. Update
 * applies the volume and the static Audible switch every frame.
 */
using System;
using System.Collections;
using UnityEngine;

namespace AntWorld
{
    public class MusicPlayer : MonoBehaviour
    {
        [Range(0f, 1f)]
        public float volume = 0.4f;
        public const string Folder = "Music";
        public AudioSource source;
        [Tooltip("Seconds of silence between two pieces.")]
        public float gap = 1.5f;
        public AudioClip[] Pieces { get; private set; } = new AudioClip[0];

        private IEnumerator Start()
        {
            this.Pieces = Resources.LoadAll<AudioClip>(Folder);
            Array.Sort(this.Pieces, (a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
            if (this.Pieces.Length == 0 || this.source == null)
            {
                // With no pieces or no source, the coroutine ends and nothing plays.
                yield break;
            }
            this.source.loop = false;
            int i = 0;
            while (true)
            {
                this.source.clip = this.Pieces[i];
                this.source.Play();
                // Waits one frame after Play before checking whether the piece has ended.
                yield return null;
                // Also waits while the listener is paused, so a pause is not taken for the end of
                // a piece.
                while (this.source.isPlaying || AudioListener.pause)
                {
                    yield return null;
                }
                // Real time, so a time scale of 0 does not hold up the next piece.
                yield return new WaitForSecondsRealtime(this.gap);
                i = (i + 1) % this.Pieces.Length;
            }
        }

        private void Update()
        {
            if (this.source != null)
            {
                this.source.volume = this.volume;
                this.source.mute = !MusicPlayer.Audible;
            }
        }

        /// <summary>
        /// Shared by every player. Turning it off mutes the source without stopping it, so the
        /// piece keeps running silently.
        /// </summary>
        public static bool Audible = true;
    }
}
