using System;
using Android.App;
using Android.Widget;

namespace JalroTo.AndroidApp
{
    /// <summary>
    /// Common part of the app's dialogs: the shown dialog, required-field checks and the error and
    /// info messages that reopen a form when closed.
    /// </summary>
    public abstract class BaseDialog
    {
        /// <summary>
        /// The dialog currently shown by this form.
        /// </summary>
        protected Dialog _dialog;

        /// <summary>
        /// Closes the shown dialog, if any.
        /// </summary>
        public void Dismiss()
        {
            if (_dialog != null)
            {
                _dialog.Dismiss();
            }
        }

        /// <summary>
        /// Returns true when the field holds text; otherwise shows the error string and returns false.
        /// </summary>
        protected bool ValidateNotEmpty(Activity activity, EditText editText, int errorStringResId, Action showAgain)
        {
            if (!string.IsNullOrEmpty(editText.Text))
            {
                return true;
            }

            ShowError(activity, activity.Resources.GetString(errorStringResId), showAgain);
            return false;
        }

        /// <summary>
        /// Shows an error message; onClose runs when it is closed.
        /// </summary>
        protected void ShowError(Activity activity, string message, Action onClose)
        {
            ShowMessage(activity, "Error", message, onClose);
        }

        /// <summary>
        /// Shows an information message; onClose runs when it is closed.
        /// </summary>
        protected void ShowInfo(Activity activity, string title, string message, Action onClose)
        {
            ShowMessage(activity, title, message, onClose);
        }

        private static void ShowMessage(Activity activity, string title, string message, Action onClose)
        {
            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetPositiveButton(Resource.String.buttonOk, (s, e) =>
            {
                if (onClose != null)
                {
                    onClose();
                }
            });
            var dialog = builder.Create();
            dialog.CancelEvent += (s, e) =>
            {
                if (onClose != null)
                {
                    onClose();
                }
            };
            dialog.Show();
        }
    }
}
