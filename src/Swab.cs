using UnityEngine;

namespace AntWorld
{
    /// The cotton-tip swab. Its state - dry, wet or dirty - is kept in the story under "swab", and shows both as
    /// its picture on the inventory screen and as which tip is on the swab.
    public class Swab : Item
    {
        public const int Dry = 0, Wet = 1, Dirty = 2;

        public static int State
        {
            // With no story the swab reads as dry, and setting it does nothing.
            get => Story.Now != null ? Story.Now["swab"] : Dry;
            set { if (Story.Now != null) Story.Now["swab"] = value; }
        }

        /// Nothing: the swab is not used on its own.
        public override void Use() { }

        /// The inventory screen's picture of it now.
        public override Sprite Picture => State < pictures.Length && pictures[State] != null ? pictures[State] : icon;

        /// Follows the story, so the tip always matches the state.
        private void OnEnable()
        {
            // Listening to every story change keeps the tip matching the state, including after a
            // restore.
            if (Story.Now != null) Story.Now.Changed += Show;
            Show();
        }

        private void OnDisable()
        {
            if (Story.Now != null) Story.Now.Changed -= Show;
        }

        /// Show the tip of this state and hide the rest.
        public void Show() => Show(State);

        /// Show the tip of that state and hide the rest.
        public void Show(int state)
        {
            // A state outside the tips hides them all.
            for (int i = 0; i < tips.Length; i++)
                if (tips[i] != null) tips[i].SetActive(i == state);
        }

        /// The cotton tip of the swab, three ways - dry, wet, dirty - in that order, and which one shows is this
        /// object's state (`Swab.State`).
        [Tooltip("The cotton tip as it looks dry, wet and dirty, in that order. Only one shows.")]
        public GameObject[] tips = new GameObject[0];

        /// The inventory screen's pictures of it dry, wet and dirty.
        [Tooltip("Its picture on the inventory screen dry, wet and dirty.")]
        public Sprite[] pictures = new Sprite[0];
    }
}
