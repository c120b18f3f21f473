/*
 * Shows a modal login form and turns each of its buttons into an event for the caller to handle,
 * so the dialog itself does no signing in. The entered login and password are stored on the object
 * when the login button is pressed, and the caller reads them through the Login and Password
 * properties. The login also survives between calls to Show, so a retry after a failure shows the
 * earlier entry.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using JalroTo.Client.Sound;
using JalroTo.Transport;
using MG = JalroTo.MG;


namespace JalroTo.AndroidApp
{
    public class LoginDialog : BaseDialog
    {
        public event EventHandler LoginClick;
        public event EventHandler FacebookClick;
        public event EventHandler RegisterClick;
        public event EventHandler PasswordRecoveryClick;

        /// <summary>
        /// Kept across Show calls and written into the field each time the form is built; the
        /// caller may also set it beforehand through Login.
        /// </summary>
        private string _login;
        private string _password;

        public void Show(Activity activity, bool prevLoginFailed)
        {
            var builder = new AlertDialog.Builder(activity);
            LayoutInflater layoutInflater = activity.LayoutInflater;
            var view = layoutInflater.Inflate(Resource.Layout.Login, null);

            builder.SetView(view);

            var EditText_login = view.FindViewById<EditText>(Resource.Id.editText_login);
            EditText_login.Text = _login;
            var EditText_password = view.FindViewById<EditText>(Resource.Id.textPassword);
            var Txt_login = view.FindViewById<TextView>(Resource.Id.txt_login);
            Txt_login.Text = "e-regata login:";
            // After a failed attempt the heading text is replaced by a failure notice.
            if (prevLoginFailed)
            {
                Txt_login.Text = "Login failed!";
            }

            // A plain view button, not a dialog button, so a click does not close the dialog by
            // itself; closing is left to whoever handles the event.
            var Btn_login = view.FindViewById<Button>(Resource.Id.btn_login);
            // Copies both fields before raising LoginClick so subscribers see current values; the
            // other buttons raise their events without capturing anything.
            Btn_login.Click += delegate(object sender, EventArgs e)
            {
                _login = EditText_login.Text;
                _password = EditText_password.Text;

                if (LoginClick != null)
                {
                    LoginClick(this, EventArgs.Empty);
                }
            };

            var Btn_facebook = view.FindViewById<ImageButton>(Resource.Id.btn_facebook);
            Btn_facebook.Click += delegate(object sender, EventArgs e)
            {
                if (FacebookClick != null)
                {
                    FacebookClick(this, EventArgs.Empty);
                }
            };

            var Btn_register = view.FindViewById<Button>(Resource.Id.btn_register);
            Btn_register.Click += delegate(object sender, EventArgs e)
            {
                if (RegisterClick != null)
                {
                    RegisterClick(this, EventArgs.Empty);
                }
            };

            var Btn_recovery = view.FindViewById<Button>(Resource.Id.btn_recovery);
            Btn_recovery.Click += delegate(object sender, EventArgs e)
            {
                if (PasswordRecoveryClick != null)
                {
                    PasswordRecoveryClick(this, EventArgs.Empty);
                }
            };

            builder.SetNegativeButton(Resource.String.buttonCancel, delegate(object sender, DialogClickEventArgs e)
            {
            });
            builder.SetCancelable(false);
            _dialog = builder.Show();
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public string Password
        {
            get { return _password; }
        }
    }
}
