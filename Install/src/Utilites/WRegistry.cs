/*
 * Wraps a registry key so callers can open a base hive, go down into writable subkeys, and read,
 * write or delete values and subtrees. Each open returns a new wrapper holding the child key, and
 * parent keys are never closed or disposed here.
 */
using Microsoft.Win32;
using System;
using System.Security;

namespace Install.Utilites
{
    class WRegistry
    {
        public RegistryKey Registry { get; private set; }

        private WRegistry(RegistryHive hive)
        {
            // On a 64-bit OS the 64-bit view is forced, so a 32-bit process reaches the same keys
            // as 64-bit programs instead of being redirected.
            Registry = RegistryKey.OpenBaseKey(hive, 
                Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        private WRegistry(RegistryKey registryKey)
        {
            Registry = registryKey;
        }

        public static WRegistry Open(RegistryHive hive)
        {
            return new WRegistry(hive);
        }

        public WRegistry OpenKey(string key)
        {
            // A missing key makes OpenSubKey return null, and the wrapper then holds a null
            // Registry; only GetValue tolerates that.
            return new WRegistry(Registry.OpenSubKey(key, true));
        }

        public WRegistry OpenOrCreateKey(string key)
        {
            var registryKey = Registry.OpenSubKey(key, true);
            if (registryKey == null)
                registryKey = Registry.CreateSubKey(key);
            return new WRegistry(registryKey);
        }

        public void SetValue(string name, object value)
        {
            Registry.SetValue(name, value);
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            Registry.SetValue(name, value, valueKind);
        }

        public void DeleteSubKeyTree(string name)
        {
            Registry.DeleteSubKeyTree(name);
        }

        public object GetValue(string name)
        {
            return Registry?.GetValue(name);
        }

        /// <summary>
        /// A value that is not there counts as deleted.
        /// </summary>
        public void DeleteValue(string name)
        {
            Registry.DeleteValue(name, false);
        }
    }
}
