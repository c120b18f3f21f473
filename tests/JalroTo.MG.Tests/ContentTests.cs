using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud;
using JalroTo.MG.Platform;
using Xunit;

namespace JalroTo.MG.Tests
{
    /// <summary>
    /// The built content beside the program, loaded as the game loads it (ContentManagerWithCache, FontInfo, the polar
    /// texture handed to Polars.FromTexture). Needs a display (xvfb-run); classes that open a Game share the "Game" collection.
    /// </summary>
    [Collection("Game")]
    public class ContentTests : GameTest
    {

        [Fact]
        public void EveryAssetLoads()
        {
            var root = Path.Combine(AppContext.BaseDirectory, "Content");
            foreach (var file in Directory.GetFiles(root, "*.xnb", SearchOption.AllDirectories))
            {
                var name = Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/');
                if (name.StartsWith("Models/"))
                    Assert.All(content.Load<Model>(name).Meshes.SelectMany(m => m.Effects), e => Assert.IsType<BasicEffect>(e));
                else if (name.StartsWith("Sounds/"))
                    content.Load<SoundEffect>(name);
                else if (!name.StartsWith("Fonts/"))
                    content.Load<Texture2D>(name);
            }

            // Every font size the HUD asks for, at each density the device service picks.
            foreach (var density in new[] { ScreenDensity.Ldpi, ScreenDensity.Mdpi, ScreenDensity.Hdpi, ScreenDensity.Xhdpi, ScreenDensity.XXhdpi })
            {
                foreach (var size in new[] { 6, 8, 10, 12, 14, 16, 18 })
                {
                    var font = HudFonts.GetFont(HudFonts.FontNameRoboto, size).GetSpriteFont(content, density);
                    Assert.Contains('°', font.Characters);
                    Assert.True(font.MeasureString("a b").X > font.MeasureString("ab").X + 1, "a space has its width");
                }
                foreach (var size in new[] { 8, 10, 12, 14, 16, 18, 20, 24 })
                    Assert.Contains('_', HudFonts.GetFont(HudFonts.FontNameRobotoBold, size).GetSpriteFont(content, density).Characters);
            }

            // The meshes the code looks up by name.
            Assert.Equal(new[] { "mark", "zone" }, content.Load<Model>("Models/mark").Meshes.Select(m => m.Name));
            Assert.Contains("symbol_9", content.Load<Model>("Models/fontRoboto").Meshes.Select(m => m.Name));
            var vessel = content.Load<Model>("Models/vesselJ80").Meshes.Select(m => m.Name).ToArray();
            Assert.Subset(vessel.ToHashSet(), new[] { "hull", "rudder", "boom", "mainsail", "jib", "spinnaker", "bowsprit", "ground" }.ToHashSet());
        }

        [Fact]
        public void PolarGivesNoForceInIronsAndJ80SpeedsOffTheWind()
        {
            // As JalroToScreenManager.LoadPolars reads it.
            JalroTo.Polars.Polars polars;
            using (var tex = content.Load<Texture2D>("Polars/j80polar"))
            {
                var data = new Color[tex.Width * tex.Height];
                tex.GetData(data);
                polars = JalroTo.Polars.Polars.FromTexture(data, tex.Width, tex.Height);
            }

            // Boat speed in knots where the Vessel's drag balances the sail force, in a 10-knot wind.
            var s = new Settings();
            double Knots(double angle, enSails sails) => Math.Sqrt(s.PolarWindForseFactor / s.HullDragFactor
                * polars.GetForceOfWind(s.HullDragFactor, angle, 10 * s.PolarWindSpeedFactor, sails));

            Assert.Equal(0, polars.GetForceOfWind(s.HullDragFactor, 25, 10, enSails.MainJib));
            Assert.Equal(0, polars.GetForceOfWind(s.HullDragFactor, 25, 10, enSails.Spinnaker));
            Assert.InRange(Knots(45, enSails.MainJib), 5.5, 6.5);
            Assert.InRange(Knots(90, enSails.MainJib), 6.5, 7.5);
            Assert.InRange(Knots(140, enSails.Spinnaker), Knots(140, enSails.MainJib) + 1, 9);
            Assert.InRange(polars.GetVMG(10, true), 38, 48);
        }
    }
}
