/*
 * Slider is a control that holds marker and bar textures, a current value and its minimum and
 * maximum, all as settable auto-properties.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Controls
{
    public class Slider : ControlBase
    {
        public Texture2D MarkerTexture { get; set; }
        public Texture2D BarTexture { get; set; }

        public float MinValue { get; set; }
        public float MaxValue { get; set; }

        public float Value { get; set; }
    }
}
