// Stand-in for Android's SharedPreferences interfaces: named key-value settings of the app.
using System;

namespace Android.Content
{
    /// <summary>A named set of settings.</summary>
    public interface ISharedPreferences : IDisposable
    {
        /// <summary>The text stored under the key, or defValue.</summary>
        string GetString(string key, string defValue);

        /// <summary>The number stored under the key, or defValue.</summary>
        int GetInt(string key, int defValue);

        /// <summary>The flag stored under the key, or defValue.</summary>
        bool GetBoolean(string key, bool defValue);

        /// <summary>The number stored under the key, or defValue.</summary>
        float GetFloat(string key, float defValue);

        /// <summary>An editor whose changes apply on Commit.</summary>
        ISharedPreferencesEditor Edit();
    }

    /// <summary>Changes to a set of settings, applied together on Commit.</summary>
    public interface ISharedPreferencesEditor
    {
        /// <summary>Stores the text under the key (null removes the key).</summary>
        ISharedPreferencesEditor PutString(string key, string value);

        /// <summary>Stores the number under the key.</summary>
        ISharedPreferencesEditor PutInt(string key, int value);

        /// <summary>Stores the flag under the key.</summary>
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        /// <summary>Stores the number under the key.</summary>
        ISharedPreferencesEditor PutFloat(string key, float value);

        /// <summary>Applies the changes and writes the settings to their file.</summary>
        bool Commit();
    }
}
