// The start: does the host's part of Unity's player and no more. It registers the build's two scenes, loads the
// first, and plays what a player does, read line by line from standard input, in frames of 1/60 s.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

namespace AntWorld.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var game = new Game();
            // The arguments reach the scripts by Environment.GetCommandLineArgs.
            game.Start();
            string line;
            while (!game.Over && (line = Console.ReadLine()) != null)
                Console.Write(game.Do(line));
            // The end of the input: the window is closed.
            game.Quit();
            return 0;
        }
    }

    /// <summary>The player's frame loop, driven by commands (a line each); tests drive it the same way.</summary>
    public class Game
    {
        /// <summary>The length of one frame, in seconds.</summary>
        public const float Step = 1f / 60f;

        readonly ScreenPrint _print = new ScreenPrint();
        Gamepad _pad;

        /// <summary>True once Application.Quit has been called.</summary>
        public bool Over => StandIn.Quitting;

        /// <summary>Starts afresh: the scenes of the build registered, the first loaded. The arguments the scripts read
        /// (-batchmode, -snapshot PATH, ...) are the process's own, through Environment.GetCommandLineArgs, as in Unity's
        /// player; nothing here can change them.</summary>
        public void Start()
        {
            StandIn.Reset();
            _pad = null;
            StandIn.RegisterScene("LogoFilm", LogoScene.Build);
            StandIn.RegisterScene("AntWorld", AntWorldScene.Build);
            UnityEngine.SceneManagement.SceneManager.LoadScene("LogoFilm");
        }

        /// <summary>Runs frames for that many seconds (at least one), or until the game quits.</summary>
        public void Frames(float seconds)
        {
            int count = Math.Max(1, (int)Math.Round(seconds / Step));
            for (int i = 0; i < count && !Over; i++)
                StandIn.Frame(Step);
        }

        /// <summary>The player closes the window: Application.Quit, which tells every script (OnApplicationQuit).</summary>
        public void Quit()
        {
            if (!Over)
                Application.Quit();
        }

        /// <summary>Does one command; returns what it prints (the screen for "screen", else ""). A command not understood
        /// is told on standard error and skipped.</summary>
        public string Do(string command)
        {
            string[] words = command.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return "";
            string verb = words[0].ToLowerInvariant();
            string what = words.Length > 1 ? words[1] : null;
            float number;
            bool numbered = float.TryParse(what, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            Key key;
            string control;
            switch (verb)
            {
                case "screen":
                    return _print.Print();
                case "wait" when numbered:
                    Frames(number);
                    return "";
                case "press" when KeyNamed(what, out key):
                    Keyboard.current.Set(key, true);
                    Blink(() => Keyboard.current.Set(key, false));
                    return "";
                case "hold" when KeyNamed(what, out key):
                    Keyboard.current.Set(key, true);
                    return "";
                case "release" when KeyNamed(what, out key):
                    Keyboard.current.Set(key, false);
                    return "";
                case "click":
                case "rightclick":
                    int button = verb == "click" ? 0 : 1;
                    Mouse.current.SetButton(button, true);
                    Blink(() => Mouse.current.SetButton(button, false));
                    return "";
                case "turn" when numbered:
                    Mouse.current.Move(new Vector2(number, 0f));
                    Frames(Step);
                    return "";
                case "look" when numbered:
                    Mouse.current.Move(new Vector2(0f, number));
                    Frames(Step);
                    return "";
                case "scroll" when numbered:
                    Mouse.current.Scroll(new Vector2(0f, number));
                    Frames(Step);
                    return "";
                case "pad" when PadNamed(what, out control):
                    if (_pad == null)
                        _pad = Gamepad.Plug();
                    _pad.Set(control, true);
                    Blink(() => _pad.Set(control, false));
                    return "";
            }
            Console.Error.WriteLine("AntWorld.Player: not understood: " + command.Trim());
            return "";
        }

        /// <summary>One frame with the thing down, then one with it up again, so that a second press right after is
        /// a press too.</summary>
        void Blink(Action up)
        {
            Frames(Step);
            up();
            Frames(Step);
        }

        /// <summary>A key by its name in the Input System (any case): "leftCtrl", "enter", "m"; a digit is that digit's key.</summary>
        static bool KeyNamed(string name, out Key key)
        {
            key = Key.None;
            if (string.IsNullOrEmpty(name))
                return false;
            if (name.Length == 1 && char.IsDigit(name[0]))
                name = "Digit" + name;
            return Enum.TryParse(name, true, out key) && key != Key.None && !int.TryParse(name, out _);
        }

        /// <summary>A controller's button by a short name, as its control is named.</summary>
        static bool PadNamed(string name, out string control)
        {
            switch (name?.ToLowerInvariant())
            {
                case "south": case "a": control = "buttonSouth"; return true;
                case "east": case "b": control = "buttonEast"; return true;
                case "west": case "x": control = "buttonWest"; return true;
                case "north": case "y": control = "buttonNorth"; return true;
                case "start": control = "start"; return true;
                case "select": control = "select"; return true;
                case "leftshoulder": control = "leftShoulder"; return true;
                case "rightshoulder": control = "rightShoulder"; return true;
                case "lefttrigger": control = "leftTrigger"; return true;
                case "righttrigger": control = "rightTrigger"; return true;
                case "leftstickbutton": control = "leftStickButton"; return true;
                case "rightstickbutton": control = "rightStickButton"; return true;
                case "up": case "down": case "left": case "right": control = "dpad/" + name.ToLowerInvariant(); return true;
            }
            control = null;
            return false;
        }
    }
}
