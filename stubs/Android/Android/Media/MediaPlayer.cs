// Stand-in for Android's MediaPlayer. This device plays no sound through it: it keeps the player's state only.
using System;

namespace Android.Media
{
    /// <summary>Plays a sound file (here: keeps whether it would be playing).</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        /// <summary>Raised when an asynchronous preparation has finished.</summary>
        public event EventHandler Prepared;

        /// <summary>Whether playback starts over at the end.</summary>
        public bool Looping { get; set; }

        /// <summary>True from Start until Pause, Stop, Reset or Release.</summary>
        public bool IsPlaying { get; private set; }

        /// <summary>Sets the volume of each channel, 0 to 1.</summary>
        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        /// <summary>Sets the sound to play: length bytes of the file from offset.</summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
        }

        /// <summary>Gets ready to play; returns when ready.</summary>
        public void Prepare()
        {
        }

        /// <summary>Gets ready to play, then raises Prepared.</summary>
        public void PrepareAsync()
        {
            var prepared = Prepared;
            if (prepared != null)
            {
                prepared(this, EventArgs.Empty);
            }
        }

        /// <summary>Starts or resumes playing.</summary>
        public void Start()
        {
            IsPlaying = true;
        }

        /// <summary>Pauses playing.</summary>
        public void Pause()
        {
            IsPlaying = false;
        }

        /// <summary>Stops playing; the player must be prepared again.</summary>
        public void Stop()
        {
            IsPlaying = false;
        }

        /// <summary>Forgets the sound.</summary>
        public void Reset()
        {
            IsPlaying = false;
        }

        /// <summary>Frees the player.</summary>
        public void Release()
        {
            Reset();
        }
    }
}
