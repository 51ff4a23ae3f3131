using System;
using System.Linq;
using EDP;
using SchLibGenerationTool.Common;

namespace SchLibGenerationTool.Source_Code.Model
{
	public static class PinFillHelper
	{
		/// <summary>
		/// Sets one property from text. Empty text leaves Position, Electrical and Side as they
		/// are. Returns false, changing nothing, when the text can't be parsed.
		/// </summary>
		public static bool SetPinValue(Pin pin, PinProperty property, string value)
		{
			switch (property)
			{
				case PinProperty.GroupName:
					pin.GroupName = value;
					return true;
				case PinProperty.DisplayName:
					pin.DisplayName = value;
					return true;
				case PinProperty.Designator:
					pin.Designator = value;
					return true;
				case PinProperty.Description:
					pin.Description = value;
					return true;
			}

			if (string.IsNullOrEmpty(value))
			{
				return Enum.IsDefined(typeof(PinProperty), property);
			}

			switch (property)
			{
				case PinProperty.Position:
					if (!int.TryParse(value, out var position))
					{
						return false;
					}
					pin.Position = position;
					return true;
				case PinProperty.Electrical:
					if (!TryParseEnum(value, out TPinElectrical electrical))
					{
						return false;
					}
					pin.Electrical = electrical;
					return true;
				case PinProperty.Side:
					if (!TryParseEnum(value, out Sides side))
					{
						return false;
					}
					pin.Side = side;
					return true;
			}
			return false;
		}

		/// <summary>
		/// Takes the value's name or its localized name, in any case.
		/// </summary>
		private static bool TryParseEnum<T>(string value, out T result) where T : struct
		{
			var text = value.Trim();
			foreach (var item in Enum.GetValues(typeof(T)).Cast<T>())
			{
				if (string.Equals(item.ToString(), text, StringComparison.OrdinalIgnoreCase)
				    || string.Equals(item.GetLocalizedEnumName(), text, StringComparison.OrdinalIgnoreCase))
				{
					result = item;
					return true;
				}
			}
			result = default(T);
			return false;
		}
	}
}
