/*
 * Maps each KeyFrameType to a one-letter code, the first character of its enum name, and back
 * again, and builds a regex character class that holds every code.
 */
using System;

namespace PelreLia.App.Model.Track
{
    internal static class KeyFrameTypeEx
    {
        private static string regex;

        internal static string Regex
        {
            get
            {
                // Built once, on first use.
                if (regex == null)
                {
                    regex = "[";
                    foreach (KeyFrameType type in typeof(KeyFrameType).GetEnumValues())
                    {
                        regex += type.GetCode();
                    }
                    regex += "]";
                }
                return regex;
            }
        }

        internal static string GetCode(this KeyFrameType type) => type.ToString()[0].ToString();

        internal static KeyFrameType Parse(string type)
        {
            foreach (KeyFrameType t in typeof(KeyFrameType).GetEnumValues())
            {
                if (t.GetCode().Equals(type, StringComparison.InvariantCultureIgnoreCase))
				{
                    return t;
				}
            }
            // The match ignores case. A code that matches no type, null included, falls back to
            // Linear.
            return KeyFrameType.Linear;
        }
    }
}
