using Android.App;
using Android.OS;
using Microsoft.Xna.Framework;

namespace JalroTo.AndroidApp
{
	/// <summary>
	/// The launcher activity: creates the platform services and the game, and runs it.
	/// </summary>
	[Activity(Label = "@string/ApplicationName"
	          , MainLauncher = true
	          , Icon = "@drawable/icon"
	          , ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape
		)]
	public class LobbyActivity : AndroidGameActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			Game.Activity = this;
			var platformServices = new AndroidPlatformServices (this);
			var game = new JalroTo.MG.JalroToScreenManager (platformServices);
			game.Run ();
		}
	}
}
