/*
 * Loads content assets from a folder chosen by screen density, by inserting the density name into
 * a two-part asset path.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace JalroTo.MG.Platform
{
	public static class ContentManagerDensityExtensions
	{
		public static T LoadDensityDependant<T>(this ContentManager contentManager, string assetName, ScreenDensity density)
		{
			var assetNameWithDensity = ApplyDensitySuffix(assetName, density);

			return contentManager.Load<T>(assetNameWithDensity);
		}

		private static string ApplyDensitySuffix(string assetPath, ScreenDensity density)
		{
			var assetParts = assetPath.Split('/');

			if (assetParts.Length != 2)
			{
				throw new ArgumentException("Invalid asset path. Now works only two parts path like Fonts/mainFont. Contact Dana for this");
			}

			// For example, "Fonts/mainFont" with a density named "hd" becomes "Fonts-hd/mainFont".
			// Any path without exactly one slash throws before this point.
			return string.Format("{0}-{1}/{2}", assetParts[0], density.Name, assetParts[1]);
		}
	}
}
