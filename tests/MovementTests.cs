using System.Collections.Generic;
using System.Linq;
using AntWorld.Player;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>The ant moves, its legs, sounds and body, and the camera behind it.</summary>
    public class MovementTests
    {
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
            var game = Play.NewGame();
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

        [Fact]
        public void JumpsToItsHeightLandsAndKeepsAJumpPressedJustBeforeLanding()
        {
            var game = Play.NewGame();
            var ant = Play.Find<AntController>();
            int jumps = 0;
            var landings = new List<float>();
            ant.JumpStarted += () => jumps++;
            ant.Landed += landings.Add;
            game.Do("press space");
            float top = 0f;
            while (ant.Phase != AntController.JumpPhase.Grounded)
            {
                top = Mathf.Max(top, ant.transform.position.y);
                game.Frames(Game.Step);
            }
            Assert.InRange(top, ant.jumpHeight - 0.1f, ant.jumpHeight + 0.05f);
            Assert.Single(landings);
            Assert.InRange(landings[0], ant.JumpSpeed - 0.5f, ant.JumpSpeed + 0.5f);
            // Again, and Space pressed while still falling, a few frames before it lands: it jumps once more.
            game.Do("press space");
            game.Frames(0.3f);
            while (ant.VerticalSpeed >= 0f || ant.transform.position.y > 0.6f) game.Frames(Game.Step);
            Assert.True(ant.IsAirborne);
            game.Do("press space");
            game.Frames(0.2f);
            Assert.Equal(3, jumps);
            Assert.NotEqual(AntController.JumpPhase.Grounded, ant.Phase);
            Assert.Equal(2, landings.Count);
        }

        [Fact]
        public void CrouchesSlowlyWalksSlowAndStandsUpInTheAir()
        {
            var game = Play.NewGame();
            var ant = Play.Find<AntController>();
            var legs = Play.Find<AntLegs>();
            game.Do("hold leftCtrl");
            game.Frames(0.1f);
            Assert.InRange(ant.Crouch, 0.5f, 0.9f); // part way down after 0.1 of its 0.15 s
            game.Frames(0.1f);
            Assert.Equal(1f, ant.Crouch);
            Assert.True(legs.body.localPosition.y < legs.bodyHeight - legs.crouchDepth + 0.03f);
            Assert.Contains("crouched", game.Do("screen"));
            Hold(game, 1f, "w");
            Assert.InRange(Flat(ant.Velocity), ant.crouchSpeed - 0.1f, ant.crouchSpeed + 0.1f);
            game.Do("press space");
            game.Frames(0.2f);
            Assert.True(ant.IsAirborne);
            Assert.True(ant.Crouch < 0.5f);
            game.Do("release leftCtrl");
        }

        [Fact]
        public void ClimbsTheTowelWhicheverWayItFaces()
        {
            var game = Play.NewGame();
            var ant = Put(69f, 0f, 95f, 0f);
            Hold(game, 3f, "w");
            Assert.True(ant.transform.position.y > 3f);
            Assert.True(ant.Up.z < -0.9f); // its feet on the towel, which faces south
            Assert.Contains("(climbing)", game.Do("screen"));
            // A jump off the towel goes away from it, and upwards too.
            game.Do("press space");
            game.Frames(0.1f);
            Assert.True(ant.IsAirborne && ant.Velocity.z < -3f && ant.Velocity.y > 0f);
            // Backwards, and sideways.
            ant = Put(69f, 0f, 96f, 180f);
            Hold(game, 4f, "s");
            Assert.True(ant.transform.position.y > 3f);
            ant = Put(69f, 0f, 96f, 90f);
            Hold(game, 3f, "a");
            Assert.True(ant.transform.position.y > 3f);
            // Set on the cord where it lies on the floor, a little askew: it turns itself along it and up to the basin.
            ant = Put(140f, 0.2f, 56f, 85f);
            Hold(game, 6f, "w");
            Assert.True(ant.transform.position.y > 5f);
            Assert.InRange(Mathf.Atan2(ant.transform.forward.x, ant.transform.forward.z) * Mathf.Rad2Deg, 97f, 106f);
        }

        [Fact]
        public void NeitherASteepSmoothSlopeNorACreatureIsGround()
        {
            var game = Play.NewGame();
            float[] heights = new float[2];
            for (int i = 0; i < 2; i++)
            {
                // A smooth board across the open floor, rising northwards: 40 degrees, then 60 (maxSlope is 50).
                float angle = i == 0 ? 40f : 60f, rad = angle * Mathf.Deg2Rad;
                var board = new GameObject("Board");
                board.transform.SetPositionAndRotation(new Vector3(130f, 10f * Mathf.Sin(rad) - 0.5f * Mathf.Cos(rad), 40f),
                    Quaternion.Euler(-angle, 0f, 0f));
                board.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 20f);
                var ant = Put(130f, 0f, 40f - 10f * Mathf.Cos(rad) - 2f, 0f);
                Hold(game, 3f, "w");
                heights[i] = ant.transform.position.y;
                Object.Destroy(board);
                game.Frames(Game.Step);
            }
            Assert.True(heights[0] > 3f);
            Assert.True(heights[1] < 0.3f);
            // Put on the caterpillar's back, the ant never stands there: it hops, and with W it gets down to the floor.
            var on = Put(34f, 0.5f, 24f, 60f);
            for (int i = 0; i < 90; i++)
            {
                game.Frames(Game.Step);
                Assert.Equal(AntController.JumpPhase.Airborne, on.Phase);
            }
            Hold(game, 2f, "w");
            game.Frames(0.5f);
            Assert.Equal(AntController.JumpPhase.Grounded, on.Phase);
            Assert.Equal(0f, on.transform.position.y, 2);
        }

        [Fact]
        public void StopsWhileAScreenIsOpenOrItIsBusy()
        {
            var game = Play.NewGame();
            var ant = Play.Find<AntController>();
            game.Do("hold w");
            game.Frames(1f);
            game.Do("press tab");
            game.Frames(0.5f);
            Assert.False(ant.inputEnabled);
            Assert.Equal(0f, Flat(ant.Velocity), 3);
            Assert.Contains("not steered", game.Do("screen"));
            game.Do("press tab");
            game.Frames(0.5f);
            Assert.True(Flat(ant.Velocity) > 3f);
            // By the candle, a click takes a drop of wax: while the ant is at it, W does nothing.
            game.Do("release w");
            Put(39.6f, 0f, 66f, -90f);
            game.Frames(0.3f);
            game.Do("hold w");
            game.Do("click");
            Assert.True(Play.Find<Interactor>().Busy);
            Vector3 at = ant.transform.position;
            game.Frames(0.2f);
            Assert.False(ant.inputEnabled);
            Assert.True((ant.transform.position - at).magnitude < 0.05f);
            game.Frames(1f);
            game.Do("release w");
            Assert.True(ant.transform.position.x < at.x - 1f);
        }


        [Fact]
        public void AutoWalkWandersJumpsCrouchesAndRunsByItself()
        {
            var game = Play.NewGame();
            var ant = Put(96f, 0f, 40f, 0f); // the open middle of the floor
            int jumps = 0;
            ant.JumpStarted += () => jumps++;
            ant.autoWalk = true;
            float crouch = 0f, speed = 0f, far = 0f;
            for (int i = 0; i < 16 * 60; i++)
            {
                game.Frames(Game.Step);
                crouch = Mathf.Max(crouch, ant.Crouch);
                if (!ant.IsAirborne) speed = Mathf.Max(speed, Flat(ant.Velocity));
                far = Mathf.Max(far, Flat(ant.transform.position - new Vector3(96f, 0f, 40f)));
            }
            Assert.True(jumps >= 3);
            Assert.Equal(1f, crouch);
            Assert.True(speed > ant.walkSpeed + 2f); // it runs a while
            Assert.True(far > 5f);
        }

        [Fact]
        public void LegsStepInTwoTripodsAndPlantOnTheGround()
        {
            var game = Play.NewGame();
            var legs = Play.Find<AntLegs>();
            var planted = new List<AntLeg>();
            legs.FootPlanted += planted.Add;
            game.Do("hold w");
            for (int i = 0; i < 60; i++)
            {
                game.Frames(Game.Step);
                // Only one tripod is ever in the air at a time.
                Assert.True(legs.legs.Where(l => l.swinging).Select(l => l.tripod).Distinct().Count() <= 1);
            }
            game.Do("release w");
            Assert.True(planted.Count >= 12);
            Assert.Contains(planted, l => l.tripod == 0);
            Assert.Contains(planted, l => l.tripod == 1);
            foreach (var leg in legs.legs.Where(l => !l.swinging))
                Assert.Equal(legs.ankleHeight, leg.foot.y, 2);
            // On the towel the feet plant on it, where the rays find it.
            Put(69f, 0f, 97f, 0f);
            Hold(game, 2f, "w");
            Assert.Contains(legs.legs, l => !l.swinging && l.footNormal.z < -0.9f);
            // PoseAtRest puts every foot down under its rest place at once.
            var ant = Put(96f, 0f, 40f, 30f);
            foreach (var leg in legs.legs)
            {
                Assert.False(leg.swinging);
                Assert.True((leg.foot - (ant.transform.TransformPoint(leg.restPosition) + Vector3.up * legs.ankleHeight)).magnitude < 0.01f);
            }
        }

        [Fact]
        public void StepsJumpsAndHardLandingsAreHeard()
        {
            var game = Play.NewGame();
            var legs = Play.Find<AntLegs>();
            int planted = 0;
            legs.FootPlanted += l => planted++;
            game.Do("screen");
            game.Do("hold w");
            game.Do("hold leftShift");
            int steps = 0, last = -10;
            for (int i = 0; i < 60; i++)
            {
                game.Frames(Game.Step);
                int now = AudioListener.Heard.Count(h => h == "ant step");
                AudioListener.Heard.Clear();
                if (now == 0) continue;
                Assert.Equal(1, now);
                Assert.True(i - last >= 3); // not two within 0.04 s
                last = i;
                steps++;
            }
            game.Do("release w");
            game.Do("release leftShift");
            Assert.True(steps >= 10);
            Assert.True(steps < planted); // feet planting together make one sound
            game.Frames(0.5f);
            game.Do("screen");
            game.Do("press space");
            game.Frames(1f);
            Assert.Contains("heard: ant jump, ant lands", game.Do("screen"));
            // Falling by the towel and drifting slowly into it, the ant lands too softly to be heard.
            var ant = Put(69f, 20f, 97.95f, 0f);
            Assert.True(ant.IsAirborne);
            var landings = new List<float>();
            ant.Landed += landings.Add;
            game.Do("screen");
            Hold(game, 0.1f, "w");
            game.Frames(1.5f);
            Assert.Single(landings);
            Assert.True(landings[0] < 0.15f * ant.JumpSpeed);
            Assert.DoesNotContain("ant lands", game.Do("screen"));
        }

        static float Signed(float degrees) => Mathf.DeltaAngle(0f, degrees);

        [Fact]
        public void TheBodyTurnsNodsDipsAndHoldsACarryingAntennaStill()
        {
            var game = Play.NewGame();
            var motion = Play.Find<AntSecondaryMotion>();
            game.Do("turn 900");
            game.Frames(0.15f);
            Assert.True(Signed(motion.head.localEulerAngles.y) > 5f); // into the turn
            Assert.True(Signed(motion.abdomen.localEulerAngles.y) < -5f); // out of it
            // A drop of wax from the candle: the ant nods as it pulls.
            Put(39.6f, 0f, 64f, -90f);
            game.Frames(1f);
            game.Do("click");
            float nod = 0f;
            for (int i = 0; i < 30; i++)
            {
                game.Frames(Game.Step);
                nod = Mathf.Max(nod, Signed(motion.head.localEulerAngles.x));
            }
            Assert.True(nod > 20f);
            // Cotton on the right antenna: its elbow takes the carrying pose and the antenna feels about far less.
            var inventory = Play.Find<Inventory>();
            inventory.Give("cotton");
            inventory.Equip(inventory.Kind("cotton"));
            game.Frames(1f);
            Assert.True(Quaternion.Angle(motion.antennaElbows[1].localRotation, motion.antennaElbowsCarrying[1]) < 6f);
            var rest = motion.antennaBases.Select(b => b.localRotation).ToArray();
            float[] moved = new float[2];
            for (int i = 0; i < 180; i++)
            {
                game.Frames(Game.Step);
                for (int a = 0; a < 2; a++)
                    moved[a] = Mathf.Max(moved[a], Quaternion.Angle(rest[a], motion.antennaBases[a].localRotation));
            }
            Assert.True(moved[1] < moved[0] * 0.5f);
            // A dip asked for lowers the antenna by that much on top of its feeling about.
            var left = Quaternion.Euler(-35f, -25f, 0f); // its rest, as the scene sets it
            motion.Dip(0, 40f);
            game.Frames(0.5f);
            Assert.True(Signed((Quaternion.Inverse(left) * motion.antennaBases[0].localRotation).eulerAngles.x) > 20f);
        }

        [Fact]
        public void TheCameraFollowsRisesOverWhatIsInTheWayAndKeepsPitchAndZoom()
        {
            string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "antworld-test-" + System.Guid.NewGuid().ToString("N"));
            var game = Play.NewGame(data);
            var camera = Camera.main.transform;
            var ant = Put(44f, 0f, 64f, -90f);
            game.Frames(0.5f);
            Vector3 back = camera.position - ant.Centre;
            Assert.True(Vector3.Dot(back, ant.transform.forward) < -3.5f); // behind it
            float low = camera.position.y;
            // Up to the candle, then turned round: the candle stands between the camera and the ant.
            Hold(game, 1.3f, "w");
            game.Do("turn 1800");
            game.Frames(1f);
            Assert.True(camera.position.y > low + 1.5f);
            // Away from it again, the camera lets itself down.
            Hold(game, 1.5f, "w");
            game.Frames(2f);
            Assert.Equal(low, camera.position.y, 1);
            // After a teleport Snap() puts the frame on the ant at once.
            var frame = Play.Find<CameraFrame>();
            ant = Put(120f, 0f, 30f, 45f);
            Assert.True((frame.transform.position - ant.Centre).magnitude < 0.2f);
            // The mouse's y tips the view and the wheel zooms; the save keeps both.
            var orbit = Play.Find<CinemachineOrbitalFollow>();
            game.Do("look 100");
            game.Do("scroll 2");
            float pitch = orbit.VerticalAxis.Value, zoom = orbit.RadialAxis.Value;
            Assert.NotEqual(orbit.VerticalAxis.Center, pitch);
            Assert.True(zoom < 1f);
            game.Do("press escape"); // the menu, which saves
            game.Frames(0.5f);
            game = Play.Menu(data);
            game.Do("press enter"); // Continue
            game.Frames(1f);
            orbit = Play.Find<CinemachineOrbitalFollow>();
            Assert.Equal(pitch, orbit.VerticalAxis.Value, 2);
            Assert.Equal(zoom, orbit.RadialAxis.Value, 2);
        }
    }
}
