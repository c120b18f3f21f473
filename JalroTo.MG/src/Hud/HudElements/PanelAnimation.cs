/*
 * Drives a panel's expand coefficient from 0 to 1 or from 1 to 0 along an eased timeline. Use
 * Start(gameTime, direction) to choose the direction, since calling the base Start alone keeps the
 * last one, which is Expand by default.
 */
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Elements.Animations;

namespace JalroTo.MG.Hud.HudElements
{
	public class PanelAnimation : JalroTo.MG.Hud.Elements.Animation
    {
        public enum Direction { Expand, Collapse}

		private readonly PanelElement panelElement;

		private Direction direction;

		public float Duration { get; set; }
		public ITimeline Timeline { get; set; }

		#region Ctor
		public PanelAnimation(HudRenderInfo renderInfo, PanelElement panelElement)
			: base(renderInfo)
		{
			this.panelElement = panelElement;
			Timeline = new EaseInTimeline();
			// By default a full expand or collapse takes 0.2 seconds.
			Duration = 0.2f;
		}
		#endregion
		
		public void Start(GameTime gameTime, Direction direction)
		{
			this.direction = direction;
			Start(gameTime);
		}
		protected override void OnRunning(GameTime engineTime)
		{
			base.OnRunning(engineTime);
			// progress is the eased value in [0,1] since StartTime; the animation stops once the panel
			// reports it is fully expanded or collapsed, not when time runs out.
			var progress = Timeline.GetValue(Duration, StartTime.TotalSeconds, engineTime.TotalGameTime.TotalSeconds);
			if (direction == Direction.Expand)
			{
				panelElement.PanelExpandCoeff = (float)progress;
				if (panelElement.State == PanelElement.PanelState.Expanded)
					Finish(engineTime);
			}
			else
			{
				// Collapse runs the same curve in reverse: a progress of 0.25 gives a coefficient
				// of 0.75.
				panelElement.PanelExpandCoeff = 1f - (float) progress;
				if (panelElement.State == PanelElement.PanelState.Collapsed)
					Finish(engineTime);
			}
		}
	}
}
