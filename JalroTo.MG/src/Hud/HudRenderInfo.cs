/*
 * Holds the HUD camera matrices, the screen size in pixels and the device layout, and converts
 * between pixels and density-independent units using the screen density.
 */
using Microsoft.Xna.Framework;
using System.Diagnostics;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Hud
{
	public class HudRenderInfo
	{
	    public Matrix ProjectionMatrix { get; set; }

	    public Matrix ViewMatrix { get; set; }

	    public int WidthPixels { get; set; }

	    public int HeightPixels { get; set; }

		public int Dip2Pixel(float dip)
		{
			// Truncates toward zero: at density 2, 10.7 dip gives 21 pixels, and 300 pixels give
			// 150 dip.
			return (int)(dip * ScreenDensity.Density);
		}
		
		public float Pixel2Dip(float pixel)
		{
			return pixel / ScreenDensity.Density;
		}

		public float WidthDip
		{
			get {
				return Pixel2Dip(WidthPixels);
			}
		}
		
		public float HeightDip
		{
			get{
				return Pixel2Dip(HeightPixels);
			}
		}

		public float Aspect
		{
			get {
				// Checked only in debug builds.
				Debug.Assert(HeightPixels > 0);
				return ((float)WidthPixels) / HeightPixels;
			}
		}

		public ScreenDensity ScreenDensity
		{
			get;
			set;
		}
		
		public DeviceLayoutType LayoutType
		{
			get;
			set;
		}
		
		public bool IsTablet
		{
			get {
				return LayoutType == DeviceLayoutType.Tablet;
			}
		}

		public bool IsPhone
		{
			get {
				return LayoutType == DeviceLayoutType.Phone;
			}
		}

		public bool ButtonMode
		{
			get;
			set;
		}
	}
}
