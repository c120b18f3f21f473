/*
 * Shows a modal dialog that collects the old password and a new one typed twice, checks them on
 * the client, then sends hashes of both passwords to the game server through the connection. Each
 * failed check or failed server reply reopens the dialog through a callback that rebuilds it from
 * scratch, so the fields come back empty. A successful change ends with an information message and
 * no reopening.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using JalroTo.Client.Transport;
using JalroTo.MG.Helpers;
using JalroTo.Transport;

namespace JalroTo.AndroidApp
{
    public class ChangePasswordDialog : BaseDialog
    {
        public void Show(Activity activity, IGameServerConnection connection)
        {
            ShowInternal(activity, connection);
        }

        private void ShowInternal(Activity activity, IGameServerConnection connection)
        {
            var builder = new AlertDialog.Builder(activity);
            LayoutInflater layoutInflater = activity.LayoutInflater;
            var view = layoutInflater.Inflate(Resource.Layout.ChangePassword, null);

            builder.SetView(view);

            var editOldPassword = view.FindViewById<EditText>(Resource.Id.textOldPassword);
            var editPassword = view.FindViewById<EditText>(Resource.Id.textPassword);
            var editPasswordConfirm = view.FindViewById<EditText>(Resource.Id.textPasswordConfirm);

            Action showDialogAgain = () => ShowInternal(activity, connection);

            // Checks run in order and stop at the first failure: old password, new password,
            // confirmation, then equality of the two new entries; only after all pass is a request
            // sent.
            builder.SetPositiveButton(Resource.String.buttonChange,  (ss, ee) =>
            {
                if (!ValidateNotEmpty(activity, editOldPassword, Resource.String.errorOldPasswordRequired, showDialogAgain))
                    return;
                if (!ValidateNotEmpty(activity, editPassword, Resource.String.errorPasswordRequired, showDialogAgain))
                    return;
                if (!ValidateNotEmpty(activity, editPasswordConfirm, Resource.String.errorPasswordConfirmRequired, showDialogAgain))
                    return;
                if (!editPassword.Text.Equals(editPasswordConfirm.Text))
                {
                    ShowError(activity, "Password confirmation failed", showDialogAgain);
                    return;
                }
                   
                var requestObj = new ChangePasswordRequest();
                // Only hashes computed by PasswordHashCalculator go into the request; the typed
                // text itself is never placed in it.
                requestObj.OldPasswordHash = PasswordHashCalculator.CalculatePasswordHash(editOldPassword.Text);
                requestObj.NewPasswordHash = PasswordHashCalculator.CalculatePasswordHash(editPassword.Text);
                
                // The reply arrives in the callback: IsSuccess false reopens the dialog, true
                // shows a confirmation with no follow-up action.
                connection.ExecuteCommand<ChangePasswordRequest, ChangePasswordResponse>(
                    TcpRequest.ChangePassword, 
                    requestObj, 
                    delegate(ChangePasswordResponse resp)
                    {
                        if (!resp.IsSuccess)
                        {
                            ShowError(activity, "Change password failed", showDialogAgain);
                        }
                        else
                        {
                            ShowInfo(activity, "Change password", "The password was successfully changed", null);
                        }
                    });
            });

            builder.SetNegativeButton(Resource.String.buttonCancel, delegate(object ss, DialogClickEventArgs ee)
            {
            });
            // Not cancelable, so the back key or a touch outside does not close it; only the two
            // buttons do.
            builder.SetCancelable(false);
            _dialog = builder.Show();
        }
    }
}
