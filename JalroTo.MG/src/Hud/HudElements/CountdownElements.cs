/*
 * Shows a full-screen race countdown: the digits 9 down to 1 and then a start-text model, each
 * shrinking toward the screen centre as its progress runs from 0 to 1. SetCountdownProgress picks
 * which model is visible, and SetCountdownElementProgress sizes and centres it. The
 * CountdownAnimation child is given a reference to this group.
 */
using System;
using JalroTo.Client.Logic;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud.Elements;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Hud.HudElements
{
	public class CountdownElements : GroupElement
	{
		private const float MinHeightPercent = 0.5f;
		private const float MaxHeightPercent = 2.0f;
		private VectorCharacterElement vectorChar;
		private ModelElement startTextModel;
		private CountdownAnimation animation;
		
		public CountdownElements(ContentManager content, HudRenderInfo renderInfo, ISailSounds sailSounds)
			: base(renderInfo)
		{
			CreateLayout(content, sailSounds);
		}
		
		private void CreateLayout(ContentManager content, ISailSounds sailSounds)
		{
			X = 0;
			Y = 0;
			Width = RenderInfo.WidthDip;
			Height = RenderInfo.HeightDip;
			Name = "countdown";

			vectorChar = new VectorCharacterElement(RenderInfo, content.Load<Model>("Models/fontRoboto"));
			vectorChar.Char = "9";
			vectorChar.Visible = false;
			vectorChar.DiffuseColor = HudColors.White.ToVector3();
			vectorChar.Alpha = HudColors.OverlapAlpha;

			startTextModel = new ModelElement(RenderInfo, content.Load<Model>("Models/startText"));
			startTextModel.BoundingBox = new Aabb2(-0.5f, -0.174016f, +0.5f, +0.174016f);
			startTextModel.Visible = false;
			startTextModel.DiffuseColor = HudColors.White.ToVector3();
			startTextModel.Alpha = HudColors.OverlapAlpha;
			
			animation = new CountdownAnimation(RenderInfo, this, sailSounds);

			AddChild(vectorChar);
			AddChild(startTextModel);
			AddChild(animation);
		}
		
		internal void SetCountdownProgress(uint elementIndex, float progress)
		{
			// Index 0 shows 9 and index 8 shows 1. Index 9 shows the start text, and any larger
			// index hides both models.
			if (elementIndex < 9)
			{
				startTextModel.Visible = false;
				vectorChar.Visible = true;
				vectorChar.Char = (9-elementIndex).ToString();
				SetCountdownElementProgress(vectorChar, progress);
			}
			else if (elementIndex == 9)
			{
				startTextModel.Visible = true;
				vectorChar.Visible = false;
				SetCountdownElementProgress(startTextModel, progress);
			}
			else
			{
				startTextModel.Visible = false;
				vectorChar.Visible = false;
			}
		}
		
		private void SetCountdownElementProgress(ModelElement element, float curProgress)
		{
			// Height runs from twice the screen height at progress 0 to half of it at progress 1.
			// With screen height 400 and width 600, Aspect 2 keeps the minimum at 200, and
			// progress 0.5 gives 800 + (200 - 800) * 0.5 = 500. Aspect 3 would give a width of
			// 600, over 540, so the minimum drops to 540 / 3 = 180.
			float minYHeight = (RenderInfo.HeightDip * MinHeightPercent);
			float maxYHeight = (RenderInfo.HeightDip * MaxHeightPercent);
			var minSize = minYHeight * element.BoundingBox.Aspect;
			if (minSize > RenderInfo.WidthDip*0.9f)
			{
				 minYHeight = RenderInfo.WidthDip*0.9f/element.BoundingBox.Aspect;
			}
			var curHeightYDip = maxYHeight + ( minYHeight - maxYHeight  ) * curProgress;
			element.Visible = true;
			element.ScaleToHeightAspect(curHeightYDip);
			// Centring relies on the Width and Height left by ScaleToHeightAspect.
			element.X = (RenderInfo.WidthDip - element.Width)/2;
			element.Y = (RenderInfo.HeightDip - element.Height)/2;
		}

		public CountdownAnimation Animation {
			get {
				return animation;
			}
		}
	}
}
