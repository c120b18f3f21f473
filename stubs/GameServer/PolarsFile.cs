// Stand-in for the game's server (stubs/GameServer): reads the boats' polar table from the game's
// polar texture (PNG), without a GraphicsDevice.
using System.IO;
using JalroTo.Polars;
using Microsoft.Xna.Framework;
using StbImageSharp;

namespace GameServer
{
	/// <summary>
	/// Loads JalroTo.MG's Polars/j80polar.png as Polars.FromTexture decodes it: each pixel's RGBA bytes are
	/// its packed value, so they are read untouched (no premultiplied alpha, no colour key).
	/// </summary>
	public static class PolarsFile
	{
		/// <summary>The PNG copied beside the program (see GameServer.csproj).</summary>
		public static string DefaultPath
		{
			get { return Path.Combine(System.AppContext.BaseDirectory, "j80polar.png"); }
		}

		/// <summary>Decodes the PNG at path into the boats' polars.</summary>
		public static Polars Load(string path)
		{
			ImageResult image;
			using (var stream = File.OpenRead(path))
			{
				image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
			}
			var data = new Color[image.Width * image.Height];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = new Color(image.Data[i * 4], image.Data[i * 4 + 1], image.Data[i * 4 + 2], image.Data[i * 4 + 3]);
			}
			return Polars.FromTexture(data, image.Width, image.Height);
		}
	}
}
