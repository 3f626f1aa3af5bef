// Stand-in for the Android host: the installed app package, read from the app's assembly (manifest,
// layouts, raw files embedded as resources, and the ids of its Resource class).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android
{
    internal static class AppPackage
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        // Looked for again until the app's assembly is loaded.
        static readonly Lazy<Assembly> assembly = new Lazy<Assembly>(FindAssembly, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        static readonly Lazy<XElement> manifest = new Lazy<XElement>(() => XDocument.Load(Open("AndroidManifest.xml")).Root);

        static Assembly Assembly => assembly.Value;

        internal static string PackageName => (string)manifest.Value.Attribute("package");

        internal static string VersionName => (string)manifest.Value.Attribute(AndroidNs + "versionName");

        internal static bool UsesPermission(string permission) =>
            manifest.Value.Elements("uses-permission").Any(e => (string)e.Attribute(AndroidNs + "name") == permission);

        // The assembly that carries the app's manifest.
        static Assembly FindAssembly() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"))
            ?? throw new InvalidOperationException("No app package is loaded (no assembly embeds AndroidManifest.xml).");

        internal static Stream Open(string name) => Assembly.GetManifestResourceStream(name);

        // kind is a nested class of Resource: "Id", "Layout", "Drawable", "Raw", ...
        static Type Ids(string kind) =>
            Assembly.GetTypes().First(t => t.Name == "Resource" && !t.IsNested).GetNestedType(kind);

        // The id of a resource name; 0 when the Resource class lacks it.
        internal static int Id(string kind, string name) =>
            Ids(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as int? ?? 0;

        // The name of a resource id; null when the Resource class lacks it.
        internal static string Name(string kind, int id) =>
            Ids(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        internal static XElement Layout(int id)
        {
            string name = Name("Layout", id) ?? throw new Content.Res.Resources.NotFoundException(id);
            return XDocument.Load(Open("layout/" + name + ".xml")).Root;
        }

        // A raw file keeps its extension in the package ("raw/cert.pem" for Resource.Raw.cert).
        internal static Stream OpenRaw(int id)
        {
            string name = Name("Raw", id) ?? throw new Content.Res.Resources.NotFoundException(id);
            string file = Assembly.GetManifestResourceNames()
                .First(n => n.StartsWith("raw/") && Path.GetFileNameWithoutExtension(n) == name);
            return Open(file);
        }
    }
}
