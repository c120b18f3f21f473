using Microsoft.Xna.Framework.Content;

namespace JalroTo.Client.Sound
{
	/// <summary>
	/// Loads the game's sounds the way the platform plays them best.
	/// </summary>
	public interface ISoundProvider
	{
		/// <summary>
		/// A long, looping sound (music or a background noise).
		/// </summary>
		ISound LoadSong(ContentManager contentManager, string assetName);

		/// <summary>
		/// A short sound effect.
		/// </summary>
		ISound LoadSound(ContentManager contentManager, string assetName);
	}
}
