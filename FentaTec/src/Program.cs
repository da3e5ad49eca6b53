/*
 * Prepares the device and registry before the main form starts, then runs formFentaTecMain. Main
 * copies the updater executable into \Windows if it is absent and records the program location.
 * When a DATA.xml library file is present, it reads that file's server address and deletes
 * leftover .bak copies of the listed WM and SENSE font files. It then writes a default for each
 * missing setting from the parallel name/default arrays, so the form's Load can parse them, and
 * finally reconciles the stored ServerAddress with the library or with a retired address.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using KLIPTIKDEV;

namespace FentaTec
{
    static class Program
    {
        /// <summary>
        /// Registry key name passed to every RegistryManager call in this file.
        /// </summary>
        private static string _appName = "FentaTec";
        /// <summary>
        /// DWORD setting names. Each is paired by index with _regDwordValues, so both arrays must
        /// keep the same length and order (ten entries each).
        /// </summary>
        private static string[] _regDwords = new string[] { "ApplicationMethod", "CategorySort", "DiacriticFilter", 
            "DownloadPreview", "FirstRun", "LibraryUpdateMethod", "SoftResetMethod", "StoreFontFiles", "TextSize" ,
            "UPGRADE"};
        private static string[] _regStrings = new string[] { "CurrentSFont", "CurrentWMFont", "ServerAddress" };

        /// <summary>
        /// Defaults are held as strings but written with RegistryValueKind.DWord; for example,
        /// index 4 pairs FirstRun with "1".
        /// </summary>
        private static string[] _regDwordValues = new string[] { "1", "1", "0", "1", "1", "0", "1", "1", "0", "0" };
        /// <summary>
        /// Defaults for _regStrings by index. The last entry is the current server address that
        /// retired addresses are reset to.
        /// </summary>
        private static string[] _regStringValues = new string[] { "По умолчанию", "По умолчанию", "http://fonts.example/dev/wm6/apps/FentaTec" };

        /// <summary>
        /// If ServerAddress still holds one of these and the library gives no address, it is
        /// replaced with the current default.
        /// </summary>
        private static string[] _oldServerAddress = new string[] { "http://files.example/fonts/FentaTec"};

        [MTAThread]
        static void Main()
        {
            string installationFolder = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);

            // Copy the updater to the Windows folder if it is not there yet.
            if (!File.Exists("\\Windows\\EvdaBex.exe"))
            {
                // File.Copy here does not overwrite, so without the existence check above a second
                // launch would throw.
                File.Copy(installationFolder + "\\EvdaBex.exe", "\\Windows\\EvdaBex.exe");
            }

            string programFolder = Assembly.GetExecutingAssembly().GetName().CodeBase;
            RegistryManager.SetKeyValue(_appName, "PATH", programFolder, RegistryValueKind.String);
            string serverAddress = "";

            if (File.Exists(installationFolder + "\\DATA.xml"))
            {
                // A failing read leaves serverAddress empty, which later sends ServerAddress down
                // the retired-address check instead of overwriting it.
                try
                {
                    serverAddress = XMLManager.GetServerAddress(installationFolder);
                }
                catch
                {
                    serverAddress = "";
                }
                
                string[] wmFonts = XMLManager.GetFontFiles(installationFolder, "WM");
                string[] senseFonts = XMLManager.GetFontFiles(installationFolder, "SENSE");

                string backupFontFile;
                // Deletes \Windows\<font>.bak for each listed font file. A delete that throws is
                // ignored, so one locked file does not stop startup.
                foreach (string font in wmFonts)
                {
                    backupFontFile = "\\Windows\\" + font + ".bak";
                    if (File.Exists(backupFontFile))
                    {
                        try { File.Delete(backupFontFile); }
                        catch { }
                    }
                }

                foreach (string font in senseFonts)
                {
                    backupFontFile = "\\Windows\\" + font + ".bak";
                    if (File.Exists(backupFontFile))
                    {
                        try { File.Delete(backupFontFile); }
                        catch { }
                    }
                }
            }

            // Probes each DWORD setting. The catch treats a NullReferenceException from the read
            // as a missing value and writes its default, leaving existing values untouched.
            for (int i = 0; i < _regDwords.Length; i++)
            {
                try
                {
                    RegistryManager.GetKeyValue(_appName, _regDwords[i]);
                }
                catch (NullReferenceException)
                {
                    // If the registry value doesn't exist set its value to default.
                    RegistryManager.SetKeyValue(_appName, _regDwords[i], _regDwordValues[i], RegistryValueKind.DWord);
                }
            }

            for (int i = 0; i < _regStrings.Length; i++)
            {
                try
                {
                    RegistryManager.GetKeyValue(_appName, _regStrings[i]);
                }
                catch (NullReferenceException)
                {
                    // If the registry value doesn't exist set its value to default.
                    RegistryManager.SetKeyValue(_appName, _regStrings[i], _regStringValues[i], RegistryValueKind.String);
                }

                // ServerAddress is handled only after its default has been ensured, so the read
                // below finds at least the value just seeded.
                if (_regStrings[i] == "ServerAddress")
                {
                    if (serverAddress != "")
                    {
                        // If there is an updated server address in the library update data, update it now.
                        RegistryManager.SetKeyValue(_appName, _regStrings[i], serverAddress, RegistryValueKind.String);
                    }
                    else
                    {
                        // If the server address cannot be obtained from the library update data, check if there was an old server address.
                        string value = RegistryManager.GetKeyValue(_appName, _regStrings[i]);
                        // Example: if the stored value equals the single retired entry, it is
                        // overwritten with _regStringValues[2].
                        for (int j = 0; j < _oldServerAddress.Length; j++)
                        {
                            if (value == _oldServerAddress[j])
                            {
                                // If the value is same as one of the old addreses, update it to the most recent.
                                RegistryManager.SetKeyValue(_appName, _regStrings[i], _regStringValues[i], RegistryValueKind.String);
                            }
                        }
                    }
                }
            }

            // Runs only after the settings exist, because formFentaTecMain_Load calls int.Parse on
            // FirstRun, ApplicationMethod and LibraryUpdateMethod.
            Application.Run(new formFentaTecMain());
        }
    }
}
