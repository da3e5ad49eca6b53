/*
 * Manages TrueType font files between an application directory's FONTS folder and the \Windows\
 * folder. ExtractBaseFonts writes embedded font resources into FONTS, each named as a series ID
 * plus a digit from 1 to 5. MissingFontFiles reports which of those files are absent, and
 * ApplyFont copies them over matching files already in \Windows\, reporting progress through a
 * callback. RestoreDefaultFont renames listed \Windows\ files to .bak, and the two Clear methods
 * empty the FONTS and PREVIEWS folders. Font names and series IDs come from XMLManager, and every
 * path built from list entries passes IsInsideFolder before a file is touched.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using KLIPTIKDEV;
using System.Reflection;

namespace FentaTec
{
    public class FontManager
    {
        static string _appName = "FentaTec"; 
        

        /// <summary>
        /// fontFileIDs and fontFiles are paired by index, so fontFileIDs must be at least as long
        /// as fontFiles. With directory "C:\App", seriesID "AB" and ID "1", the source is
        /// "C:\App\FONTS\AB1.ttf", copied onto "\Windows\" plus fontFiles[i]. The result is false
        /// if any pair fails the folder check or its copy throws. A target not already in \Windows\
        /// is skipped without counting as a failure.
        /// </summary>
        public static Boolean ApplyFont(String directory, String seriesID, String[] fontFileIDs, String[] fontFiles, UpdateProgressCallback callback)
        {
            bool allFilesApplied = true;
            String fontDirectory = directory + "\\FONTS\\";
            // With no drive letter, this path is resolved against the current directory's drive
            // when IsInsideFolder calls Path.GetFullPath.
            String destination = "\\Windows\\";
            String storeFontFiles = RegistryManager.GetKeyValue(_appName, "StoreFontFiles");
            for (int i = 0; i < fontFiles.Length; i++)
            {
                String source = fontDirectory + seriesID + fontFileIDs[i] + ".ttf";
                String file = destination + fontFiles[i];
                // Both the source and the target must resolve under their folders, so an entry
                // such as "..\x" cannot reach a file outside them.
                bool inside = IsInsideFolder(fontDirectory, source) && IsInsideFolder(destination, file);
                try
                {
                    if (!inside)
                    {
                        allFilesApplied = false;
                    }
                    else if (File.Exists(file))
                    {
                        File.Copy(source, file, true);
                    }
                }
                catch
                {
                    allFilesApplied = false;
                }
                finally
                {
                    // When the StoreFontFiles registry value is "0", the source is deleted after
                    // every attempt, whether the copy worked, threw or was skipped. A pair that
                    // failed the folder check is never deleted.
                    if (inside && storeFontFiles == "0")
                    {
                        File.Delete(source);
                    }
                }   
                // Called once per entry, including skipped and failed ones, with a 1-based count,
                // such as 3 of 5.
                callback(i + 1,fontFiles.Length);
            }
            return allFilesApplied;
        }

        /// <summary>
        /// Renames each listed \Windows\ file to its name plus ".bak", deleting an older .bak first
        /// so File.Move has a free target. Entries that resolve outside \Windows\ are skipped. Any
        /// exception ends the whole loop through break, so the remaining files stay untouched.
        /// </summary>
        public static void RestoreDefaultFont(String[] fontFileArray)
        {
            foreach (String file in fontFileArray)
            {
                String destination = "\\Windows\\" + file;
                if (!IsInsideFolder("\\Windows\\", destination))
                {
                    continue;
                }
                try
                {
                    if (File.Exists(destination))
                    {
                        if (File.Exists(destination + ".bak"))
                        {
                            try
                            {
                                File.Delete(destination + ".bak");
                            }
                            catch
                            {
                                break;
                            }
                        }
                        File.Move(destination, destination + ".bak");
                    }
                }
                catch
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns bare file names, not paths, such as "AB2.ttf", for the IDs whose file is absent
        /// from FONTS. The array is empty when all of them are present.
        /// </summary>
        public static String[] MissingFontFiles(String directory, String seriesID, String[] fontFileIDs)
        {
            String destination = directory + "\\FONTS\\";
            List<String> strings = new List<string>();
            foreach (String id in fontFileIDs)
            {
                String expectedFontFile = seriesID + id + ".ttf";
                if (!File.Exists(destination + expectedFontFile))
                {
                    strings.Add(expectedFontFile);
                }
            }
            return strings.ToArray();
        }

        /// <summary>
        /// For each active font, with no category filter but with the diacritic filter, looks up
        /// its series ID and tries resources numbered 1 to 5. A resource that does not exist is
        /// skipped, so a series may get fewer than five files. For series "AB", the third resource
        /// is "FentaTec.Resources.AB3.ttf". FONTS is created first so that File.Create has a folder
        /// to write into.
        /// </summary>
        public static void ExtractBaseFonts(String directory)
        {
            Directory.CreateDirectory(directory + "\\FONTS");
            String[] fontArray = XMLManager.GetActiveFonts(directory, null);
            foreach (var item in fontArray)
            {
                string seriesID = XMLManager.GetFontSeriesID(directory, item);
                for (int i = 1; i <= 5; i++)
                {
                    System.IO.Stream resources = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FentaTec.Resources." + seriesID + i.ToString() + ".ttf");
                    if (resources != null)
                    {
                        Stream destination = File.Create(directory + "\\FONTS\\" + seriesID + i.ToString() + ".ttf");
                        byte[] byteArray = new byte[1024];
                        int bytesRead;
                        // Copies in 1024-byte chunks. The last Read returns 0, which writes
                        // nothing and ends the loop.
                        do
                        {
                            bytesRead = resources.Read(byteArray, 0, byteArray.Length);
                            destination.Write(byteArray, 0, bytesRead);
                        }
                        while (bytesRead > 0);
                        destination.Close();
                        resources.Close();
                    }
                }
                // Runs once per active font, so FirstRun is never set when the font list is empty.
                RegistryManager.SetKeyValue(_appName, "FirstRun", "0", Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Both the remote and the local name are built with a backslash. The local target is the
        /// DATA.xml that XMLManager reads. The result is whatever DownloadManager.Download returns.
        /// </summary>
        public static Boolean UpdateLibrary(String directory, String serverAddress)
        {
            String serverURL = serverAddress + "\\DATA.xml";
            String destination = directory + "\\DATA.xml";
            return KLIPTIKDEV.DownloadManager.Download(serverURL, destination);
        }

        /// <summary>
        /// The FONTS folder must exist, or Directory.GetFiles throws. A file that cannot be deleted
        /// makes the result false but does not stop the loop.
        /// </summary>
        public static Boolean ClearLocalLibrary(String directory)
        {
            bool result = true;
            String[] fontArray = Directory.GetFiles(directory + "\\FONTS", "*.ttf");
            foreach (String item in fontArray)
            {
                try
                {
                    File.Delete(item);
                }
                catch
                {
                    result = false;
                }      
            }
            return result;
        }

        /// <summary>
        /// Same pattern as ClearLocalLibrary, applied to .png files in the PREVIEWS folder.
        /// </summary>
        public static Boolean ClearLocalPreviews(String directory)
        {
            bool result = true;
            String[] previewArray = Directory.GetFiles(directory + "\\PREVIEWS", "*.png");
            foreach (String item in previewArray)
            {
                try
                {
                    File.Delete(item);
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Both paths are made absolute, and the root gets a trailing separator, so "C:\Windows"
        /// does not match "C:\WindowsOld\x". The comparison ignores case. Any exception from
        /// GetFullPath, such as one caused by invalid characters, gives false.
        /// </summary>
        private static bool IsInsideFolder(String folder, String path)
        {
            try
            {
                String root = Path.GetFullPath(folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// FilesApplied is the number of entries processed so far, and TotalFiles is the length of
        /// fontFiles.
        /// </summary>
        public delegate void UpdateProgressCallback(int FilesApplied, int TotalFiles);
    }
}
