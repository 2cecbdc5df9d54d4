using System;
using System.IO;
using ShowBoltSize.Example;
using UnityEngine;
using Xunit;

namespace ShowBoltSize.Tests
{
    public class BoltTests : SceneTest
    {
        /// <summary>
        /// Shader name, render queue and _Color, in the form Look writes them.
        /// </summary>
        private const string Red = "GUI/Text Shader 3000 (1, 0, 0, 1)";
        private const string Plain = "Standard 2000 (0.5, 0.5, 0.5, 1)";

        [Fact]
        public void BoltModeShowsAimedSize()
        {
            Game.BuildScene();
            Game.LoadMod();

            Game.Frame("aim=Bolt8");
            // Aiming alone draws nothing until Alpha2 turns bolt mode on, and Alpha1 turns it off
            // so nothing is drawn at all.
            Assert.Null(Number());
            Game.Frame("Alpha2");
            Assert.StartsWith("label \"8\" at (978, 546, 160x60) size 20", Number());
            Game.Frame("Alpha1");
            Assert.Empty(Host.Drawn);
        }

        /// <summary>
        /// Cases: a bolt 1.15 away, beyond reach, and sizes 0.34 and 3.1, outside the range the mod
        /// shows.
        /// </summary>
        [Theory]
        [InlineData(1.15f, 0.8f)]
        [InlineData(0.6f, 0.34f)]
        [InlineData(0.6f, 3.1f)]
        public void NoSizeBeyondReachOrOutsideRange(float distance, float boltsize)
        {
            Game.BuildScene();
            Game.AddBolt("Odd", new Vector3(0f, 0f, distance), boltsize, 0.02f);
            Game.LoadMod();

            Game.Frame("Alpha2 aim=Odd");
            Assert.Null(Number());
        }

        [Fact]
        public void SphereCastFindsThinColliderOffTheRay()
        {
            Game.BuildScene();
            // The 0.005 collider's centre lies about 0.01 off the ray aimed at BesideThin, so a
            // plain ray misses it and only a wider cast can find it.
            Game.AddBolt("Thin", new Vector3(0f, 0f, 0.6f), 1.2f, 0.005f);
            new GameObject("BesideThin").transform.position = new Vector3(0.01f, 0f, 0.6f);
            Game.LoadMod();

            Game.Frame("Alpha2 aim=BesideThin");
            Assert.StartsWith("label \"12\"", Number());
        }

        [Fact]
        public void NearerOfTwoBoltsOnTheRayWins()
        {
            Game.BuildScene();
            Game.AddBolt("Behind", new Vector3(0f, 0f, 0.9f), 1.3f, 0.02f);
            // Both bolts sit on the z axis, and Front at 0.5 is nearer than Behind at 0.9, so
            // Front's size 1.4 shows as 14 even though the aim is at Behind.
            Game.AddBolt("Front", new Vector3(0f, 0f, 0.5f), 1.4f, 0.02f);
            Game.LoadMod();

            Game.Frame("Alpha2 aim=Behind");
            Assert.StartsWith("label \"14\"", Number());
        }

        [Theory]
        [InlineData("wrench=0.8")]
        [InlineData("aim=none")]
        [InlineData("aim=Bolt10")]
        [InlineData("Alpha1")]
        public void WrongWrenchTurnsBoltRedUntilItNoLongerApplies(string nextFrame)
        {
            Game.BuildScene();
            Game.LoadMod();

            Game.Frame("Alpha2 wrench=1.2 aim=Bolt8");
            Assert.Equal(Red, Look("Bolt8"));
            Game.Frame(nextFrame);
            Assert.Equal(Plain, Look("Bolt8"));
        }

        [Fact]
        public void WithoutHighlightShaderWarnsAndOnlyShowsNumber()
        {
            Game.BuildScene();
            Host.Shaders.RemoveAll(s => s.name == "GUI/Text Shader");
            var log = new StringWriter();
            // Output is captured before loading so the test can search the log for the mod's
            // warning.
            Console.SetOut(log);
            Game.LoadMod();

            Game.Frame("Alpha2 wrench=1.2 aim=Bolt8");
            Assert.Contains("[Warning] [ShowBoltSize] GUI/Text Shader not found", log.ToString());
            Assert.Equal(Plain, Look("Bolt8"));
            Assert.StartsWith("label \"8\"", Number());
        }
    }
}
