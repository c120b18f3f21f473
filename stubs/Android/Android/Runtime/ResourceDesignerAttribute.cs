// Stand-in for Xamarin's Android.Runtime.ResourceDesignerAttribute: names an assembly's Resource class (the ids of its
// layouts, views and strings); the stand-in's Resources finds the app's ids through it.
using System;

namespace Android.Runtime
{
    /// <summary>Names the assembly's resource id class.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        /// <summary>fullName is the full name of the Resource class.</summary>
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        /// <summary>The full name of the Resource class.</summary>
        public string FullName { get; private set; }

        /// <summary>True for the app's own resources, false for a library's.</summary>
        public bool IsApplication { get; set; }
    }
}
