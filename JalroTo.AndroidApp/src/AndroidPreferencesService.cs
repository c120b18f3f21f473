using Android.Content;
using JalroTo.MG.Platform;

namespace JalroTo.AndroidApp
{
	/// <summary>
	/// The player's settings in the shared preferences file "UpDown", the one SettingsActivity
	/// writes. Values are read once when created; a change is written on Save.
	/// </summary>
	public class AndroidPreferencesService : IPreferencesService
	{
		private readonly ISharedPreferences prefs;
		private readonly ISharedPreferencesEditor editor;
		private string playerName;
		private string authToken;
		private bool isFullscreen;
		private float masterVolume;
		private string serverAddress;
		private enMouseWheelMode mouseWheelMode;
		private int preRateHint;

		/// <summary>
		/// Reads the settings from the context's "UpDown" preferences.
		/// </summary>
		public AndroidPreferencesService (Context context)
		{
			prefs = context.GetSharedPreferences ("UpDown", FileCreationMode.Private);
			editor = prefs.Edit ();
			playerName = prefs.GetString ("PlayerName", "e-mail");
			authToken = prefs.GetString ("AuthToken", "");
			isFullscreen = prefs.GetBoolean ("IsFullscreen", true);
			masterVolume = prefs.GetFloat ("MasterVolume", 1.0f);
			serverAddress = prefs.GetString ("ServerAddress", "g1.game-server.example:8071");
			mouseWheelMode = (enMouseWheelMode)prefs.GetInt ("MouseWheelMode", (int)enMouseWheelMode.MWM_ZOOM);
			preRateHint = prefs.GetInt ("PreRateHint", -1);
		}

		public string PlayerName {
			get { return playerName; }
			set { playerName = value; editor.PutString ("PlayerName", value); }
		}

		public string AuthToken {
			get { return authToken; }
			set { authToken = value; editor.PutString ("AuthToken", value); }
		}

		public bool IsFullscreen {
			get { return isFullscreen; }
			set { isFullscreen = value; editor.PutBoolean ("IsFullscreen", value); }
		}

		public float MasterVolume {
			get { return masterVolume; }
			set { masterVolume = value; editor.PutFloat ("MasterVolume", value); }
		}

		public string ServerAddress {
			get { return serverAddress; }
			set { serverAddress = value; editor.PutString ("ServerAddress", value); }
		}

		public enMouseWheelMode MouseWheelMode {
			get { return mouseWheelMode; }
			set { mouseWheelMode = value; editor.PutInt ("MouseWheelMode", (int)value); }
		}

		/// <summary>
		/// Counter of good finishes before the rate prompt; below -100000 once the player chose to rate.
		/// </summary>
		public int PreRateHint {
			get { return preRateHint; }
			set { preRateHint = value; editor.PutInt ("PreRateHint", value); }
		}

		/// <summary>
		/// Writes the changed settings.
		/// </summary>
		public void Save ()
		{
			editor.Commit ();
		}
	}
}
