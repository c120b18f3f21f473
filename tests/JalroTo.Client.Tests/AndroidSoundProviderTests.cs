/*
 * Checks that a looped song loaded through AndroidSoundProvider is still playing after a
 * ReleaseSongs then RestoreSongs pair and after a later pause and play, and that releasing and
 * restoring again once the song is disposed completes without an exception.
 */
using System;
using System.IO;
using JalroTo.Client.Sound;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace JalroTo.Client.Tests
{
    public class AndroidSoundProviderTests
    {
        [Fact]
        public void SongsPlayOnAfterPauseAndResumeAndAreLeftAloneOnceDisposed()
        {
            Game.Activity = new AndroidGameActivity();
            var file = Path.Combine(AppContext.BaseDirectory, "Content", "Sounds", "testSong.wav");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Writes 44 bytes at the wav path that LoadSong's name "Sounds/testSong" points to
            // under the Content root, so the load has a file to open.
            File.WriteAllBytes(file, new byte[44]);
            var provider = new AndroidSoundProvider();
            var song = provider.LoadSong(new ContentManager(new GameServiceContainer(), "Content"), "Sounds/testSong");

            song.IsLooped = true;
            song.Play();
            provider.ReleaseSongs();
            provider.RestoreSongs();
            Assert.Equal(SoundState.Playing, song.State);
            song.Pause();
            song.Play();
            Assert.Equal(SoundState.Playing, song.State);

            song.Dispose();
            provider.ReleaseSongs();
            provider.RestoreSongs();
        }
    }
}
