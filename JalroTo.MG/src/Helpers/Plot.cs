/*
 * Plot declares a lifecycle: construct it with a vertex count and a value range, load content with
 * a graphics device, activate it, add colored values, and draw with HUD render info.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud;

namespace JalroTo.MG.Helpers
{
	public class Plot
	{
		public Plot (int vertsCount, double minValue, double maxValue)
		{
		}

		public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
		{
		}

		public void Activate()
		{
		}

		public void AddValue( double value, Color color)
		{
		}

		public void Draw( HudRenderInfo RenderInfo, GraphicsDevice graphicsDevice)
		{
		}
	}
}
