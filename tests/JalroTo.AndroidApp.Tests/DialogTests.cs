/*
 * Works the app's dialogs through AndroidPlatformServices by typing lines on the console keyboard,
 * then checks the top dialog's texts, what the server kept, or what the preferences read back.
 * Tests that need a server start one with no bots and connect anonymously; SignedIn makes sure an
 * account exists first, and Profile reads back what the server holds. The screen and the
 * preferences belong to the whole test process, so the tests run one at a time, and the
 * invitation, rating and settings tests need no server.
 */
using JalroTo.Client.Transport;
using JalroTo.MG.Helpers;
using JalroTo.Transport;
using Xunit;
using static JalroTo.AndroidApp.Tests.Device;

namespace JalroTo.AndroidApp.Tests
{
	/// <summary>
	/// Each job of the app's dialogs, worked from the console keyboard as a person does, against the game
	/// server stand-in.
	/// </summary>
	public class DialogTests
	{
		/// <summary>
		/// Registers an account on a connection of its own and signs it in, returning that
		/// connection; callers that only need the account to exist dispose it at once.
		/// </summary>
		private static GameServerConnection SignedIn(GameServer.Server server, string email, string password)
		{
			var connection = Connect(server);
			var response = (RegisterResponse)null;
			connection.ExecuteCommand<RegisterRequest, RegisterResponse>(TcpRequest.Register, new RegisterRequest
			{
				Email = email, PasswordHash = PasswordHashCalculator.CalculatePasswordHash(password), BoatName = "Boat " + email, Nationality = "FRA"
			}, r => response = r);
			WaitFor(() => response != null, connection);
			connection.SignIn(email, password);
			WaitFor(() => connection.State.AuthStatus == AuthStatus.SignedIn, connection);
			return connection;
		}

		private static GetProfileResponse Profile(GameServerConnection connection)
		{
			GetProfileResponse profile = null;
			connection.ExecuteCommand<GetProfileRequest, GetProfileResponse>(TcpRequest.GetProfile, new GetProfileRequest(), r => profile = r);
			WaitFor(() => profile != null, connection);
			return profile;
		}

		[Fact]
		public void LoginSignsInAndAFailedLoginIsShownAgain()
		{
			using (var server = StartServer())
			using (var connection = Connect(server))
			{
				// The account now exists, while the test's own connection stays anonymous.
				SignedIn(server, "ann@example.com", "secret").Dispose();

				Services.ShowLoginForm(connection);
				Assert.NotEqual("Login failed!", Text("txt_login"));
				Type("editText_login=ann@example.com", "textPassword=wrong", "click btn_login");
				// The login dialog closes on the click, before the server's answer arrives.
				Assert.Null(Shown);
				WaitFor(() => connection.State.AuthStatus == AuthStatus.NotSignedIn, connection);

				// As the game does when the player is still anonymous after a login.
				Services.ShowLoginForm(connection, true);
				Assert.Equal("Login failed!", Text("txt_login"));
				// The form shown again keeps the login that was typed, so only the password has to
				// be retyped.
				Assert.Equal("ann@example.com", Text("editText_login"));
				Type("textPassword=secret", "click btn_login");
				WaitFor(() => connection.State.AuthStatus == AuthStatus.SignedIn, connection);
			}
		}

		[Fact]
		public void GuestNameSignsInOnALanServer()
		{
			using (var server = StartServer(lan: true))
			using (var connection = Connect(server))
			{
				// A server started with LAN makes the connection report itself as local, which is
				// the case the name form serves.
				Assert.True(connection.State.IsLocal);
				Services.ShowNameForm(connection);
				Type("editName=Ann", "click ok");
				WaitFor(() => connection.State.AuthStatus == AuthStatus.SignedIn, connection);
				// The typed name is also stored in the preferences.
				Assert.Equal("Ann", Services.PreferenceService.PlayerName);
			}
		}

