using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;


namespace AntWorld
{
    /// <summary>
    /// Takes a picture of the game and then quits, when the game was launched for that. Saved games are
    /// left alone while it runs.
    ///
    ///     -snapshot PATH                  a 1920x1080 picture, saved as PNG
    ///     (the rest go with that one)
    ///     -view cx,cy,cz,tx,ty,tz,fov     the camera placed in the bathroom's space
    ///     -inventory / -map               that screen shown open first
    ///     -mapall                         the map, with all of it seen
    ///     -newgame                        a new game asked for (its confirm up)
    ///     -controls                       the same, confirmed, with the controls guide after the opening
    ///     -opening SECONDS                the opening held at that time
    ///     -logofilm SECONDS               the logo film held at that time ("play": played through)
    ///     -frames PATH                    the opening's frame times written there instead of a picture
    /// </summary>
    public class Snapshot : MonoBehaviour
    {
        private const string SnapshotOption = "-snapshot";
        private const string ViewOption = "-view";
        private const string InventoryOption = "-inventory";
        private const string MapOption = "-map";
        private const string WholeMapOption = "-mapall";
        private const string NewGameOption = "-newgame";

        private const string ControlsOption = "-controls";
        private const string OpeningOption = "-opening";
        private const string FramesOption = "-frames";

        // The time into the logo film at which it is to be held. Read by GameFlow and LogoFilm, and only
        // when the game was started for a picture.
        private const string LogoFilmOption = "-logofilm";
        private string _path;
        private string _frames;

        // Camera placement, for building a verification image from a specific vantage point. Optional: omit
        // -view and the snapshot comes from behind the ant, as always.
        //
        //   ... -snapshot out.png -view cx,cy,cz,tx,ty,tz,fov
        //
        private float[] _view;
        private bool _inventory;
        private bool _map;
        private bool _wholeMap;
        private bool _newGame;
        private bool _controls;

        /// <summary>Whether the game was launched for a picture of itself.</summary>
        public static bool Running { get { return After(SnapshotOption) != null; } }

        /// <summary>
        /// When the logo film was asked to be held at, in seconds, or a negative number when it was given no time it could read.
        /// </summary>
        public static float FilmAt
        {
            get
            {
                float t;
                // TryParse fails on a missing value, so an absent or unreadable time gives -1, and
                // so does "play"; a negative time read is raised to 0 rather than treated as
                // absent.
                return Running && float.TryParse(After(LogoFilmOption),
                           NumberStyles.Float, CultureInfo.InvariantCulture, out t)
                    ? Mathf.Max(0f, t) : -1f;
            }
        }

        /// <summary>Whether the film was asked to be played through rather than held at a place.</summary>
        public static bool FilmPlays { get { return Running && After(LogoFilmOption) == "play"; } }

        /// <summary>
        /// The value just after the first appearance of the option, or null when the option is
        /// absent or is the last argument. Only the first appearance counts; a later repeat of the
        /// same option is ignored.
        /// </summary>
        private static string After(string option)
        {
            var argv = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(argv, option);
            return i >= 0 && i + 1 < argv.Length ? argv[i + 1] : null;
        }

