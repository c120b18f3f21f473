/*
 * Draws a single string with a SpriteFont as a HUD element. The element's size in
 * device-independent units is set from the measured text. Changing the text or font recomputes
 * both the size and a pixel offset for horizontal and vertical alignment. Changing either
 * alignment recomputes only the offset. Draw places the world position on screen, flips Y, adds
 * that offset, and can also draw a debug border.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Hud.Elements
{
	public class TextElement : BaseElement
	{
		private SpriteFont spriteFont;
		private String text;
		private TextHorizAlign textHorizAlign;
		private TextVertAlign textVertAlign;

		private Vector2 alignScreenCorrection;

		public Color Color { get; set; }

		public TextElement(HudRenderInfo renderInfo, SpriteFont spriteFont)
			: base(renderInfo)
		{
			this.spriteFont = spriteFont;
			this.Color = Color.White;
		}

		public override void Draw(DrawElementContext context)
		{
			// The projected point has Y growing upward, so Y is flipped against HeightPixels for
			// SpriteBatch. The alignment offset is added, and then both coordinates are truncated
			// to whole pixels.
			var point = CalculateScreenXYPoint(CalculateWorldMatrix());
			point = new Vector2(point.X, RenderInfo.HeightPixels - point.Y);
			point = point + alignScreenCorrection;
			point.X = (int) point.X;
			point.Y = (int) point.Y;

			var scale = 1f;

			if (Text != null)
			{

				context.SpriteBatch.DrawString(spriteFont, Text, point, Color, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
			}

			if (DebugBorder)
			{
				DrawDebugInfoHelper.DrawBorders(
					context.SpriteBatch.GraphicsDevice,
					RenderInfo.ViewMatrix,
					RenderInfo.ProjectionMatrix,
					CalculateWorldMatrix(),
					0, 0, Width, Height);
			}
		}

		public String Text
		{
			get { return text; }
			set
			{
				// An unchanged value returns early, so the size and alignment are not measured
				// again.
				if (text == value)
				{
					return;
				}

				text = value;
				this.CalculateWidthHeight();
				this.CalculateAlignPos();
			}
		}

		public SpriteFont Font
		{
			get
			{
				return spriteFont;
			}

			set
			{
				if (spriteFont == value)
				{
					return;
				}

				spriteFont = value;
				this.CalculateWidthHeight();
				this.CalculateAlignPos();
			}
		}

		public TextHorizAlign TextHorizAlign
		{
			get { return textHorizAlign; }
			set
			{
				if (textHorizAlign == value)
				{
					return;
				}

				textHorizAlign = value;
				CalculateAlignPos();
			}
		}

		public TextVertAlign TextVertAlign
		{
			get { return textVertAlign; }
			set
			{
				if (textVertAlign == value)
				{
					return;
				}

				textVertAlign = value;
				CalculateAlignPos();
			}
		}

		private void CalculateWidthHeight()
		{
			var size = MeasureDipSize();

			Width = size.X;
			Height = size.Y;
		}

		private void CalculateAlignPos()
		{
			// For null or empty text the previous alignment offset stays as it was and is not
			// reset to zero.
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			var textScreenSize = spriteFont.MeasureString(text);

			float xCorrection = 0;
			float yCorrection = 0;

			// Offsets are in screen pixels. For example, text measuring 120 by 30 with
			// Center/Center gives a correction of (-60, -15).
			switch (textHorizAlign)
			{
				case TextHorizAlign.Left:
					xCorrection = 0;
					break;
				case TextHorizAlign.Center:
					xCorrection = -textScreenSize.X / 2;
					break;
				case TextHorizAlign.Right:
					xCorrection = -textScreenSize.X;
					break;
			}

			switch (textVertAlign)
			{
				case TextVertAlign.Top:
					yCorrection = 0;
					break;
				case TextVertAlign.Center:
					yCorrection = -textScreenSize.Y / 2;
					break;
				case TextVertAlign.Bottom:
					yCorrection = -textScreenSize.Y;
					break;
				default:
					// Only the vertical switch throws on a value outside its three cases; the
					// horizontal switch leaves X at 0.
					throw new ArgumentOutOfRangeException();
			}

			alignScreenCorrection = new Vector2(xCorrection, yCorrection);
		}

		private Vector2 MeasureScreenSize()
		{
			if (string.IsNullOrEmpty(text))
			{
				return Vector2.Zero;
			}

			return spriteFont.MeasureString(text);
		}

		/// <summary>
		/// Each pixel dimension is truncated to an int before it is converted to DIP units.
		/// </summary>
		private Vector2 MeasureDipSize()
		{
			var screenSize = MeasureScreenSize();

			return new Vector2(RenderInfo.Pixel2Dip((int) screenSize.X),
									RenderInfo.Pixel2Dip((int) screenSize.Y));
		}

		public override float VectorScale
		{
			// Setting VectorScale always throws.
			set { throw new NotSupportedException("TextElement doesn't support VectorScale"); }
		}
	}
}
