/*
 * Fetches the user's profile from the game server, then shows it in an editable dialog and sends
 * changes back. The dialog is built only inside the fetch callback, from the returned response.
 * Update errors about a taken e-mail or boat name show a message and rebuild the dialog from that
 * first response, so edits made since are lost. A button inside the form closes this dialog and
 * opens a separate password dialog on the same connection.
 */
using System;
using System.Collections.Generic;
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
    public class UpdateProfileDialog : BaseDialog
    {
        private ChangePasswordDialog _changeDialog;

        /// <summary>
        /// Nothing appears until the profile response arrives; the request carries no fields.
        /// </summary>
        public void Show(Activity activity, IGameServerConnection connection)
        {
            connection.ExecuteCommand<GetProfileRequest, GetProfileResponse>(
                TcpRequest.GetProfile, 
                new GetProfileRequest(), 
                delegate(GetProfileResponse resp)
                {
                    ShowInternal(activity, connection, resp);
                });
        }

        private void ShowInternal(Activity activity, IGameServerConnection connection, GetProfileResponse response)
        {
            var builder = new AlertDialog.Builder(activity);
            LayoutInflater layoutInflater = activity.LayoutInflater;
            View view = layoutInflater.Inflate(Resource.Layout.Profile, null);

            builder.SetView(view);

            var editTextEmail = view.FindViewById<EditText>(Resource.Id.profile_textEmail);
            var editBoatName = view.FindViewById<EditText>(Resource.Id.profile_textBoatName);
            var controlNationality = view.FindViewById<Spinner>(Resource.Id.profile_sprNationality);
            var chkSubscribe = view.FindViewById<CheckBox>(Resource.Id.profile_chkSubscribe);
            var btnChangePassword = view.FindViewById<Button>(Resource.Id.profile_btnOpenChangePassword);

            ShowNationalities(activity, controlNationality);

            editTextEmail.Text = response.Email;
            editBoatName.Text = response.BoatName;
            SetNationalityCode(controlNationality, response.Nationality);
            chkSubscribe.Checked = response.IsSubscribed;

            // Rebuilds from the fetched response, not from the current field values.
            Action showDialogAgain = () => ShowInternal(activity, connection, response);

            EventHandler updateBtnClickHandler = delegate(object ss, EventArgs ee)
            {
                // The request is filled before validation, so a validation failure simply drops
                // it.
                var requestObj = new UpdateProfileRequest();
                requestObj.Email = editTextEmail.Text;
                requestObj.BoatName = editBoatName.Text;
                requestObj.Nationality = GetNationalityCode(controlNationality);
                requestObj.IsSubscribed = chkSubscribe.Checked;

                // Email is checked first, then boat name; nationality and the checkbox are not
                // checked.
                if (!ValidateNotEmpty(activity, editTextEmail, Resource.String.errorEmailRequired, showDialogAgain))
                    return;
                if (!ValidateNotEmpty(activity, editBoatName, Resource.String.errorBoatNameRequired, showDialogAgain))
                    return;

                connection.ExecuteCommand<UpdateProfileRequest, UpdateProfileResponse>(
                    TcpRequest.UpdateProfile, 
                    requestObj, 
                    delegate(UpdateProfileResponse resp)
                    {
                        // Only the three known results are handled; any other value throws
                        // ArgumentOutOfRangeException inside the response callback.
                        switch (resp.Error)
                        {
                            case UserProfileError.NoError:
                                ShowInfo(activity, "Update profile", "Update profile success", null);
                                break;
                            case UserProfileError.EmailAlreadyExists:
                                ShowError(activity, activity.Resources.GetString(Resource.String.errorEmailAlreadyExists), showDialogAgain);
                                break;
                            case UserProfileError.BoatNameAlreadyExists:
                                ShowError(activity, activity.Resources.GetString(Resource.String.errorBoatNameAlreadyExists), showDialogAgain);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    });
            };


            builder.SetNegativeButton(Resource.String.buttonCancel, delegate(object ss, DialogClickEventArgs ee)
            {
            });

            // The positive button only forwards to the handler above; as a dialog button it closes
            // the dialog when clicked, so the error paths rely on showDialogAgain to bring a form
            // back.
            builder.SetPositiveButton(Resource.String.buttonUpdate, delegate(object ss, DialogClickEventArgs ee)
            {
                updateBtnClickHandler(ss, ee);
            });
            // Not cancelable, so leaving without sending takes the negative button or the
            // change-password button.
            builder.SetCancelable(false);

            // Created before the change-password handler is attached; that handler dismisses this
            // instance through _dialog.
            _dialog = builder.Create();

            btnChangePassword.Click += delegate(object sender, EventArgs e) {
                _dialog.Dismiss();
                ShowChangePasswordDialog(activity, connection);
                return;
            };
          
            _dialog.Show();
        }

        private void ShowChangePasswordDialog(Activity activity, IGameServerConnection connection)
        {
            // A new ChangePasswordDialog is made on each click and kept in _changeDialog,
            // replacing any earlier one.
            _changeDialog = new ChangePasswordDialog();
            _changeDialog.Show(activity, connection);
        }
    }
}
