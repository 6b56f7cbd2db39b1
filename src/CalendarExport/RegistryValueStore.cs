/*
 * Reads, writes and deletes named values in the per-user key
 * HKEY_CURRENT_USER\SOFTWARE\<subKeyName>; each operation opens the key afresh and swallows
 * exceptions.
 */
using System;
using Microsoft.Win32;


namespace CalendarExport
{
    internal sealed class RegistryValueStore
    {
        protected string KeyPath = "SOFTWARE\\";

        protected RegistryKey BaseKey = Registry.CurrentUser;

        public RegistryValueStore(string subKeyName)
        {
            KeyPath += subKeyName;
        }

        public string ReadValue(string name)
        {
            char[] array = name.ToCharArray();
            // The name is looked up reversed, so ReadValue("abc") reads the value stored as "cba".
            Array.Reverse(array);
            name = new string(array);
            try
            {
                RegistryKey registryKey = BaseKey.OpenSubKey(KeyPath);
                // A missing key makes OpenSubKey return null and a non-string value fails the
                // cast; both land in the catch and give null.
                return (string)registryKey.GetValue(name);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public void WriteValue(string name, object value)
        {
            RegistryKey registryKey = BaseKey.CreateSubKey(KeyPath);
            try
            {
                registryKey.SetValue(name, value);
            }
            catch (Exception)
            {
            }
        }

        public void DeleteValue(string name)
        {
            RegistryKey registryKey = BaseKey.CreateSubKey(KeyPath);
            if (registryKey != null)
            {
                // Only a value that exists is deleted, which avoids the exception DeleteValue
                // throws for a missing name.
                if (registryKey.GetValue(name) != null)
                {
                    try
                    {
                        registryKey.DeleteValue(name);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
