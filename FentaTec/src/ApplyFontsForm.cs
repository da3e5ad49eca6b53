/*
 * Applies the WM and Sense fonts chosen elsewhere to the device and reports progress in a Sense
 * list. On load it reads the last applied fonts from the registry and marks each font Current or
 * Pending. Apply first restores defaults for fonts that are changing, then lists the needed font
 * files from the XML data under _directory. It downloads missing files from the server with a
 * progress bar and applies each font through FontManager, retrying once after installing the
 * default font cab. It records successful fonts in the registry and then offers a soft reset in
 * the way the SoftResetMethod setting selects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using BELDETODEV;
using Microsoft.WindowsMobile.Configuration;

namespace FentaTec
{
    public partial class ApplyFontsForm : Form
    {
        /// <summary>
        /// Application name passed to RegistryManager when reading and writing CurrentWMFont,
        /// CurrentSFont and SoftResetMethod.
        /// </summary>
        private string _appName = "FentaTec";
        private string _directory = "";
        private string _serverAddress = "";
        /// <summary>
        /// Requested fonts (_wmFont, _sFont) come from the constructor; the *Current pair is read
        /// from the registry on load. The text "Default" is a special value: as a target it means
        /// no files are listed or applied, and as the current font it means no restore is needed.
        /// </summary>
        private string _sFont = "";
        private string _sFontCurrent = "";
        private string _wmFont = "";
        private string _wmFontCurrent = "";
        /// <summary>
        /// Set true only by UpdateUI when the stored font equals the requested one, and never
        /// cleared. Every step of ApplyFonts checks these flags to skip a font that is already in
        /// place.
        /// </summary>
        private bool _wmCurrent = false;
        private bool _sCurrent = false;
        /// <summary>
        /// _filesRead and _totalFiles are shared between the download loop in ApplyFonts and the
        /// UpdateProgress callback, which uses them to place one file's progress within the whole
        /// batch.
        /// </summary>
        private int _filesRead = 0;
        private int _percentProgress = 0;
        /// <summary>
        /// Counts one-second ticks of tmrSoftReset; the reset fires when it reaches 5.
        /// </summary>
        private int _tickValue = 0;
        private int _totalFiles = 0;
        /// <summary>
        /// These items are created once and kept as fields so that ApplyFonts can later change
        /// their text, status and progress.
        /// </summary>
        private SensePanelItem spItmWMFont = new SensePanelItem("spItmWMFont");
        private SensePanelItem spItmSFont = new SensePanelItem("spItmSFont");
        private SensePanelTrackbarItem sptItmDownload = new SensePanelTrackbarItem("sptItmDownload");
        private SensePanelTrackbarItem sptItmApplication = new SensePanelTrackbarItem("sptItmApplication");
        /// <summary>
        /// Created only when SoftResetMethod is "2".
        /// </summary>
        private Timer tmrSoftReset;
        
        public ApplyFontsForm(String directory, String serverAddress, String wmFont, String sFont)
        {
            InitializeComponent();
            _directory = directory;
            _serverAddress = serverAddress;
            _wmFont = wmFont;
            _sFont = sFont;
        }

        /// <summary>
        /// Needs _wmFontCurrent and _sFontCurrent to be loaded first, because the Current/Pending
        /// status and the _wmCurrent/_sCurrent flags come from comparing them with the requested
        /// fonts. Each call adds the full set of items, so it is called once, from Load.
        /// </summary>
        private void UpdateUI()
        {
            String wmStatus = "Status: Pending";
            String sStatus = "Status: Pending";
            if(_wmFontCurrent == _wmFont)
            {
                wmStatus = "Status: Current";
                _wmCurrent = true;
            }
            if(_sFontCurrent == _sFont)
            {
                sStatus = "Status: Current";
                _sCurrent = true;
            }
            slcApplyFontsListCtrl.BeginUpdate();
            slcApplyFontsListCtrl.AddItem(new SensePanelDividerItem("spdItmWMFont", "WM Font"));
            spItmWMFont.PrimaryText = _wmFont;
            spItmWMFont.SecondaryText = wmStatus;
            slcApplyFontsListCtrl.AddItem(spItmWMFont);
            slcApplyFontsListCtrl.AddItem(new SensePanelDividerItem("spdItmSFont", "Sense Font"));
            spItmSFont.PrimaryText = _sFont;
            spItmSFont.SecondaryText = sStatus;
            slcApplyFontsListCtrl.AddItem(spItmSFont);
            slcApplyFontsListCtrl.AddItem(new SensePanelDividerItem("spdItmProgress", "Font Application Progress"));
            sptItmDownload.ButtonAnimation = true;
            sptItmDownload.ProcessEntireButton = true;
            // The trackbars only display progress: they are disabled, and ApplyFonts moves them
            // with AnimateValueTo.
            sptItmDownload.Enabled = false;
            sptItmDownload.Text = "Download Pending";
            slcApplyFontsListCtrl.AddItem(sptItmDownload);
            sptItmApplication.ButtonAnimation = true;
            sptItmApplication.ProcessEntireButton = true;
            sptItmApplication.Enabled = false;
            sptItmApplication.Text = "Application Pending";
            slcApplyFontsListCtrl.AddItem(sptItmApplication);
            slcApplyFontsListCtrl.EndUpdate();
        }

        private void ApplyFontsForm_Load(object sender, EventArgs e)
        {
            // These reads must come before UpdateUI, because the status text and the flags are
            // derived from them.
            _wmFontCurrent = RegistryManager.GetKeyValue(_appName, "CurrentWMFont");
            _sFontCurrent = RegistryManager.GetKeyValue(_appName, "CurrentSFont");
            UpdateUI();
            // When both fonts are already current, there is nothing to apply, so Apply stays
            // disabled.
            if (_wmCurrent && _sCurrent)
            {
                sbApply.Enabled = false;
            }
        }

        private void ApplyFontsForm_Closing(object sender, CancelEventArgs e)
        {
            // Empties the list while the form is closing; the Closed handler then disposes of the
            // controls.
            slcApplyFontsListCtrl.Clear();
        }

        private void ApplyFontsForm_Closed(object sender, EventArgs e)
        {
            shcApplyFonts.Dispose();
            slcApplyFontsListCtrl.Dispose();
            sbApply.Dispose();
        }

        //This function updates the progress of the download of the fonts
        private void UpdateProgress(long BytesRead, long TotalBytes)
        {
            // Each file takes an equal share of the bar, whatever its size. For example, with
            // _totalFiles 4, _filesRead 1, BytesRead 500 and TotalBytes 1000: the share is 25,
            // completed files give 25, and this file is at 50 percent, which adds 12.5. The total
            // of 37.5 is rounded by Convert.ToInt32 to 38.
            double perFileTally = 100.0 / _totalFiles;
            double curFileTally = (_filesRead * 100.0) / _totalFiles;
            // The operands are long, so this is integer division and gives a whole percent (333 of
            // 1000 gives 33).
            double curFilePercent = (BytesRead * 100) / TotalBytes;
            double perCentOfComplete = (perFileTally / 100.0) * curFilePercent;
            _percentProgress = Convert.ToInt32(curFileTally + perCentOfComplete);
            sptItmDownload.AnimateValueTo(_percentProgress);
            if (BytesRead > 0)
            {
                sptItmDownload.Text = "Downloading Fonts - Please Wait";
            }
        }

        //This function updates the progress of the application of the fonts
        private void UpdateApplicationProgress(int FilesApplied, int TotalFiles)
        {
            // Integer percent of files applied; for example, 3 of 8 gives 37.
            int percentProgress = (FilesApplied * 100) / TotalFiles;
            sptItmApplication.AnimateValueTo(percentProgress);
        }
        
        //This function force downloads the default font cabs
        private void ForceDefaults()
        {
            //Download Default Fonts For Force Extraction Method
            String sourcePath = _serverAddress + "\\KDF-DF.cab";
            // The cab is placed in the device root, where both wceload calls below expect it.
            String destinationPath = "\\KDF-DF.cab";
            Boolean result = DownloadManager.Download(sourcePath, destinationPath);
            //If File Not Available On Server, Extract Font Cab From Resources
            if (!result)
            {
                // Fallback when the server copy can't be downloaded: the cab embedded in the
                // assembly is copied out in 1 KB chunks. If that resource is also absent, no file
                // is written here.
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FentaTec.Resources.KDF-DF.cab");
                if (stream != null)
                {
                    using (stream)
                    using (FileStream outputStream = File.Create("\\KDF-DF.cab"))
                    {
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        do
                        {
                            // The last read returns 0, so the final Write writes nothing before
                            // the loop ends.
                            bytesRead = stream.Read(buffer, 0, buffer.Length); outputStream.Write(buffer, 0, bytesRead);
                        }
                        while (bytesRead > 0);
                        outputStream.Close();
                    }
                }
            }
            //Force Extract Default Font
            System.Diagnostics.Process proc = System.Diagnostics.Process.Start("\\Windows\\wceload.exe", "\\KDF-DF.cab /noui");
            // wceload runs first without UI. A nonzero exit code starts a second run with its
            // normal UI, and the code waits for it to finish.
            proc.WaitForExit();
            if (proc.ExitCode != 0)
            {
                System.Diagnostics.Process proc2 = System.Diagnostics.Process.Start("\\Windows\\wceload.exe", "\\KDF-DF.cab");
                proc2.WaitForExit();
            }
            //Clean Registry
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<wap-provisioningdoc><characteristic type=\"UnInstall\"><characteristic type=\"BELDETO DEV KDF-DF\"><parm name=\"uninstall\" value=\"1\"/></characteristic></characteristic></wap-provisioningdoc>");
            // Sends a provisioning document to the configuration manager that asks it to uninstall
            // the package entry named in the XML.
            ConfigurationManager.ProcessConfiguration(doc, false);
        }
        
        private void ApplyFonts(object sender, EventArgs e)
        {
            // The same button starts the application and, once it has succeeded, triggers the soft
            // reset, so its text selects the action.
            if (sbApply.Text == "Soft Reset")
            {
                PowerManager.SoftReset();
                return;
            }

            //Disable Use
            sbApply.Enabled = false;
            // Both buttons stay disabled until an error path or the end of the method enables them
            // again.
            mnuCancel.Enabled = false;
            sbApply.Text = "Application in Progress";

            String wmFontSeriesID = "";
            String sFontSeriesID = "";
            List<String> wmFontFiles = new List<string>();
            List<String> wmFontFileIds = new List<string>();
            List<String> sFontFiles = new List<string>();
            List<String> sFontFileIds = new List<string>();

            //Get WM Font File Listing
            if (!_wmCurrent && _wmFont != "Default")
            {
                // File names and IDs are gathered only for a font that is changing and isn't
                // "Default". Otherwise the lists stay empty, and the arrays built from them below
                // are empty too.
                wmFontSeriesID = XMLManager.GetFontSeriesID(_directory, _wmFont);
                String[] wmFontFileList = XMLManager.GetFontFiles(_directory, "WM");
                String[] wmFontFileIdList = XMLManager.GetFontFileIDs(_directory, "WM");
                for (int i = 0; i < wmFontFileList.Length; i++)
                {
                    wmFontFiles.Add(wmFontFileList[i]);
                }
                for (int i = 0; i < wmFontFileIdList.Length; i++)
                {
                    wmFontFileIds.Add(wmFontFileIdList[i]);
                }
            }
            //Get Sense Font File Listing
            if (!_sCurrent && _sFont != "Default")
            {
                sFontSeriesID = XMLManager.GetFontSeriesID(_directory, _sFont);
                String[] sFontFileList = XMLManager.GetFontFiles(_directory, "SENSE");
                String[] sFontFileIdList = XMLManager.GetFontFileIDs(_directory, "SENSE");
                for (int i = 0; i < sFontFileList.Length; i++)
                {
                    sFontFiles.Add(sFontFileList[i]);
                }
                for (int i = 0; i < sFontFileIdList.Length; i++)
                {
                    sFontFileIds.Add(sFontFileIdList[i]);
                }
            }
            //Convert Lists To String[]
            String[] wmFileArray = wmFontFiles.ToArray();
            String[] wmIDArray = wmFontFileIds.ToArray();
            String[] sFileArray = sFontFiles.ToArray();
            String[] sIDArray = sFontFileIds.ToArray();

            //Restore To Defaults
            if (!_wmCurrent && _wmFontCurrent != "Default")
            {
                // The installed non-default font is replaced by the defaults before anything is
                // downloaded. The file list comes from the WM or SENSE group in the XML, not from
                // a specific series.
                FontManager.RestoreDefaultFont(XMLManager.GetFontFiles(_directory, "WM"));
            }
            if (!_sCurrent && _sFontCurrent != "Default")
            {
                FontManager.RestoreDefaultFont(XMLManager.GetFontFiles(_directory, "SENSE"));
            }
            
            //Check For Missing Fonts
            List<String> missingFiles = new List<string>();
            if (!_wmCurrent && _wmFont != "Default")
            {
                // Asks FontManager which files of the target series are not yet under _directory.
                // The results for both fonts are merged into one download queue.
                String[] missingWMFiles = FontManager.MissingFontFiles(_directory, wmFontSeriesID, wmIDArray);
                foreach (String file in missingWMFiles)
                {
                    missingFiles.Add(file);
                }
            }
            if (!_sCurrent && _sFont != "Default")
            {
                String[] missingSFiles = FontManager.MissingFontFiles(_directory, sFontSeriesID, sIDArray);
                foreach (String file in missingSFiles)
                {
                    missingFiles.Add(file);
                }
            }
            //Download Missing Fonts
            String[] missingFontFiles = missingFiles.ToArray();
            // These must be set before the first download, because UpdateProgress divides by
            // _totalFiles on every callback.
            _filesRead = 0;
            _totalFiles = missingFontFiles.Length;
            if (missingFontFiles.Length == 0)
            {
                sptItmDownload.Text = "No Download Required";
            }
            else
            {
                sptItmDownload.Text = "Initiating Download";
            }
            bool dlCheck = true;
            // Each file goes from the server's FONTS folder to the same name under
            // _directory\FONTS. A failed file doesn't stop the loop; it only clears dlCheck.
            foreach (String missingFile in missingFontFiles)
            {
                String sourcePath = _serverAddress + "\\FONTS\\" + missingFile;
                String destinationPath = _directory + "\\FONTS\\" + missingFile;
                Boolean result = DownloadManager.Download(sourcePath, destinationPath, UpdateProgress);
                if (!result)
                {
                    dlCheck = false;
                }
                _filesRead++;
                // After the last file, the bar is forced to 100 and shows Download Complete only
                // if every file succeeded.
                if (_filesRead == _totalFiles)
                {
                    if (dlCheck)
                    {
                        sptItmDownload.AnimateValueTo(100);
                        sptItmDownload.Text = "Download Complete";
                    }
                }
            }
            //Download Error
            if(!dlCheck)
            {
                sptItmDownload.Text = "Download Error - Retry";
                sptItmApplication.Text = "Download Error - Retry";
                mnuCancel.Enabled = true;
                sbApply.Enabled = true;
                String builtMessage = "An error occurred while attempting to download the files.\r\nPlease try again.";
                SenseAPIs.SenseMessageBox.Show(builtMessage, "Error", SenseMessageBoxButtons.OK);
                return;
            }

            //Apply Fonts
            bool wmCheck = true;
            bool sCheck = true;
            sptItmApplication.Text = "Initiating Application";
            if (!_wmCurrent && _wmFont != "Default")
            {
                spItmWMFont.SecondaryText = "Status: In Progress";
                sptItmApplication.Text = "Applying WM Font - Please Wait";
                wmCheck = FontManager.ApplyFont(_directory, wmFontSeriesID, wmIDArray, wmFileArray, UpdateApplicationProgress);
            }
            if (!_sCurrent && _sFont != "Default")
            {
                spItmSFont.SecondaryText = "Status: In Progress";
                sptItmApplication.Text = "Applying Sense Font - Please Wait";
                sCheck = FontManager.ApplyFont(_directory, sFontSeriesID, sIDArray, sFileArray, UpdateApplicationProgress);
            }
            //Assume Application Issue & Force Extraction & Try Again
            if (!wmCheck || !sCheck)
            {
                sptItmApplication.Text = "Error - Attempting to resolve";
                Cursor.Current = Cursors.WaitCursor;
                ForceDefaults();
                Cursor.Current = Cursors.Default;
                sptItmApplication.Text = "Applying WM Font - Please Wait";
                wmCheck = FontManager.ApplyFont(_directory, wmFontSeriesID, wmIDArray, wmFileArray, UpdateApplicationProgress);
                sptItmApplication.Text = "Applying Sense Font - Please Wait";
                sCheck = FontManager.ApplyFont(_directory, sFontSeriesID, sIDArray, sFileArray, UpdateApplicationProgress);
            }
            //Error Handling
            if (wmCheck)
            {
                if (sCheck)
                {
                    sptItmApplication.Text = "Font Application Complete";
                }
            }
            // Only when both fonts fail does the method return before saving anything.
            if (!wmCheck && !sCheck)
            {
                sptItmApplication.Text = "Application Error - Retry";
                mnuCancel.Enabled = true;
                sbApply.Enabled = true;
                String builtMessage = "An error occurred while attempting to apply the WM and Sense fonts.\r\nPlease try again.";
                SenseAPIs.SenseMessageBox.Show(builtMessage, "Error", SenseMessageBoxButtons.OK);
                return;
            }
            // When one font fails, its status and message are shown, but the code goes on so that
            // the font that succeeded is still recorded below.
            if (!wmCheck)
            {
                spItmWMFont.SecondaryText = "Status: Failed";
                sptItmApplication.Text = "WM - Application Error - Retry";
                mnuCancel.Enabled = true;
                sbApply.Enabled = true;
                String builtMessage = "An error occurred while attempting to apply the WM fonts.\r\nPlease try again.";
                SenseAPIs.SenseMessageBox.Show(builtMessage, "Error", SenseMessageBoxButtons.OK);
            }
            if (!sCheck)
            {
                spItmSFont.SecondaryText = "Status: Failed";
                sptItmApplication.Text = "Sense - Application Error - Retry";
                mnuCancel.Enabled = true;
                sbApply.Enabled = true;
                String builtMessage = "An error occurred while attempting to apply the Sense fonts.\r\nPlease try again.";
                SenseAPIs.SenseMessageBox.Show(builtMessage, "Error", SenseMessageBoxButtons.OK);
            }
            //Store Installed Fonts
            if (wmCheck)
            {
                // A successful target is written to the registry only when it wasn't already
                // current. A "Default" target counts as successful because its check stays true,
                // so "Default" is stored after the restore.
                if (!_wmCurrent)
                {
                    spItmWMFont.SecondaryText = "Status: Applied";
                    RegistryManager.SetKeyValue(_appName, "CurrentWMFont", _wmFont, RegistryValueKind.String);
                }
            }
            if (sCheck)
            {
                if (!_sCurrent)
                {
                    spItmSFont.SecondaryText = "Status: Applied";
                    RegistryManager.SetKeyValue(_appName, "CurrentSFont", _sFont, RegistryValueKind.String);
                }
            }
            //One Font Failed: Keep The Apply Button For A Retry
            if (!wmCheck || !sCheck)
            {
                return;
            }
            // From here the Apply button performs the soft reset (see the check at the top of this
            // method).
            sbApply.Text = "Soft Reset";
            sbApply.Enabled = true;
            String softResetConfig = RegistryManager.GetKeyValue(_appName, "SoftResetMethod");                    
            // "0" only informs the user, "1" asks and resets on Yes, and "2" resets automatically
            // after a countdown. Any other value shows no prompt; the button still offers the
            // reset.
            switch (softResetConfig)
            {
                case "0":
                    //Normal Prompt
                    String messageOne = "Please soft reset the device to complete font application.";
                    SenseAPIs.SenseMessageBox.Show(messageOne, "Success", SenseMessageBoxButtons.OK);
                    break;
                case "1":
                    //Auto Prompt
                    String messageTwo = "Would you like to soft reset the device to complete the font application?";
                    if (SenseAPIs.SenseMessageBox.Show(messageTwo, "Success", SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        PowerManager.SoftReset();
                    }
                    break;
                case "2":
                    //Timed Reset
                    tmrSoftReset = new Timer();
                    // One-second ticks; tmrSoftReset_Tick resets on the fifth, which matches the 5
                    // seconds in the message.
                    tmrSoftReset.Interval = 1000;
                    tmrSoftReset.Enabled = true;
                    tmrSoftReset.Tick += new EventHandler(tmrSoftReset_Tick);
                    String messageThree = "Your device will soft reset in 5 seconds.\r\nTap 'OK' to reset now.\r\nTap 'Cancel' to keep the device from resetting.";
                    DialogResult messageThreeResult;
                    messageThreeResult = SenseAPIs.SenseMessageBox.Show(messageThree, "Success", SenseMessageBoxButtons.OKCancel);
                    if (messageThreeResult == DialogResult.Cancel)
                    {
                        // Cancel detaches the handler and disposes of the timer, which stops the
                        // countdown.
                        tmrSoftReset.Tick -= new EventHandler(tmrSoftReset_Tick);
                        tmrSoftReset.Dispose();
                    }
                    else
                    {
                        if (messageThreeResult == DialogResult.OK)
                        {
                            PowerManager.SoftReset();
                        }
                    }
                    break;
            }
            // After success the cancel menu becomes a Close command.
            mnuCancel.Text = "Close";
            mnuCancel.Enabled = true;
        }

        private void tmrSoftReset_Tick(object sender, EventArgs e)
        {
            this._tickValue += 1;
            // The check is for equality, so only the fifth tick triggers the reset even if the
            // timer keeps running.
            if (this._tickValue == 5)
            {
                PowerManager.SoftReset();
            }
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            this.Close();
            this.Dispose();
        }
    }
}
