// Stand-in for Android's AlertDialog and its Builder: a dialog with a title, a message or views, and buttons that run
// their handler and then close the dialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
    /// <summary>A dialog with up to a positive and a negative button.</summary>
    public class AlertDialog : Dialog
    {
        internal readonly List<DialogButton> Buttons = new List<DialogButton>();

        internal AlertDialog()
        {
        }

        /// <summary>Puts an AlertDialog together.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly List<DialogButton> buttons = new List<DialogButton>();
            private View view;
            private string title;
            private string message;
            private bool cancelable = true;

            /// <summary>A builder for a dialog over the context.</summary>
            public Builder(Context context)
            {
                this.context = context;
            }

            /// <summary>The dialog shows these views.</summary>
            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            /// <summary>The dialog's title.</summary>
            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            /// <summary>The dialog's message.</summary>
            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            /// <summary>A button with the string textId that runs handler, then closes the dialog.</summary>
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton("positive", -1, textId, handler);
            }

            /// <summary>A button with the string textId that runs handler, then closes the dialog.</summary>
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton("negative", -2, textId, handler);
            }

            /// <summary>Whether Back cancels the dialog.</summary>
            public Builder SetCancelable(bool cancelable)
            {
                this.cancelable = cancelable;
                return this;
            }

            /// <summary>The dialog, not shown yet.</summary>
            public AlertDialog Create()
            {
                var dialog = new AlertDialog { Content = view, Title = title, Message = message, Cancelable = cancelable };
                foreach (var button in buttons)
                {
                    dialog.Buttons.Add(new DialogButton(dialog, button.Name, button.Which, button.StringName, button.Text, button.Handler));
                }
                return dialog;
            }

            /// <summary>Creates the dialog and shows it.</summary>
            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            private Builder AddButton(string name, int which, int textId, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.RemoveAll(b => b.Which == which);
                buttons.Add(new DialogButton(null, name, which, context.Resources.NameOf("String", textId), context.Resources.GetString(textId), handler));
                return this;
            }
        }

        /// <summary>A button of the dialog.</summary>
        internal sealed class DialogButton
        {
            internal readonly AlertDialog Dialog;
            internal readonly string Name;
            internal readonly int Which;
            internal readonly string StringName;
            internal readonly string Text;
            internal readonly EventHandler<DialogClickEventArgs> Handler;

            internal DialogButton(AlertDialog dialog, string name, int which, string stringName, string text, EventHandler<DialogClickEventArgs> handler)
            {
                Dialog = dialog;
                Name = name;
                Which = which;
                StringName = stringName;
                Text = text;
                Handler = handler;
            }

            /// <summary>Runs the handler, then closes the dialog.</summary>
            internal void Press()
            {
                if (Handler != null)
                {
                    Handler(Dialog, new DialogClickEventArgs(Which));
                }
                Dialog.Dismiss();
            }
        }
    }
}
