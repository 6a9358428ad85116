using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace AntWorld
{
    public class Controls : MonoBehaviour
    {
        // what the last input anyone made means. false is keyboard and mouse, and false
        // is what it is when nothing has been pressed at all
        public static bool Pad { get; private set; }

        // only on a change, so a screen can listen instead of asking every frame
        public static event Action Changed;

        // the same button, whatever it is pressed with, at the spot the player already
        // has their thumb
        public static string Choose => Name("A", "Cross", "B");
        public static string Back => Name("B", "Circle", "A");
        public static string UseButton => Name("X", "Square", "Y");
        public static string InventoryButton => Name("Y", "Triangle", "X");

        // named for what they are, not what they are printed as
        public static string UseTrigger => Name("RT", "R2", "ZR");
        public static string RunTrigger => Name("LT", "L2", "ZL");
        public static string StickPress => Name("LS", "L3", "L3");
        public static string MapButton => Name("View", "Share", "Minus");
        public static string MenuButton => Name("Menu", "Options", "Plus");

        public static bool AnyButtonDown
        {
            get
            {
                Gamepad pad = Gamepad.current;
                // pad only, and false with no pad.
                return pad != null && (pad.buttonSouth.wasPressedThisFrame || pad.buttonEast.wasPressedThisFrame || pad.buttonWest.wasPressedThisFrame || pad.buttonNorth.wasPressedThisFrame || pad.startButton.wasPressedThisFrame || pad.selectButton.wasPressedThisFrame);
            }
        }

        void Update()
        {
            // a pad that moved counts as in use, but only when a stick, button or trigger is really held
            Gamepad pad = Gamepad.current;
            // the pad is only checked in a frame it reported in.
            if (pad != null && pad.wasUpdatedThisFrame && InUse(pad))
            {
                Use(true);
            }
            // a key, or the mouse clicked, moved more than a little, or scrolled
            Keyboard keyboard = Keyboard.current;
            Mouse mouse = Mouse.current;
            bool typed = keyboard != null && keyboard.anyKey.wasPressedThisFrame;
            // delta is squared too, so this means a move of more than 4 units in a frame: (3,3)
            // gives 18 and counts, (2,3) gives 13 and doesn't.
            bool mouseUsed = mouse != null && (mouse.leftButton.wasPressedThisFrame || mouse.rightButton.wasPressedThisFrame || mouse.delta.ReadValue().sqrMagnitude > 16f || mouse.scroll.ReadValue().sqrMagnitude > 0f);
            if (typed || mouseUsed)
            {
                Use(false);
            }
        }

        static void Use(bool pad)
        {
            if (Pad == pad)
            {
                return;
            }
            Pad = pad;
            // Pad is already set here, so listeners read the new value.
            Changed?.Invoke();
        }

        // a stick counts once it is pushed past 0.4 of its throw, a trigger past 0.3
        static bool InUse(Gamepad pad)
        {
            // sqrMagnitude is the squared length, so 0.16 is 0.4 squared and no square root is
            // taken. A d-pad direction reads 1 and always counts.
            if (pad.leftStick.ReadValue().sqrMagnitude > 0.16f || pad.rightStick.ReadValue().sqrMagnitude > 0.16f || pad.dpad.ReadValue().sqrMagnitude > 0.16f)
            {
                return true;
            }
            if (pad.buttonSouth.isPressed || pad.buttonEast.isPressed || pad.buttonWest.isPressed || pad.buttonNorth.isPressed || pad.startButton.isPressed || pad.selectButton.isPressed || pad.leftShoulder.isPressed || pad.rightShoulder.isPressed || pad.leftStickButton.isPressed || pad.rightStickButton.isPressed)
            {
                return true;
            }
            return pad.leftTrigger.ReadValue() > 0.3f || pad.rightTrigger.ReadValue() > 0.3f;
        }

        // the current pad says which family it is through its layout and description;
        // with no pad at all the xbox name is used
        static string Name(string xbox, string playStation, string nintendo)
        {
            Gamepad pad = Gamepad.current;
            if (pad == null)
            {
                return xbox;
            }

            // lowercased so matching ignores case. A null field just adds nothing.
            string identity = (pad.layout + " " + pad.description.product + " " + pad.description.manufacturer).ToLowerInvariant();
            // PlayStation is tested first, so a name matching both families gets PlayStation
            // labels.
            if (identity.Contains("dualshock") || identity.Contains("dualsense") || identity.Contains("playstation") || identity.Contains("sony"))
            {
                return playStation;
            }
            if (identity.Contains("switch") || identity.Contains("nintendo"))
            {
                return nintendo;
            }
            return xbox;
        }
    }
}
