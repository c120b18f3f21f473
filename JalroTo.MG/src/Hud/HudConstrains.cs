using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud
{
	public static class HudConstrains
	{
		public const float PreferredPanelWidth = 447f;

		/// <summary>
		/// The wheel height is three inches converted to DIP units, capped at 90% of the screen
		/// height. The wheel width is a third of that height, and the maximum panel width is the
		/// screen width minus two wheel widths.
		/// </summary>
		public static float GetWheelHeight(HudRenderInfo renderInfo)
		{
			var height = renderInfo.ScreenDensity.Inch2Dip(3);

			return MathHelper.Clamp(height, 0.0f, 0.9f * renderInfo.HeightDip);
		}

		public static float GetWheelWidth(HudRenderInfo renderInfo)
		{
			return GetWheelHeight(renderInfo) / 3;
		}

		public static float GetMaxPanelWidth(HudRenderInfo renderInfo)
		{
			return renderInfo.WidthDip - GetWheelWidth(renderInfo) * 2;
		}
	}
}
