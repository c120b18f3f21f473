/*
 * Show puts the default email into a request and passes it to ShowInternal, which inflates the
 * Register layout, fills the fields from that request and reads them back into a new request when
 * Register is pressed. Each failed local check or server rejection shows an error whose closing
 * calls ShowInternal again with that new request, so typed values survive but the passwords must
 * be typed again. Only the password hash is sent; after NoError the email and plain password are
 * stored and RegisterSuccess is raised.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using JalroTo.Client.Transport;
using JalroTo.Dto;
using JalroTo.MG.Helpers;
using JalroTo.Transport;

namespace JalroTo.AndroidApp
{
    /// <summary>
    /// Creates an account: checks the fields locally, sends the hash of the password, and raises
    /// RegisterSuccess with the email and plain password kept for the sign-in that follows.
    /// </summary>
    public class RegisterDialog : BaseDialog
    {
        /// <summary>
        /// Raised when the server has accepted the registration.
        /// </summary>
        public event EventHandler RegisterSuccess;


        /// <summary>
        /// The email of the accepted registration.
        /// </summary>
        public string RegisteredEmail { get; private set; }

        /// <summary>
        /// The plain password of the accepted registration.
        /// </summary>
        public string RegisteredPassword { get; private set; }

        /// <summary>
        /// Shows the form with the email field prefilled.
        /// </summary>
        public void Show(string defaultEmail, Activity activity, IGameServerConnection connection)
        {
            // Only the email is prefilled here; the other fields show whatever a new
            // RegisterRequest holds.
            var request = new RegisterRequest();
            request.Email = defaultEmail;
            ShowInternal(activity, connection, request);
        }

        private void ShowInternal(Activity activity, IGameServerConnection connection, RegisterRequest entered)
        {
            var builder = new AlertDialog.Builder(activity);
            LayoutInflater layoutInflater = activity.LayoutInflater;
            View view = layoutInflater.Inflate(Resource.Layout.Register, null);

            builder.SetView(view);

            var editTextEmail = view.FindViewById<EditText>(Resource.Id.register_textEmail);
            var editPassword = view.FindViewById<EditText>(Resource.Id.register_textPassword);
            var editPasswordConfirm = view.FindViewById<EditText>(Resource.Id.register_textPasswordConfirm);
            var editBoatName = view.FindViewById<EditText>(Resource.Id.register_textBoatName);
            var controlNationality = view.FindViewById<Spinner>(Resource.Id.register_sprNationality);
            var chkSubscribe = view.FindViewById<CheckBox>(Resource.Id.register_chkSubscribe);

            // This must come before SetNationalityCode, which searches the _countries list that
            // this call fills; each showing reads country.csv again.
            ShowNationalities(activity, controlNationality);

            // A reshown form keeps what was typed, except the passwords.
            editTextEmail.Text = entered.Email;
            editBoatName.Text = entered.BoatName;
            // When no country in the list has this code, the spinner keeps its first selection.
            SetNationalityCode(controlNationality, entered.Nationality);
            chkSubscribe.Checked = entered.IsSubscribed;

            builder.SetPositiveButton(Resource.String.buttonRegister, (ss, ee) =>
            {
                var requestObj = new RegisterRequest();
                requestObj.Email = editTextEmail.Text;
                requestObj.BoatName = editBoatName.Text;
                requestObj.Nationality = GetNationalityCode(controlNationality);
                requestObj.IsSubscribed = chkSubscribe.Checked;
                // Built before the checks so each check can pass it as its error's close action;
                // it captures requestObj, so the reshown form gets these values.
                Action showDialogAgain = () => ShowInternal(activity, connection, requestObj);

                // The checks stop at the first failure, so one error is shown: with both email and
                // password empty, only the email error appears.
                if (!ValidateNotEmpty(activity, editTextEmail, Resource.String.errorEmailRequired, showDialogAgain))
                    return;
                if (!ValidateNotEmpty(activity, editPassword, Resource.String.errorPasswordRequired, showDialogAgain))
                    return;
                if (!ValidateNotEmpty(activity, editPasswordConfirm, Resource.String.errorPasswordConfirmRequired, showDialogAgain))
                    return;
                if (!ValidateNotEmpty(activity, editBoatName, Resource.String.errorBoatNameRequired, showDialogAgain))
                    return;
                // Compared only after both fields are non-empty; this is an exact, case-sensitive
                // string comparison.
                if (!editPassword.Text.Equals(editPasswordConfirm.Text))
                {
                    ShowError(activity, "Password confirmation failed", showDialogAgain);
                    return;
                }

                var password = editPassword.Text;
                // The plain password stays in a local so the success branch can store it without
                // sending it.
                requestObj.PasswordHash = PasswordHashCalculator.CalculatePasswordHash(password);

                connection.ExecuteCommand<RegisterRequest, RegisterResponse>(
                    TcpRequest.Register,
                    requestObj,
                    delegate(RegisterResponse resp)
                    {
                        switch (resp.Error)
                        {
                            case UserProfileError.NoError:
                                // Set before the event is raised so handlers can read them for the
                                // sign-in that follows.
                                RegisteredEmail = requestObj.Email;
                                RegisteredPassword = password;
                                if (RegisterSuccess != null)
                                {
                                    RegisterSuccess(this, EventArgs.Empty);
                                }
                                break;
                            case UserProfileError.EmailAlreadyExists:
                                // A server rejection reopens the form with the values that were
                                // sent, just as a local check does.
                                ShowError(activity, activity.Resources.GetString(Resource.String.errorEmailAlreadyExists), showDialogAgain);
                                break;
                            case UserProfileError.BoatNameAlreadyExists:
                                ShowError(activity, activity.Resources.GetString(Resource.String.errorBoatNameAlreadyExists), showDialogAgain);
                                break;
                            // Any other error value throws instead of reopening the form.
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    });
            });

            // An empty handler: Cancel only closes the dialog.
            builder.SetNegativeButton(Resource.String.buttonCancel, delegate(object ss, DialogClickEventArgs ee)
            {
            });
            // Back and outside touches don't close the form, so only the two buttons do.
            builder.SetCancelable(false);
            // Each reshowing replaces _dialog, so BaseDialog.Dismiss closes the form on screen
            // now.
            _dialog = builder.Show();
        }
    }
}
