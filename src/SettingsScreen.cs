using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AntWorld
{
    /// <summary>
    /// The settings, from the main menu: a switch each for the full screen, vertical sync, shadows,
    /// sound and music. A switch that is turned takes effect and is saved at once. The back button
    /// closes it, and so do Esc and B, which GameFlow reads.
    /// </summary>
    public class SettingsScreen : MonoBehaviour
    {
        public CanvasGroup group;

        [Header("The switches")]
        public SwitchRow fullscreen;
        public SwitchRow vsync;
        public SwitchRow shadows;
        public SwitchRow sound;
        public SwitchRow music;

        [Tooltip("Back to the menu.")]
        public Button backButton;

        public event Action Closed;

        public bool IsOpen { get; private set; }

        GameSettings _settings;

        void Awake()
        {
            fullscreen.Changed += on => Change(s => s.fullscreen = on);
            vsync.Changed += on => Change(s => s.vsync = on);
            shadows.Changed += on => Change(s => s.shadows = on);
            sound.Changed += on => Change(s => s.sound = on);
            music.Changed += on => Change(s => s.music = on);
            backButton.onClick.AddListener(Close);
            // Starts hidden whatever state the scene was saved in.
            Show(false);
        }

        public void Open()
        {
            // Read afresh each time, so the switches stand as the settings really are.
            _settings = GameSettings.Load();
            fullscreen.Set(_settings.fullscreen);
            vsync.Set(_settings.vsync);
            shadows.Set(_settings.shadows);
            sound.Set(_settings.sound);
            music.Set(_settings.music);
            Show(true);
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(fullscreen.button.gameObject);
        }

        public void Close()
        {
            if (!IsOpen) return;
            Show(false);
            Closed?.Invoke();
        }

        void Change(Action<GameSettings> turn)
        {
            if (_settings == null) _settings = GameSettings.Load();
            turn(_settings);
            _settings.Apply();
            _settings.Save();
        }

        void Show(bool visible)
        {
            IsOpen = visible;
            group.alpha = visible ? 1f : 0f;
            group.interactable = visible;
            group.blocksRaycasts = visible;
        }
    }
}
