/*
 * Converts cue type flag values to and from short letter codes and display strings. A table built
 * on first use maps each position in Enum.GetValues to the first lowercase letter of that value's
 * name, with None mapped to '-'. TypeCode walks the enum values by position and appends the
 * letters of the set flags. ToCueType reverses this by OR-ing in every value whose letter appears
 * in the input. Both skip the first enum value, and both depend on the table order matching
 * Enum.GetValues order.
 */
using System;
using System.Text;

namespace PelreLia.App.Model
{
    internal static class CueTypeExtensions
    {
		internal const CueType ALL_TYPES = CueType.Generic | CueType.Intel | CueType.Sound |
			CueType.Vision | CueType.Pyro | CueType.Floor;

		/// <summary>
		/// Cache for TypeCodes, indexed the same way as Enum.GetValues(typeof(CueType)). If two
		/// names start with the same letter they share a code, and ToCueType then sets both flags.
		/// </summary>
		private static char[] typeCodes;
		private static char[] TypeCodes
		{
			get
			{
				if (typeCodes == null)
				{
					var types = Enum.GetValues(typeof(CueType));
					typeCodes = new char[types.Length];
					for (var i = 0; i < types.Length; ++i)
					{
						var type = (CueType)types.GetValue(i);
						var code = type == CueType.None ? '-' : type.ToString().ToLower()[0];
						typeCodes[i] = code;
					}
				}
				return typeCodes;
			}
		}
		
		/// <summary>
		/// A null value becomes the enum's zero value. A set equal to ALL_TYPES is spelled out
		/// letter by letter, because allCode is null; a result with no letters yields "".
		/// </summary>
		internal static string TypeCode(this CueType? type)
		{
			return TypeCode(type.GetValueOrDefault(), "", null);
		}
		
		/// <summary>
		/// A value with Intel and Sound set yields 'i' and 's', appended in enum order.
		/// </summary>
		internal static string TypeCode(this CueType type, string noneCode = "-", string allCode = "*")
		{
			if (type == ALL_TYPES && allCode != null) return allCode;
			
			if (type == CueType.None) return noneCode;

			var sb = new StringBuilder();

			var types = Enum.GetValues(typeof(CueType));
			for (var i = 1; i < types.Length; ++i)
			{
				if (type.HasFlag((CueType)types.GetValue(i)))
				{
					sb.Append(TypeCodes[i]);
				}
			}

			return sb.Length > 0 ? sb.ToString() : noneCode;
		}

		internal static string DisplayName(this CueType cueType)
		{
			return cueType == CueType.None ? "ALL" : cueType.ToString().ToUpperInvariant();
		}

		internal static string ButtonText(this CueType cueType)
		{
			return cueType == CueType.None ? "*" : cueType.ToString().Substring(0, 1);
		}

		internal static CueType ToCueType(this string str, CueType defaultType)
		{
			if (string.IsNullOrWhiteSpace(str)) return defaultType;
			// A '*' anywhere in the string selects every type and ignores the other letters.
			if (str.Contains("*")) return ALL_TYPES;

			var types = Enum.GetValues(typeof(CueType));

			var cueType = CueType.None;
			var lower = str.ToLowerInvariant();
			// Letters that match no code are skipped, so a non-blank string with no known letter
			// returns None rather than defaultType.
			for (var i = 0; i < lower.Length; ++i)
			{
				var letter = lower[i];
				for (var j = 1; j < TypeCodes.Length; ++j)
				{
					if (letter == TypeCodes[j])
					{
						cueType |= (CueType)types.GetValue(j);
					}
				}
			}

			return cueType;
		}
    }
}
