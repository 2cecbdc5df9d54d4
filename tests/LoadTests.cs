using System;
using System.IO;
using ShowBoltSizeMelon;
using Tomlet;
using UnityEngine;
using Xunit;

// The stand-ins hold one scene and one preferences file, as the engine and the loader do.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShowBoltSize.Tests
{
    /// <summary>Each test starts from an empty scene and with no preferences file.</summary>
    public abstract class SceneTest
    {
        protected const string PrefsFile = "UserData/MelonPreferences.cfg";

        protected SceneTest()
        {
            Host.Reset();
            if (File.Exists(PrefsFile)) File.Delete(PrefsFile);
        }

        protected static T Saved<T>(string key) => TomletMain.To<T>(TomlParser.ParseFile(PrefsFile).GetSubTable("ShowBoltSize").GetValue(key));
    }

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
            Directory.CreateDirectory("UserData");
            File.WriteAllText(PrefsFile, "[ShowBoltSize]\nFastScrew = true\nFontSize = 26\n");
            new ShowBoltSizeMod().OnInitializeMelon();

            Assert.True(Saved<bool>("FastScrew"));
            Assert.Equal(26, Saved<int>("FontSize"));
        }
    }
}
