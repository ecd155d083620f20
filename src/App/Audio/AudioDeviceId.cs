/*
 * Identifies an audio output device either by a WASAPI endpoint id string or by a DirectSound
 * GUID. Its string form is what gets stored in settings, and FromString turns that form back into
 * an id. Equality compares both parts, so an id read back from settings matches the one it was
 * saved from.
 */
using System;
using System.Collections.Generic;

namespace PelreLia.App.Audio
{
    public class AudioDeviceId
    {
        public string Type
        {
            get
            {
                // An MM device id takes precedence; an id with neither part has type None, as
                // Empty does.
                return MMDeviceId != null ? "WASAPI" :
                       DirectSoundGuid != Guid.Empty ? "DirectSound" :
                       "None";
            }
        }

        public Guid DirectSoundGuid { get; }
        public String MMDeviceId { get; }

        public AudioDeviceId(Guid directSoundGuid)
        {
            DirectSoundGuid = directSoundGuid;
            MMDeviceId = null;
        }
        
        public AudioDeviceId(string mmDeviceId)
        {
            DirectSoundGuid = default(Guid);
            MMDeviceId = mmDeviceId;
        }

        public override string ToString()
        {
            return MMDeviceId ?? DirectSoundGuid.ToString();
        }

        public static AudioDeviceId FromString(string str)
        {
            // Strings shorter than three characters can hold neither form, so null and short input
            // give Empty instead of an exception.
            if (str == null || str.Length < 3)
            {
                return Empty;
            }
            try
            {
                // Only a brace-wrapped string becomes an MM device id; anything else must parse as
                // a GUID, and a GUID's default string has no braces, so both forms round-trip
                // through ToString.
                if (str.StartsWith("{") && str.EndsWith("}"))
                {
                    return new AudioDeviceId(str);
                }
                return new AudioDeviceId(Guid.Parse(str));
            }
            catch (Exception) { }
            // Reached when Guid.Parse throws, so unparsable input also yields Empty.
            return Empty;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AudioDeviceId other)) return false;
            return DirectSoundGuid.Equals(other.DirectSoundGuid) &&
                   MMDeviceId == other.MMDeviceId;
        }

        public override int GetHashCode()
        {
            var hashCode = -1955381530;
            // Hashes the same two parts Equals compares, so equal ids hash alike.
            hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(DirectSoundGuid);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MMDeviceId);
            return hashCode;
        }

        public static bool operator == (AudioDeviceId left, AudioDeviceId right)
        {
            // Two nulls are equal; a non-null left defers to Equals, which returns false for a
            // null right.
            return (left is null && right is null) ||
                   (!(left is null) && left.Equals(right));
        }

        public static bool operator != (AudioDeviceId left, AudioDeviceId right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Holds no MM id and an empty GUID, so its Type is None.
        /// </summary>
        public static readonly AudioDeviceId Empty = new AudioDeviceId(Guid.Empty);
    }
}
