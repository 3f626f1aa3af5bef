using System.Globalization;
using System.Threading;
using Java.Util;

namespace PrineVio.NFC.Droid.App
{
    /// <summary>
    /// This class is used to set and get locale information.
    /// This helps set the right language set on the mobile device
    /// </summary>
    public class LocalizationHelper
    {
        /// <summary>
        /// The lazy instance is not locked, so two threads that call it at the same time can each
        /// create one.
        /// </summary>
        private static LocalizationHelper instance;
        private LocalizationHelper() { }
        public static LocalizationHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocalizationHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Set Current culture to desired language
        /// </summary>
        /// <param name="ci">Culture Information</param>
        public void SetLocale(CultureInfo ci)
        {
            // Both the formatting culture and the resource culture are set, and only for the
            // calling thread.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        /// <summary>
        /// Retrieve the culture-code set on the device to use the appropriate language
        /// </summary>
        /// <returns></returns>
        public CultureInfo GetCurrentCultureInfo()
        {
            // The device locale is read every time, but the result is used only when
            // CurrentCulture is null.
            var netLanguage = "es";

            var androidLocale = Java.Util.Locale.Default;
            netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            CultureInfo ci = null;
            // CultureInfo.CurrentCulture is not null in normal runs, so the current thread culture
            // is usually returned as it is.
            var culture = CultureInfo.CurrentCulture;
            if (culture == null)
            {
                try
                {
                    ci = new CultureInfo(netLanguage);
                }
                catch (CultureNotFoundException)
                {
                    try
                    {
                        // Second try uses only the language part of the code; if that fails too,
                        // Spanish is used as the final fallback.
                        ci = new CultureInfo(AndroidToDotnetLanguage(new PlatformCulture(netLanguage)));
                    }
                    catch (CultureNotFoundException)
                    {
                        ci = new CultureInfo("es");
                    }
                }
            }
            else
            {
                ci = culture;
            }

            return ci;
        }

        /// <summary>
        /// Convert android culture-codes to dotNet codes
        /// </summary>
        /// <param name="androidLanguage">android culture-code</param>
        /// <returns></returns>
        private string AndroidToDotnetLanguage(string androidLanguage)
        {
            System.Console.WriteLine("androidLanguage:" + androidLanguage);
            var netLanguage = androidLanguage;
            //Convert android culture-codes to .NET

            if (androidLanguage == "en-US" ||
                androidLanguage == "en-UK" ||
                androidLanguage == "en-GB")
            {

                netLanguage = "en";
            }

            if (androidLanguage == "es-ES")
            {

                netLanguage = "es";
            }

            if (androidLanguage == "pt-BR")
            {

                netLanguage = "pt";
            }
            return netLanguage;
        }

        /// <summary>
        /// Convert android culture-codes to .Net codes using PlatformCulture wrapper class
        /// </summary>
        /// <param name="platCulture">Android culture-code wrapper class</param>
        /// <returns></returns>
        private string AndroidToDotnetLanguage(PlatformCulture platCulture)
        {

            var netLanguage = platCulture.LanguageCode;
            // An English language code is mapped to Spanish on this fallback path.
            if (platCulture.LanguageCode == "en")
            {
                netLanguage = "es";
            }

            return netLanguage;
        }
    }
}
