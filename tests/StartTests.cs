/*
 * Runs the game start two ways and checks what it prints and shows: in-process through the Play
 * helpers, with Console output captured by Log, and as a separate dotnet process through Run, fed
 * commands on standard input. The in-process tests cover the logo film (how it ends, its fade onto
 * the title card and its fallback when it never gets ready) and the music order and mute setting.
 * The child-process tests cover batch mode and the snapshot, view, logo film and frame-time
 * options, reading their output, exit code and written files.
 */
using System;
using System.Diagnostics;
using System.IO;
using AntWorld.Player;
using UnityEngine;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>The logo film, the music and the snapshot options.</summary>
    public class StartTests
    {
        [Fact]
        public void LogoFilmPlaysThenEscapeEndsItAndItFadesOverTheTitleCard()
        {
            var log = Log(() =>
            {
                var game = Play.Start();
                // Half a second into the film; the early-end log below reports this same 0.5 s.
                game.Frames(0.5f);
                Assert.Contains("film \"Logo film\" playing", game.Do("screen"));
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                var film = Play.Find<LogoFilm>();
                game.Do("press escape");
                game.Frames(0.1f);
                // A tenth of a second after the press, the dark overlay has started to fade in
                // rather than the film cutting off.
                Assert.True(film.dark.alpha > 0f);
                game.Frames(0.4f);
                string screen = game.Do("screen");
                // Mid-fade, the screen lists the film with its alpha alongside the title card, so
                // the two overlap before the film object is removed.
                Assert.Contains("Logo film (alpha", screen);
                Assert.Contains("Title card", screen);
                game.Frames(0.5f);
                Assert.Null(Play.Find<LogoFilm>());
                Assert.NotNull(Play.Find<GameFlow>());
            });
            Assert.Contains("AntWorld: logo film ended early after 0.5 s", log);
        }

        [Fact]
        public void LogoFilmEndsAtItsEndOnBAndWithoutAClipInTimeButNotOnAKeyHeldFromTheStart()
        {
            var log = Log(() =>
            {
                var game = Play.Start();
                // Longer than the 4.0 s the log reports for a full play, so the film has reached
                // its end on its own.
                game.Frames(4.6f);
                Assert.Null(Play.Find<LogoFilm>());
                Assert.NotNull(Play.Find<GameFlow>());

                // Each Play.Start begins a new game, so every case below sees a freshly started
                // film.
                game = Play.Start();
                game.Frames(0.5f);
                game.Do("pad b");
                game.Frames(1.5f);
                Assert.Null(Play.Find<LogoFilm>());

                // Held since before the film: no press until let go and pressed again.
                game = Play.Start();
                game.Do("hold escape");
                game.Frames(1f);
                // An escape held since the start does not count as a press, so the film is still
                // playing after a full second.
                Assert.True(Play.Find<LogoFilm>().Playing);
                game.Do("release escape");
                game.Frames(0.2f);
                game.Do("press escape");
                // The press comes at 1 + 0.2 = 1.2 s, which is the early end the log reports.
                game.Frames(1.5f);
                Assert.Null(Play.Find<LogoFilm>());

                // A film that never gets ready is done without after its patience.
                game = Play.Start();
                var film = Play.Find<LogoFilm>();
                film.patience = 1f;
                // With patience at 1 s and the player disabled, the film never gets ready: it is
                // still there at 0.9 s and gone by 2.4 s.
                film.player.enabled = false;
                game.Frames(0.9f);
                Assert.NotNull(Play.Find<LogoFilm>());
                game.Frames(1.5f);
                Assert.Null(Play.Find<LogoFilm>());
                Assert.NotNull(Play.Find<GameFlow>());
            });
            Assert.Contains("logo film played to its end after 4.0 s", log);
            Assert.Contains("logo film ended early after 0.5 s", log);
            Assert.Contains("logo film ended early after 1.2 s", log);
            Assert.Contains("Warning: AntWorld: the logo film could not be shown. The game starts without it.", log);
            Assert.Contains("logo film could not be shown, given up", log);

            // Without a screen the game's scene comes at once.
            var (output, _) = Run(Play.Folder(), "wait 0.1\nscreen\n", "-batchmode");
            Assert.Contains("Title card", output);
            Assert.DoesNotContain("Logo film", output);
        }

        [Fact]
        public void MusicPlaysThePiecesByNameWithGapsRoundAndRound()
        {
            var game = Play.Start();
            // Short pieces in place of the start's long ones, which it then leaves out.
            foreach (var name in new[] { "Under the Door", "Bathwater", "Drip Drop" })
                StandIn.AddResource(MusicPlayer.Folder + "/" + name, new AudioClip(name, 1f));
            // Escape at 0.5 s ends the logo film, and the music starts once the title card is up.
            game.Frames(0.5f);
            game.Do("press escape");
            game.Frames(1f);
            var music = Play.Find<MusicPlayer>();
            // Bathwater plays first of the three: the order is by name, Bathwater, Drip Drop,
            // Under the Door.
            Assert.Equal("Bathwater", music.source.clip.name);
            // Bathwater's second (to about 1.8 s), then the gap of 1.5 s.
            game.Frames(1.5f);
            Assert.Equal(new[] { "Bathwater" }, AudioListener.Heard.ToArray());
            game.Frames(0.5f);
            Assert.Equal(new[] { "Bathwater", "Drip Drop" }, AudioListener.Heard.ToArray());
            game.Frames(5f);
            // By 8.5 s Under the Door (about 5.8 s) and then Bathwater again (about 8.3 s) have
            // started, so the list wraps round.
            Assert.Equal(new[] { "Bathwater", "Drip Drop", "Under the Door", "Bathwater" }, AudioListener.Heard.ToArray());
        }

        [Fact]
        public void MusicIsMutedWhileTheSettingIsOff()
        {
            string data = Play.Folder();
            // The settings file sits in the data folder that Play.Start is given.
            File.WriteAllText(Path.Combine(data, "settings.json"), "{\"music\": false}");
            var game = Play.Start(data);
            game.Frames(0.5f);
            game.Do("press escape");
            game.Frames(1f);
            var music = Play.Find<MusicPlayer>();
            // Turning the setting off mutes the source but does not stop it, so the piece keeps
            // its place while it is silent.
            Assert.True(music.source.isPlaying);
            Assert.True(music.source.mute);
            Assert.DoesNotContain("heard: Bathwater", game.Do("screen"));
        }

        [Fact]
        public void SnapshotPutsTheGameInTheStateAsksWritesAPictureAndLeavesTheSave()
        {
            string data = Play.Folder(), save = Path.Combine(data, "save.json"), png = Path.Combine(data, "shots", "out.png");
            File.WriteAllText(save, "{\"world\": 2, \"items\": [\"flashlight\"], \"story\": [\"intro=1\"]}");
            // The file's bytes are kept so the check at the end can show that the snapshot run
            // left the save as it was.
            byte[] before = File.ReadAllBytes(save);
            // "wait 30" on standard input gives the child time to reach the requested state before
            // the input ends.
            var (output, code) = Run(data, "wait 30\n", "-snapshot", png, "-controls");
            Assert.Equal(0, code);
            Assert.Contains("AntWorld: controls guide open = True", output);
            Assert.Contains("AntWorld: snapshot saved to " + png, output);
            AssertPicture(png);
            Assert.Equal(before, File.ReadAllBytes(save));
        }

        [Fact]
        public void SnapshotHoldsTheLogoFilmDropsABadViewAndTimesTheOpening()
        {
            string data = Play.Folder(), png = Path.Combine(data, "film.png"), frames = Path.Combine(data, "frames.txt");
            // The first number after -view is not a number, so the whole view is dropped with a
            // warning while the snapshot still goes ahead.
            var (output, _) = Run(data, "wait 30\n", "-snapshot", png, "-logofilm", "2", "-view", "a,2,3,4,5,6,7");
            Assert.Contains("Warning: AntWorld: could not read the numbers after -view", output);
            Assert.Contains("AntWorld: logo film held at 2.40", output);
            AssertPicture(png);

            (output, _) = Run(data, "wait 40\n", "-snapshot", Path.Combine(data, "no.png"), "-frames", frames);
            Assert.Contains("AntWorld: frame times written to " + frames, output);
            Assert.False(File.Exists(Path.Combine(data, "no.png")));
            string[] lines = File.ReadAllLines(frames);
            // 60 frames in one second gives 1000 / 60 ≈ 16.7 ms each, and with even frames the
            // longest is the same.
            Assert.Equal("second 00: 60 frames, 16.7 ms each, the longest 16.7 ms", lines[0]);
            Assert.Equal(23, lines.Length);
        }

        static void AssertPicture(string png)
        {
            byte[] bytes = File.ReadAllBytes(png);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes[..4]);
            Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(bytes, 12, 4));
            // In a PNG, the eight bytes after the IHDR tag are the width and then the height, each
            // a big-endian 32-bit number, so this pins the picture's size.
            Assert.Equal(new byte[] { 0, 0, 0x07, 0x80, 0, 0, 0x04, 0x38 }, bytes[16..24]);
        }

        /// <summary>What the scripts log (to standard output) while the game is played.</summary>
        static string Log(Action play)
        {
            var was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The finally puts the old writer back even when an assertion inside play throws, so
            // later tests print normally again.
            try { play(); }
            finally { Console.SetOut(was); }
            return log.ToString();
        }

        /// <summary>The built start run as a child with those arguments and that input; its output and exit code.</summary>
        static (string, int) Run(string data, string input, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The child runs the built player library from the test output folder, followed by the
            // test's own arguments in order.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AntWorld.Player.dll"));
            foreach (var a in args)
                info.ArgumentList.Add(a);
            // The child reads and writes its files under this data folder, so settings, save and
            // output stay inside the test's folder.
            info.Environment["ANTWORLD_DATA"] = data;
            using var child = Process.Start(info);
            child.StandardInput.Write(input);
            // Closing standard input ends the child's commands once it has read them.
            child.StandardInput.Close();
            // Output is read to its end before waiting, so a full output pipe cannot hold the
            // child up and leave WaitForExit to time out.
            string output = child.StandardOutput.ReadToEnd();
            // Gives the child at most 60 s to exit before the test fails.
            Assert.True(child.WaitForExit(60000));
            return (output, child.ExitCode);
        }
    }
}
