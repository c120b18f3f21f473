/*
 * Assembles the message box from a title, an OK button and a translucent black background, and
 * provides CreateButton for blue text buttons. Build sizes and centres the box from the screen
 * dimensions in dip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.HudElements;

namespace JalroTo.MG.Hud
{
	public static class MessageBoxBuilder
	{
		#region Consts

		private const float ButtonWidthDip = 70f;

		#endregion Consts

		#region Public methods

		public static MessageBoxElement Build(HudRenderInfo renderInfo, ContentManager content)
		{
			var ok = CreateButton(renderInfo, content, "OK");
			ok.TouchAreaAddCoeff = 1.1f;
			var title = new TextElement(renderInfo, HudFonts.RobotoVeryBig.GetSpriteFont(content, renderInfo.ScreenDensity));
			title.Color = Color.DarkBlue;
			var background = new ModelElement(renderInfo, content.Load<Model>(@"Models/rectangle"));
			background.BoundingBox = new Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
			// The background is set at the screen centre, and its bounding box is centred on the
			// origin.
			background.X = renderInfo.WidthDip / 2f;
			background.Y = renderInfo.HeightDip / 2f;
			background.Alpha = 0.4f;
			background.DiffuseColor = HudColors.Black.ToVector3();

			var result = new MessageBoxElement(renderInfo, title, ok, background);
			// The box is half the screen wide and 150 dip tall, centred horizontally on a quarter
			// of the screen height. Example: an 800×480 dip screen gives width 400, X 200 and Y
			// 120 − 75 = 45.
			result.Width = renderInfo.WidthDip / 2f;
			result.Height = 150f;
			result.X = renderInfo.WidthDip / 2f - result.Width/2f;
			result.Y = renderInfo.HeightDip / 4f - result.Height/2f;
			// The OK button is centred within the box width.
			ok.X = (result.Width - ok.Width)/2f;
			return result;
		}

		#endregion Public methods

		#region Helper methods

		/// <summary>
		/// The back plate is scaled to 70 dip wide, and the label is centred over it.
		/// </summary>
		public static TextButtonElement CreateButton(HudRenderInfo renderInfo, ContentManager content, string text)
		{
			var back = new ModelElement(renderInfo, content.Load<Model>(@"Models/button"));
			back.BoundingBox = new Aabb2(-0.5f, -0.239075f, 0.5f, 0.239075f);
			back.ScaleToWidthAspect(ButtonWidthDip);
			back.DiffuseColor = HudColors.Blue.ToVector3();
			var title = new TextElement(renderInfo, HudFonts.RobotoNormal.GetSpriteFont(content, renderInfo.ScreenDensity));
			title.Text = text;
			title.X = back.Width / 2f;
			// The label's Y is the plate's middle plus half the text height.
			title.Y = (back.Height + title.Height) / 2f;
			title.TextHorizAlign = TextHorizAlign.Center;

			var result = new TextButtonElement(renderInfo, back, title);
			result.Width = back.Width;
			result.Height = back.Height;
			result.AddChild(back);
			result.AddChild(title);

			return result;
		}

		#endregion Helper methods
	}
}
