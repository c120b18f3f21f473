// Stand-in for Xamarin's Java.Lang.Object, the base of every Java object seen from C#; here it may carry a C# value
// (as a Java string carries its text).
using System;

namespace Java.Lang
{
    /// <summary>The base of the Java API's objects.</summary>
    public class Object : IDisposable
    {
        private readonly object value;

        /// <summary>An object with no value of its own.</summary>
        public Object()
        {
        }

        internal Object(object value)
        {
            this.value = value;
        }

        /// <summary>The text of the carried value, or the type's name.</summary>
        public override string ToString()
        {
            return value != null ? value.ToString() : base.ToString();
        }

        /// <summary>Releases the Java side of the object; there is none here.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Releases what the object holds.</summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>The object's text, as a Java string converts to a C# one.</summary>
        public static explicit operator string(Object value)
        {
            return value == null ? null : value.ToString();
        }
    }
}
