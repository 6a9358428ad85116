using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace AntWorld
{
    /// <summary>The first scene of the build: plays the logo film while the scene of the game itself (<see cref="game"/>) loads behind it, then fades over to the game.
    /// Esc, Start or B on a controller end the film early.</summary>
    public class LogoFilm : MonoBehaviour
    {
        public VideoPlayer player;
        [Tooltip("The film, and behind it the film's own ground for a screen that is not 16 by 9.")]
        public RawImage picture, ground;
        [Tooltip("Black over the film: what a film that is ended early gives way to.")]
        public CanvasGroup dark;
        [Tooltip("The film's whole screen. Once the game is there it fades away over the title card.")]
        public CanvasGroup screen;
        [Tooltip("The scene of the game itself. It is loaded behind the film.")]
        public string game = "AntWorld";
        [Tooltip("Esc, or Start on a controller: ends the film early.")]
        public InputActionReference menuAction;
        [Tooltip("B on a controller: ends the film early too.")]
        public InputActionReference backAction;
        [Tooltip("Seconds: how fast a film that is ended early goes dark, and how fast its screen leaves once the game is there.")]
        public float skipFade = 0.25f, leave = 0.4f;
        [Tooltip("A film that has not begun after this many seconds is done without.")]
        public float patience = 4f;

        RenderTexture _frame;
        bool _skip, _over, _failed;
        /// <summary>
        /// These start as pressed, so a button already held when the film begins is not taken as a
        /// press until it is let go and pressed again.
        /// </summary>
        bool _menuDown = true, _backDown = true, _escapeDown = true;
        // For the log: the frames shown, the slow ones, the longest and when it came, and when the game had loaded.
        int _frames, _slow;
        /// <summary>
        /// Below 0: the game had not loaded while the film played.
        /// </summary>
        float _longest, _longestAt, _loadedAfter = -1f;

        public bool Playing { get; private set; }

        /// <summary>True once the film is held still on the frame asked for by <see cref="Snapshot.FilmAt"/>.</summary>
        public bool Held { get; private set; }

        void OnEnable()
        {
            if (menuAction != null)
                menuAction.action.Enable();
            if (backAction != null)
                backAction.action.Enable();
        }

        IEnumerator Start()
        {
            // For a snapshot, the film is held at the moment asked for.
            if (Snapshot.FilmAt >= 0f)
            {
                // A held film does not load the game and is not destroyed, so the frame stays for
                // the snapshot.
                yield return Hold(Snapshot.FilmAt);
                yield break;
            }

            // Without a screen, or while snapshots are taken, the game is loaded at once unless the film is asked for.
            if (Application.isBatchMode || Snapshot.Running)
            {
                if (!Snapshot.FilmPlays)
                {
                    SceneManager.LoadScene(game);
                    yield break;
                }
            }

            // Kept across the scene change so the film's screen can fade out over the game once it
            // is there.
            DontDestroyOnLoad(gameObject);
            // The pointer is locked and hidden from the first frame on, as in the game.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // The player's settings apply from the film on.
            GameSettings.Load().Apply();

            Playing = true;
            float began = Time.realtimeSinceStartup;

            // The clip is prepared here, so that the first frame is a picture and not black.
            yield return Ready();

            // The scene of the game is loaded in the background at low priority while the film is shown, and held back until the film is over.
            var usual = Application.backgroundLoadingPriority;
            Application.backgroundLoadingPriority = ThreadPriority.Low;
            // Null when the scene is not in the build; the film then stays on its last frame.
            AsyncOperation loading = SceneManager.LoadSceneAsync(game);
            if (loading == null)
            {
                Debug.LogError($"AntWorld: the scene \"{game}\" is not among the scenes of the build.");
                yield break;
            }
            // Held back so the game does not appear over the film before it is over; progress
            // stops at 0.9 until this is set.
            loading.allowSceneActivation = false;

            yield return Show(loading);

            float watched = Time.realtimeSinceStartup - began;
            bool early = _skip;
            Playing = false;
            float t;
            // Only an early end fades to black; a film played through ends on its own last frame.
            if (early)
                for (t = 0f; t < 1f; t += Step(skipFade))
                {
                    dark.alpha = t;
                    yield return null;
                }
            dark.alpha = 1f;
            if (player != null)
                player.Stop();
            // The game is then activated at high priority, so that it is there sooner.
            Application.backgroundLoadingPriority = ThreadPriority.High;

            loading.allowSceneActivation = true;
            while (!loading.isDone)
                yield return null;
            // The priority the game had before the film is given back.
            Application.backgroundLoadingPriority = usual;
            float there = Time.realtimeSinceStartup - began;
            // Two more frames, so that the game has drawn itself before the film's screen leaves.
            yield return null;
            yield return null;

            for (t = 0f; t < 1f; t += Step(leave))
            {
                screen.alpha = 1f - t;
                yield return null;
            }
            Debug.Log(string.Format(CultureInfo.InvariantCulture,
                "AntWorld: logo film {0} after {1:0.0} s ({2} frames, the longest {3:0} ms at {7:0.0} s, {4} over 33 ms); the game was loaded after {5} and there after {6:0.0} s",
                _failed ? "could not be shown, given up" : early ? "ended early" : "played to its end",
                watched, _frames, _longest * 1000f, _slow,
                _loadedAfter < 0f ? "the film" : _loadedAfter.ToString("0.0", CultureInfo.InvariantCulture) + " s",
                there, _longestAt));
            // Also releases the render texture through OnDestroy.
            Destroy(gameObject);
        }

        /// <summary>Ends the film early, while it plays.</summary>
        public void Skip()
        {
            if (Playing)
                _skip = true;
        }

        /// <summary>Prepares the clip, waiting at most <see cref="patience"/> seconds; a clip that is not ready by then is done without.</summary>
        IEnumerator Ready()
        {
            if (!Open())
            {
                _failed = true;
                yield break;
            }
            player.Prepare();
            // Each frame counts at most 0.1 s, so a long hitch does not use up the patience at
            // once.
            for (float waited = 0f; !player.isPrepared && !_failed && !_skip && waited < patience; waited += Mathf.Min(Time.unscaledDeltaTime, 0.1f))
            {
                yield return null;
                if (SkipPressed())
                    _skip = true;
            }
            // A skip during preparing is not a failure, so no warning is logged for it.
            if (_skip || (player.isPrepared && !_failed))
                yield break;
            _failed = true;
            Debug.LogWarning("AntWorld: the logo film could not be shown. The game starts without it.");
        }

        /// <summary>Plays the film until it ends, fails or is skipped, or until two seconds past its length, and keeps the numbers for the log.</summary>
        IEnumerator Show(AsyncOperation loading)
        {
            if (_failed || _skip)
                yield break;
            player.Play();
            float length = (float)player.length;
            float shown = 0f;
            // Two seconds past the length end a film whose end is never reported.
            while (!_over && !_failed && !_skip && shown < length + 2f)
            {
                yield return null;
                float delta = Time.unscaledDeltaTime;
                shown += delta;
                _frames++;
                if (delta > _longest)
                {
                    _longest = delta;
                    _longestAt = shown;
                }
                if (delta > 1f / 30f)
                    _slow++;
                // An async load reports 0.9 once it is done and waits only for activation.
                if (_loadedAfter < 0f && loading != null && loading.progress >= 0.9f)
                    _loadedAfter = shown;
                if (SkipPressed())
                    _skip = true;
            }
        }

        /// <summary>Shows the film at the given moment and holds it still there.</summary>
        IEnumerator Hold(float seconds)
        {
            yield return Ready();
            if (_failed)
                yield break;
            // Kept 0.2 s before the end, so the held moment is a frame the film still shows.
            player.time = Mathf.Clamp(seconds, 0f, (float)player.length - 0.2f);
            player.Play();
            // The film plays 0.4 s so that a frame from the new time is decoded before pausing.
            for (float waited = 0f; waited < 0.4f; waited += Mathf.Min(Time.unscaledDeltaTime, 0.1f))
                yield return null;
            player.Pause();
            // Two frames, so that the held frame is on the render texture.
            yield return null;
            yield return null;
            Held = true;
        }

        bool Open()
        {
            if (player == null || player.clip == null)
                return false;
            _frame = new RenderTexture((int)player.clip.width, (int)player.clip.height, 0, RenderTextureFormat.ARGB32) { name = "Logo film" };
            // Black until the first frame is there.
            var active = RenderTexture.active;
            // The active render texture is swapped only to clear this one and is put back at once.
            RenderTexture.active = _frame;
            GL.Clear(false, true, Color.black);
            RenderTexture.active = active;
            player.targetTexture = _frame;
            picture.texture = ground.texture = _frame;
            picture.color = ground.color = Color.white;
            player.loopPointReached += OnOver;
            player.errorReceived += OnError;
            return true;
        }

        void OnOver(VideoPlayer source)
        {
            _over = true;
        }

        void OnError(VideoPlayer source, string message)
        {
            _failed = true;
            Debug.LogWarning("AntWorld: logo film: " + message);
        }

        /// <summary>True on the frame the menu action (Esc when there is none) or the back action is pressed.</summary>
        bool SkipPressed()
        {
            bool menu = menuAction != null ? WentDown(menuAction.action, ref _menuDown) :
                Keyboard.current != null && WentDown(Keyboard.current.escapeKey.isPressed, Keyboard.current.escapeKey.wasPressedThisFrame, ref _escapeDown);
            bool back = backAction != null && WentDown(backAction.action, ref _backDown);
            return menu || back;
        }

        /// <summary>True once, at the press. Records the state either way, so that a button already held at the start is not read as pressed.</summary>
        static bool WentDown(InputAction action, ref bool wasDown) =>
            action != null && WentDown(action.IsPressed(), action.WasPressedThisFrame(), ref wasDown);

        static bool WentDown(bool down, bool pressedThisFrame, ref bool wasDown)
        {
            // The press this frame, or a down not seen before, counts; the second catches a press
            // made during a frame that was not read.
            bool pressed = pressedThisFrame || (down && !wasDown);
            wasDown = down;
            return pressed;
        }

        /// <summary>The share of a fade that passes in one frame of the given length.</summary>
        static float Step(float duration) => Mathf.Min(Time.unscaledDeltaTime, 0.1f) / Mathf.Max(duration, 0.01f);

        void OnDestroy()
        {
            if (player != null)
            {
                player.loopPointReached -= OnOver;
                player.errorReceived -= OnError;
                player.targetTexture = null;
            }
            if (_frame == null)
                return;
            _frame.Release();
            Destroy(_frame);
        }
    }
}
