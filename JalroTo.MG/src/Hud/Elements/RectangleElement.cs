using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Hud.Elements
{
    /// <summary>
    /// Fills the element's screen rectangle with one colour through the shared sprite batch.
    /// </summary>
    public class RectangleElement : BaseElement
    {
        private Texture2D whitePixel;

        /// <summary>Fill colour.</summary>
        public Color Color { get; set; }

        public RectangleElement(HudRenderInfo renderInfo)
            : base(renderInfo)
        {
            Color = Color.White;
        }

        public override void Draw(DrawElementContext context)
        {
            if (whitePixel == null)
            {
                whitePixel = new Texture2D(context.GraphicsDevice, 1, 1);
                whitePixel.SetData(new[] { Color.White });
            }

            context.SpriteBatch.Draw(whitePixel, CalculateScreenRect(), Color);
        }
    }
}
