// The build's first scene, built in code: the logo film on a screen-wide canvas (LogoFilm), which loads the scene of
// the game behind it. The film is a blank placeholder clip.
using AntWorld;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;

namespace AntWorld.Player
{
    public static class LogoScene
    {
        /// <summary>The film's clip: a blank picture of the screen's size and a few seconds long.</summary>
        public const float FilmLength = 4f;

        public static void Build()
        {
            // What draws until the game's own camera is there.
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            // The film's whole screen: a root of its own, as LogoFilm keeps it across the scene change.
            var root = new GameObject("Logo film", typeof(RectTransform));
            // Over the game's canvas, so that its screen fades away over the title card.
            root.AddComponent<Canvas>().sortingOrder = 10;
            var screen = root.AddComponent<CanvasGroup>();
            var player = root.AddComponent<VideoPlayer>();
            player.renderMode = VideoRenderMode.RenderTexture;
            player.clip = new VideoClip("Logo film", 1920, 1080, FilmLength);

            // The film's own ground behind the picture, then the picture, then the dark over both.
            var ground = Layer<RawImage>(root, "Ground");
            ground.color = Color.black;
            var picture = Layer<RawImage>(root, "Picture");
            picture.color = Color.black;
            var darkImage = Layer<Image>(root, "Dark");
            darkImage.color = Color.black;
            var dark = darkImage.gameObject.AddComponent<CanvasGroup>();
            dark.alpha = 0f;
            dark.blocksRaycasts = false;

            var film = root.AddComponent<LogoFilm>();
            film.player = player;
            film.picture = picture;
            film.ground = ground;
            film.dark = dark;
            film.screen = screen;
            film.game = "AntWorld";
            film.menuAction = InputActionReference.Create(new InputAction("Menu", "<Keyboard>/escape", "<Gamepad>/start"));
            film.backAction = InputActionReference.Create(new InputAction("Back", "<Gamepad>/buttonEast"));
        }

        /// <summary>A graphic that covers its parent.</summary>
        static T Layer<T>(GameObject parent, string name) where T : Graphic
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            var graphic = go.AddComponent<T>();
            graphic.raycastTarget = false;
            return graphic;
        }
    }
}
