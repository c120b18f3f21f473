/*
 * Landscape settings screen that lets the user pick a game server from a fixed list and type a
 * player name, saving both to the private "UpDown" shared preferences as soon as they change. On
 * creation it loads the saved values, falling back to built-in defaults, and puts them into the
 * spinner and the text field. The activity itself listens for spinner selection and text edits,
 * each time opening the preferences and committing one key.
 */
using System;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace JalroTo.AndroidApp
{
    [Activity(Label = "@string/ApplicationName"
              , Icon = "@drawable/icon"
              , ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape
        )]
    public class SettingsActivity : Activity, AdapterView.IOnItemSelectedListener, ITextWatcher
    {
        private Spinner spinnerServer;
        private EditText txtPlayerName;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Settings);
            spinnerServer = FindViewById<Spinner>(Resource.Id.sprServer);
            txtPlayerName = FindViewById<EditText>(Resource.Id.txtPlayerName);

            string serverAddress;
            string playerName;
            // The same preferences name and the keys "ServerAddress" and "PlayerName" are used by
            // the listeners below; any change must match in all three places.
            using (var prefs = BaseContext.GetSharedPreferences("UpDown", FileCreationMode.Private))
            {
                serverAddress = prefs.GetString("ServerAddress", "g1.game-server.example:8071");
                playerName = prefs.GetString("PlayerName", "e-mail");
            }
            var servers = new[] { 
                "g1.game-server.example:8071", 
                "localhost:8071"
                , "games-host.example:8071"
                , "192.168.0.140:8071"
                , "192.168.7.127:8071"
                , "build-server.example:8071"
                , "192.168.0.54:8071"
                , "192.168.42.36:8071"
                , "192.168.42.37:8071"
                ,"10.223.229.134:8071"
            };
            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, servers);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinnerServer.Adapter = adapter;
            spinnerServer.OnItemSelectedListener = this;

            // The spinner starts on the saved address's position in the list, matched by exact
            // string comparison.
            int serverIndex = Array.IndexOf(servers, serverAddress);
            spinnerServer.SetSelection(serverIndex);
            txtPlayerName.Text = playerName;
            // The listener is added after the saved name is filled in, so loading does not trigger
            // a write back.
            txtPlayerName.AddTextChangedListener(this);
        }

        void AdapterView.IOnItemSelectedListener.OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            var spinner = (Spinner)parent;
            // Only the server spinner is handled; the selected item is stored as the address text.
            if (spinner.Id == Resource.Id.sprServer)
            {
                using (var prefs = BaseContext.GetSharedPreferences("UpDown", FileCreationMode.Private))
                {
                    var edit = prefs.Edit();
                    edit.PutString("ServerAddress", (string)spinner.SelectedItem);
                    edit.Commit();
                }
            }
        }

        void AdapterView.IOnItemSelectedListener.OnNothingSelected(AdapterView parent)
        {
        }

        void ITextWatcher.AfterTextChanged(IEditable s)
        {
            // Runs after every edit, so each keystroke commits the whole current text, an empty
            // field included.
            using (var prefs = BaseContext.GetSharedPreferences("UpDown", FileCreationMode.Private))
            {
                var edit = prefs.Edit();
                edit.PutString("PlayerName", txtPlayerName.Text);
                edit.Commit();
            }
        }

        void ITextWatcher.BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        void ITextWatcher.OnTextChanged(ICharSequence s, int start, int before, int count)
        {
        }

    }
}
