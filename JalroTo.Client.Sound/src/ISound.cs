using System;
using Microsoft.Xna.Framework.Audio;

namespace JalroTo.Client.Sound
{
	/// <summary>
	/// A sound the game can play, pause and stop, loop and set the volume of.
	/// </summary>
	public interface ISound : IDisposable
	{
		void Play();
		void Pause();
		void Stop();
		bool IsLooped { get; set; }
		/// <summary>0 to 1.</summary>
		float Volume { get; set; }
		SoundState State { get; }
	}
}