        /// <summary>
        /// Runs once, after the first scene has loaded, whether or not a picture was asked for;
        /// without "-snapshot PATH" nothing is made and the game runs as usual.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Check()
        {
            var argv = Environment.GetCommandLineArgs();
            int at = Array.IndexOf(argv, SnapshotOption);
            if (at < 0 || at + 1 >= argv.Length)
            {
                return;
            }

            var path = argv[at + 1];
            var host = new GameObject("Snapshot");
            var snap = host.AddComponent<Snapshot>();
            // The host has to outlive scene loads, since Start waits for GameFlow and may wait
            // several seconds across them.
            DontDestroyOnLoad(host);
            snap._path = path;
            snap._inventory = Array.IndexOf(argv, InventoryOption) >= 0;
            snap._wholeMap = Array.IndexOf(argv, WholeMapOption) >= 0;
            // "-mapall" implies "-map", so the whole map is opened even when "-map" is not given
            // too.
            snap._map = snap._wholeMap || Array.IndexOf(argv, MapOption) >= 0;
            snap._newGame = Array.IndexOf(argv, NewGameOption) >= 0;
            snap._controls = Array.IndexOf(argv, ControlsOption) >= 0;
            // Set before anything else can save, so a picture run never overwrites a saved game.
            SaveGame.ReadOnly = true;
            int framesAt = Array.IndexOf(argv, FramesOption);
            if (framesAt >= 0 && framesAt + 1 < argv.Length)
                snap._frames = argv[framesAt + 1];
            int openingAt = Array.IndexOf(argv, OpeningOption);
            float t;
            // The invariant culture makes "2.5" read the same on any system locale; an unreadable
            // time leaves _opening at -1, which means no opening is held.
            if (openingAt >= 0 && openingAt + 1 < argv.Length && float.TryParse(argv[openingAt + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                snap._opening = Mathf.Max(0f, t);
            int viewAt = Array.IndexOf(argv, ViewOption);
            if (viewAt >= 0 && viewAt + 1 < argv.Length)
            {
                var parts = argv[viewAt + 1].Split(',');
                // Exactly seven numbers or the option is dropped without a warning; only a wrong
                // number among seven is reported.
                if (parts.Length == 7)
                {
                    try
                    {
                        // A bad entry throws FormatException and leaves _view null, so the picture
                        // falls back to behind the ant; an overflowing value throws
                        // OverflowException, which this catch does not take.
                        snap._view = Array.ConvertAll(parts, n => float.Parse(n.Trim(), CultureInfo.InvariantCulture));
                    }
                    catch (FormatException)
                    {
                        Debug.LogWarning("AntWorld: could not read the numbers after -view; taking the picture from behind the ant.");
                    }
                }
            }
        }

        /// <summary>Plays the opening and writes down, second by second, how many frames it drew and how long they took.</summary>
        private IEnumerator TimeOpening(RenderTexture target)
        {
            var flow = FindAnyObjectByType<GameFlow>();
            var lines = new StringBuilder();
            if (flow == null || flow.opening == null)
            {
                lines.AppendLine("no opening film");
            }
            else
            {
                flow.WatchOpening();
                yield return null;
                // One pixel read back each frame, so the time is what the drawing really took.
                var one = new Texture2D(1, 1, TextureFormat.RGB24, false);
                int second = 0;
                int frames = 0;
                float sum = 0f;
                float worst = 0f;
                // Stops half a second before the end, so the closing frames, where the film may
                // already be handing over, are not timed.
                while (flow.opening.Playing && flow.opening.Elapsed < flow.opening.duration - 0.5f)
                {
                    var cam = Camera.main;
                    cam.targetTexture = target;
                    // Rendering into the texture by hand and reading a pixel back forces the GPU
                    // to finish the frame, so unscaledDeltaTime covers real drawing work rather
                    // than queued commands.
                    cam.Render();
                    RenderTexture.active = target;
                    one.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
                    RenderTexture.active = null;
                    cam.targetTexture = null;
                    yield return null;
                    frames += 1;
                    sum += Time.unscaledDeltaTime;
                    worst = Mathf.Max(worst, Time.unscaledDeltaTime);
                    // A line is written each time the whole second changes. The second still
                    // running when the loop ends is never written, and a jump over several seconds
                    // in one frame is logged under the second it started in.
                    if ((int)flow.opening.Elapsed != second)
                    {
                        lines.AppendLine(string.Format(CultureInfo.InvariantCulture,
                            "second {0:00}: {1} frames, {2:0.0} ms each, the longest {3:0.0} ms",
                            second, frames, sum / frames * 1000f, worst * 1000f));
                        second = (int)flow.opening.Elapsed;
                        frames = 0;
                        sum = worst = 0f;
                    }
                }
            }

            try
            {
                // GetFullPath is needed because GetDirectoryName of a bare file name is empty,
                // which CreateDirectory would refuse.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_frames)));
                File.WriteAllText(_frames, lines.ToString());
                Debug.Log("AntWorld: frame times written to " + _frames);
            }
            catch (Exception error)
            {
                Debug.LogError("AntWorld: could not write the frame times. " + error);
            }
        }


        private IEnumerator Start()
        {
            // With the logo film asked to be held, the picture is of the film, once it is held there.
            var film = FilmAt >= 0f ? FindAnyObjectByType<LogoFilm>() : null;
            if (film != null)
            {
                float waited = 0f;
                // Gives up after 15 real seconds, so a film that never holds still yields a
                // picture, logged as "did not come", instead of hanging the run.
                while (!film.Held && waited < 15f)
                {
                    yield return null;
                    waited += Time.unscaledDeltaTime;
                }
            }
            else
            {
                while (FindAnyObjectByType<GameFlow>() == null)
                {
                    yield return null;
                }
                // Let the screen settle before anything is drawn into it.
                yield return new WaitForSecondsRealtime(5f);
            }

            var target = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);

            // Timing the opening replaces the picture; the texture is only drawn into and the run
            // quits without writing a PNG.
            if (_frames != null)
            {
                yield return TimeOpening(target);
                Application.Quit();
                yield break;
            }

            // The canvas of whatever is shown is drawn by the game's camera into the texture, for as long
            // as the picture is being taken.
            Canvas snapCanvas = null;
            // Whether the menu is left as it is (the film and the opening are drawn on its canvas).
            bool keepMenu = false;

            if (film != null)
            {
                snapCanvas = film.GetComponentInParent<Canvas>();
                keepMenu = true;
                Debug.Log("AntWorld: logo film " + (film.Held
                    ? "held at " + film.player.time.ToString("0.00", CultureInfo.InvariantCulture)
                    : "did not come"));
            }
            else if (_opening >= 0f)
            {
                var watched = FindAnyObjectByType<GameFlow>();
                if (watched != null && watched.opening != null)
                {
                    watched.WatchOpening();
                    // WatchOpening starts the film before HoldAt, so the hold lands on a film that
                    // is already playing.
                    watched.opening.HoldAt(_opening);
                    snapCanvas = watched.menu.GetComponentInParent<Canvas>();
                    keepMenu = true;
                    Debug.Log("AntWorld: opening held at " + watched.opening.Elapsed.ToString());
                }
            }
            else if (_newGame || _controls)
            {
                var flow = FindAnyObjectByType<GameFlow>();
                if (flow != null)
                {
                    flow.StartNewGame();
                    if (_controls && flow.confirmNewGame != null && flow.confirmNewGame.IsOpen)
                    {
                        // With only "-newgame" the confirm stays open and is what gets pictured;
                        // "-controls" goes on past it.
                        flow.confirmNewGame.Confirm();
                    }
                    // A confirmed new game plays its opening first; it is skipped, with a little time
                    // for the game under it to take up.
                    if (_controls && flow.opening != null && flow.opening.Playing)
                    {
                        flow.opening.Skip();
                        yield return new WaitForSecondsRealtime(0.8f);
                    }
                    if (_controls)
                    {
                        Debug.Log("AntWorld: controls guide open = " + (flow.controlsGuide != null && flow.controlsGuide.IsOpen));
                    }
                    snapCanvas = flow.menu.GetComponentInParent<Canvas>();
                    keepMenu = true;
                }
            }
            else if (_inventory)
            {
                var inventory = FindAnyObjectByType<Inventory>();
                var shown = FindAnyObjectByType<InventoryScreen>(FindObjectsInactive.Include);
                if (inventory != null && shown != null)
                {
                    // The first item equipped and used, so the screen opens with something in hand.
                    if (inventory.Items.Count > 0)
                    {
                        // Only when there is an item, so an empty inventory opens without anything
                        // in hand.
                        inventory.Equip(inventory.Items[0]);
                        inventory.Use();
                    }
                    shown.Open();
                    snapCanvas = shown.GetComponentInParent<Canvas>();
                }
            }
            else if (_map)
            {
                var shown = FindAnyObjectByType<MapScreen>(FindObjectsInactive.Include);
                if (shown != null)
                {
                    if (_wholeMap && shown.memory != null)
                    {
                        // Marks everything seen before the screen opens, so it is drawn fully on
                        // its first layout.
                        shown.memory.SeeAll();
                    }
                    shown.Open();
                    snapCanvas = shown.GetComponentInParent<Canvas>();
                }
            }

            if (snapCanvas != null)
            {
                var snapFlow = FindAnyObjectByType<GameFlow>();
                if (snapFlow != null && !keepMenu)
                {
                    // With a screen of the game pictured, the menu is made invisible so it is not
                    // drawn over it.
                    snapFlow.menu.alpha = 0f;
                }
                // The game's camera has to be rendering the game at the texture.
                Camera.main.targetTexture = target;
                // A screen-space overlay canvas is not drawn by a camera, so it would be missing
                // from the texture; switching to camera space puts it into the render at half a
                // unit in front.
                snapCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                snapCanvas.worldCamera = Camera.main;
                snapCanvas.planeDistance = 0.5f;
                // Waits for the canvas to settle: 0.5 s for a held film, 0.75 s for a held
                // opening, 4.5 s for screens that animate open.
                yield return new WaitForSecondsRealtime(film != null ? 0.5f : _opening >= 0f ? 0.75f : 4.5f);
            }

            try
            {
                var cam = Camera.main;

                if (_view != null)
                {
                    // Find throws here when there is no "Bathroom" object; that is reported
                    // through the catch below and no picture is written.
                    var bath = GameObject.Find("Bathroom").transform;
                    cam.transform.position = bath.TransformPoint(new Vector3(_view[0], _view[1], _view[2]));
                    cam.transform.LookAt(bath.TransformPoint(new Vector3(_view[3], _view[4], _view[5])));
                    cam.fieldOfView = _view[6];

                    var sun = RenderSettings.sun;
                    if (sun != null)
                    {
                        // Set only for a placed view, so the default picture keeps the game's own
                        // shadow setting.
                        sun.shadows = LightShadows.Soft;
                    }
                }

                cam.targetTexture = target;
                cam.Render();

                RenderTexture.active = target;
                var image = new Texture2D(target.width, target.height, TextureFormat.RGB24, false);
                image.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0);
                image.Apply();
                RenderTexture.active = null;
                cam.targetTexture = null;

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                File.WriteAllBytes(_path, image.EncodeToPNG());
                Debug.Log("AntWorld: snapshot saved to " + _path);
            }
            catch (Exception error)
            {
                Debug.LogError("AntWorld: snapshot failed. " + error);
            }

            // Reached whether the picture was saved or failed, so the run always ends.
            Application.Quit();
        }

        private float _opening = -1f;
    }
}
