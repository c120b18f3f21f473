/*
 * Implements the game's platform-services interface for Android by wrapping preferences, device
 * information and sound, and by raising native Android dialogs, toasts and intents on the activity
 * currently held by the game framework. The constructor fills a ClientInfo snapshot from build,
 * package and screen data. The login, registration and guest-name flows all end by saving a player
 * name to preferences and then calling a sign-in method on the supplied connection. The rate
 * prompt is gated by a counter kept in preferences, so its state persists across runs.
 */
using System;
using System.Drawing;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using JalroTo.Client.Transport;
using JalroTo.MG.Platform;
using Environment = System.Environment;
using WorldSettings = JalroTo.Client.Logic.WorldSettings;

namespace JalroTo.AndroidApp
{
	public class AndroidPlatformServices : IPlatformServices
	{
		private AndroidPreferencesService preferenceService;
		private readonly IDeviceInfoService deviceInfoService;
		private readonly global::JalroTo.Client.Sound.AndroidSoundProvider soundProvider;
		private LoginDialog loginDialog;
		private RegisterDialog registerDialog;
		private UpdateProfileDialog updateProfileDialog;
		private InviteDialog inviteDialog;
		private Dialog nameDialog;
		private Dialog rateDialog;
		private string defaultEMail = "";

		public AndroidPlatformServices (Context context)
		{
			preferenceService = new AndroidPreferencesService (context);
			deviceInfoService = new AndroidDeviceInfoService (context);
			soundProvider = new global::JalroTo.Client.Sound.AndroidSoundProvider ();

			ClientInfo = new ClientInfo ();
			ClientInfo.PlatformName = "Android";
			ClientInfo.PlatformVersion = Build.VERSION.Sdk;
			// The client version is the VersionName read from the installed package's info for
			// this application's own package name.
			ClientInfo.ClientVersion = context.PackageManager.GetPackageInfo(context.ApplicationInfo.PackageName, PackageInfoFlags.MetaData).VersionName;

			ClientInfo.DeviceType = DeviceType.Handheld;
			ClientInfo.Manufacturer = Build.Manufacturer;
			ClientInfo.Model = Build.Model;
			ClientInfo.Product = Build.Product;

			// Screen size and density come from the device info service created just above, so
			// that service must exist before these reads.
			ClientInfo.ScreenDensity = deviceInfoService.ScreenDensity.Density;
			ClientInfo.ScreenWidth = deviceInfoService.WidthPixels;
			ClientInfo.ScreenHeight = deviceInfoService.HeightPixels;
		}

		#region IPlatformServices implementation

		public IPreferencesService PreferenceService {
			get {
				return preferenceService;
			}
		}

		public IDeviceInfoService DeviceInfoService {
			get {
				return deviceInfoService;
			}
		}

		public global::JalroTo.Client.Sound.ISoundProvider SoundProvider {
			get {
				return soundProvider;
			}
		}

		/// <summary>
		/// Returns the same instance as SoundProvider, typed as the concrete Android class for
		/// callers that need Android-specific members.
		/// </summary>
		public global::JalroTo.Client.Sound.AndroidSoundProvider AndroidSoundProvider{
			get{
				return soundProvider;
			}
		}
		public void ShowMessageBox (string message)
		{
			Toast.MakeText (Microsoft.Xna.Framework.Game.Activity, message, ToastLength.Long).Show ();
		}

		/// <summary>
		/// The dialog is shown on the current game activity cast to LobbyActivity; the callback
		/// fires once the dialog raises Finish.
		/// </summary>
		public void ShowInvitationToRace (string message, Action<bool> callback)
		{
			var currentActivity = Microsoft.Xna.Framework.Game.Activity as LobbyActivity;
			inviteDialog = new InviteDialog();
			inviteDialog.Finish += (sender, e) => {
				// The callback runs on Finish and reads IsAccepted at that moment, from the dialog
				// that raised it, so a later invitation that replaces inviteDialog does not change
				// the answer.
				callback(((InviteDialog)sender).IsAccepted);
			};
			inviteDialog.Show(currentActivity,message);
		}

		public void ShowSettingForm (WorldSettings settings, IGameServerConnection connection)
		{
			Microsoft.Xna.Framework.Game.Activity.StartActivity (typeof(SettingsActivity));
		}

		public void ShowLoginForm (IGameServerConnection connection, bool prevLoginFailed = false)
		{
			var activity = Microsoft.Xna.Framework.Game.Activity as LobbyActivity;
			loginDialog = new LoginDialog ();
			loginDialog.LoginClick += (sender, e) => {

				var email = loginDialog.Login;
				var password = loginDialog.Password;
				preferenceService.PlayerName = loginDialog.Login;
				connection.SignIn(email,password);
				loginDialog.Dismiss();
			};
			loginDialog.FacebookClick += (sender, e) => {
				FacebookLoginLogic.FacebookLogin(activity);
				loginDialog.Dismiss();
			};
			// The login dialog is dismissed before the registration dialog opens, so only one
			// dialog is on screen.
			loginDialog.RegisterClick += (sender, e) => {
				loginDialog.Dismiss();
                                ShowRegisterDialog(activity, connection);
			};
			loginDialog.PasswordRecoveryClick += (sender, e) => {
				loginDialog.Dismiss();
				OpenBrowser("http://sailing-game.example/profile/recovery.php");
			};

			loginDialog.Login = preferenceService.PlayerName;
			loginDialog.Show(activity,prevLoginFailed);
		}

