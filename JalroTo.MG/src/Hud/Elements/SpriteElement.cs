/*
 * Draws one region of a texture into the element's screen rectangle, either through the shared
 * batch in the draw context or through a batch of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Hud.Elements
{
	public class SpriteElement : BaseElement
	{
		public SpriteBatch localSpriteBatch;
		
		public bool UseLocalBatch
		{
			get;
			set;
		}
		
		public Texture2D Texture
		{
			get;
			set;
		}
		
		public Rectangle SrcTextureRectangle {
			get;
			set;
		}
		
		public SpriteElement (HudRenderInfo renderInfo)
			: base(renderInfo)
		{
			UseLocalBatch = false;
		}
		
		public override void Draw (DrawElementContext context)
		{
			// Nothing is drawn until both a texture and a non-empty source rectangle are set.
			if (Texture == null || SrcTextureRectangle == Rectangle.Empty)
				return;

			var screenRect = CalculateScreenRect(CalculateWorldMatrix());
			
			var drawSpriteBatch = context.SpriteBatch;
			// The local batch is created on first use and wrapped in its own Begin and End, so it
			// draws with default batch settings. The shared batch is left for the caller to begin
			// and end.
			if (UseLocalBatch)
			{
				if (localSpriteBatch == null)
					localSpriteBatch = new SpriteBatch(context.GraphicsDevice);
				drawSpriteBatch = localSpriteBatch;
				drawSpriteBatch.Begin();
			}
			
			drawSpriteBatch.Draw(Texture, screenRect, SrcTextureRectangle, Color.White);
			
			if (DebugBorder)
			{
				DrawDebugInfoHelper.DrawBorders(drawSpriteBatch.GraphicsDevice, this.RenderInfo.ViewMatrix, this.RenderInfo.ProjectionMatrix,
				                  CalculateWorldMatrix(), 0, 0, Width, Height);
			}

			if (UseLocalBatch)
			{
				drawSpriteBatch.End();
			}
		}
						
		/// <summary>
		/// Multiplies its own scale by the parent's combined scale: a scale of 2 inside a parent
		/// scaled by 0.5 ends up at 1.
		/// </summary>
		public override Matrix CalculateScaleMatrix ()
		{
			var result = Matrix.CreateScale(VectorScale);
			if (Parent != null)
			{
				result = Matrix.Multiply(result, Parent.CalculateScaleMatrix());
			}
			return result;
		}
	}
}
