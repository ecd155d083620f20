/*
 * Finds or allocates the numbered registry subkey for a startup folder and returns a cached
 * InstanceSettings whose delegates read and write that subkey. A single lazily created instance
 * holds the cache, so repeated lookups for the same folder share one settings object. Each read
 * and write opens its own registry key and closes it again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PelreLia.App.Config.Registry
{
    /// <summary>
    /// Maps each installation folder to a numbered subkey under HKCU\SOFTWARE\PelreLia. The
    /// default value of each subkey holds that folder's path.
    /// </summary>
    internal sealed class RegistrySettings
    {
        private static RegistrySettings instance;
        /// <summary>
        /// Created on first use; the private constructor keeps this the only instance.
        /// </summary>
        public static RegistrySettings Instance => instance = instance ?? new RegistrySettings();

        readonly IDictionary<int,InstanceSettings> instanceSettings = new Dictionary<int,InstanceSettings>();

        public static InstanceSettings ForInstance(string startupPath)
        {
            return Instance.ForInstance(new DirectoryInfo(startupPath));
        }

        private RegistrySettings()
        {
        }

        private InstanceSettings ForInstance(DirectoryInfo startupPath)
        {
            // 0 means no match yet, so allocated ids start at 1.
            int instanceId = 0;
            int maxInstanceId = 0;
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PelreLia"))
            {
                if (key == null)
                {
                    // If the root key can't be created, every value reads as its default and
                    // writes are dropped; this object is not cached.
                    return new InstanceSettings(
                        (name, defaultValue) => defaultValue,
                        (name, value) => { });
                }

                var instances = key.GetSubKeyNames();
                foreach (var subKeyName in instances)
                {
                    // Non-numeric subkey names are ignored for both matching and numbering.
                    if (int.TryParse(subKeyName, out int candidate))
                    {
                        if (candidate > maxInstanceId) maxInstanceId = candidate;

                        var instanceKey = key.OpenSubKey(subKeyName);
                        var path = instanceKey?.GetValue("");
                        if (path != null && new DirectoryInfo((string)path).FullNameEquals(startupPath))
                        {
                            instanceId = candidate;
                            // Breaking early leaves maxInstanceId partial, but it is used only
                            // when nothing matched, and then every subkey was scanned.
                            break;
                        }
                    }
                }
                if (instanceId == 0)
                {
                    // E.g. subkeys 1, 2 and 5 with no match give 6, and an empty root gives 1; the
                    // folder's full path becomes the new subkey's default value.
                    instanceId = maxInstanceId + 1;
                    var subKey = key.CreateSubKey(instanceId.ToString(CultureInfo.InvariantCulture));
                    subKey?.SetValue("", startupPath.FullName);
                }
            }
            // Cached per id, so the constructor's write-back of all values runs once per folder
            // per process.
            if (!instanceSettings.ContainsKey(instanceId))
            {
                var strInstanceId = instanceId.ToString(CultureInfo.InvariantCulture);
                instanceSettings[instanceId] = new InstanceSettings(
                    (name, defaultValue) => ReadValue(strInstanceId, name, defaultValue),
                    (name, value) => WriteValue(strInstanceId, name, value)
                );
            }
            return instanceSettings[instanceId];
        }

        private void WriteValue(string key, string name, string value)
        {
            // An empty key addresses the root itself; CreateSubKey makes a missing subkey, so
            // writes don't need it to exist beforehand.
            using (var key1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PelreLia" + (key == "" ? "" : @"\") + key))
            {
                key1?.SetValue(name, value, RegistryValueKind.String);
            }
        }

        private string ReadValue(string key, string name, string defaultValue = null)
        {
            using (var key1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PelreLia" + (key == "" ? "" : @"\") + key))
            {
                // A missing subkey or value yields defaultValue.
                return (string)key1?.GetValue(name, defaultValue) ?? defaultValue;
            }
        }
    }
}
