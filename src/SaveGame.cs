using System;
using System.IO;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// The saved game (save.json, beside settings.json): where the ant stands and how the camera
    /// looks at it, what it carries, how far the story has got and what it has seen of the room.
    /// </summary>
    [Serializable]
    public class SaveGame
    {
        [Tooltip("Which world the save is of. One from another world is not loaded.")]
        public int world;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public float cameraPitch;
        public float cameraZoom;
        public string[] items = new string[0];
        public string equipped = "";
        public string[] story = new string[0];
        public string[] found = new string[0];
        public string walked = "";

        /// <summary>While set, Write writes nothing, so a picture run never overwrites a game.</summary>
        public static bool ReadOnly { get; set; }

        public static string FilePath => Path.Combine(Application.persistentDataPath, "save.json");

        /// <summary>The saved game, or null when there is none or it cannot be read.</summary>
        public static SaveGame Load()
        {
            try
            {
                string text = File.Exists(FilePath) ? File.ReadAllText(FilePath) : "";
                if (text.Trim().Length == 0) return null;
                // Fields missing from the file keep their defaults, as with the settings.
                SaveGame game = new SaveGame();
                JsonUtility.FromJsonOverwrite(text, game);
                return game;
            }
            catch (Exception e)
            {
                Debug.LogWarning("AntWorld: could not read the saved game. " + e.Message);
                return null;
            }
        }

        public void Write()
        {
            if (ReadOnly) return;
            try
            {
                File.WriteAllText(FilePath, JsonUtility.ToJson(this, true));
            }
            catch (Exception e)
            {
                Debug.LogWarning("AntWorld: could not save the game. " + e.Message);
            }
        }
    }
}
