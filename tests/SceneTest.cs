using System.IO;
using System.Linq;
using ShowBoltSize.Example;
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

        protected static void SavePrefs(string toml)
        {
            Directory.CreateDirectory("UserData");
            File.WriteAllText(PrefsFile, "[ShowBoltSize]\n" + toml);
        }

        protected static T Saved<T>(string key) => TomletMain.To<T>(TomlParser.ParseFile(PrefsFile).GetSubTable("ShowBoltSize").GetValue(key));

        /// <summary>The number beside the crosshair: the label drawn last, over its shadow.</summary>
        protected static string Number() => Host.Drawn.LastOrDefault(l => l.StartsWith("label"));

        protected static string Look(string bolt)
        {
            var mat = Game.Material(GameObject.Find(bolt));
            return $"{mat.shader.name} {mat.renderQueue} {mat.GetColor("_Color")}";
        }
    }
}
