/*
 * Checks OnInitializeMelon on its own, without a scene. With no preferences file it saves
 * FastScrew false and FontSize 20 and logs the versioned banner, and with a saved file it keeps
 * the saved values.
 */
using System;
using System.IO;
using ShowBoltSizeMelon;
using Xunit;

namespace ShowBoltSize.Tests
{
    public class LoadTests : SceneTest
    {
        [Fact]
        public void LoadSavesDefaultsAndLogsBanner()
        {
            var log = new StringWriter();
            Console.SetOut(log);
            new ShowBoltSizeMod().OnInitializeMelon();

            Assert.False(Saved<bool>("FastScrew"));
            Assert.Equal(20, Saved<int>("FontSize"));
            Assert.Contains("ShowBoltSize v1.4.0-ML loaded", log.ToString());
        }

        [Fact]
        public void LoadKeepsSavedPreferences()
        {
            SavePrefs("FastScrew = true\nFontSize = 26\n");
            new ShowBoltSizeMod().OnInitializeMelon();

            Assert.True(Saved<bool>("FastScrew"));
            Assert.Equal(26, Saved<int>("FontSize"));
        }
    }
}
