using System.Globalization;
using System.Resources;
using System;
using Java.Util;

namespace PrineVio.NFC.Droid.App
{
    //This class exposes the resourceManger Class into Locale Class as string.
    public class Locale
    {
        public Locale() { }

        /// <summary>
        /// Resources are looked up under this class's full name, so the resource file must match
        /// the namespace and class name.
        /// </summary>
        private static readonly Lazy<ResourceManager> resMgr = new Lazy<ResourceManager>(
         () => new ResourceManager(typeof(Locale).FullName,
                                   typeof(Locale).Assembly));

        /// <summary>
        /// Set the locale with the underlying platform localization class
        /// </summary>
        /// <param name="ci">Set Culture Information with this parameter</param>
        public static void SetLocale(CultureInfo ci)
        {
            LocalizationHelper.Instance.SetLocale(ci);
        }

        /// <summary>
        /// Get the localize key value from the resource file
        /// </summary>
        /// <param name="key">string</param>
        /// <returns>string with value</returns>
        public static string Localize(string key)
        {
            // Resolved on every call, so a change of language applies from the next lookup.
            var ci = LocalizationHelper.Instance.GetCurrentCultureInfo();
            var value = resMgr.Value.GetString(key, ci);
            // A missing key returns the key itself, so untranslated text shows up as its key
            // instead of null.
            return value ?? key;
        }
    }
}
