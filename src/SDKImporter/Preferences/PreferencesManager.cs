using System.Collections.Generic;
using Microsoft.Win32;

namespace SDKImporter.Preferences
{
    /// <summary>
    /// Named values kept per section under the current user's registry key
    /// Software\[path\]name\section, all stored as strings ("True"/"False" for flags).
    /// </summary>
    internal class PreferencesManager
    {
        private readonly string keyPath;

        /// <summary>
        /// An empty path leaves the key directly under Software.
        /// </summary>
        public PreferencesManager(string path, string name)
        {
            keyPath = string.IsNullOrEmpty(path) ? @"Software\" + name : @"Software\" + path + @"\" + name;
        }

        private string SectionPath(string section)
        {
            return keyPath + @"\" + section;
        }

        /// <summary>
        /// Returns defaultValue when the section or the value is missing.
        /// </summary>
        public string ReadString(string section, string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SectionPath(section)))
            {
                object value = key != null ? key.GetValue(name) : null;
                return value != null ? value.ToString() : defaultValue;
            }
        }

        /// <summary>
        /// Returns defaultValue when the value is missing or is not "True" or "False".
        /// </summary>
        public bool ReadBool(string section, string name, bool defaultValue)
        {
            bool result;
            return bool.TryParse(ReadString(section, name, null), out result) ? result : defaultValue;
        }

        /// <summary>
        /// Creates the section when needed. A null value removes the stored one, so later reads
        /// give their default.
        /// </summary>
        public void WriteString(string section, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SectionPath(section)))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        public void WriteBool(string section, string name, bool value)
        {
            WriteString(section, name, value.ToString());
        }

        /// <summary>
        /// Names of the values stored in the section; empty when the section is missing.
        /// </summary>
        public IEnumerable<string> GetParamNames(string section)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SectionPath(section)))
            {
                return key != null ? key.GetValueNames() : new string[0];
            }
        }
    }
}
