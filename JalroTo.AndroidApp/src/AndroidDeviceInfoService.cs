using System;
using Android.Content;
using JalroTo.MG.Platform;

namespace JalroTo.AndroidApp
{
	/// <summary>
	/// Screen size and density from the display metrics of the context.
	/// </summary>
	public class AndroidDeviceInfoService : IDeviceInfoService
	{
		private readonly ScreenDensity screenDensity;
		private readonly DeviceLayoutType deviceLayoutType;
		private readonly int widthPixels;
		private readonly int heightPixels;

		/// <summary>
		/// Reads the metrics once.
		/// </summary>
		public AndroidDeviceInfoService (Context context)
		{
			var metrics = context.Resources.DisplayMetrics;
			widthPixels = metrics.WidthPixels;
			heightPixels = metrics.HeightPixels;

			// The nearest named density at or above the device's.
			if (metrics.Density <= ScreenDensity.Ldpi.Density)
				screenDensity = ScreenDensity.Ldpi;
			else if (metrics.Density <= ScreenDensity.Mdpi.Density)
				screenDensity = ScreenDensity.Mdpi;
			else if (metrics.Density <= ScreenDensity.Hdpi.Density)
				screenDensity = ScreenDensity.Hdpi;
			else if (metrics.Density <= ScreenDensity.Xhdpi.Density)
				screenDensity = ScreenDensity.Xhdpi;
			else
				screenDensity = ScreenDensity.XXhdpi;

			// Android's tablet layouts start at a smallest width of 600 dp.
			deviceLayoutType = Math.Min (widthPixels, heightPixels) / metrics.Density >= 600 ? DeviceLayoutType.Tablet : DeviceLayoutType.Phone;
		}

		public ScreenDensity ScreenDensity {
			get { return screenDensity; }
		}

		public DeviceLayoutType DeviceLayoutType {
			get { return deviceLayoutType; }
		}

		/// <summary>
		/// A touch screen has no mouse pointer.
		/// </summary>
		public bool IsMouseVisible {
			get { return false; }
		}

		public int WidthPixels {
			get { return widthPixels; }
		}

		public int HeightPixels {
			get { return heightPixels; }
		}
	}
}
