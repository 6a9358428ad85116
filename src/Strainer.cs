using System.Collections;
using UnityEngine;

namespace AntWorld
{
    /// The badge on the ledge under the bars, which the ant fishes out with the hook-line. Without the
    /// hook-line in hand the ant only looks down and thinks `sight`. While the badge lies there, a star
    /// twinkles over it now and then.
    public class Strainer : Interactable
    {
        /// What the ant thinks when it looks down through the bars with nothing to reach the badge.
        [Tooltip("What the ant thinks when it looks down through the bars with nothing to reach the badge.")]
        public Bubble sight = new Bubble();
        public Story story;
        /// The badge on the ledge.
        [Tooltip("The badge on the ledge.")] public Transform sequin;

        /// How far above the badge the bars are, in world units: there the hook pauses on its way down and up.
        [Tooltip("How far above the badge the bars are, in world units: there the hook pauses on its way down and up.")]
        public float barsAbove = 1.2f;
        /// The star that twinkles over the badge while it lies down there. It is built upright, to be looked at
        /// along its own z.
        [Tooltip("The star that twinkles over the badge while it lies down there. It is built upright, to be looked at along its own z.")]
        public Transform glint;
        /// Seconds from one twinkle to the next, and how long one lasts.
        [Tooltip("Seconds from one twinkle to the next, and how long one lasts.")]
        public float glintEvery = 3.4f, glintFor = 0.6f;

        /// <summary>
        /// Open only while the story marks the badge as still on the ledge; with no story it is
        /// never open.
        /// </summary>
        public override bool Open => story != null && story["badge"] == 0;
        public override int Spots => 1;
        public override bool SpotOpen(int index) => Open;

        private Transform home;
        private Vector3 restPlace;
        private Quaternion restTurn;
        private float glintClock;
        /// The hook is down here, so the star does not show.
        private bool fishing;

        private void Awake()
        {
            home = sequin.parent;
            restPlace = sequin.localPosition;
            restTurn = sequin.localRotation;
        }

        private void Start()
        {
            // Restoring the story puts the badge back where it lay and hides or shows it as the
            // story says.
            if (story != null) story.Restored += Settle;
            Settle();
        }

        private void OnDestroy()
        {
            if (story != null) story.Restored -= Settle;
        }

        private void Settle()
        {
            // Parented back with local values kept, so it returns to where it was learned even
            // after riding the hook.
            sequin.SetParent(home, false);
            sequin.localPosition = restPlace;
            sequin.localRotation = restTurn;
            sequin.gameObject.SetActive(Open);
            fishing = false;
            glintClock = 0f;
            if (glint != null) glint.gameObject.SetActive(false);
        }

        /// The badge twinkles while it is down there and the hook is not.
        private void LateUpdate()
        {
            if (glint == null) return;
            bool on = Open && !fishing;
            glintClock = on ? glintClock + Time.deltaTime : 0f;
            // The period is at least 0.1 seconds longer than a twinkle, so twinkles never run
            // together.
            float period = Mathf.Max(glintEvery, glintFor + 0.1f);
            // Pulse runs 0 to 1 over the last glintFor seconds of each period: with 3.4 and 0.6,
            // from 2.8 to 3.4 seconds.
            float pulse = on ? (glintClock % period - (period - glintFor)) / glintFor : -1f;
            bool shown = pulse > 0f && pulse < 1f;
            if (glint.gameObject.activeSelf != shown)
                glint.gameObject.SetActive(shown);
            if (!shown) return;
            // The star faces the camera and twists as it grows and fades.
            Camera front = Camera.main;
            if (front != null)
                glint.rotation = front.transform.rotation * Quaternion.Euler(0f, 0f, 50f * pulse);
            // The star grows from nothing to full size and back over one twinkle.
            glint.localScale = Vector3.one * Mathf.Sin(pulse * Mathf.PI);
        }

        public override void Use(Interactor ant)
        {
            if (!Open) return;
            HookLine hook = ant.inventory != null ? ant.inventory.Equipped as HookLine : null;
            if (hook != null) { ant.Do(Fish(ant, hook)); return; }
            if (ant.motion != null) ant.motion.Nod(34f, 0.9f);
            ant.Think(sight);
        }

        /// The hook comes down over the badge and up with it.
        private IEnumerator Fish(Interactor ant, HookLine hook)
        {
            fishing = true;
            if (ant.motion != null) ant.motion.Dip(0, 26f);
            Vector3 badgeAt = sequin.position;
            Vector3 bars = badgeAt + Vector3.up * barsAbove;
            Vector3 away = hook.Resting;
            // Down to the bars, down again past them and onto the badge, where it turns this way and that, and
            // up through the bars - holding the badge on its loop, and coming through looking another way.
            yield return Glide(hook, away, bars, 0.55f);
            yield return Glide(hook, bars, badgeAt, 0.8f);
            // For 0.6 seconds the hook wobbles within 0.05 units of the badge before catching it.
            for (float t = 0; t < 1f; t += Time.deltaTime / 0.6f)
            {
                hook.Lower(badgeAt + new Vector3(Mathf.Sin(t * 14f), 0f, Mathf.Cos(t * 11f)) * 0.05f);
                yield return null;
            }
            // It rides on the caught point if the hook has one, otherwise on the hook itself.
            sequin.SetParent(hook.caught != null ? hook.caught : hook.hook, false);
            sequin.localPosition = Vector3.zero;
            sequin.localRotation = Quaternion.Euler(0f, 0f, 90f);
            yield return Glide(hook, badgeAt, bars, 0.8f);
            yield return Glide(hook, bars, hook.Resting, 0.55f);
            hook.Release();
            if (ant.motion != null) ant.motion.Dip(0, 0f);
            yield return new WaitForSeconds(0.25f);
            // The story flag goes after the hook is back, so Open stays true and the badge shows
            // throughout the fishing.
            if (story != null) story["badge"] = 1;
            // Into the ant's hand.
            sequin.SetParent(home, false);
            sequin.gameObject.SetActive(false);
            ant.Get("badge");
            yield return new WaitForSeconds(0.3f);
        }

        /// Along a line, easing a little at either end.
        private static IEnumerator Glide(HookLine hook, Vector3 from, Vector3 to, float seconds)
        {
            for (float t = 0; t < 1f; t += Time.deltaTime / seconds)
            {
                float eased = t * t * (3f - 2f * t);
                hook.Lower(Vector3.Lerp(from, to, eased));
                yield return null;
            }
            // The last frame can stop short of 1, so the hook is put exactly at the end.
            hook.Lower(to);
        }
    }
}
