/*
 * Abstract serializable base that keeps a device name and hands Save off to the callback given to
 * its constructor; a null callback makes Save do nothing.
 */
using System;
using System.Runtime.Serialization;

namespace PelreLia.App.Config
{
    [DataContract]
    internal abstract class AudioDeviceSettings
    {
        private readonly Action save;

        [DataMember(Name = "device", Order = 0)]
        public string Device { get; set; }

        protected AudioDeviceSettings(Action save)
        {
            this.save = save;
        }

        public void Save()
        {
            save?.Invoke();
        }
    }
}
