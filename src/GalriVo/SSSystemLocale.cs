/*
 * Reads the device locale through an Android Java helper class and reduces it to one of a few
 * locale ids. GetLocID normalizes the tag, takes its two-letter language prefix and maps it,
 * falling back to en-us for any language it does not list, while GetRegionLocale returns a fixed
 * region.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalriVo
{
	public class SSSystemLocale
	{
		private static string _GetSystemLocale()
		{		
			using AndroidJavaClass obj = new AndroidJavaClass("com.galrivo.utilities.SystemLocale");
			if (obj != null)
			{
				return obj.CallStatic<string>("_GetSystemLocale");
			}

			return  string.Empty;		
		}

		private static string _GetRegionLocale()
		{		
			return "us";
		}

		public static string GetLocale()
		{
			return _GetSystemLocale();
		}

		private static Dictionary<string, int> localeTable;
		public static string GetLocID()
		{
			string locale = GetLocale();
			// Normalizing makes "en_GB" and "en-GB" both become "en-gb", which is the form the
			// comparisons below expect.
			locale = locale.Replace("_", "-").ToLower();

			string language = locale;
			// Shorter tags, including the empty string, are used whole as the language and fall
			// through to the default.
			if (locale.Length >= 2)
				language = locale.Substring(0, 2);

			// default to english
			string locId = "en-us";

			switch(language)
			{
			case "en": // English;
				// Only an exact "en-gb" gives en-uk, so "en-au" gives en-us.
				if (locale == "en-gb")
				{
					locId = "en-uk";
				}
				else
				{
					locId = "en-us";
				}
				break;
				
			case "zh": // Chinese
				// These tags give simplified Chinese; any other "zh" tag maps to "zh-tw".
				if (locale == "zh-hans" || locale == "zh-gb" || locale == "zh-cn" || locale == "zh-sg")
				{
					locId = "zh-gb";
				}
				else
				{
					locId = "zh-tw";
				}
				break;

			case "fr":
				locId = "fr";
				break;

			case "de":
				locId = "de";
				break;

			case "ja":
				locId = "ja";
				break;

			case "es":
				locId = "es";
				break;

			default:			
				break;
			}
			
			return locId;
		}

		public static string GetRegionLocale()
		{
			return _GetRegionLocale();			
		}


	}
}
