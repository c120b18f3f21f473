using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using JalroTo.MG.Helpers;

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
        /// The countries offered by the form's nationality spinner.
        /// </summary>
        protected List<CountryModel> _countries;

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

        /// <summary>
        /// Reads the country list and offers it in the form's nationality spinner.
        /// </summary>
        protected void ShowNationalities(Activity activity, Spinner spinner)
        {
            // The country list is re-read from the asset on every show, including each reshow
            // after a validation error.
            _countries = CountryModel.CreateCountryListFromStream(activity.Assets.Open("country.csv"));
            var adapter = new ArrayAdapter<CountryModel>(activity, Android.Resource.Layout.SimpleSpinnerItem, _countries);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter;
            spinner.Prompt = activity.Resources.GetString(Resource.String.profile_chooseNationality);
        }

        /// <summary>
        /// The code of the country selected in the spinner.
        /// </summary>
        protected string GetNationalityCode(Spinner spinner)
        {
            // The cast yields null when nothing is selected, and Code is then read from that null.
            var countryModel = spinner.SelectedItem as CountryModel;
            return countryModel.Code;
        }

        /// <summary>
        /// Selects the country with that code, if the list has it.
        /// </summary>
        protected void SetNationalityCode(Spinner spinner, string code)
        {
            // Matches codes exactly and case-sensitively; the first match wins.
            int index = _countries.FindIndex(x => x.Code == code);
            if (index != -1)
            {
                spinner.SetSelection(index);
            }
        }
    }
}
