/*
 * Draws a progress bar as an outer rectangle with a smaller inner rectangle whose width follows
 * Progress. Layout is recomputed in Update, so property changes show only after the next Update.
 */
using System;
using JalroTo.MG.Hud.Elements;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.HudElements
{
	public class ProgressBarElement : GroupElement
	{
		private readonly RectangleElement externalRect;
		private readonly RectangleElement internalRect;
		
		public float Progress { get; set; }
		
		public Color ExternalColor
		{
			get { return externalRect.Color; }
			set
			{
				externalRect.Color = value;
			}
		}
		
		public Color InternalColor
		{
			get { return internalRect.Color; }
			set
			{
				internalRect.Color = value;
			}
		}
		
		public float InternalRectHeightPercent { get; set; }
		public float InternalRectWidthPercent { get; set; }
		
		public ProgressBarElement (HudRenderInfo renderInfo)
			: base(renderInfo)
		{
			Progress = 1;
			InternalRectHeightPercent = 0.7f;
			InternalRectWidthPercent = 0.9f;
			externalRect = new RectangleElement(renderInfo);
            internalRect = new RectangleElement(renderInfo);

            AddChild(externalRect);
            AddChild(internalRect);         
		}

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The inner rectangle is centred at full progress and otherwise shrinks toward its
            // left edge. With Width 200, Height 40 and the default percents it sits at X 10 and Y
            // 6 with height 28, and Progress 0.5 gives it a width of 90 out of 180. Progress is
            // not clamped.
            float curWidth = Width * InternalRectWidthPercent;
            float curHeight = Height * InternalRectHeightPercent;


            internalRect.X = (Width - curWidth) / 2;
            internalRect.Y = (Height - curHeight) / 2;

            internalRect.Width = curWidth * Progress;
            internalRect.Height = curHeight;

            externalRect.Width = Width;
            externalRect.Height = Height;

        }
	}
}
