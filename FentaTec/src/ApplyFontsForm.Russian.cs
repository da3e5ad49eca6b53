using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using System.Reflection;

using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using SenseAPIs = StedySoft.SenseSDK.DrawingCE.SenseAPIs;

using KLIPTIKDEV;

using Microsoft.WindowsMobile.Configuration;

namespace FentaTec
{
    public class ApplyFontsForm : Form
    {
        #region Components and Private Variables

        private IContainer components;
        private MainMenu mainMenu1;
        private SenseHeaderControl shcApplyFonts;
        private MenuItem mnuCancel;
        private string _appName = "FentaTec";
        private string _directory = "";
        private string _serverAddress = "";
        private string _sFont = "";
        private string _sFontCurrent = "";
        private string _wmFont = "";
        private string _wmFontCurrent = "";
        private bool _wmCurrent;
        private bool _sCurrent;
        private int _filesRead;
        private int _percentProgress;
        private int _tickValue;
        private int _totalFiles;
        private SenseListControl slcApplyFontsListCtrl;
        private SensePanelItem spItmWMFont = new SensePanelItem("spItmWMFont");
        private SensePanelItem spItmSFont = new SensePanelItem("spItmSFont");
        private SensePanelTrackbarItem sptItmDownload = new SensePanelTrackbarItem("sptItmDownload");
        private SensePanelTrackbarItem sptItmApplication = new SensePanelTrackbarItem("sptItmApplication");
        private Panel panel1;
        private SenseButtonControl sbApply;
        private System.Windows.Forms.Timer tmrSoftReset;

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.shcApplyFonts = new StedySoft.SenseSDK.SenseHeaderControl();
            this.slcApplyFontsListCtrl = new StedySoft.SenseSDK.SenseListControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.sbApply = new StedySoft.SenseSDK.SenseButtonControl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuCancel);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Отмена";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // shcApplyFonts
            // 
            this.shcApplyFonts.Dock = System.Windows.Forms.DockStyle.Top;
            this.shcApplyFonts.Location = new System.Drawing.Point(0, 0);
            this.shcApplyFonts.Name = "shcApplyFonts";
            this.shcApplyFonts.Size = new System.Drawing.Size(240, 25);
            this.shcApplyFonts.TabIndex = 3;
            this.shcApplyFonts.Text = "Применение шрифтов";
            // 
            // slcApplyFontsListCtrl
            // 
            this.slcApplyFontsListCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.slcApplyFontsListCtrl.FocusedItem = null;
            this.slcApplyFontsListCtrl.IsSecondaryScrollType = false;
            this.slcApplyFontsListCtrl.Location = new System.Drawing.Point(0, 25);
            this.slcApplyFontsListCtrl.MinimumMovement = 15;
            this.slcApplyFontsListCtrl.Name = "slcApplyFontsListCtrl";
            this.slcApplyFontsListCtrl.ShowScrollIndicator = true;
            this.slcApplyFontsListCtrl.Size = new System.Drawing.Size(240, 210);
            this.slcApplyFontsListCtrl.Springback = 0.35F;
            this.slcApplyFontsListCtrl.TabIndex = 4;
            this.slcApplyFontsListCtrl.ThreadSleep = 100;
            this.slcApplyFontsListCtrl.TopIndex = 0;
            this.slcApplyFontsListCtrl.Velocity = 0.9F;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(239)))), ((int)(((byte)(235)))), ((int)(((byte)(239)))));
            this.panel1.Controls.Add(this.sbApply);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 235);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 33);
            // 
            // sbApply
            // 
            this.sbApply.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Bottom)));
            this.sbApply.Location = new System.Drawing.Point(3, 2);
            this.sbApply.Name = "sbApply";
            this.sbApply.Size = new System.Drawing.Size(234, 28);
            this.sbApply.TabIndex = 10;
            this.sbApply.Text = "Запустить";
            this.sbApply.Click += new System.EventHandler(this.ApplyFonts);
            // 
            // ApplyFontsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.slcApplyFontsListCtrl);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.shcApplyFonts);
            this.Menu = this.mainMenu1;
            this.Name = "ApplyFontsForm";
            this.Text = "Применение шрифтов";
            this.Load += new System.EventHandler(this.ApplyFontsForm_Load);
            this.Closed += new System.EventHandler(this.ApplyFontsForm_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ApplyFontsForm_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            Loader.ResourceApplier.load_resources(this);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyFontsForm"/> class.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="serverAddress">The server address.</param>
        /// <param name="wmFont">The windows mobile font.</param>
        /// <param name="sFont">The sense font.</param>
        public ApplyFontsForm(string directory, string serverAddress, string wmFont, string sFont)
        {
            InitializeComponent();

            _directory = directory;
            _serverAddress = serverAddress;
            _wmFont = wmFont;
            _sFont = sFont;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the UI.
        /// </summary>
        private void UpdateUI()
        {
            string wmStatus = "Статус: Выбранный";
            string sStatus = "Статус: Выбранный";

            if (_wmFontCurrent == _wmFont)
            {
                wmStatus = "Статус: Текущий";
                _wmCurrent = true;
            }
            if (_sFontCurrent == _sFont)
            {
                sStatus = "Статус: Текущий";
                _sCurrent = true;
            }

            this.slcApplyFontsListCtrl.BeginUpdate();

            this.slcApplyFontsListCtrl.AddItem(new SensePanelDividerItem("spdItmWMFont", "Шрифт WM"));
            this.spItmWMFont.PrimaryText = _wmFont;
            this.spItmWMFont.SecondaryText = wmStatus;
            this.slcApplyFontsListCtrl.AddItem(this.spItmWMFont);

            this.slcApplyFontsListCtrl.AddItem(new SensePanelDividerItem("spdItmSFont", "Шрифт Sense"));
            this.spItmSFont.PrimaryText = _sFont;
            this.spItmSFont.SecondaryText = sStatus;
            this.slcApplyFontsListCtrl.AddItem(this.spItmSFont);

            this.slcApplyFontsListCtrl.AddItem(new SensePanelDividerItem("spdItmProgress", "Прогресс выполнения"));
            this.sptItmDownload.ButtonAnimation = true;
            this.sptItmDownload.ProcessEntireButton = true;
            this.sptItmDownload.Enabled = false;
            this.sptItmDownload.Text = "Загрузка выбранного";
            this.slcApplyFontsListCtrl.AddItem(this.sptItmDownload);

            this.sptItmApplication.ButtonAnimation = true;
            this.sptItmApplication.ProcessEntireButton = true;
            this.sptItmApplication.Enabled = false;
            this.sptItmApplication.Text = "Применение выбранного";
            this.slcApplyFontsListCtrl.AddItem(this.sptItmApplication);

            this.slcApplyFontsListCtrl.EndUpdate();
        }

        /// <summary>
        /// Handles the Load event of the ApplyFontsForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ApplyFontsForm_Load(object sender, EventArgs e)
        {
            _wmFontCurrent = RegistryManager.GetKeyValue(_appName, "CurrentWMFont");
            _sFontCurrent = RegistryManager.GetKeyValue(_appName, "CurrentSFont");

            this.UpdateUI();

            if (_wmCurrent && _sCurrent)
            {
                this.sbApply.Enabled = false;
            }
        }

        /// <summary>
        /// Handles the Closing event of the ApplyFontsForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void ApplyFontsForm_Closing(object sender, CancelEventArgs e)
        {
            this.slcApplyFontsListCtrl.Clear();
        }

        /// <summary>
        /// Handles the Closed event of the ApplyFontsForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ApplyFontsForm_Closed(object sender, EventArgs e)
        {
            this.shcApplyFonts.Dispose();
            this.slcApplyFontsListCtrl.Dispose();
            this.sbApply.Dispose();
        }

        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="BytesRead">The bytes read.</param>
        /// <param name="TotalBytes">The total bytes.</param>
        private void UpdateProgress(long BytesRead, long TotalBytes)
        {
            // determine 100% of file progress
            double fileShare = 100.0 / _totalFiles;
            // determine current total file count progress
            double filesReadProgress = (_filesRead * 100.0) / _totalFiles;
            // get current file progress
            double currentFileProgress = (BytesRead * 100) / TotalBytes;
            // calculate current progress
            double currentFileShare = (fileShare / 100) * currentFileProgress;

            _percentProgress = Convert.ToInt32(filesReadProgress + currentFileShare);

            this.sptItmDownload.AnimateValueTo(_percentProgress);
            if (BytesRead > 0)
            {
                this.sptItmDownload.Text = "Загрузка шрифтов - пожалуйста подождите";
            }
        }

        /// <summary>
        /// Updates the application progress.
        /// </summary>
        /// <param name="FilesApplied">The files applied.</param>
        /// <param name="TotalFiles">The total files.</param>
        private void UpdateApplicationProgress(int FilesApplied, int TotalFiles)
        {
            int percent = (FilesApplied * 100) / TotalFiles;
            this.sptItmApplication.AnimateValueTo(percent);
        }

        /// <summary>
        /// Forces the defaults.
        /// </summary>
        private void ForceDefaults()
        {
            string remoteFile = this._serverAddress + "\\KDF-DF.cab";
            string localFile = "\\KDF-DF.cab";

            // try download of KDF-DF.cab cabinet file from server
            bool success = KLIPTIKDEV.DownloadManager.Download(remoteFile, localFile);

            // if download of the KDF-DF.cab cabinet file fails,
            // then copy the embedded KDF-DF.cab cabinet file 
            // and install it
            if (!success)
            {
                Stream kdfDF = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FentaTec.Resources.KDF-DF.cab");

                if (kdfDF != null)
                {
                    // write file to local storage
                    using (kdfDF)
                    using (FileStream wstream = File.Create("\\KDF-DF.cab"))
                    {
                        // Simple structure for writing the data using a buffer
                        int bytesRead;
                        byte[] buffer = new byte[1024];
                        do
                        {
                            bytesRead = kdfDF.Read(buffer, 0, buffer.Length);
                            wstream.Write(buffer, 0, bytesRead);
                        } while (bytesRead > 0);
                        wstream.Close();
                    }
                }
            }

            // install the kdf-df.cab file silently
            Process kdfDfCab = Process.Start("\\Windows\\wceload.exe", "\\KDF-DF.cab /noui");
            kdfDfCab.WaitForExit();

            // if install of the cabinet file fails, 
            // then run the wceload.exe command with the UI displayed.
            if (kdfDfCab.ExitCode != 0)
            {
                Process kdfDfCabUI = Process.Start("\\Windows\\wceload.exe", "\\KDF-DF.cab");
                kdfDfCabUI.WaitForExit();
            }

            XmlDocument unInstallRequest = new XmlDocument();
            unInstallRequest.LoadXml("<wap-provisioningdoc>" +
                                        "<characteristic type=\"UnInstall\">" +
                                            "<characteristic type=\"KLIPTIK DEV KDF-DF\">" +
                                                "<parm name=\"uninstall\" value=\"1\"/>" +
                                            "</characteristic>" +
                                        "</characteristic>" +
                                    "</wap-provisioningdoc>");

            ConfigurationManager.ProcessConfiguration(unInstallRequest, false);
        }
        
        /// <summary>
        /// Applies the fonts
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ApplyFonts(object sender, EventArgs e)
        {
            if (this.sbApply.Text == "Перезагрузка")
            {
                PowerManager.SoftReset();
            }
            else
            {
                // turn off the ApplyButton and 
                // the Cancel menu, so the user cannot
                // close the form or restart the application
                this.sbApply.Enabled = false;
                this.mnuCancel.Enabled = false;

                this.sbApply.Text = "Применение выполняется";

                // define lists and other needed variables
                // for the windows mobile font
                string wmSeriesID = "";
                List<string> wmFontFilesList = new List<string>();
                List<string> wmFontFileIDsList = new List<string>();
                if (!_wmCurrent)
                {
                    if (_wmFont != "По умолчанию")
                    {
                        wmSeriesID = XMLManager.GetFontSeriesID(_directory, _wmFont);
                        foreach (string file in XMLManager.GetFontFiles(_directory, "WM"))
                        {
                            wmFontFilesList.Add(file);
                        }
                        foreach (string id in XMLManager.GetFontFileIDs(_directory, "WM"))
                        {
                            wmFontFileIDsList.Add(id);
                        }
                    }
                }

                // define lists and needed variables
                // for the sense font
                string sSeriesID = "";
                List<string> sFontFilesList = new List<string>();
                List<string> sFontFileIDsList = new List<string>();
                if (!_sCurrent)
                {
                    if (_sFont != "По умолчанию")
                    {
                        sSeriesID = XMLManager.GetFontSeriesID(_directory, _sFont);
                        foreach (string file in XMLManager.GetFontFiles(_directory, "SENSE"))
                        {
                            sFontFilesList.Add(file);
                        }
                        foreach (string id in XMLManager.GetFontFileIDs(_directory, "SENSE"))
                        {
                            sFontFileIDsList.Add(id);
                        }
                    }
                }

                // turn the lists into string arrays
                string[] wmFontFiles = wmFontFilesList.ToArray();
                string[] wmFontFileIDs = wmFontFileIDsList.ToArray();
                string[] sFontFiles = sFontFilesList.ToArray();
                string[] sFontFileIDs = sFontFileIDsList.ToArray();

                // restore font to default
                if (!_wmCurrent)
                {
                    if (_wmFontCurrent != "По умолчанию")
                    {
                        FontManager.RestoreDefaultFont(XMLManager.GetFontFiles(_directory, "WM"));
                    }
                }

                if (!_sCurrent)
                {
                    if (_sFontCurrent != "По умолчанию")
                    {
                        FontManager.RestoreDefaultFont(XMLManager.GetFontFiles(_directory, "SENSE"));
                    }
                }

                // define lists and needed variables
                // to collect missing font files
                List<string> missingFontFileList = new List<string>();

                if (!_wmCurrent)
                {
                    if (_wmFont != "По умолчанию")
                    {
                        // get missing fonts file names from wm font list
                        string[] wmMissingFontFiles = FontManager.MissingFontFiles(_directory, wmSeriesID, wmFontFileIDs);
                        foreach (string file in wmMissingFontFiles)
                        {
                            missingFontFileList.Add(file);
                        }
                    }
                }

                if (!_sCurrent)
                {
                    if (_sFont != "По умолчанию")
                    {
                        // get missing fonts file names from sense font list
                        string[] sMissingFontFiles = FontManager.MissingFontFiles(_directory, sSeriesID, sFontFileIDs);
                        foreach (string file in sMissingFontFiles)
                        {
                            missingFontFileList.Add(file);
                        }
                    }
                }

                // turn list into array
                string[] missingFonts = missingFontFileList.ToArray();
                _totalFiles = missingFonts.Length;
                _filesRead = 0;

                if (missingFonts.Length == 0)
                {
                    this.sptItmDownload.Text = "Загрузка не требуется";
                }
                else
                {
                    this.sptItmDownload.Text = "Начало загрузки";
                }

                bool downloadSuccess = true;

                foreach (string file in missingFonts)
                {
                    // determine file paths
                    string remoteFile = this._serverAddress + "\\FONTS\\" + file;
                    string localFile = this._directory + "\\FONTS\\" + file;

                    // attempt download
                    bool success = KLIPTIKDEV.DownloadManager.Download(remoteFile, localFile, new DownloadManager.UpdateProgressCallback(UpdateProgress));

                    // if the download fails, set flag to false
                    if (!success)
                    {
                        downloadSuccess = false;
                    }

                    // increment the files read variable
                    _filesRead++;

                    // if the files read equal total files
                    // then update the UI progress trackbar to 100%
                    if (_filesRead == _totalFiles)
                    {
                        if (downloadSuccess)
                        {
                            this.sptItmDownload.AnimateValueTo(100);
                            this.sptItmDownload.Text = "Загрузка завершена";
                        }
                    }
                }

                // if downloadSuccess is not true, then stop the install
                if (!downloadSuccess)
                {
                    this.sptItmDownload.Text = "Ошибка загрузки - Повтор";
                    this.sptItmApplication.Text = "Ошибка загрузки - Повтор";
                    
                    // turn on the ApplyButton and 
                    // the Cancel menu, so the user can
                    // close the form or restart the application
                    this.mnuCancel.Enabled = true;
                    this.sbApply.Enabled = true;
                    string message = "Произошла ошибка при загрузке файлов.\r\nПожалуйста, повторите попытку.";
                    SenseAPIs.SenseMessageBox.Show(message, "Ошибка", SenseMessageBoxButtons.OK);
                }
                else
                {
                    // assume both applications will be successful initially,
                    bool wmApplySuccess = true;
                    bool sApplySuccess = true;

                    this.sptItmApplication.Text = "Начало применения";

                    // try to apply the wm font
                    if (!_wmCurrent)
                    {
                        if (_wmFont != "По умолчанию")
                        {

                            this.spItmWMFont.SecondaryText = "Статус: Выполняется";
                            this.sptItmApplication.Text = "Применение шрифта WM - Пожалуйста подождите";
                            wmApplySuccess = FontManager.ApplyFont(_directory, wmSeriesID, wmFontFileIDs, wmFontFiles, new FontManager.UpdateProgressCallback(UpdateApplicationProgress));
                        }
                    }

                    // try to apply the sense font
                    if (!_sCurrent)
                    {
                        if (_sFont != "По умолчанию")
                        {
                            this.spItmSFont.SecondaryText = "Статус: Выполняется";
                            this.sptItmApplication.Text = "Применение шрифта Sense - Пожалуйста подождите";
                            sApplySuccess = FontManager.ApplyFont(_directory, sSeriesID, sFontFileIDs, sFontFiles, new FontManager.UpdateProgressCallback(UpdateApplicationProgress));
                        }
                    }

                    // if either application failed
                    if (!wmApplySuccess || !sApplySuccess)
                    {
                        this.sptItmApplication.Text = "Ошибка - попытка решить";
                        Cursor.Current = Cursors.WaitCursor;
                        ForceDefaults();
                        Cursor.Current = Cursors.Default;

                        //try again
                        this.sptItmApplication.Text = "Применение шрифта WM - Пожалуйста подождите";
                        wmApplySuccess = FontManager.ApplyFont(_directory, wmSeriesID, wmFontFileIDs, wmFontFiles, new FontManager.UpdateProgressCallback(UpdateApplicationProgress));
                        this.sptItmApplication.Text = "Применение шрифта Sense - Пожалуйста подождите";
                        sApplySuccess = FontManager.ApplyFont(_directory, sSeriesID, sFontFileIDs, sFontFiles, new FontManager.UpdateProgressCallback(UpdateApplicationProgress));
                    }

                    if (wmApplySuccess)
                    {
                        if (sApplySuccess)
                        {
                            // if applications were both true
                            this.sptItmApplication.Text = "Применение шрифта завершено";
                        }
                    }
                    
                    // if both applications are still false after retry
                    if (!wmApplySuccess && !sApplySuccess)
                    {
                        this.sptItmApplication.Text = "Ошибка применения - Повтор";

                        // turn on the ApplyButton and 
                        // the Cancel menu, so the user can
                        // close the form or restart the application
                        this.mnuCancel.Enabled = true;
                        this.sbApply.Enabled = true;
                        string message = "Ошибка при попытке применить шрифты для WM и Sense.\r\nПожалуйста, повторите попытку.";
                        SenseAPIs.SenseMessageBox.Show(message, "Ошибка", SenseMessageBoxButtons.OK);
                    }
                    else
                    {
                        if (wmApplySuccess)
                        {
                            if (!sApplySuccess)
                            {
                                this.spItmSFont.SecondaryText = "Статус: Ошибка";
                                this.sptItmApplication.Text = "Sense - ошибка применения - Повтор";

                                // turn on the ApplyButton and 
                                // the Cancel menu, so the user can
                                // close the form or restart the application
                                this.mnuCancel.Enabled = true;
                                this.sbApply.Enabled = true;
                                string message2 = "Ошибка при попытке применить шрифт для Sense.\r\nПожалуйста, повторите попытку.";
                                SenseAPIs.SenseMessageBox.Show(message2, "Ошибка", SenseMessageBoxButtons.OK);
                            }
                        }
                        else
                        {
                            this.spItmWMFont.SecondaryText = "Статус: Ошибка";
                            this.sptItmApplication.Text = "WM - Ошибка применения - Повтор";

                            // turn on the ApplyButton and 
                            // the Cancel menu, so the user can
                            // close the form or restart the application
                            this.mnuCancel.Enabled = true;
                            this.sbApply.Enabled = true;
                            string message1 = "Ошибка при попытке применить шрифт для WM.\r\nПожалуйста, повторите попытку.";
                            SenseAPIs.SenseMessageBox.Show(message1, "Ошибка", SenseMessageBoxButtons.OK);
                        }

                        // if either true
                        if (wmApplySuccess)
                        {
                            if (!_wmCurrent)
                            {
                                this.spItmWMFont.SecondaryText = "Статус: Применен";
                                // save newly applied selection as the new applied settings
                                RegistryManager.SetKeyValue(_appName, "CurrentWMFont", _wmFont, RegistryValueKind.String);
                            }
                        }

                        if (sApplySuccess)
                        {
                            if (!_sCurrent)
                            {
                                this.spItmSFont.SecondaryText = "Статус: Применен";
                                // save newly applied selection as the new applied settings
                                RegistryManager.SetKeyValue(_appName, "CurrentSFont", _sFont, RegistryValueKind.String);
                            }
                        }

                        // one font failed: the ApplyButton stays on, so the user can try again
                        if (!wmApplySuccess || !sApplySuccess)
                        {
                            return;
                        }

                        // turn the ApplyButton into a reboot button
                        this.sbApply.Text = "Перезагрузка";
                        this.sbApply.Enabled = true;

                        string softResetMethod = RegistryManager.GetKeyValue(this._appName, "SoftResetMethod");

                        switch (softResetMethod)
                        {
                            case "0":
                                string message3 = "Перезагрузите устройство для завершения установки шрифта.";
                                SenseAPIs.SenseMessageBox.Show(message3, "Успешно", SenseMessageBoxButtons.OK);
                                break;
                            case "1":
                                string message4 = "Перезагрузить устройство для завершения установки шрифта?";
                                if (SenseAPIs.SenseMessageBox.Show(message4, "Успешно", SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                                {
                                    PowerManager.SoftReset();
                                }
                                break;
                            case "2":
                                tmrSoftReset = new System.Windows.Forms.Timer();
                                tmrSoftReset.Interval = 1000;
                                tmrSoftReset.Enabled = true;
                                tmrSoftReset.Tick += new EventHandler(tmrSoftReset_Tick);

                                string message5 = "Устройство будет перезагружено через 5 секунд.\r\nНажмите \"ОК\" для перезагрузки сейчас.\r\nНажмите \"Отмена\", чтобы отменить перезагрузку.";
                                DialogResult dlgResult = SenseAPIs.SenseMessageBox.Show(message5, "Успешно", SenseMessageBoxButtons.OKCancel);
                                if (dlgResult == DialogResult.Cancel)
                                {
                                    tmrSoftReset.Tick -= new EventHandler(tmrSoftReset_Tick);
                                    tmrSoftReset.Dispose();
                                }
                                else
                                {
                                    if (dlgResult == DialogResult.OK)
                                    {
                                        PowerManager.SoftReset();
                                    }
                                }
                                break;
                            default:
                                break;
                        }

                        // change name of menu option to 
                        // "Close" and turn on the cancel menu
                        // so the user can close the form.
                        this.mnuCancel.Text = "Закрыть";
                        this.mnuCancel.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Tick event of the tmrSoftReset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void tmrSoftReset_Tick(object sender, EventArgs e)
        {
            _tickValue++;
            if (_tickValue == 5)
            {
                PowerManager.SoftReset();
            }
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            this.Close();
            this.Dispose();
        }


        #endregion
    }
}
