using System.Collections.Generic;
using System.Linq;
using AntWorld.Player;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>Issue 5: the ant moves, its legs, sounds and body, and the camera behind it.</summary>
    public class MovementTests
    {
        /// <summary>A new game with the ant in play (steered by the player), however many presses that takes.</summary>
        static Game InPlay(string data = null)
        {
            var game = Play.NewGame(data);
            var ant = Play.Find<AntController>();
            var opening = Play.Find<Opening>();
            for (int i = 0; i < 12 && !ant.inputEnabled; i++)
            {
                game.Do(opening != null && opening.Playing ? "press escape" : "press enter");
                game.Frames(1f);
            }
            Assert.True(ant.inputEnabled);
            return game;
        }

        /// <summary>Holds the keys down for that long, then lets them go.</summary>
        static void Hold(Game game, float seconds, params string[] keys)
        {
            foreach (var key in keys) game.Do("hold " + key);
            game.Frames(seconds);
            foreach (var key in keys) game.Do("release " + key);
        }

        static AntController Put(float x, float y, float z, float heading)
        {
            var ant = Play.Find<AntController>();
            ant.Teleport(new Vector3(x, y, z), Quaternion.Euler(0f, heading, 0f));
            Play.Find<AntLegs>().PoseAtRest();
            Play.Find<CameraFrame>().Snap();
            return ant;
        }

        static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

        [Fact]
        public void WalksRunsTurnsAndIsStoppedByAWall()
        {
            var game = InPlay();
            var ant = Play.Find<AntController>();
            Hold(game, 1f, "w");
            Assert.InRange(Flat(ant.Velocity), ant.walkSpeed - 0.1f, ant.walkSpeed + 0.1f);
            Assert.InRange(ant.transform.position.x, 60.4f, 61f); // west, from 64
            Assert.Equal(0f, ant.transform.position.y, 2);
            game.Frames(0.5f);
            Hold(game, 1f, "w", "leftShift");
            Assert.InRange(Flat(ant.Velocity), ant.runSpeed - 0.2f, ant.runSpeed + 0.2f);
            game.Frames(0.5f);
            game.Do("turn 900"); // 90 degrees at 0.1 a step: now north
            game.Frames(0.5f);
            Assert.True(ant.transform.forward.z > 0.99f);
            Hold(game, 1f, "s");
            Assert.InRange(Flat(ant.Velocity), ant.walkSpeed * ant.backSpeed - 0.1f, ant.walkSpeed * ant.backSpeed + 0.1f);
            Assert.True(ant.Velocity.z < 0f);
            game.Frames(0.5f);
            Hold(game, 1f, "a");
            Assert.InRange(Flat(ant.Velocity), ant.walkSpeed * ant.sideSpeed - 0.1f, ant.walkSpeed * ant.sideSpeed + 0.1f);
            Assert.True(ant.Velocity.x < 0f);
            // The side of the bath (not climbable) stops it: it stays on the floor at its foot.
            Put(80f, 0f, 96f, 0f);
            Hold(game, 2f, "w", "leftShift");
            Assert.InRange(ant.transform.position.z, 98.9f, 99.2f);
            Assert.Equal(0f, ant.transform.position.y, 2);
            Assert.Contains("on the ground", game.Do("screen"));
        }
    }
}
