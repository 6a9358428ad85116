/*
 * Holds the player's display and sound choices in a JSON file of their own in the persistent data
 * folder, apart from the save. Load starts from the defaults below, overwrites them with whatever
 * the file holds, then takes fullscreen from the screen as it is. Apply pushes the values to
 * audio, quality, lighting and the screen, and Save writes them back.
 */
using System;
using System.IO;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// Player settings, kept separately from the save (settings.json).
    /// </summary>
    [Serializable]
    public class GameSettings
    {
        public bool fullscreen = true;
        public bool vsync = true;
        public bool shadows = true;
        public bool sound = true;
        public bool music = true;

        public static string FilePath => Path.Combine(Application.persistentDataPath, "settings.json");

        public static GameSettings Load()
        {
            GameSettings settings = new GameSettings();
            try
            {
                // FromJsonOverwrite changes only the fields the file names, so a file without a
                // setting keeps its default. An unreadable file leaves every default and logs a
                // warning.
                if (File.Exists(FilePath)) JsonUtility.FromJsonOverwrite(File.ReadAllText(FilePath), settings);
            }
            catch (Exception e)
            {
                Debug.LogWarning("AntWorld: could not read the settings. " + e.Message);
            }
            // Fullscreen comes from the running screen, not the file, so the toggle starts where
            // the window really is.
            settings.ReadScreen();
            return settings;
        }

        public void Save()
        {
            try
            {
                File.WriteAllText(FilePath, JsonUtility.ToJson(this, true));
            }
            catch (Exception e)
            {
                Debug.LogWarning("AntWorld: could not save the settings. " + e.Message);
            }
        }

        public void ReadScreen()
        {
            fullscreen = Screen.fullScreen;
        }

        public void Apply()
        {
            // Sound off silences the whole listener, music included; music off reaches only the
            // music player.
            AudioListener.volume = sound ? 1f : 0f;
            MusicPlayer.Audible = music;
            QualitySettings.vSyncCount = vsync ? 1 : 0;
            if (RenderSettings.sun != null)
                RenderSettings.sun.shadows = shadows ? LightShadows.Soft : LightShadows.None;

            // The screen is touched only when it differs: fullscreen takes the display's own
            // resolution, and windowed drops to 1280 × 720.
            if (Screen.fullScreen != fullscreen)
            {
                if (fullscreen)
                    Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
                else
                    Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            }
        }
    }
}
