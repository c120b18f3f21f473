/*
 * Plays an app asset through an Android MediaPlayer behind ISound, with a reset event that records
 * whether the player is prepared. Construction and RestoreSong prepare synchronously and set the
 * event. Stop clears it and prepares asynchronously, and the Prepared event sets it again.
 * ReleaseSong frees the player and keeps its last state, so RestoreSong can rebuild the player and
 * resume.
 */
using System;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using JalroTo.Logging;

namespace JalroTo.Client.Sound
{
	public class AndroidSongImpl : ISound
	{
		private readonly ILogger log = LogManager.GetLogger("SongImplAndroid");

		private MediaPlayer androidPlayer;
		private readonly string filename;
		private bool isPaused = false;

		private ManualResetEventSlim isPrepared;

		/// <summary>
		/// Captured by ReleaseSong so that RestoreSong knows whether to call Play again.
		/// </summary>
		private SoundState prevState;
		private bool disposed;

		public AndroidSongImpl(string filename)
		{
			this.filename = filename;
            isPrepared = new ManualResetEventSlim(false);
			CreateAndroidPlayer();
		}

		public void Play()
		{
			// Starts, resumes a paused song or restarts a finished one, only if prepared (Stop
			// prepares again), and never blocks.
			if (isPrepared.Wait(0))
			{
				isPaused = false;
				// Looping and volume reach the player only here, so changing IsLooped or Volume
				// mid-song takes effect at the next Play.
				androidPlayer.Looping = IsLooped;
				androidPlayer.SetVolume(Volume, Volume);
				androidPlayer.Start();
			}
			else
			{
				log.Warn("Performance warn. Can not start is not ready yet");
			}
		}

		public void Pause()
		{
			isPaused = true;
			androidPlayer.Pause();
		}

		public void Stop()
		{
			isPaused = false;
			androidPlayer.Stop();
            // A stopped MediaPlayer must be prepared again before it can start; until OnPrepared
            // fires, Play only logs a warning.
            StartPrepareAsync();
		}

	    private void StartPrepareAsync()
	    {
	        isPrepared.Reset();
	        androidPlayer.PrepareAsync();
	    }

	    private void CreateAndroidPlayer()
		{
			androidPlayer = new MediaPlayer ();
			androidPlayer.Prepared+= OnPrepared;
			using (AssetFileDescriptor fd = Game.Activity.Assets.OpenFd (filename))
			{
				if (fd != null)
				{
					androidPlayer.Reset();
					androidPlayer.SetDataSource (fd.FileDescriptor, fd.StartOffset, fd.Length);
					androidPlayer.Prepare ();
					// Prepare has returned, so the player can start now; if the descriptor is null
					// the event stays unset and Play only warns.
					isPrepared.Set ();
				}
			}
		}

		private void ReleaseAndroidPlayer()
		{
			if(androidPlayer != null)
			{
				androidPlayer.Prepared -= OnPrepared;
				androidPlayer.Release ();
				androidPlayer.Dispose ();
				androidPlayer = null;
			}
		}

		private void OnPrepared(object sender, EventArgs e) {
			isPrepared.Set ();
		}

		public void ReleaseSong()
		{
			// Nothing to release once disposed (SailSounds disposes its sounds when the content unloads).
			if (disposed)
			{
				return;
			}
			// Read before the player is released, because State queries the player.
			prevState = State;
			isPaused = false;
			isPrepared.Reset ();

			ReleaseAndroidPlayer();
		}

		public void RestoreSong()
		{
			if (disposed)
			{
				return;
			}
			CreateAndroidPlayer ();
			if (prevState == SoundState.Playing)
			{
				Play ();
			}
		}

		public bool IsLooped { get; set; }
		public float Volume { get; set; }
		public SoundState State
		{
			get
			{
				// Checked first, since a paused player also reports not playing and would
				// otherwise read as Stopped.
				if (isPaused)
				{
					return SoundState.Paused;
				}
				if (!androidPlayer.IsPlaying)
				{
					return SoundState.Stopped;
				}
				return SoundState.Playing;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					ReleaseAndroidPlayer ();
                    isPrepared.Dispose();
				    isPrepared = null;
				}

				disposed = true;
			}
		}

		~AndroidSongImpl() {
			Dispose(false);
		}
		#endregion IDisposable Members
	}
}
