// Stand-in for Android's Resources: the app's strings and the ids of its layouts and views, read from the app's
// Resource class (found by its ResourceDesignerAttribute) and its Resources/values/*.xml beside the program, and
// the screen's metrics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>The app's resources.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();
        internal static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        private readonly Lazy<Dictionary<string, string>> strings = new Lazy<Dictionary<string, string>>(() =>
            Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n")));
        private Type resourceClass;

        private Resources()
        {
            DisplayMetrics = new DisplayMetrics(1280, 720, 1f);
        }

        /// <summary>The screen: 1280 x 720 pixels at density 1, the screen the game's window opens on here.</summary>
        public DisplayMetrics DisplayMetrics { get; private set; }

        /// <summary>The text of the string resource.</summary>
        public string GetString(int id)
        {
            return strings.Value[NameOf("String", id)];
        }

        /// <summary>The text of an XML attribute: a "@string/name" gives that string's text.</summary>
        internal string Text(string value)
        {
            return value != null && value.StartsWith("@string/") ? strings.Value[value.Substring(8)] : value;
        }

        /// <summary>The name of the resource of that kind (Layout, Id, String) and id.</summary>
        internal string NameOf(string kind, int id)
        {
            var field = Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id);
            if (field == null)
            {
                throw new KeyNotFoundException("Resource ID #0x" + id.ToString("x") + " is not a " + kind);
            }
            return field.Name;
        }

        /// <summary>The id of the resource of that kind and name, or -1.</summary>
        internal int IdOf(string kind, string name)
        {
            var field = Fields(kind).FirstOrDefault(f => f.Name == name);
            return field == null ? -1 : (int)field.GetValue(null);
        }

        private IEnumerable<FieldInfo> Fields(string kind)
        {
            if (resourceClass == null)
            {
                resourceClass = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetCustomAttributes<ResourceDesignerAttribute>().Where(d => d.IsApplication).Select(d => a.GetType(d.FullName)))
                    .First();
            }
            var nested = resourceClass.GetNestedType(kind);
            return nested == null ? Enumerable.Empty<FieldInfo>() : nested.GetFields(BindingFlags.Public | BindingFlags.Static);
        }
    }
}
