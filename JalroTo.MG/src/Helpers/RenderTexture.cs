/*
 * Holds a textured BasicEffect and applies its first pass with an orthographic projection measured
 * in the HUD's device-independent units.
 */
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud;

namespace JalroTo.MG.Helpers
{
	public class RenderTexture
	{
		private BasicEffect effect;

		public RenderTexture(Texture2D texture, GraphicsDevice graphicsDevice)
		{
			effect = new BasicEffect(graphicsDevice);
			effect.TextureEnabled = true;
			effect.Texture = texture;
		}

		public void Apply(HudRenderInfo RenderInfo)
		{
			effect.World = Microsoft.Xna.Framework.Matrix.Identity;
			effect.View = Microsoft.Xna.Framework.Matrix.Identity;

			// Bottom is HeightDip and top is 0, so the origin sits at the top-left and Y grows
			// downward.
			effect.Projection = Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0, RenderInfo.WidthDip, RenderInfo.HeightDip, 0, -1, 1);

			effect.CurrentTechnique.Passes[0].Apply();

		}
	}
}
