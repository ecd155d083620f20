/*
 * Maps each TimecodeOutput value to four label forms: a status label, a dropdown entry, a short
 * word and a single glyph. Any value outside the three handled cases falls back to its enum name.
 */
namespace PelreLia.App.Model
{
	public static class TimecodeOutputExtensions
	{
		public static string DisplayName(this TimecodeOutput timecodeOutput)
		{
			switch (timecodeOutput)
			{
				case TimecodeOutput.Disabled:
					return "TC Off";
				case TimecodeOutput.Always:
					return "TC On";
				case TimecodeOutput.WhenPlaying:
					return "TC Run";
				default:
					return timecodeOutput.ToString();
			}
		}

		/// <summary>
		/// Longer wording for list entries, compared with the "TC ..." status form above.
		/// </summary>
		public static string DropdownName(this TimecodeOutput timecodeOutput)
		{
			switch (timecodeOutput)
			{
				case TimecodeOutput.Disabled:
					return "Disabled";
				case TimecodeOutput.Always:
					return "Always";
				case TimecodeOutput.WhenPlaying:
					return "When Playing";
				default:
					return timecodeOutput.ToString();
			}
		}

		public static string ShortName(this TimecodeOutput timecodeOutput)
		{
			switch (timecodeOutput)
			{
				case TimecodeOutput.Disabled:
					return "Off";
				case TimecodeOutput.Always:
					return "On";
				case TimecodeOutput.WhenPlaying:
					return "Run";
				default:
					return timecodeOutput.ToString();
			}
		}

		/// <summary>
		/// Returns one glyph per mode; the trailing comments give the code points.
		/// </summary>
		public static string BlendIcon(this TimecodeOutput timecodeOutput)
		{
			switch (timecodeOutput)
			{
				case TimecodeOutput.Disabled:
					return "│"; // U+2502
				case TimecodeOutput.Always:
					return "●"; // U+25CF
				case TimecodeOutput.WhenPlaying:
					return "►"; // U+25BA
				default:
					return timecodeOutput.ToString();
			}
		}
	}
}
