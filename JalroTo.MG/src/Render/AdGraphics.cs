/*
 * Loads an updateable ad texture, then fixes a screen quad for it once at load time. The quad is
 * centered horizontally and sits just above the HUD's bottom panel. Draw renders that quad through
 * a textured BasicEffect with a top-left-origin DIP projection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud;
using JalroTo.MG.Input;

namespace JalroTo.MG.Render
{
	public class AdGraphics
	{
		private Quad AdQuad;
		BasicEffect effect;

		private UpdateableResource<Texture2D> adTexture;

		public void LoadContent(ContentManager Content, HudViewDrawableGameComponent hudComponent, GraphicsDevice graphicsDevice)
		{
			adTexture = ((ContentManagerWithCache)Content).LoadUpdateable<Texture2D>("Textures/gameAD");
			// The updateable resource is then overwritten with an image loaded from the .png file;
			// UpdateManually ignores null, so a failed load keeps the content asset.
			adTexture.UpdateManually(((ContentManagerWithCache)Content).LoadImageFile("Textures/gameAD.png", graphicsDevice));



			Texture2D texture = adTexture.Resource;


			// The width is three fifths of the screen, and the height keeps the texture's aspect
			// ratio. For example, a screen width of 500 and a 600×200 texture give adWidth 300,
			// adHeight 100 and x0 100.
			var adWidth = 3*hudComponent.HudRenderInfo.WidthDip/5;
			var adHeight = adWidth * texture.Height / texture.Width;
			var x0 = 0 + (hudComponent.HudRenderInfo.WidthDip - adWidth)/2;
			var y0 = hudComponent.HudRenderInfo.HeightDip - hudComponent.BottomPanelY - adHeight;
			
			// The quad's layout is computed only here, so a later texture of a different size is
			// stretched to this rectangle.
			AdQuad = new Quad(x0, y0 + adHeight, x0 + adWidth, y0);

			effect = new BasicEffect(graphicsDevice);
			effect.TextureEnabled = true;
		}

		public void Draw(GraphicsDevice graphicsDevice, HudRenderInfo hudRenderInfo)
		{
			// The texture is read again on each draw, so a reloaded resource shows up without
			// reloading content.
			effect.Texture = adTexture.Resource;

			effect.World = Matrix.Identity;
			effect.View = Matrix.Identity;

			effect.Projection = Matrix.CreateOrthographicOffCenter(0, hudRenderInfo.WidthDip, hudRenderInfo.HeightDip, 0, -1, 1);

			effect.CurrentTechnique.Passes[0].Apply();
			AdQuad.Draw(graphicsDevice);


		}
	}
}
