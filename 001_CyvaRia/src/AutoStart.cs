/*
 * Registers the running executable under the current user's Run key, with Misc.ExeName as the
 * value name and Misc.ExePath as the data, and reports whether that entry points at this
 * executable.
 */
using System;
using Microsoft.Win32;

namespace CyvaRia
{
    /// <summary>
    /// Manages the application autostarting
    /// </summary>
    public static class AutoStart
    {
        /// <summary>
        /// Registry key to store the path
        /// </summary>
        private const string RegKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Setter/Getter for the registry key
        /// </summary>
        public static bool Enabled
        {
            get
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKey);
                
                if (key == null)
                    return false;

                string str = (string)key.GetValue(Misc.ExeName);
                
                if (str == null) 
                    return false;

                // The comparison ignores case, so an entry for the same path in different casing
                // still counts as enabled. An entry pointing elsewhere counts as disabled.
                return (str.ToLower() == (Misc.ExePath.ToLower()));
            }
            set
            {
                if (value == true)
                {
                    using RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey);
                    if (key == null)
                        throw new Exception("Can not create registry entry");

                    key.SetValue(Misc.ExeName, Misc.ExePath);
                }
                else
                {
                    using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKey, true);

                    // A missing key or value is not an error here, because the false argument
                    // stops DeleteValue from throwing.
                    if (key != null)
                        key.DeleteValue(Misc.ExeName, false);
                }
            }
        }
    }
}
