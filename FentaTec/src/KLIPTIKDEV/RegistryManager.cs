/*
 * Reads and writes string values under HKEY_CURRENT_USER\Software\<appName>.
 */
using System;
using Microsoft.Win32;

namespace KLIPTIKDEV
{
    public class RegistryManager
    {
        // The value as text; a value that doesn't exist throws NullReferenceException.
        public static String GetKeyValue(String appName, String valueName)
        {
            // If the subkey itself doesn't exist, OpenSubKey returns null, and the GetValue call
            // below throws as well.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + appName))
            {
                return key.GetValue(valueName).ToString();
            }
        }

        public static void SetKeyValue(String appName, String valueName, String value, RegistryValueKind kind)
        {
            // CreateSubKey opens the key, or creates it first if it is absent.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + appName))
            {
                if (kind == RegistryValueKind.DWord)
                {
                    // For DWord the text must parse as an int, or int.Parse throws.
                    key.SetValue(valueName, int.Parse(value), kind);
                }
                else
                {
                    key.SetValue(valueName, value, kind);
                }
            }
        }
    }
}
