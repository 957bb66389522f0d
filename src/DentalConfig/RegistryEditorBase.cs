using System;
using Microsoft.Win32;

namespace DentalConfig
{
    /// <summary>
    /// Reads and writes the values of one registry key. Values are written under
    /// HKEY_CURRENT_USER (a user may not write the machine's keys); they are read from there, or,
    /// when the user has no such value, from the same key under HKEY_LOCAL_MACHINE, which holds
    /// the machine-wide values. With asCurrentUser only HKEY_CURRENT_USER is read, with
    /// asLocalMachine only HKEY_LOCAL_MACHINE. Reading a
    /// missing key or value gives null (or the given default); writing creates the key.
    /// </summary>
    public class RegistryEditorBase
    {
        private readonly string _subKey;
        private readonly RegistryKey _baseKey = Registry.CurrentUser;
        private readonly RegistryKey[] _readKeys;

        public RegistryEditorBase(string subKey, bool asCurrentUser = false, bool asLocalMachine = false)
        {
            _subKey = (subKey ?? "").Trim('\\');
            _readKeys = asCurrentUser ? new[] { Registry.CurrentUser } : asLocalMachine ? new[] { Registry.LocalMachine } : new[] { Registry.CurrentUser, Registry.LocalMachine };
        }

        public object GetObject(string name)
        {
            foreach (RegistryKey root in _readKeys)
            {
                using (RegistryKey key = root.OpenSubKey(_subKey, false))
                {
                    object value = key?.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            return null;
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
        /// Names of the values of the first existing of the read keys; null when none exists.
        /// </summary>
        public string[] GetValueNames()
        {
            foreach (RegistryKey root in _readKeys)
            {
                using (RegistryKey key = root.OpenSubKey(_subKey, false))
                {
                    if (key != null)
                    {
                        return key.GetValueNames();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes all values of the given key under HKEY_CURRENT_USER; a missing key is left as it
        /// is.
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
