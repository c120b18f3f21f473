/*
 * Shows a message in a modal dialog and reports the user's answer through the Finish event, with
 * IsAccepted telling subscribers whether it was accepted.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace JalroTo.AndroidApp
{
    public class InviteDialog : BaseDialog
    {
        public event EventHandler Finish;

        public void Show(Activity activity, string message)
        {
            // Reset first so a value left from an earlier invitation cannot carry over into this
            // one.
            IsAccepted = false;
            ShowInternal(activity, message);
        }

        private void ShowInternal(Activity activity, string message)
        {
            var builder = new AlertDialog.Builder(activity);
            LayoutInflater layoutInflater = activity.LayoutInflater;
            var view = layoutInflater.Inflate(Resource.Layout.Invite, null);

            builder.SetView(view);
            var txtMessage = view.FindViewById<TextView>(Resource.Id.txtNotificationMessage);
            txtMessage.Text = message;

            builder.SetPositiveButton(Resource.String.buttonOk, (ss, ee) =>
            {
                IsAccepted = true;
                OnFinish();
            });

            builder.SetNegativeButton(Resource.String.buttonDecline, (ss, ee) =>
            {
                IsAccepted = false;
                OnFinish();
            });

            // Created rather than shown directly so the cancel handler is attached before the
            // dialog appears; the dialog stays cancelable, and cancelling counts as declining.
            _dialog = builder.Create();

            _dialog.CancelEvent += (sender, e) =>
            {
                IsAccepted = false;
                OnFinish();
            };
            _dialog.Show();
        }

        private void OnFinish()
        {
            if (Finish != null)
            {
                Finish(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Read by Finish subscribers; true only after the positive button.
        /// </summary>
        public bool IsAccepted;
    }
}
