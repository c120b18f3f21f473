/*
 * Holds the shared palette and opacity values for the HUD as static members, so HUD code can refer
 * to one set of colours.
 */
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud
{
	public static class HudColors
	{		
		public const float Alpha = 0.7f;
		public const float ButtonsAlpha = 0.6f;

		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color Blue = new Color(11, 50, 91);
		public static readonly Color Green = new Color(100, 255, 150);
		public static readonly Color Red = new Color(255, 12, 15);
		public static readonly Color Gray = new Color(150, 150, 150);
		public static readonly Color Yellow = new Color(255, 255, 0);
		public static readonly Color White = new Color(255, 255, 255);
		public static readonly float OverlapAlpha=0.1f;

		public static readonly Color LobbyBackground = new Color(30, 47, 63);
        public static readonly Color GameBackground = new Color(150, 197, 217);

        /// <summary>
        /// Multiplying a Color by a float scales all four channels, including alpha, so 0.8 gives a
        /// premultiplied colour at 80% strength.
        /// </summary>
        public static readonly Color HeadVector = new Color(150, 197, 217) * 0.8f;
        public static readonly Color HeadVector16on = new Color(255, 96, 96) * 0.8f;

        /// <summary>
        /// Black times 0.4 keeps RGB at zero and leaves only alpha at 40%, which darkens whatever
        /// lies beneath.
        /// </summary>
        public static readonly Color RudderVector = new Color(0, 0, 0) * 0.4f;

		public static readonly Color WindShadow = new Color(255, 255, 255);
        public static readonly Color WindShadowBlowUp = new Color(0, 255, 255);
	}
}
