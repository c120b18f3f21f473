using Android.App;
using Android.OS;
using Microsoft.Xna.Framework;

namespace JalroTo.AndroidApp
{
	/// <summary>
	/// The launcher activity: creates the platform services and the game, and runs it; the songs are
	/// released while the activity is paused.
	/// </summary>
	[Activity(Label = "@string/ApplicationName"
	          , MainLauncher = true
	          , Icon = "@drawable/icon"
	          , ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape
		)]
	public class LobbyActivity : AndroidGameActivity
	{
		private AndroidPlatformServices platformServices;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			Game.Activity = this;
			platformServices = new AndroidPlatformServices (this);
			var game = new JalroTo.MG.JalroToScreenManager (platformServices);
			game.Run ();
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			platformServices.AndroidSoundProvider.ReleaseSongs ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			platformServices.AndroidSoundProvider.RestoreSongs ();
		}
	}
}
