using System;
using System.IO;
using AntWorld.Player;
using UnityEngine;

namespace AntWorld.Tests
{
    /// <summary>The game as the start runs it, each test with a save folder of its own.</summary>
    public static class Play
    {
        /// <summary>A fresh game at the logo film, saving into a new folder (or into <paramref name="data"/>).</summary>
        public static Game Start(string data = null)
        {
            Environment.SetEnvironmentVariable("ANTWORLD_DATA", data ?? Folder());
            var game = new Game();
            game.Start();
            return game;
        }

        /// <summary>The menu, the film and the title card cut short.</summary>
        public static Game Menu(string data = null)
        {
            var game = Start(data);
            // The film reads its keys from its second frame on.
            game.Frames(0.2f);
            game.Do("press escape");
            game.Frames(1.5f);
            game.Do("press enter");
            game.Frames(1f);
            return game;
        }

        /// <summary>A new game, its opening skipped and the controls guide closed: the ant in play.</summary>
        public static Game NewGame(string data = null)
        {
            return Begin(Menu(data));
        }

        /// <summary>From the menu, New Game selected: the new game begun, its opening skipped and the guide closed.</summary>
        public static Game Begin(Game game)
        {
            game.Do("press enter");
            game.Frames(0.5f);
            game.Do("press escape");
            game.Frames(1f);
            game.Do("press enter");
            game.Frames(0.5f);
            return game;
        }

        /// <summary>The game saved in that folder, continued from the menu.</summary>
        public static Game Continue(string data)
        {
            var game = Menu(data);
            game.Do("press enter");
            game.Frames(0.5f);
            return game;
        }

        /// <summary>A new, empty save folder.</summary>
        public static string Folder()
        {
            string data = Path.Combine(Path.GetTempPath(), "antworld-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            return data;
        }

        /// <summary>A new save folder holding that game.</summary>
        public static string Saved(SaveGame save)
        {
            string data = Folder();
            File.WriteAllText(Path.Combine(data, "save.json"), JsonUtility.ToJson(save));
            return data;
        }

        /// <summary>The one live object of that kind, found as the scripts find it.</summary>
        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);
        }

        /// <summary>The save folder the game writes to.</summary>
        public static string Data => Environment.GetEnvironmentVariable("ANTWORLD_DATA");
    }
}
