using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AntWorld
{
    /// <summary>The ant can use what it is near. This picks the best of it, shows the sign over it, and acts on it.</summary>
    public class Interactor : MonoBehaviour
    {
        public AntController controller;
        public AntSecondaryMotion motion;
        public Inventory inventory;
        public Story story;
        public Hud hud;
        public BubbleScreen bubbles;

        [Tooltip("Where the ant's own thought bubbles hang: its head.")]
        public Transform head;

        public Interactable Target { get; private set; }
        public bool Busy => _acts > 0;

        /// <summary>The item it would gladly offer, to whatever it means to.</summary>
        public string Offered => inventory != null ? inventory.OfferedId : "";

        int _acts; // things it is in the middle of doing

        public Vector3 Centre => controller.Centre;

        void Update()
        {
            // While busy or without input there is no target, so Use cannot start a second act
            // over the first.
            Target = Busy || !controller.inputEnabled ? null : Nearest();

            // A thing that is speaking, or whose sign a bubble would cover, gets no sign.
            bool speaking = Target != null && bubbles != null && bubbles.Showing != null && bubbles.Speaker != null && bubbles.Speaker.IsChildOf(Target.transform);
            // A sign the bubble would cover within 60 units is dropped; a speaking target is not
            // checked again.
            bool covered = Target != null && !speaking && bubbles != null
                && bubbles.Covers(Target.PointNear(controller.Centre) + Vector3.up * Target.signHeight, 60f);
            if (hud != null) hud.PointAt(speaking || covered ? null : Target, this);
        }

        /// <summary>The best of what is near: close, and roughly where it is facing.</summary>
        Interactable Nearest()
        {
            Vector3 at = controller.Centre;
            Vector3 facing = transform.forward;
            Interactable best = null;
            float bestScore = float.MaxValue;

            foreach (Interactable item in Interactable.All)
            {
                if (!item.Open) continue;

                Vector3 to = item.PointNear(at) - at;
                float distance = to.magnitude;
                if (distance > item.reach) continue;

                // At almost no distance the direction is undefined, so it counts as dead ahead.
                float facingness = distance > 0.01f ? Vector3.Dot(facing, to / distance) : 1f;
                // Distance counts from 0 to 1 of reach and facing takes off up to 0.35, so an item
                // at half reach straight ahead (0.15) beats one at a quarter reach straight behind
                // (0.6).
                float score = distance / item.reach - 0.35f * facingness;
                if (score < bestScore) { bestScore = score; best = item; }
            }
            return best;
        }

        /// <summary>Tried: use the thing pointed at. True if there was something to use.</summary>
        public bool Use()
        {
            // Returning true claims the press, so it is not passed on to anything else during an
            // act.
            if (Busy) return true; // mid-act: the press is not the ant's to have
            if (Target == null) return false;
            Target.Use(this);
            return true;
        }

        public void Do(IEnumerator act) { StartCoroutine(Run(act)); }

        IEnumerator Run(IEnumerator act)
        {
            _acts++;
            // Unity runs no finally when a coroutine throws or is stopped, so the act, and each
            // scene it waits on, is stepped here: one that throws ends the act, and Busy cannot
            // stick on. OnDisable clears the count when the coroutines stop.
            var steps = new Stack<IEnumerator>();
            steps.Push(act);
            while (steps.Count > 0)
            {
                IEnumerator step = steps.Peek();
                bool more;
                try { more = step.MoveNext(); }
                catch (System.Exception e) { Debug.LogException(e); break; }
                if (!more) steps.Pop();
                else if (step.Current is IEnumerator inner) steps.Push(inner);
                else yield return step.Current;
            }
            _acts--;
        }

        void OnDisable()
        {
            // Deactivated, the object's coroutines stop, and its acts with them.
            if (!gameObject.activeInHierarchy) _acts = 0;
        }

        // ---- what to do when one of these has just happened -----------------------------------------

        /// <summary>The ant is given the item, and looks at what it has got.</summary>
        public void Get(string id)
        {
            if (inventory == null) return;
            inventory.Give(id);
            // Shown by id after giving, so an id the inventory has no kind for shows nothing.
            Show(id);
        }

        /// <summary>Show the item above the ant's head: the picture says what it is.</summary>
        public void Show(string id)
        {
            Item it = inventory != null ? inventory.Kind(id) : null;
            if (hud != null && it != null) hud.Got(it.Picture, head != null ? head : transform);
        }

        /// <summary>Something of its own it has to say or have in mind, in a cloud above its head.</summary>
        public void Think(Bubble thought)
        {
            if (bubbles != null && thought != null)
                bubbles.Say(head != null ? head : transform, thought, 0.9f);
        }
    }
}
