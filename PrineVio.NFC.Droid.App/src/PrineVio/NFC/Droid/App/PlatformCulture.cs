/*
 * Normalises a platform culture identifier to dash form and splits it into a language part and a
 * locale part, exposed read-only through properties; for example "en_US" becomes "en-US", language
 * "en", locale "US".
 */
using System;
namespace PrineVio.NFC.Droid.App
{
	public class PlatformCulture
	{
		private string platformString;
		public string PlatformString { get { return this.platformString; } }
		private void SetPlatformString (string value){ this.platformString = value; }

		private string languageCode;
		public string LanguageCode { get { return this.languageCode; } }
		private void SetLanguageCode(string value){ this.languageCode = value; }

		private string localeCode;
		public string LocaleCode { get { return this.localeCode; } }
		private void SetLocaleCode (string value){this.localeCode = value; }

		public PlatformCulture(string platformCultureString)
		{
			// Null or empty input is rejected here, so every constructed instance has a non-empty
			// string.
			if (string.IsNullOrEmpty(platformCultureString))
			{
				throw new ArgumentException("Expected culture identifier", "platformCultureString");
			}

			SetPlatformString(platformCultureString.Replace("_", "-")); // .NET expects dash, not underscore

			// Only a dash after the first character counts, so "-US" keeps "-US" as the language
			// with an empty locale; with several dashes, as in "a-b-c", only "a" and "b" are kept.
			if (PlatformString.IndexOf("-", StringComparison.Ordinal) > 0)
			{
				var parts = PlatformString.Split('-');
				SetLanguageCode(parts[0]);
				SetLocaleCode(parts[1]);
			}
			else
			{
				SetLanguageCode(PlatformString);
				SetLocaleCode(string.Empty);
			}

		}
		public override string ToString()
		{
			return PlatformString;
		}
	}
}
