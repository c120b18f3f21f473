// Stand-in for Android's LayoutInflater: builds the views of one of the app's layouts from its layout XML
// (Resources/layout/<name>.xml beside the program), with ids and texts from the app's resources.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Widget;

namespace Android.Views
{
    /// <summary>Builds views from layouts.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal LayoutInflater()
        {
        }

        /// <summary>The views of the layout with that id; root is not used (the views are not attached).</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var resources = Resources.App;
            var name = resources.NameOf("Layout", resource);
            // A missing layout throws InvalidOperationException from First here, where Android
            // throws Resources.NotFoundException.
            var file = Directory.GetFiles(Path.Combine(Resources.Folder, "layout"))
                .First(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            var view = Build(XDocument.Load(file).Root, resources);
            view.LayoutName = name;
            return view;
        }

        private static View Build(XElement element, Resources resources)
        {
            var type = element.Name.LocalName.Split('.').Last();
            View view;
            switch (type)
            {
                case "TextView": view = new TextView(); break;
                case "EditText": view = new EditText(); break;
                case "Button": view = new Button(); break;
                case "ImageButton": view = new ImageButton(); break;
                case "CheckBox": view = new CheckBox(); break;
                case "Spinner": view = new Spinner(); break;
                // Android builds the element's named class, such as LinearLayout, and fails on an
                // unknown one; here every other element becomes a plain ViewGroup or View.
                default: view = element.HasElements ? new ViewGroup() : new View(); break;
            }

            var id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = resources.IdOf("Id", view.IdName);
            }
            view.ContentDescription = resources.Text((string)element.Attribute(android + "contentDescription"));
            var textView = view as TextView;
            if (textView != null)
            {
                textView.Text = resources.Text((string)element.Attribute(android + "text"));
                textView.Hint = resources.Text((string)element.Attribute(android + "hint"));
            }
            var checkBox = view as CheckBox;
            if (checkBox != null)
            {
                checkBox.Checked = (string)element.Attribute(android + "checked") == "true";
            }
            var group = view as ViewGroup;
            if (group != null)
            {
                group.Children.AddRange(element.Elements().Select(e => Build(e, resources)));
            }
            return view;
        }
    }
}