		public void ShowEditProfileForm (IGameServerConnection connection)
		{
			var activity = Microsoft.Xna.Framework.Game.Activity as LobbyActivity;
			updateProfileDialog = new UpdateProfileDialog();
			updateProfileDialog.Show(activity,connection);
		}

		void ShowRegisterDialog(Activity activity,IGameServerConnection connection)
		{
			registerDialog = new RegisterDialog ();
			// After a successful registration, the registered email becomes the stored player name
			// and is used at once for a normal sign-in with the new password.
			registerDialog.RegisterSuccess+= (sender, e) => {
				var email = registerDialog.RegisteredEmail;
				var password = registerDialog.RegisteredPassword;
				preferenceService.PlayerName = email;
				connection.SignIn(email,password);
			};
            registerDialog.Show(defaultEMail, activity, connection);
		}

		public void ShowNameForm (IGameServerConnection connection)
		{
			var activity = Microsoft.Xna.Framework.Game.Activity as LobbyActivity;

			AlertDialog.Builder builder = new AlertDialog.Builder (activity);
			LayoutInflater inflater = activity.LayoutInflater;
			View view = inflater.Inflate (Resource.Layout.GuestLogin, null);
			builder.SetView (view);
			var editName = (EditText)view.FindViewById (Resource.Id.editName);
			editName.Text = preferenceService.PlayerName;
			// The cancel button has an empty handler, so cancelling only closes the dialog and
			// leaves the stored name unchanged.
			builder.SetNegativeButton (Resource.String.cancel, (sender, e) => {
			});
			builder.SetPositiveButton (Resource.String.ok, (sender, e) => {
				// The typed name is saved first, and the local sign-in then reads it back from
				// preferences, so both hold the same value.
				preferenceService.PlayerName = editName.Text;
				connection.SignInLocaly (preferenceService.PlayerName);
			});
			nameDialog = builder.Show ();
		}

		public void LoginViaProvider (IGameServerConnection connection, string provider)
		{
			var activity = Microsoft.Xna.Framework.Game.Activity as LobbyActivity;
			FacebookLoginLogic.FacebookLogin(activity);
		}

		public void ShowChatForm (IGameServerConnection connection, Action<bool> callback, RectangleF touchRect)
		{
		}

		public void OpenBrowser (string url)
		{
			// Opens the URL with an ACTION_VIEW intent, which lets the system pick the app that
			// handles that kind of URI.
			var uri = Android.Net.Uri.Parse(url);
			var intent = new Intent(Intent.ActionView, uri);
			var currentActivity = Microsoft.Xna.Framework.Game.Activity;
			currentActivity.StartActivity(intent);
		}

		public void OpenFolder(string subdir)
		{
		}

		public void StartRaceLauncher ()
		{
		}

		public void RateThisAppForm ()
		{
                        // PreRateHint acts as a persisted counter. A value below -100000 means the
                        // user chose to rate, and the prompt is then never shown again.
                        if(preferenceService.PreRateHint < -100000)
                        {
                                return;
                        }

                        // Each call adds one and saves before the check. The dialog appears only
                        // when the new value is 0 or less. For example, -5 becomes -4 and the
                        // dialog is shown, while 0 becomes 1 and the method returns.
                        preferenceService.PreRateHint += 1;
			preferenceService.Save();

                        if(preferenceService.PreRateHint >= 1)
                        {
                                return;
                        }

			// show form
			var activity = Microsoft.Xna.Framework.Game.Activity as LobbyActivity;
			AlertDialog.Builder builder = new AlertDialog.Builder (activity);
			LayoutInflater inflater = activity.LayoutInflater;
			View view = inflater.Inflate (Resource.Layout.RateIt, null);
			builder.SetView (view);
			var buttonRate = (Button)view.FindViewById (Resource.Id.buttonRate);
			buttonRate.Click += (sender, e) => {
				preferenceService.PreRateHint = -100001;
				preferenceService.Save();
				// launch google play app
				var uri = Android.Net.Uri.Parse("market://details?id=com.example.sailinggame");
				var intent = new Intent(Intent.ActionView, uri);
				activity.StartActivity(intent);
				rateDialog.Dismiss();
			};
			var buttonCancel = (Button)view.FindViewById (Resource.Id.buttonCancel);
			buttonCancel.Click += (sender, e) => {
				// put back prerate hint
				preferenceService.PreRateHint-=10;
				preferenceService.Save();
				rateDialog.Dismiss();
			};
			rateDialog = builder.Show ();
		}

		public void OnActivateWanted()
		{
		}

		public WorldSettings ReadLaunchSettings()
		{
			// Reset is called on a new WorldSettings, so launch settings are always the defaults.
			var result = new WorldSettings ();
			result.Reset ();
			return result;
		}
		#endregion

		public ClientInfo ClientInfo { get; private set; }

		public string UserAppFolder {
			get{
				return Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData);
			}
		}
	}
}
