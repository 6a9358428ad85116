using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AntWorld
{
    /// A switch: a knob in a track with its word beside it, turned on and off with a tap.
    public class SwitchRow : MonoBehaviour
    {
        /// Whether this stands on, and `Changed` with the new state whenever it is turned by the player.
        public bool IsOn { get; private set; }

        public event Action<bool> Changed;

        /// The tap itself, spanning the switch.
        public Button button;
        /// The oval the knob slides in, which colours with whether it is on.
        [Tooltip("The oval the knob slides in. It changes colour with the state.")]
        public Image track;
        public RectTransform knob;
        /// What is said of this switch.
        public TMP_Text stateLabel;

        public Color onColor = new Color(0.45f, 0.8f, 0.35f);
        public Color offColor = new Color(0.7f, 0.66f, 0.6f);

        /// How far the knob sits from the middle of the track, to either side.
        [Tooltip("How far the knob sits from the middle of the track, to either side.")]
        public float knobTravel = 26f;

        private void Awake()
        {
            // Only a tap raises Changed; calls to Set from code do not.
            button.onClick.AddListener(() => { Set(!IsOn); Changed?.Invoke(IsOn); });
        }

        /// Put it to that state, in the built form and in what is said of it.
        public void Set(bool on)
        {
            IsOn = on;
            track.color = on ? onColor : offColor;
            // Off sits knobTravel to the left of the middle and on the same to the right.
            knob.anchoredPosition = new Vector2(on ? knobTravel : -knobTravel, 0f);
            stateLabel.text = on ? "On" : "Off";
        }
    }
}
