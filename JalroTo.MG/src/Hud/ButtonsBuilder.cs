/*
 * Builds the HUD's round and slider buttons from loaded models and textures and places them on one
 * shared layout. Every builder first calls CalculateButtonPos with the same render info, so all
 * buttons get the same diameter and anchor positions. Each builder then scales a coloured base
 * model, sizes a white round cap at 80% of the diameter and sets it inside the base, and wraps
 * them in the button type. Spinnaker and autopilot sit on the TopButtonY row at the left and right
 * edges, horn and free sails on the BottomButtonY row, and the penalty button is placed from a
 * caller-supplied topY.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.HudElements;

namespace JalroTo.MG.Hud
{
	public static class ButtonsBuilder
	{
		#region Public methods

		/// <summary>
		/// Derives every anchor from a 3-inch area diameter in dip, so buttons keep a physical size
		/// across screen densities. Example: area 300 dip and aspect 1.5 give ratio 0.2 and
		/// diameter 60, with left 84, bottom 30 and top 240; in ButtonMode left becomes 15, bottom
		/// 15 and top 225.
		/// </summary>
		public static ButtonPosSettings CalculateButtonPos(HudRenderInfo renderInfo)
		{
			var areaDiameterDip = renderInfo.ScreenDensity.Inch2Dip(3.0f); // 3 inch
			// The cap keeps the area within short screens: with HeightDip 300 the area can be at
			// most 270 dip, however dense the display.
			areaDiameterDip = MathHelper.Clamp(areaDiameterDip, 0, 0.9f * renderInfo.HeightDip);
			var diameterRatio = 0.3f / renderInfo.Aspect;
			var diameter = diameterRatio * areaDiameterDip;
			var left = 0.28f * areaDiameterDip;
			// Right is the X of the right edge, mirroring the left margin, so builders subtract
			// the button width from it to right-align.
			var right = renderInfo.WidthDip - left;
			var bottom = 0.1f * areaDiameterDip;
			var gestureControlTop = 0.8f * areaDiameterDip;
			// ButtonMode pulls the buttons closer to the screen edges and lowers the top row
			// slightly.
			if (renderInfo.ButtonMode)
			{
				left = 0.05f * areaDiameterDip;
				right = renderInfo.WidthDip - left;
				bottom = 0.05f * areaDiameterDip;
				gestureControlTop = 0.75f * areaDiameterDip;
			}
			
			return new ButtonPosSettings
			{
				Diameter = diameter,
				Left = left,
				Right = right,
				BottomButtonY = bottom,
				TopButtonY = gestureControlTop
			};
		}

		public static SpinnakerButton BuildSpinnakerButton(HudRenderInfo renderInfo, ContentManager content)
		{
			var btnPos = CalculateButtonPos(renderInfo);

			var modelSpinnaker = new ModelElement(renderInfo, content.Load<Model>(@"Models/bottomSpinnaker"));
			// The unit bounding box is set before scaling, so the scale call has the model's
			// extent to work from.
			modelSpinnaker.BoundingBox = new Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
			modelSpinnaker.ScaleToWidthAspect(btnPos.Diameter);
			modelSpinnaker.DiffuseColor = HudColors.Blue.ToVector3();
			modelSpinnaker.Alpha = HudColors.ButtonsAlpha;

			var modelButtonRound = new ModelElement(renderInfo, content.Load<Model>(@"Models/buttonRound"));
			modelButtonRound.BoundingBox = new Aabb2(-0.5f, -0.48f, 0.5f, 0.48f);
			modelButtonRound.ScaleToWidthAspect(btnPos.Diameter*0.8f);
			// The cap's position is local to the button, and these offsets centre it in the base:
			// with diameter 60 the cap is 48 wide and sits 6 in from the left.
			modelButtonRound.X = (modelSpinnaker.Width - modelButtonRound.Width) / 2f;
			modelButtonRound.Y = (modelSpinnaker.Height - modelButtonRound.Height) / 2f;
			modelButtonRound.DiffuseColor = Color.White.ToVector3();
			modelButtonRound.Alpha = HudColors.ButtonsAlpha;

			var result = new SpinnakerButton(renderInfo, 
				modelSpinnaker,
				modelButtonRound,
				content.Load<Texture2D>(@"Textures/spinnakerDown"),
				content.Load<Texture2D>(@"Textures/spinnakerUp"));
			// The button takes the base model's size, so its own bounds cover the whole base
			// rather than just the cap.
			result.Width = modelSpinnaker.Width;
			result.Height = modelSpinnaker.Height;
			result.X = btnPos.Left;
			result.Y = btnPos.TopButtonY;
			result.Alpha = HudColors.ButtonsAlpha;
			// The base is handed to the constructor while only the cap is added here as a child.
			result.AddChild(modelButtonRound);
			return result;
		}

		public static HornButton BuildHornButton(HudRenderInfo renderInfo, ContentManager content)
		{
			var btnPos = CalculateButtonPos(renderInfo);

			var modelSpinnaker = new ModelElement(renderInfo, content.Load<Model>(@"Models/bottomSpinnaker"));
			modelSpinnaker.BoundingBox = new Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
			modelSpinnaker.ScaleToWidthAspect(btnPos.Diameter);
			modelSpinnaker.DiffuseColor = HudColors.Blue.ToVector3();
			modelSpinnaker.Alpha = HudColors.ButtonsAlpha;

			var modelButtonRound = new ModelElement(renderInfo, content.Load<Model>(@"Models/buttonRound"));
			modelButtonRound.BoundingBox = new Aabb2(-0.5f, -0.48f, 0.5f, 0.48f);
			modelButtonRound.ScaleToWidthAspect(btnPos.Diameter * 0.8f);
			modelButtonRound.X = (modelSpinnaker.Width - modelButtonRound.Width) / 2f;
			modelButtonRound.Y = (modelSpinnaker.Height - modelButtonRound.Height) / 2f;
			modelButtonRound.DiffuseColor = Color.White.ToVector3();
			modelButtonRound.Alpha = HudColors.ButtonsAlpha;

			var result = new HornButton(renderInfo,
				modelSpinnaker,
				modelButtonRound,
				content.Load<Texture2D>(@"Textures/hornOver"),
				content.Load<Texture2D>(@"Textures/horn"));
			result.Width = modelSpinnaker.Width;
			result.Height = modelSpinnaker.Height;
			result.X = btnPos.Right - result.Width;
			result.Y = btnPos.BottomButtonY;
			result.Alpha = HudColors.ButtonsAlpha;
			result.AddChild(modelButtonRound);
			return result;
		}

		public static AutopilotButton BuildAutopilotButton(HudRenderInfo renderInfo, ContentManager content)
		{
			var btnPos = CalculateButtonPos(renderInfo);
			
			var modelSpinnaker = new ModelElement(renderInfo, content.Load<Model>(@"Models/bottomSpinnaker"));
			modelSpinnaker.BoundingBox = new Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
			modelSpinnaker.ScaleToWidthAspect(btnPos.Diameter);
			modelSpinnaker.DiffuseColor = HudColors.Blue.ToVector3();
			modelSpinnaker.Alpha = HudColors.ButtonsAlpha;

			var modelButtonRound = new ModelElement(renderInfo, content.Load<Model>(@"Models/buttonRound"));
			modelButtonRound.BoundingBox = new Aabb2(-0.5f, -0.48f, 0.5f, 0.48f);
			modelButtonRound.ScaleToWidthAspect(btnPos.Diameter*0.8f);
			modelButtonRound.X = (modelSpinnaker.Width - modelButtonRound.Width) / 2f;
			modelButtonRound.Y = (modelSpinnaker.Height - modelButtonRound.Height) / 2f;
			modelButtonRound.DiffuseColor = Color.White.ToVector3();
			modelButtonRound.Alpha = HudColors.ButtonsAlpha;

			var result = new AutopilotButton(renderInfo,
				modelSpinnaker,
				modelButtonRound,
				content.Load<Texture2D>(@"Textures/AutopilotOn"),
				content.Load<Texture2D>(@"Textures/AutopilotOff"));
			result.Width = modelSpinnaker.Width;
			result.Height = modelSpinnaker.Height;
			result.X = btnPos.Right - result.Width;
			result.Y = btnPos.TopButtonY;
			result.Alpha = HudColors.ButtonsAlpha;
			result.AddChild(modelButtonRound);
			return result;
		}

		public static PenaltyButton BuildPenaltyButton(HudRenderInfo renderInfo, ContentManager content, float topY)
		{
			var btnPos = CalculateButtonPos(renderInfo);

			var modelSpinnaker = new ModelElement(renderInfo, content.Load<Model>(@"Models/bottomSpinnaker"));
			modelSpinnaker.BoundingBox = new Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
			modelSpinnaker.ScaleToWidthAspect(btnPos.Diameter);
			// The base is red, setting this button apart from the blue ones, and the cap gets one
			// fixed texture.
			modelSpinnaker.DiffuseColor = HudColors.Red.ToVector3();
			modelSpinnaker.Alpha = HudColors.ButtonsAlpha;

			var modelButtonRound = new ModelElement(renderInfo, content.Load<Model>(@"Models/buttonRound"));
			modelButtonRound.BoundingBox = new Aabb2(-0.5f, -0.48f, 0.5f, 0.48f);
			modelButtonRound.ScaleToWidthAspect(btnPos.Diameter * 0.8f);
			modelButtonRound.X = (modelSpinnaker.Width - modelButtonRound.Width)/2f;
			modelButtonRound.Y = (modelSpinnaker.Height - modelButtonRound.Height)/2f;
			modelButtonRound.DiffuseColor = Color.White.ToVector3();
			modelButtonRound.Alpha = HudColors.ButtonsAlpha;
			modelButtonRound.Texture = content.Load<Texture2D>(@"Textures/Recover");

			var result = new PenaltyButton(content, renderInfo, modelSpinnaker, modelButtonRound);
			result.Width = modelSpinnaker.Width;
			result.Height = modelSpinnaker.Height;
			// The button stays at the left margin when the gap between topY and the top row, less
			// one button height, exceeds two button heights; otherwise it moves right by 1.2
			// widths. Example: height 60 and TopButtonY 240 with topY 500 give 120 < 200, so X =
			// Left; with topY 350 it is 120 < 50, so X = Left + 72.
			if (result.Height*2f < topY - btnPos.TopButtonY - result.Height)
			{
				result.X = btnPos.Left;
				// In both cases Y is topY less 1.2 base widths, e.g. 500 − 72 = 428 for a 60-wide
				// base.
				result.Y = topY - modelSpinnaker.Width*1.2f;
			}
			else
			{
				result.X = btnPos.Left + result.Width*1.2f;
				result.Y = topY - modelSpinnaker.Width*1.2f;
			}
			return result;
		}

		public static FreeSailsButton BuildFreeSailsButton(HudRenderInfo renderInfo, ContentManager content)
		{
			var btnPos = CalculateButtonPos(renderInfo);

			var modelFreeSails = new ModelElement(renderInfo, content.Load<Model>(@"Models/bottomFreeSails"));
			modelFreeSails.BoundingBox = new Aabb2(-0.5f, -0.34265f, 0.5f, 0.34265f);
			// This base is scaled by height rather than width, so the diameter fixes its height
			// and the elongated bounding box makes it wider than tall.
			modelFreeSails.ScaleToHeightAspect(btnPos.Diameter);
			modelFreeSails.DiffuseColor = HudColors.Blue.ToVector3();
			modelFreeSails.Alpha = HudColors.ButtonsAlpha;

			var modelButtonRound = new ModelElement(renderInfo, content.Load<Model>(@"Models/buttonRound"));
			modelButtonRound.BoundingBox = new Aabb2(-0.5f, -0.48f, 0.5f, 0.48f);
			modelButtonRound.ScaleToWidthAspect(btnPos.Diameter * 0.8f);
			// One inset is used for both X and Y, so the cap sits the same distance from the
			// base's top and left edges.
			var delta = (modelFreeSails.Height - modelButtonRound.Height) / 2f;
			modelButtonRound.X = delta;
			modelButtonRound.Y = delta;
			modelButtonRound.DiffuseColor = Color.White.ToVector3();
			modelButtonRound.Alpha = HudColors.ButtonsAlpha;
			var startOffset = delta;
			// endOffset mirrors startOffset from the right edge, giving the range over which the
			// cap travels along the base.
			var endOffset = modelFreeSails.Width - delta - modelButtonRound.Width;

			var result = new FreeSailsButton(renderInfo, modelButtonRound,
				content.Load<Texture2D>(@"Textures/FreeSailsOff"),
				content.Load<Texture2D>(@"Textures/FreeSailsOn"),
				startOffset,
				endOffset);

			result.Width = modelFreeSails.Width;
			result.Height = modelFreeSails.Height;
			result.X = btnPos.Left;
			result.Y = btnPos.BottomButtonY;
			// FreeSailsButton receives only the cap, so both the base and the cap are attached
			// here.
			result.AddChild(modelFreeSails);
			result.AddChild(modelButtonRound);
			return result;
		}
		#endregion

		#region Public types
		/// <summary>
		/// Layout values in dip: Left is an X margin, Right the X of the right edge, and the two Y
		/// fields are the rows of the top and bottom buttons.
		/// </summary>
		public struct ButtonPosSettings
		{
			public float Diameter;
			public float Left, Right;
			public float TopButtonY, BottomButtonY;
		}
		#endregion
	}
}
