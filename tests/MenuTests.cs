/*
 * Drives the menu flow end to end: title card, New Game with its confirmation, the opening film,
 * the controls guide, Continue, settings, Exit and every path that writes `save.json`. `Title`
 * starts a run and plays out the logo film. `Press` repeats a command with a settle time after
 * each one, and `Screen` returns the text dump that most assertions search. `Elsewhere` builds a
 * save that differs from the starting state in every field, so a Continue can be checked field by
 * field. Static settings the tests change, `SaveGame.ReadOnly` and `MusicPlayer.Audible`, are put
 * back before each test ends.
 */
using System.IO;
using AntWorld.Player;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>The menu: the title card, new game, opening, controls guide, continue, settings, exit and saving.</summary>
    public class MenuTests
    {
        /// <summary>
        /// Tracks the current data folder, so each test sees the file of the run it started.
        /// </summary>
        static string SaveFile => Path.Combine(Play.Data, "save.json");

        /// <summary>A fresh game, the logo film played out, at the title card.</summary>
        static Game Title(string data = null)
        {
            var game = Play.Start(data);
            // 4.2 s plays out the logo film and leaves the run at the title card.
            game.Frames(4.2f);
            return game;
        }

        /// <summary>
        /// Each press gets its own wait, so that menu animations finish before the next one. Five
        /// down presses wait one second in all.
        /// </summary>
        static void Press(Game game, string command, int times = 1, float wait = 0.2f)
        {
            for (int i = 0; i < times; i++)
            {
                game.Do(command);
                game.Frames(wait);
            }
        }

        static string Screen(Game game) => game.Do("screen");

        /// <summary>
        /// World defaults to 2, which the tests treat as this world: a save with world 1 is thrown
        /// away when loaded. Every field differs from a new game's, which starts at x 64, z 66 with
        /// only the flashlight.
        /// </summary>
        static SaveGame Elsewhere(int world = 2) => new SaveGame
        {
            world = world,
            position = new Vector3(30f, 0f, 40f),
            rotation = Quaternion.Euler(0f, 45f, 0f),
            cameraPitch = 25f,
            cameraZoom = 1.4f,
            items = new[] { "cotton", "cotton", "wax", "flashlight" },
            equipped = "wax",
            story = new[] { "intro=1", "spider=2" },
            found = new[] { "Slipper" }
        };

        [Fact]
        public void TitleCardRunsInHoldsAndGoesThenTheMenuOpens()
        {
            var game = Title();
            // One second in, the title card is still held and the menu is drawn but not usable;
            // 1.5 s more and the menu is live. With no save, Continue is off and New Game is
            // selected.
            game.Frames(1f);
            string held = Screen(game);
            Assert.Contains("Title card\n", held);
            Assert.Contains("Menu (not usable)", held);
            game.Frames(1.5f);
            string menu = Screen(game);
            Assert.DoesNotContain("Title card", menu);
            Assert.Contains("[Continue (off)] [> New Game <]", menu);

            // A key, a click or a controller's button cuts it short.
            foreach (string cut in new[] { "press space", "click", "pad south" })
            {
                // A fresh run for each cut, so each key, click or pad button is tested on its own.
                game = Title();
                game.Do(cut);
                game.Frames(0.6f);
                menu = Screen(game);
                Assert.DoesNotContain("Title card", menu);
                Assert.Contains("[> New Game <]", menu);
            }
        }

        [Fact]
        public void NewGamePlaysTheOpeningThenTheGuideAndIsSavedAtOnce()
        {
            var game = Play.Menu();
            game.Do("press enter");
            game.Frames(0.5f);
            // The save exists half a second after Enter, before the opening has finished.
            Assert.True(File.Exists(SaveFile));
            Assert.Contains("Opening\n", Screen(game));
            // Running for exactly the opening's length brings up the first-steps guide, and Enter
            // on its one button hands control to the ant.
            game.Frames(Play.Find<Opening>().duration);
            string guide = Screen(game);
            Assert.Contains("\"Your first steps\"", guide);
            Assert.Contains("[> Let's explore! <]", guide);
            game.Do("press enter");
            game.Frames(0.5f);
            Assert.DoesNotContain("Controls guide", Screen(game));
            Assert.True(Play.Find<AntController>().inputEnabled);
        }

        [Fact]
        public void NewGameOverAGameAsksFirst()
        {
            var game = Play.Menu(Play.Saved(Elsewhere()));
            // With a save the menu opens on Continue, so one down arrow selects New Game.
            Press(game, "press downArrow");
            // No, Escape and B each go back with New Game selected.
            foreach (string no in new[] { "press enter", "press escape", "pad east" })
            {
                // Enter on the dialog's default button is No, which also goes back, as Escape and
                // B do. None of them touches the save.
                Press(game, "press enter", 1, 0.5f);
                Assert.Contains("\"Start a new game?\"", Screen(game));
                Press(game, no, 1, 0.5f);
                string menu = Screen(game);
                Assert.DoesNotContain("Start a new game?", menu);
                Assert.Contains("[> New Game <]", menu);
            }
            Assert.Contains("spider=2", File.ReadAllText(SaveFile));

            Press(game, "press enter", 1, 0.5f);
            // Left arrow moves the dialog's selection onto Start over.
            Press(game, "press leftArrow");
            Assert.Contains("[> Start over <]", Screen(game));
            Press(game, "press enter", 1, 0.5f);
            Assert.Contains("Opening\n", Screen(game));
            var ant = Play.Find<AntController>().transform.position;
            // The ant is back at the start, x 64 and z 66, and the save is rewritten at once with
            // that place and without the old story.
            Assert.Equal(64f, ant.x, 2);
            Assert.Equal(66f, ant.z, 2);
            var saved = SaveGame.Load();
            Assert.Equal(64f, saved.position.x, 2);
            Assert.DoesNotContain("spider=2", saved.story);
        }

        [Fact]
        public void TheOpeningShowsItsCardsInTurnAndComesBackToItsButton()
        {
            var game = Play.Menu();
            var opening = Play.Find<Opening>();
            // The menu's order is Continue, New Game, Settings, Controls, Opening, Exit. With no
            // save the selection starts on New Game, so three down presses reach Opening.
            Press(game, "press downArrow", 3);
            Assert.Contains("[> Opening <]", Screen(game));
            Press(game, "press enter", 1, 0.1f);
            float span = opening.duration / opening.cards.Length;
            for (int i = 0; i < opening.cards.Length; i++)
            {
                // Each card is given the same share of the duration. Running to the middle of card
                // i, at span × (i + 0.5) since the start, allows for the time already played, so
                // every check lands inside its card.
                game.Frames(span * (i + 0.5f) - opening.Elapsed);
                Assert.Contains("Card " + (i + 1) + "\n", Screen(game));
            }
            game.Frames(span);
            Assert.False(opening.Playing);
            Assert.Contains("[> Opening <]", Screen(game));
            // Watching the opening from the menu never writes a save.
            Assert.False(File.Exists(SaveFile));

            // Escape or B skips it; HoldAt holds it.
            foreach (string skip in new[] { "press escape", "pad east" })
            {
                Press(game, "press enter", 1, 1f);
                Assert.True(opening.Playing);
                Press(game, skip, 1, 0.5f);
                Assert.False(opening.Playing);
                Assert.Contains("[> Opening <]", Screen(game));
            }
            Press(game, "press enter", 1, 0.5f);
            // HoldAt freezes the clock at 13 s even while frames keep running, and card 3 is what
            // shows then.
            opening.HoldAt(13f);
            game.Frames(2f);
            Assert.Equal(13f, opening.Elapsed, 3);
            Assert.Contains("Card 3\n", Screen(game));
        }

        [Fact]
        public void ContinueBringsTheGameBackAsItWasLeft()
        {
            var game = Play.Menu(Play.Saved(Elsewhere()));
            Assert.Contains("[> Continue <]", Screen(game));
            Press(game, "press enter", 1, 0.5f);
            var ant = Play.Find<AntController>().transform;
            // Each value checked here comes straight from `Elsewhere`. The orbit's vertical axis
            // carries the saved camera pitch, and its radial axis the saved zoom.
            Assert.Equal(30f, ant.position.x, 2);
            Assert.Equal(40f, ant.position.z, 2);
            Assert.Equal(45f, ant.eulerAngles.y, 1);
            var orbit = Play.Find<CinemachineOrbitalFollow>();
            Assert.Equal(25f, orbit.VerticalAxis.Value, 2);
            Assert.Equal(1.4f, orbit.RadialAxis.Value, 2);
            var inventory = Play.Find<Inventory>();
            Assert.Equal(new[] { "cotton", "cotton", "wax", "flashlight" }, inventory.ItemIds());
            Assert.Equal("wax", inventory.EquippedId);
            Assert.Equal(2, Play.Find<Story>()["spider"]);
            Assert.Contains("Slipper", Play.Find<MapMemory>().SeenNames());
        }

        [Fact]
        public void ASaveOfAnotherWorldStartsAfreshAndABadOneStartsClean()
        {
            // A save from world 1 still lights up Continue, but nothing of it is loaded: the ant
            // waits at the start and no wax is carried.
            var game = Play.Menu(Play.Saved(Elsewhere(world: 1)));
            Assert.Contains("[> Continue <]", Screen(game));
            Assert.Equal(64f, Play.Find<AntController>().transform.position.x, 2);
            Assert.DoesNotContain("wax", Play.Find<Inventory>().ItemIds());

            string data = Play.Saved(Elsewhere());
            // A file that is not valid JSON counts as no save: Continue is off and the ant is at
            // the start.
            File.WriteAllText(Path.Combine(data, "save.json"), "{not a save");
            game = Play.Menu(data);
            Assert.Contains("[Continue (off)] [> New Game <]", Screen(game));
            Assert.Equal(64f, Play.Find<AntController>().transform.position.x, 2);
        }

        [Fact]
        public void TheGameIsSavedFromPlayButNotFromTheInventoryOrMapNorWhenReadOnly()
        {
            var game = Play.Menu();
            // The autosave interval is cut to 2 s, so one second in there is no file and by 2.5 s
            // there is.
            Play.Find<GameFlow>().autosaveSeconds = 2f;
            Play.Begin(game);
            File.Delete(SaveFile);
            game.Frames(1f);
            Assert.False(File.Exists(SaveFile));
            game.Frames(1.5f);
            Assert.True(File.Exists(SaveFile));

            // With the inventory or the map open, 3 s passes without a save. The same key closes
            // the screen again before the next one is tried.
            foreach (string screen in new[] { "tab", "m" })
            {
                Press(game, "press " + screen, 1, 0.1f);
                File.Delete(SaveFile);
                game.Frames(3f);
                Assert.False(File.Exists(SaveFile));
                Press(game, "press " + screen, 1, 0.5f);
            }

            // ReadOnly is static and would leak into later tests, so it is cleared in finally even
            // if an assertion fails.
            try
            {
                SaveGame.ReadOnly = true;
                File.Delete(SaveFile);
                Press(game, "press escape", 1, 0.5f);
                game.Quit();
                Assert.False(File.Exists(SaveFile));
            }
            finally
            {
                SaveGame.ReadOnly = false;
            }
        }

        [Fact]
        public void QuittingSavesOnlyWhenAGameWasPlayed()
        {
            // Quitting from the menu before any play leaves the deleted save missing, while
            // quitting a new game writes one.
            var game = Play.Menu(Play.Saved(Elsewhere()));
            File.Delete(SaveFile);
            game.Quit();
            Assert.False(File.Exists(SaveFile));

            game = Play.NewGame();
            File.Delete(SaveFile);
            game.Quit();
            Assert.True(File.Exists(SaveFile));
        }

        [Fact]
        public void EscapeSavesAndOpensTheMenuAndGoesBackOnlyAfterPlay()
        {
            var game = Play.Menu(Play.Saved(Elsewhere()));
            // Before any play, Escape in the menu keeps the menu up on Continue.
            Press(game, "press escape", 1, 0.5f);
            Assert.Contains("[> Continue <]", Screen(game));
            Press(game, "press enter", 1, 0.5f);
            // The ant is moved by hand so the save written by Escape can be told apart from the
            // loaded one by its x of 50.
            Play.Find<AntController>().Teleport(new Vector3(50f, 0f, 50f), Quaternion.identity);
            Press(game, "press escape", 1, 0.5f);
            Assert.Contains("[> Continue <]", Screen(game));
            Assert.Equal(50f, SaveGame.Load().position.x, 2);
            // Once a game has been played, Escape from the menu goes back into it with input on.
            Press(game, "press escape", 1, 0.5f);
            Assert.DoesNotContain("Menu", Screen(game));
            Assert.True(Play.Find<AntController>().inputEnabled);
        }

        [Fact]
        public void TheControlsGuideFromTheMenuNamesTheKeysAndThePadsButtons()
        {
            var game = Play.Menu();
            // Two down presses from New Game reach Controls; its guide names keyboard keys.
            Press(game, "press downArrow", 2);
            Press(game, "press enter", 1, 0.5f);
            string guide = Screen(game);
            Assert.Contains("\"How to play\"", guide);
            Assert.Contains("\"Ctrl\" \"Crouch\"", guide);
            Assert.Contains("[> Back to menu <]", guide);
            Press(game, "press enter", 1, 0.5f);
            Assert.Contains("[> Controls <]", Screen(game));

            // A controller's own names, by its family.
            var pads = new[]
            {
                (layout: "XInputControllerWindows", product: "Xbox Controller", maker: "Microsoft", jump: "\"A\" \"Jump\"", back: "\"B\" \"Crouch\""),
                (layout: "DualSenseGamepadHID", product: "DualSense Wireless Controller", maker: "Sony Interactive Entertainment", jump: "\"Cross\" \"Jump\"", back: "\"Circle\" \"Crouch\""),
                (layout: "SwitchProControllerHID", product: "Pro Controller", maker: "Nintendo", jump: "\"B\" \"Jump\"", back: "\"A\" \"Crouch\""),
            };
            foreach (var p in pads)
            {
                // Each pad family is plugged in turn. Its south button opens the guide under the
                // selected Controls entry, with that pad's own button names and no keyboard names.
                // The Nintendo layout swaps which of its A and B means jump and crouch.
                Gamepad.Plug(p.layout, p.product, p.maker);
                Tap(game, "buttonSouth");
                guide = Screen(game);
                Assert.Contains(p.jump, guide);
                Assert.Contains(p.back, guide);
                Assert.DoesNotContain("\"Ctrl\"", guide);
                Tap(game, "buttonEast");
                Assert.Contains("[> Controls <]", Screen(game));
            }
            Press(game, "press space", 1, 0.5f);
        }

        static void Tap(Game game, string button)
        {
            // Held for exactly one game step, so the press is seen on a single frame, then
            // released and given half a second.
            Gamepad.current.Set(button, true);
            game.Frames(Game.Step);
            Gamepad.current.Set(button, false);
            game.Frames(0.5f);
        }

        [Fact]
        public void SettingsShowAsSavedAndASwitchTurnedIsSavedAndApplied()
        {
            string data = Play.Saved(Elsewhere());
            // Only the sound switch is written to the settings file; every other switch shows On,
            // its default.
            File.WriteAllText(Path.Combine(data, "settings.json"), "{\"sound\": false}");
            var game = Play.Menu(data);
            Assert.Equal(0f, AudioListener.volume);
            Press(game, "press downArrow", 2);
            Press(game, "press enter", 1, 0.5f);
            Assert.Contains("[> Full screen On <] [Vertical sync On] [Shadows On] [Sound Off] [Music On]", Screen(game));

            // Each switch in turn: full screen off, vertical sync off, shadows off, sound on, music off.
            for (int i = 0; i < 5; i++)
            {
                Press(game, "press enter");
                Press(game, "press downArrow");
            }
            Assert.Contains("[Full screen Off] [Vertical sync Off] [Shadows Off] [Sound On] [Music Off]", Screen(game));
            Assert.False(UnityEngine.Screen.fullScreen);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(LightShadows.None, RenderSettings.sun.shadows);
            Assert.Equal(1f, AudioListener.volume);
            Assert.False(MusicPlayer.Audible);
            var file = GameSettings.Load();
            // Each flip has been applied to the engine and also written to the settings file.
            Assert.False(file.vsync || file.shadows || file.music);
            Assert.True(file.sound);

            // Escape, B or its button close it, and the menu comes back with Settings selected.
            foreach (string close in new[] { "press escape", "pad east", "press enter" })
            {
                Press(game, close, 1, 0.5f);
                Assert.Contains("[> Settings <]", Screen(game));
                Assert.DoesNotContain("Vertical sync", Screen(game));
                Press(game, "press enter", 1, 0.5f);
                Assert.Contains("[Vertical sync Off]", Screen(game));
                // Reopened settings start on Full screen, so five down presses reach the closing
                // button, where the third closer, Enter, is pressed.
                Press(game, "press downArrow", 5);
            }
            Press(game, "press escape", 1, 0.5f);

            // The next run shows them as they were left, the window's mode too.
            game = Play.Menu(data);
            Press(game, "press downArrow", 2);
            Press(game, "press enter", 1, 0.5f);
            Assert.Contains("[> Full screen Off <] [Vertical sync Off] [Shadows Off] [Sound On] [Music Off]", Screen(game));
            // Audible is static and must be restored, or later tests would run with music muted.
            MusicPlayer.Audible = true;
        }

        [Fact]
        public void ExitSavesWhenAGameWasPlayedAndQuits()
        {
            var game = Play.Menu();
            // With no save the selection starts on New Game, and four down presses reach Exit.
            // Exiting before any play ends the run without writing a save.
            Press(game, "press downArrow", 4);
            Assert.Contains("[> Exit <]", Screen(game));
            Press(game, "press enter", 1, 0.5f);
            Assert.True(game.Over);
            Assert.False(File.Exists(SaveFile));

            game = Play.NewGame();
            Press(game, "press escape", 1, 0.5f);
            File.Delete(SaveFile);
            // After a played game the menu starts on Continue, so Exit is five down presses away,
            // and exiting writes the save again.
            Press(game, "press downArrow", 5);
            Assert.Contains("[> Exit <]", Screen(game));
            Press(game, "press enter", 1, 0.5f);
            Assert.True(game.Over);
            Assert.True(File.Exists(SaveFile));
        }
    }
}
