/*
 * Turns enum values into display text from the project's string resources and builds combo box
 * items from that text. The keys are the enum type name and the value, with "_Support_" between
 * them for the support names. A missing or empty resource falls back to the value's own ToString,
 * so every value gets a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SchLibGenerationTool.Properties;

namespace SchLibGenerationTool.Common
{
	public static class LocalizedExtensions
	{
		public static List<ComboBoxItem> GetLocalizedComboBoxItemByEnumNames<T>(this IEnumerable<T> enumValues) where T : struct
		{
			return enumValues.Select(value => new ComboBoxItem
				{
					Value = value, 
					DisplayName = value.GetLocalizedEnumName()
				}).ToList();
		}

		public static string GetLocalizedEnumName<T>(this T enumValue) where T: struct
		{
			String enumName = typeof (T).Name;
			return LocalizedName($"{enumName}_{enumValue}", enumValue.ToString());
		}
		
		/// <summary>
		/// Both name lookups end here, and an empty resource string counts as missing.
		/// </summary>
		private static String LocalizedName(String key, String defaultValue)
		{
			String result = Resources.ResourceManager.GetString(key);
			if (string.IsNullOrEmpty(result))
			{
				result = defaultValue;
			}

			return result;
		}

		public static string GetLocalizedEnumSupportName<T>(this T enumValue) where T: struct
		{
			String enumName = typeof (T).Name;
			return LocalizedName($"{enumName}_Support_{enumValue}", enumValue.ToString());
		}
	}
}