		[Fact]
		public void RegisterFromTheLoginFormSignsInAndATakenEmailIsShownAgain()
		{
			using (var server = StartServer())
			using (var connection = Connect(server))
			{
				SignedIn(server, "taken@example.com", "pw").Dispose();
				Services.ShowLoginForm(connection);
				Type("click btn_register");
				Assert.Equal("Register", Shown);
				Type("register_textEmail=taken@example.com", "register_textPassword=pw", "register_textPasswordConfirm=pw",
					"register_textBoatName=Bobby", "register_sprNationality=Great Britain", "register_chkSubscribe=true", "click positive");
				// The second registration of the same e-mail is refused, and the refusal is shown
				// as a message dialog.
				WaitFor(() => Message == "This e-mail is already registered", connection);
				Type("click ok");

				// The form comes back with what was typed, except the passwords.
				Assert.Equal("Bobby", Text("register_textBoatName"));
				// Only the e-mail and passwords are retyped; the nationality and the subscription
				// kept from the first try must reach the server.
				Type("register_textEmail=bob@example.com", "register_textPassword=pw", "register_textPasswordConfirm=pw", "click positive");
				WaitFor(() => connection.State.AuthStatus == AuthStatus.SignedIn, connection);

				var profile = Profile(connection);
				// The spinner's "Great Britain" is stored as the code "GBR".
				Assert.Equal(new object[] { "bob@example.com", "Bobby", "GBR", true },
					new object[] { profile.Email, profile.BoatName, profile.Nationality, profile.IsSubscribed });
			}
		}

		[Fact]
		public void EditProfileSendsTheChanges()
		{
			using (var server = StartServer())
			using (var connection = SignedIn(server, "cy@example.com", "pw"))
			{
				Services.ShowEditProfileForm(connection);
				// The Profile dialog is waited for while the connection is dispatched, and it
				// comes up with the e-mail that the server holds.
				WaitFor(() => Shown == "Profile", connection);
				Assert.Equal("cy@example.com", Text("profile_textEmail"));
				Type("profile_textBoatName=Swift", "click positive");
				WaitFor(() => Message == "Update profile success", connection);
				Type("click ok");

				Assert.Equal("Swift", Profile(connection).BoatName);
			}
		}

		[Fact]
		public void ChangePasswordFromTheProfileForm()
		{
			using (var server = StartServer())
			{
				using (var connection = SignedIn(server, "di@example.com", "old"))
				{
					Services.ShowEditProfileForm(connection);
					WaitFor(() => Shown == "Profile", connection);
					Type("click profile_btnOpenChangePassword");
					Assert.Equal("ChangePassword", Shown);
					Type("textOldPassword=old", "textPassword=new", "textPasswordConfirm=new", "click positive");
					WaitFor(() => Message == "The password was successfully changed", connection);
					Type("click ok");
				}

				// A new anonymous connection signing in with the new password proves the server
				// stored the change.
				using (var connection = Connect(server))
				{
					connection.SignIn("di@example.com", "new");
					WaitFor(() => connection.State.AuthStatus == AuthStatus.SignedIn, connection);
				}
			}
		}

		[Fact]
		public void InvitationIsAcceptedOrDeclined()
		{
			bool? accepted = null;
			Services.ShowInvitationToRace("Join the race?", a => accepted = a);
			Assert.Equal("Join the race?", Text("txtNotificationMessage"));
			Type("click positive");
			// The positive button hands true to the callback; the negative button below hands
			// false and closes the dialog.
			Assert.True(accepted);

			Services.ShowInvitationToRace("Join the race?", a => accepted = a);
			Type("click negative");
			Assert.False(accepted);
			Assert.Null(Shown);
		}

		[Fact]
		public void RatePromptUntilThePlayerRates()
		{
			var prefs = (AndroidPreferencesService)Services.PreferenceService;
			// A hint of -1 makes the rate prompt show.
			prefs.PreRateHint = -1;

			Services.RateThisAppForm();
			Assert.Equal("RateIt", Shown);
			Type("click buttonCancel");
			// Cancelling only puts the prompt off, setting the hint to -10.
			Assert.Equal(-10, prefs.PreRateHint);

			Services.RateThisAppForm();
			Type("click buttonRate");
			Assert.Null(Shown);
			// A new preferences service reads -100001, so the choice to rate was written to the
			// stored preferences and not only kept in memory.
			Assert.Equal(-100001, new AndroidPreferencesService(Activity).PreRateHint);

			Services.RateThisAppForm();
			// After rating, the prompt is no longer shown.
			Assert.Null(Shown);
		}

		[Fact]
		public void SettingsWriteWhatThePreferencesRead()
		{
			Services.ShowSettingForm(null, null);
			// "back" closes the settings form; the new preferences service below checks that what
			// was typed was written.
			Type("sprServer=localhost:8071", "txtPlayerName=Eve", "back");

			var prefs = new AndroidPreferencesService(Activity);
			Assert.Equal("localhost:8071", prefs.ServerAddress);
			Assert.Equal("Eve", prefs.PlayerName);
		}
	}
}
