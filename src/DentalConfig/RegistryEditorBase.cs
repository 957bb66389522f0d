using System;
using Microsoft.Win32;

namespace DentalConfig
{
    /// <summary>
    /// Reads and writes the values of one registry key, under HKEY_LOCAL_MACHINE or, with
    /// asCurrentUser, under HKEY_CURRENT_USER. Reading a missing key or value gives null (or the
    /// given default); writing creates the key.
    /// </summary>
    public class RegistryEditorBase
    {
        private readonly string _subKey;
        private readonly RegistryKey _baseKey;

        public RegistryEditorBase(string subKey, bool asCurrentUser = false)
        {
            _subKey = (subKey ?? "").Trim('\\');
            _baseKey = asCurrentUser ? Registry.CurrentUser : Registry.LocalMachine;
        }

        public object GetObject(string name)
        {
            using (RegistryKey key = _baseKey.OpenSubKey(_subKey, false))
            {
                return key?.GetValue(name);
            }
        }

        public string GetString(string name, string defaultValue = null)
        {
            return GetObject(name)?.ToString() ?? defaultValue;
        }

        public void SetString(string name, string value)
        {
            SetValue(name, value ?? "", RegistryValueKind.String);
        }

        public int? GetInt32(string name)
        {
            return GetObject(name) is int value ? value : null;
        }

        public void SetInt32(string name, int value)
        {
            SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// DWORD values come back from the registry as int; the bits are read as unsigned.
        /// </summary>
        public uint? GetUInt32(string name)
        {
            return GetObject(name) is int value ? unchecked((uint)value) : null;
        }

        public void SetUInt32(string name, uint value)
        {
            SetValue(name, unchecked((int)value), RegistryValueKind.DWord);
        }

        /// <summary>
        /// Names of the key's values; null when the key does not exist.
        /// </summary>
        public string[] GetValueNames()
        {
            using (RegistryKey key = _baseKey.OpenSubKey(_subKey, false))
            {
                return key?.GetValueNames();
            }
        }

        /// <summary>
        /// Deletes all values of the given key (relative to the same root); a missing key is left
        /// as it is.
        /// </summary>
        public void ClearKey(string subKey)
        {
            using (RegistryKey key = _baseKey.OpenSubKey((subKey ?? "").Trim('\\'), true))
            {
                if (key == null)
                {
                    return;
                }
                foreach (string valueName in key.GetValueNames())
                {
                    key.DeleteValue(valueName, false);
                }
            }
        }

        private void SetValue(string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = _baseKey.CreateSubKey(_subKey, true))
            {
                key.SetValue(name, value, kind);
            }
        }
    }
}
