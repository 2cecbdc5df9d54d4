/*
 * Checks the fast screw option. With FastScrew saved as true, bolt mode on, a matching wrench and
 * the camera on a bolt, one scroll tick sets BoltTightness straight to a full value, and a tick
 * the other way sets it back to 0. StartAimedAt builds one bolt with an extra int and a chosen
 * starting tightness. It returns the bolt's int array, so the tests see what the mod writes.
 */
using ShowBoltSize.Example;
using UnityEngine;
using Xunit;

namespace ShowBoltSize.Tests
{
    public class FastScrewTests : SceneTest
    {
        private static FsmInt[] StartAimedAt(int tightness, string otherInt, int otherValue)
        {
            Game.BuildScene();
            var bolt = Game.AddBolt("Bolt", new Vector3(0f, 0f, 0.6f), 1.0f, 0.02f, new FsmInt { Name = otherInt, Value = otherValue });
            Game.LoadMod();
            var ints = Game.Ints(bolt);
            ints[0].Value = tightness;
            return ints;
        }

        [Theory]
        [InlineData(0, "TurnLimit", 12, 12)]
        [InlineData(3, "MaxTightness", 0, 8)]
        [InlineData(10, "Stage", 5, 10)]
        public void OneTickTightensFullyAndAnotherLoosens(int tightness, string otherInt, int otherValue, int tightened)
        {
            SavePrefs("FastScrew = true\n");
            var ints = StartAimedAt(tightness, otherInt, otherValue);

            Game.Frame("Alpha2 wrench=1.0 aim=Bolt scroll=0.1");
            Assert.Equal(tightened, ints[0].Value);
            Game.Frame("scroll=-0.1");
            Assert.Equal(0, ints[0].Value);
        }

        [Theory]
        [InlineData("true", "1.2", "0.1")]
        [InlineData("true", "1.0", "0.005")]
        [InlineData("false", "1.0", "0.1")]
        public void NothingChangesWithoutAllItNeeds(string fastScrew, string wrench, string scroll)
        {
            SavePrefs($"FastScrew = {fastScrew}\n");
            var ints = StartAimedAt(3, "MaxTightness", 12);

            Game.Frame($"Alpha2 wrench={wrench} aim=Bolt scroll={scroll}");
            Assert.Equal(3, ints[0].Value);
        }
    }
}
