// Part of the stand-in for Android's SharedPreferences: the settings of one name, kept in memory and written as
// Android writes them, to <user's app folder>/<package>/shared_prefs/<name>.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;

namespace Android.Content
{
    /// <summary>
    /// Keeps one settings object per name, which every Get of that name shares and which loads its
    /// XML file once, when first asked for. Reads come from memory. An Editor gathers its puts
    /// until Commit, which merges them into the values (a null value removes the key) and then
    /// rewrites the whole file.
    /// </summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> byName = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly string file;

        private SharedPreferences(string name)
        {
            file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                PackageManager.AppPackageName, "shared_prefs", name + ".xml");
            if (File.Exists(file))
            {
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    var text = (string)e.Attribute("value");
                    switch (e.Name.LocalName)
                    {
                        case "string": values[(string)e.Attribute("name")] = e.Value; break;
                        case "int": values[(string)e.Attribute("name")] = int.Parse(text, CultureInfo.InvariantCulture); break;
                        case "boolean": values[(string)e.Attribute("name")] = bool.Parse(text); break;
                        case "float": values[(string)e.Attribute("name")] = float.Parse(text, CultureInfo.InvariantCulture); break;
                    }
                }
            }
        }

        internal static SharedPreferences Get(string name)
        {
            lock (byName)
            {
                SharedPreferences prefs;
                if (!byName.TryGetValue(name, out prefs))
                {
                    byName[name] = prefs = new SharedPreferences(name);
                }
                return prefs;
            }
        }

        public string GetString(string key, string defValue) { return (string)Get(key, defValue); }

        public int GetInt(string key, int defValue) { return (int)Get(key, defValue); }

        public bool GetBoolean(string key, bool defValue) { return (bool)Get(key, defValue); }

        public float GetFloat(string key, float defValue) { return (float)Get(key, defValue); }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private object Get(string key, object defValue)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(key, out value) ? value : defValue;
            }
        }

        private void Apply(Dictionary<string, object> changes)
        {
            lock (values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                var map = new XElement("map", values.Select(v => v.Value is string
                    ? new XElement("string", new XAttribute("name", v.Key), v.Value)
                    : new XElement(v.Value is bool ? "boolean" : v.Value is int ? "int" : "float", new XAttribute("name", v.Key),
                        new XAttribute("value", Convert.ToString(v.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XDocument(map).Save(file);
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }

            public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }

            public ISharedPreferencesEditor PutFloat(string key, float value) { return Put(key, value); }

            public bool Commit()
            {
                lock (changes)
                {
                    prefs.Apply(changes);
                    changes.Clear();
                }
                // This stub always returns true, unlike Android, whose commit returns false when
                // the write fails; here a failed save throws out of Apply instead.
                return true;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                lock (changes)
                {
                    changes[key] = value;
                }
                return this;
            }
        }
    }
}
