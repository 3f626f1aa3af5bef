// Stand-in for the Android host: the Java.* types the app uses, and the Android.Runtime marker.
using System;
using System.Globalization;
using System.IO;

namespace Android.Runtime
{
    // Marks a type that stands for a Java object.
    public interface IJavaObject
    {
    }
}

namespace Java.Lang
{
    // Base of the Java-backed types.
    public class Object : Android.Runtime.IJavaObject
    {
    }

    public sealed class Class : Object
    {
        Class(string name)
        {
            Name = name;
        }

        // e.g. "android.nfc.tech.Ndef"
        public string Name { get; }

        public static Class FromType(Type type) => new Class(type.Namespace.ToLowerInvariant() + "." + type.Name);
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly string name;

        Locale(string name)
        {
            this.name = name;
        }

        // The device locale: the current culture, e.g. "de_DE".
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name.Replace('-', '_'));

        public override string ToString() => name;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public string AbsolutePath => Path.GetFullPath(path);
    }
}
