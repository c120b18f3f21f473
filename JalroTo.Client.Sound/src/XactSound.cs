/*
 * Adapts an XNA SoundEffectInstance to ISound by forwarding looping, volume, state, play, pause
 * and stop straight to the wrapped instance. Its only own state is the disposed flag, which makes
 * disposal run once.
 */
using Microsoft.Xna.Framework.Audio;

namespace JalroTo.Client.Sound
{
	/// <summary>
	/// A XNA audio implementation of ISound.
	/// </summary>
	public class XactSound : ISound
	{
		private readonly SoundEffectInstance soundEffect;
		private bool disposed;

		/// <summary>
		/// Create an instance of XactSound based on a SoundEffectInstance.
		/// </summary>
		/// <param name="soundEffect">The underlying SoundEffectInstance to use.</param>
		public XactSound(SoundEffectInstance soundEffect)
		{
			this.soundEffect = soundEffect;
		}

		public bool IsLooped
		{
			get
			{
				return soundEffect.IsLooped;
			}
			set
			{
				soundEffect.IsLooped = value;
			}
		}

		public float Volume
		{
			get
			{
				return soundEffect.Volume;
			}
			set
			{
				soundEffect.Volume = value;
			}
		}

		public SoundState State
		{
			get
			{
				return soundEffect.State;
			}
		}

		public void Play()
		{
			soundEffect.Play();
		}

		public void Pause()
		{
			soundEffect.Pause();
		}

		public void Stop()
		{
			soundEffect.Stop();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// The wrapped instance is disposed only on an explicit Dispose call, not when
					// the finalizer runs, since another finalizer may already have run on it.
					soundEffect.Dispose();
				}

				disposed = true;
			}
		}

		~XactSound()
		{
			Dispose(false);
		}
		#endregion IDisposable Members
	}
}
