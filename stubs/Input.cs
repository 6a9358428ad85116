// Stand-in for Unity's Input System (devices, controls, actions); it only holds what the game's scripts call.
// The start drives the devices between frames: Keyboard.current.Set, Mouse.current.SetButton/Move/Scroll,
// Gamepad.Plug() then Set/SetStick. "Previous" states roll at the end of each frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        // How far the control is actuated, now or in the previous frame.
        internal virtual float Amount(bool before) => 0f;
    }

    public class AxisControl : InputControl
    {
        internal float now, before;
        // Set for controls computed from others (anyKey, the d-pad's axes).
        internal Func<bool, float> source;
        internal float Value(bool was) => source != null ? source(was) : was ? before : now;
        public float ReadValue() => Value(false);
        internal override float Amount(bool was) => Math.Abs(Value(was));
    }

    public class ButtonControl : AxisControl
    {
        public bool isPressed => Amount(false) >= 0.5f;
        public bool wasPressedThisFrame => isPressed && Amount(true) < 0.5f;
        public bool wasReleasedThisFrame => !isPressed && Amount(true) >= 0.5f;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl
    {
        public AxisControl x { get; internal set; } = new AxisControl();
        public AxisControl y { get; internal set; } = new AxisControl();
        internal Vector2 Value(bool was) => new Vector2(x.Value(was), y.Value(was));
        public Vector2 ReadValue() => Value(false);
        internal override float Amount(bool was) => Value(was).magnitude;
    }

    public class StickControl : Vector2Control { }

    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; } = new ButtonControl();
        public ButtonControl down { get; } = new ButtonControl();
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();

        public DpadControl()
        {
            x.source = was => right.Value(was) - left.Value(was);
            y.source = was => up.Value(was) - down.Value(was);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete, NumpadEnter,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public struct InputDeviceDescription
    {
        public string product, manufacturer;
    }

    public abstract class InputDevice
    {
        static readonly List<InputDevice> Live = new List<InputDevice>();
        readonly Dictionary<string, InputControl> _controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        readonly List<AxisControl> _stored = new List<AxisControl>();
        bool _updated;

        public string name { get; protected set; }
        public string layout { get; protected set; }
        public InputDeviceDescription description { get; protected set; }
        // True in a frame the device reported in: the start set one of its controls since the last frame.
        public bool wasUpdatedThisFrame => _updated;

        static InputDevice()
        {
            StandIn.FrameEnded += () =>
            {
                foreach (var device in Live) device.Roll();
            };
            StandIn.Resetting += () =>
            {
                Live.Clear();
                Keyboard.Drop();
                Mouse.Drop();
                Gamepad.Unplug();
            };
        }

        protected InputDevice(string name)
        {
            this.name = layout = name;
            Live.Add(this);
        }

        protected virtual void Roll()
        {
            foreach (var c in _stored) c.before = c.now;
            _updated = false;
        }

        // Registers a control under its path (and aliases); a 2D control's axes as "path/x", "path/y".
        protected T Add<T>(T control, params string[] names) where T : InputControl
        {
            control.name = names[0];
            control.device = this;
            foreach (var n in names) _controls[n] = control;
            if (control is AxisControl axis) _stored.Add(axis);
            if (control is Vector2Control v)
            {
                if (control is DpadControl pad)
                {
                    Add(pad.up, names[0] + "/up");
                    Add(pad.down, names[0] + "/down");
                    Add(pad.left, names[0] + "/left");
                    Add(pad.right, names[0] + "/right");
                }
                Add(v.x, names[0] + "/x");
                Add(v.y, names[0] + "/y");
            }
            return control;
        }

        // A control by its path under the device ("escape", "leftStick", "delta/x", "dpad/up"); null if none.
        public InputControl TryGetChildControl(string path) => _controls.TryGetValue(path, out var c) ? c : null;

        protected void Store(AxisControl control, float value)
        {
            control.now = value;
            _updated = true;
        }

        protected void Store(Vector2Control control, Vector2 value)
        {
            if (control is DpadControl pad)
            {
                Store(pad.right, value.x > 0.5f ? 1f : 0f);
                Store(pad.left, value.x < -0.5f ? 1f : 0f);
                Store(pad.up, value.y > 0.5f ? 1f : 0f);
                Store(pad.down, value.y < -0.5f ? 1f : 0f);
                return;
            }
            Store(control.x, value.x);
            Store(control.y, value.y);
        }
    }

    public class Keyboard : InputDevice
    {
        static Keyboard _current;
        readonly KeyControl[] _keys;

        /// <summary>
        /// Reading current builds a keyboard on first use, so Keyboard.current is never null in
        /// this stub, while in Unity it is null when no keyboard is connected. After a reset, the
        /// next read builds a fresh keyboard with every key up.
        /// </summary>
        public static Keyboard current => _current ??= new Keyboard();
        internal static void Drop() => _current = null;

        public ButtonControl anyKey { get; }
        public KeyControl escapeKey => this[Key.Escape];
        /// <summary>
        /// The index is the enum value as it stands, so Key.None gives a control in this stub,
        /// unlike Unity, whose keyboard indexer throws ArgumentOutOfRangeException for Key.None.
        /// </summary>
        public KeyControl this[Key key] => _keys[(int)key];

        Keyboard() : base("Keyboard")
        {
            var keys = (Key[])Enum.GetValues(typeof(Key));
            _keys = new KeyControl[keys.Length];
            foreach (var key in keys)
            {
                // Unity's control names: "escape", "leftShift", "1" for Digit1.
                string n = key.ToString();
                n = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
                _keys[(int)key] = Add(new KeyControl { keyCode = key }, n);
            }
            anyKey = Add(new ButtonControl { source = was => Array.Exists(_keys, k => k.keyCode != Key.None && k.Value(was) >= 0.5f) ? 1f : 0f }, "anyKey");
        }

        /// <summary>Stand-in: holds a key down or lets it go.</summary>
        public void Set(Key key, bool down) => Store(this[key], down ? 1f : 0f);
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }

        protected Pointer(string name) : base(name)
        {
            position = Add(new Vector2Control(), "position");
            delta = Add(new Vector2Control(), "delta");
        }
    }

    public class Mouse : Pointer
    {
        static Mouse _current;

        /// <summary>
        /// As with the keyboard, the first read builds a mouse, so Mouse.current is never null in
        /// this stub, while Unity gives null when no mouse is present.
        /// </summary>
        public static Mouse current => _current ??= new Mouse();
        internal static void Drop() => _current = null;

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }

        Mouse() : base("Mouse")
        {
            leftButton = Add(new ButtonControl(), "leftButton");
            rightButton = Add(new ButtonControl(), "rightButton");
            middleButton = Add(new ButtonControl(), "middleButton");
            scroll = Add(new Vector2Control(), "scroll");
            // The pointer starts at the screen's centre.
            Store(position, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        }

        protected override void Roll()
        {
            base.Roll();
            // Delta and scroll last one frame, then go back to zero.
            delta.x.now = delta.y.now = scroll.x.now = scroll.y.now = 0f;
        }

        /// <summary>Stand-in: presses or lets go a button (0 left, 1 right, 2 middle).</summary>
        public void SetButton(int button, bool down) => Store(button == 0 ? leftButton : button == 1 ? rightButton : middleButton, down ? 1f : 0f);

        /// <summary>Stand-in: moves the pointer by delta (clamped to the screen; a locked one stays at the centre); delta
        /// reads that for the next frame.</summary>
        public void Move(Vector2 by)
        {
            Store(delta, delta.ReadValue() + by);
            Vector2 p = Cursor.lockState == CursorLockMode.Locked
                ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) : position.ReadValue() + by;
            Store(position, new Vector2(Mathf.Clamp(p.x, 0f, Screen.width), Mathf.Clamp(p.y, 0f, Screen.height)));
        }

        /// <summary>Stand-in: scrolls for the next frame (y 1 is one notch up).</summary>
        public void Scroll(Vector2 by) => Store(scroll, scroll.ReadValue() + by);
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public DpadControl dpad { get; }

        Gamepad(string layout, string product, string manufacturer) : base("Gamepad")
        {
            this.layout = layout;
            description = new InputDeviceDescription { product = product, manufacturer = manufacturer };
            buttonSouth = Add(new ButtonControl(), "buttonSouth");
            buttonEast = Add(new ButtonControl(), "buttonEast");
            buttonWest = Add(new ButtonControl(), "buttonWest");
            buttonNorth = Add(new ButtonControl(), "buttonNorth");
            startButton = Add(new ButtonControl(), "start", "startButton");
            selectButton = Add(new ButtonControl(), "select", "selectButton");
            leftShoulder = Add(new ButtonControl(), "leftShoulder");
            rightShoulder = Add(new ButtonControl(), "rightShoulder");
            leftTrigger = Add(new ButtonControl(), "leftTrigger");
            rightTrigger = Add(new ButtonControl(), "rightTrigger");
            leftStickButton = Add(new ButtonControl(), "leftStickPress", "leftStickButton");
            rightStickButton = Add(new ButtonControl(), "rightStickPress", "rightStickButton");
            leftStick = Add(new StickControl(), "leftStick");
            rightStick = Add(new StickControl(), "rightStick");
            dpad = Add(new DpadControl(), "dpad");
        }

        /// <summary>Stand-in: plugs in a pad, which becomes Gamepad.current. The layout and description tell its family
        /// (e.g. "DualSenseGamepadHID", "DualSense Wireless Controller", "Sony Interactive Entertainment").</summary>
        public static Gamepad Plug(string layout = "XInputControllerWindows", string product = "Xbox Controller", string manufacturer = "Microsoft")
            => current = new Gamepad(layout, product, manufacturer);

        /// <summary>Stand-in: takes the pad away (Gamepad.current is null again).</summary>
        public static void Unplug() => current = null;

        /// <summary>Stand-in: holds a button ("buttonSouth", "start", "leftTrigger", "dpad/up", ...) down or lets it go.</summary>
        public void Set(string control, bool down) => Store((AxisControl)Control(control), down ? 1f : 0f);

        InputControl Control(string path) => TryGetChildControl(path) ?? throw new ArgumentException("no gamepad control " + path);
    }

    /// <summary>An action read from bindings. Stand-in ctor: bindings are paths such as "&lt;Keyboard&gt;/escape",
    /// "&lt;Gamepad&gt;/rightStick", "&lt;Mouse&gt;/delta/x", or "2DVector(w,s,a,d)" (up, down, left, right; parts
    /// without a device are keyboard keys).</summary>
    public class InputAction
    {
        readonly string[] _bindings;

        public string name { get; }
        public bool enabled { get; private set; }

        public InputAction(string name, params string[] bindings)
        {
            this.name = name;
            _bindings = bindings;
        }

        public void Enable() => enabled = true;

        // The most actuated control of the bindings; null while nothing is actuated.
        public InputControl activeControl
        {
            get
            {
                Read(false, out var control);
                return control;
            }
        }

        public bool IsPressed() => Read(false, out _).magnitude >= 0.5f;
        public bool WasPressedThisFrame() => IsPressed() && Read(true, out _).magnitude < 0.5f;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = Read(false, out _);
            // A float read of a two-dimensional binding gives its x in this stub, unlike Unity,
            // which throws InvalidOperationException when the requested type does not match the
            // value type of the bound control.
            if (typeof(TValue) == typeof(float)) return (TValue)(object)v.x;
            return (TValue)(object)v;
        }

        // The value of the binding actuated most (a 1D control gives (value, 0)).
        Vector2 Read(bool was, out InputControl control)
        {
            control = null;
            Vector2 best = Vector2.zero;
            if (!enabled) return best;
            foreach (var binding in _bindings)
            {
                InputControl part;
                Vector2 v = binding.StartsWith("2DVector(") ? Composite(binding, was, out part) : Single(Find(binding), was, out part);
                if (part != null && v.magnitude > best.magnitude)
                {
                    best = v;
                    control = part;
                }
            }
            return best;
        }

        static Vector2 Single(InputControl c, bool was, out InputControl part)
        {
            Vector2 v = c is Vector2Control v2 ? v2.Value(was) : c is AxisControl a ? new Vector2(a.Value(was), 0f) : Vector2.zero;
            part = c != null && c.Amount(was) > 0f ? c : null;
            return v;
        }

        static Vector2 Composite(string binding, bool was, out InputControl part)
        {
            string[] parts = binding.Substring(9).TrimEnd(')').Split(',');
            var c = new InputControl[4];
            float[] f = new float[4];
            part = null;
            for (int i = 0; i < 4 && i < parts.Length; i++)
            {
                string p = parts[i].Trim();
                c[i] = Find(p.StartsWith("<") ? p : "<Keyboard>/" + p);
                f[i] = c[i] != null ? c[i].Amount(was) : 0f;
                if (f[i] > 0f && (part == null || f[i] > part.Amount(was))) part = c[i];
            }
            var v = new Vector2(f[3] - f[2], f[0] - f[1]);
            return v.magnitude > 1f ? v.normalized : v;
        }

        static InputControl Find(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            string device = path.Substring(0, slash).Trim('<', '>');
            InputDevice d = device == "Keyboard" ? Keyboard.current : device == "Mouse" || device == "Pointer" ? Mouse.current
                : device == "Gamepad" ? Gamepad.current : null;
            return d?.TryGetChildControl(path.Substring(slash + 1));
        }
    }

    public class InputActionReference
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }
}
