using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace JalroTo.Client.Sound
{
	/// <summary>
	/// Sounds on Android: effects as XNA sound effects, songs played by the Android media player
	/// from the asset file "&lt;content root&gt;/&lt;asset&gt;.wav". The songs are kept so they can
	/// be released while the activity is paused and restored when it resumes.
	/// </summary>
	public class AndroidSoundProvider : ISoundProvider
	{
		private const string SongFileExtension = ".wav";

		private readonly List<AndroidSongImpl> songs = new List<AndroidSongImpl>();

		public ISound LoadSong(ContentManager contentManager, string assetName)
		{
			var song = new AndroidSongImpl(Path.Combine(contentManager.RootDirectory, assetName + SongFileExtension));
			songs.Add(song);
			return song;
		}

		public ISound LoadSound(ContentManager contentManager, string assetName)
		{
			return new XactSound(contentManager.Load<SoundEffect>(assetName).CreateInstance());
		}

		/// <summary>
		/// Releases the songs' media players; call when the activity pauses.
		/// </summary>
		public void ReleaseSongs()
		{
			foreach (var song in songs)
			{
				song.ReleaseSong();
			}
		}

		/// <summary>
		/// Recreates the songs' media players and resumes those that were playing; call when the
		/// activity resumes.
		/// </summary>
		public void RestoreSongs()
		{
			foreach (var song in songs)
			{
				song.RestoreSong();
			}
		}
	}
}
