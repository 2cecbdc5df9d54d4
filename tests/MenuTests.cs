/*
 * Checks the settings window. F5 shows it and a second F5 hides it, and the toggle and the slider
 * write FastScrew and FontSize to the preferences file in the same frame. The bolt label then
 * draws at the chosen size, and a saved FontSize outside 14..30 draws at the nearer bound.
 */
using ShowBoltSize.Example;
using UnityEngine;
using Xunit;

namespace ShowBoltSize.Tests
{
    public class MenuTests : SceneTest
    {
        [Fact]
        public void F5ShowsAndHidesTheWindow()
        {
            Game.BuildScene();
            Game.LoadMod();

            Game.Frame("F5");
            Assert.Equal(new[]
            {
                "box (20, 20, 360x150) \"\"",
                "area (30, 30, 340x130)",
                "  label \"ShowBoltSize\"",
                "  toggle [ ] \" Fast Screw (!ONLY RATCHET SET!)\"",
                "  label \"Font Size: 20\"",
                "  slider 20 (14..30)",
                "  space 6",
                "  label \"Bolt mode: 2 = ON, 1 = OFF\"",
            }, Host.Drawn);
            Game.Frame("F5");
            Assert.Empty(Host.Drawn);
        }

        [Fact]
        public void ToggleAndSliderSaveAtOnce()
        {
            Game.BuildScene();
            Game.LoadMod();

            Game.Frame("F5 toggle");
            Assert.True(Saved<bool>("FastScrew"));
            // The window opened by the first frame is still open, so font=24 drags the slider
            // without another F5; the third frame's F5 closes it again.
            Game.Frame("font=24");
            Assert.Equal(24, Saved<int>("FontSize"));
            Game.Frame("F5 Alpha2 aim=Bolt8");
            Assert.Contains("size 24", Number());
        }

        [Fact]
        public void SavedFontSizeOutsideRangeDrawsAtNearerBound()
        {
            SavePrefs("FontSize = 40\n");
            Game.BuildScene();
            Game.LoadMod();

            Game.Frame("Alpha2 aim=Bolt8");
            Assert.Contains("size 30", Number());
        }
    }
}
