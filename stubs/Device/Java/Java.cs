// Stands in for the Java runtime classes the Android head uses: Java.Lang.Object, Exception,
// Void, Java.Util.Locale, and the Android.Runtime glue (IJavaObject, JavaCast, [Register]).
using System;
using System.Globalization;

namespace Java.Lang
{
    public class Object : global::Android.Runtime.IJavaObject
    {
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    /// <summary>The result type of a task that yields nothing; its value is always null.</summary>
    public sealed class Void : Object
    {
        private Void() { }
    }
}

namespace Java.Util
{
    /// <summary>The device locale, taken from the culture the device runs under.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        private readonly string name;

        private Locale(string name) { this.name = name; }

        /// <summary>Android writes language and region joined by an underscore, e.g. "en_US". A device
        /// always has a locale, so a process without one counts as en_US.</summary>
        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture.Name;
                return new Locale(culture.Length == 0 ? "en_US" : culture.Replace("-", "_"));
            }
        }

        public override string ToString() => name;
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        /// <summary>Casts to a Java interface the object implements; throws InvalidCastException otherwise.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return instance as TResult ?? throw new InvalidCastException($"{instance?.GetType()} is not a {typeof(TResult)}");
        }
    }

    /// <summary>Gives a managed class its Java name; the stand-in only records it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public string Name { get; }
        public RegisterAttribute(string name) { Name = name; }
    }
}
