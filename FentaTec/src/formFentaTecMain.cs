/*
 * Lets the user pick, preview, apply and restore device fonts from a font library kept beside the
 * executable, all from one list-based main form. On load, settings are read from the registry
 * through RegistryManager, the library may be extracted or updated, the current fonts are
 * recorded, and the top-level list is built. Drilling into an item raises
 * OnBeforeShowItemChildren, which rebuilds that item's child panel on each entry: font radio
 * lists, category lists, setting combos and checkboxes, or action buttons. Radio choices go into
 * temp fields and become WMFont/SFont only when the left soft key reads Confirm. ApplyFonts then
 * hands those values to a separate form, and setting changes are written straight back to the
 * registry.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using SOLTABEX;
using Microsoft.Win32;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace FentaTec
{
    /// <summary>
    /// Main window. The left soft key switches between Help and Confirm, and the right one between
    /// Exit and Back, depending on how deep the user is in the list (tracked by _childLevel).
    /// </summary>
    public class formFentaTecMain : System.Windows.Forms.Form
    {
		#region Global Variables
        /// <summary>
        /// True means one combined choice sets both the WM and Sense font, so only the combined
        /// item is shown. False shows the two separate items instead. The registry's
        /// ApplicationMethod on load and the Font Application Method combo can change it.
        /// </summary>
        bool _applyAll = true;
        bool _btnAnimation = true;
        /// <summary>
        /// Cleared when DATA.xml is absent in _directory on load. Every font panel checks it before
        /// building, so a missing library triggers an update prompt instead of an empty list.
        /// </summary>
        bool _libraryExists = true;
        bool _processEntireBtn = true;

        /// <summary>
        /// Depth of the open child panel: -1 at the top list, 0 inside a first-level panel, 1
        /// inside a category panel. Raised in OnShowItemChildren, lowered in OnHideItemChildren,
        /// and used to put the soft keys back to Help/Exit.
        /// </summary>
        int _childLevel = -1;

        string _appName = "FentaTec";
        /// <summary>
        /// Folder of the executing assembly, set first thing in Load. Every library, preview and
        /// XML path below is built on it.
        /// </summary>
        string _directory = "";
        /// <summary>
        /// Text of the search box, captured on each keystroke and read later by SearchLibrary when
        /// the timer fires.
        /// </summary>
        string _searchText = "";
        /// <summary>
        /// Base path for downloads. PREVIEWS\&lt;font&gt;.png and FentaTec.CAB are appended to it,
        /// and it is passed to FontManager.UpdateLibrary.
        /// </summary>
        string _serverAddress = "";
        string _SFont = "";
        /// <summary>
        /// Load-time snapshots of the two fonts from the registry. RestoreFonts and ProgramUpdate
        /// use them, rather than the pending WMFont/SFont, to judge which fonts are on the device.
        /// </summary>
        string _sFontCurrent = "";
        string _WMFont = "";
        string _wmFontCurrent = "";
        /// <summary>
        /// Unconfirmed radio choices, one per group. FontSelected writes them and the Confirm soft
        /// key copies them into WMFont/SFont. Load seeds them with the current fonts, so confirming
        /// without a choice keeps the fonts unchanged.
        /// </summary>
        string tempWMSFont = "";
        string tempWMFont = "";
        string tempSFont = "";

        /// <summary>
        /// Radio items of the font panel most recently built, in display order: Default first, then
        /// the sorted font names. SearchLibrary scans this list, and it is cleared each time a new
        /// font list is built.
        /// </summary>
        ArrayList sprItmFontArray = new ArrayList();
        /// <summary>
        /// Counts one-second ticks of tmrSoftReset. The device resets on the fifth tick, and the
        /// counter goes back to 0 when the countdown is cancelled.
        /// </summary>
        int _tickValue;

        /// <summary>
        /// Delays the search until two seconds after the last keystroke, so that each keystroke
        /// does not rescan the list.
        /// </summary>
        System.Windows.Forms.Timer tmrSearch = new System.Windows.Forms.Timer();

        private System.ComponentModel.IContainer components;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the designer controls. Setting MinimizeBox to true afterwards overrides the
        /// designer and keeps the form's minimize box on.
        /// </summary>
        public formFentaTecMain()
        {
            InitializeComponent();
            this.MinimizeBox = true;
        } 
        #endregion
        
        #region Dispose Routine
        /// <summary>
        /// Releases the component container only when called with disposing true, then lets the
        /// base form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Insert code here to be run before the base class's Dispose()
            // is called. This method should be able to handle being called
            // several times.

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        } 
        #endregion
        
        #region Windows Designer Code
        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// Header bar docked at the top, above the scrolling list.
        /// </summary>
        private SenseHeaderControl shcFentaTec;
        /// <summary>
        /// Scrolling list that holds every menu item. It raises the show and hide child events that
        /// drive panel building and soft-key labels.
        /// </summary>
        private StedySoft.SenseSDK.SenseListControl slcMainListCtrl;
        private System.Windows.Forms.MenuItem mnuHelp;
        private System.Windows.Forms.MenuItem mnuExit;
        private System.Windows.Forms.ImageList imageList1;
        /// <summary>
        /// Preview picture docked at the bottom. It is created in Load rather than in the designer
        /// code and stays hidden until ShowPreview loads an image.
        /// </summary>
        private System.Windows.Forms.PictureBox pbxPreview;
        /// <summary>
        /// The three font entries are created by UpdateUI, not by the designer. Their Enabled and
        /// Visible flags are flipped as a group whenever ApplyAll changes, so that exactly one of
        /// the two layouts shows.
        /// </summary>
        private StedySoft.SenseSDK.SensePanelMoreItem spmItmWMSFont;
        private StedySoft.SenseSDK.SensePanelMoreItem spmItmWMFont;
        private StedySoft.SenseSDK.SensePanelMoreItem spmItmSFont;
        /// <summary>
        /// Entries for the two settings panels; their tags FSETTINGS and LSETTINGS select the
        /// matching case in OnBeforeShowItemChildren.
        /// </summary>
        private StedySoft.SenseSDK.SensePanelMoreItem spmItmFSettings;
        private StedySoft.SenseSDK.SensePanelMoreItem spmItmLSettings;
        /// <summary>
        /// Countdown timer for the automatic soft reset. RestoreFonts creates a new one each time
        /// the Automatic method runs, and it is disposed if the user cancels.
        /// </summary>
        private System.Windows.Forms.Timer tmrSoftReset;

        /// <summary>
        /// Builds the menu, header and list. The font entries, settings entries and preview box are
        /// added later by UpdateUI and Load, so any code touching them must run after Load.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formFentaTecMain));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.shcFentaTec = new StedySoft.SenseSDK.SenseHeaderControl();
            this.slcMainListCtrl = new StedySoft.SenseSDK.SenseListControl();
            this.imageList1 = new System.Windows.Forms.ImageList();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuHelp);
            this.mainMenu1.MenuItems.Add(this.mnuExit);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Text = "Help";
            this.mnuHelp.Click += new System.EventHandler(this.mnuHelp_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // shcFentaTec
            // 
            this.shcFentaTec.Dock = System.Windows.Forms.DockStyle.Top;
            this.shcFentaTec.Location = new System.Drawing.Point(0, 0);
            this.shcFentaTec.Name = "shcFentaTec";
            this.shcFentaTec.Size = new System.Drawing.Size(240, 25);
            this.shcFentaTec.TabIndex = 1;
            this.shcFentaTec.Text = "ALVIMEX-Font";
            // 
            // slcMainListCtrl
            // 
            this.slcMainListCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.slcMainListCtrl.FocusedItem = null;
            this.slcMainListCtrl.IsSecondaryScrollType = false;
            this.slcMainListCtrl.Location = new System.Drawing.Point(0, 25);
            this.slcMainListCtrl.MinimumMovement = 15;
            this.slcMainListCtrl.Name = "slcMainListCtrl";
            this.slcMainListCtrl.ShowScrollIndicator = true;
            this.slcMainListCtrl.Size = new System.Drawing.Size(240, 243);
            this.slcMainListCtrl.Springback = 0.35F;
            this.slcMainListCtrl.TabIndex = 2;
            this.slcMainListCtrl.ThreadSleep = 100;
            this.slcMainListCtrl.TopIndex = 0;
            this.slcMainListCtrl.Velocity = 0.9F;
            // 
            // imageList1
            // 
            this.imageList1.Images.Clear();
            this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            // 
            // formFentaTecMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.slcMainListCtrl);
            this.Controls.Add(this.shcFentaTec);
            this.Menu = this.mainMenu1;
            this.Name = "formFentaTecMain";
            this.Text = "ALVIMEX-Font";
            this.Load += new System.EventHandler(this.formFentaTecMain_Load);
            this.Closed += new System.EventHandler(this.formFentaTecMain_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.formFentaTecMain_Closing);
            this.ResumeLayout(false);
        }
        #endregion

        #region Constants/Variables
        /// <summary>
        /// Chooses which font entries are visible and how Confirm copies the temp choices; see
        /// _applyAll.
        /// </summary>
        public bool ApplyAll
        {
            get { return _applyAll; }
            set { _applyAll = value; }
        }

        /// <summary>
        /// Pending or applied WM font name, with "Default" meaning the system font. It is read from
        /// the registry on load, replaced on Confirm and reset by RestoreFonts, and it is the value
        /// handed to ApplyFontsForm.
        /// </summary>
        public string WMFont
        {
            get { return _WMFont; }
            set { _WMFont = value; }
        }

        /// <summary>
        /// Pending or applied Sense font name, following the same rules as WMFont.
        /// </summary>
        public string SFont
        {
            get { return _SFont; }
            set { _SFont = value; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Fills the top-level list once, from Load, after the fonts and ApplyAll are known. Each
        /// item's Tag is the key OnBeforeShowItemChildren switches on: WMSFONT, WMFONT and SFONT
        /// all contain FONT and lead to font lists, while FSETTINGS and LSETTINGS lead to settings
        /// panels. BeginUpdate/EndUpdate bracket the additions so the list is laid out once.
        /// </summary>
        private void UpdateUI()
        {
            // Begin loading the items
            slcMainListCtrl.BeginUpdate();

            // Add a divider to the list
            slcMainListCtrl.AddItem(new SensePanelDividerItem("spdItmFont", "Font Library"));

            // Create a SensePanelMoreItem and Add it to the list
            spmItmWMSFont = new SensePanelMoreItem("spmItmWMSFont");
            // Tap animation and whole-row hit area come from the two form-level flags, which every
            // item built here and in the child panels shares.
            spmItmWMSFont.ButtonAnimation = _btnAnimation;
            spmItmWMSFont.ProcessEntireButton = _processEntireBtn;
            spmItmWMSFont.PrimaryText = "WM/Sense Font";
            // The combined entry shows the WM font as its current value, because a combined
            // Confirm sets both fonts to the same name.
            spmItmWMSFont.SecondaryText = "CURRENT: " + WMFont;
            // Tag must stay in step with the group names used for radio items and with the switch
            // cases in OnBeforeShowItemChildren and FontSelected.
            spmItmWMSFont.Tag = "WMSFONT";
            // The combined entry is shown when ApplyAll is true, and the separate WM and Sense
            // entries below take the opposite state. This is the same pairing that
            // spcItm_OnSelectedValueChanged keeps when the method changes at run time.
            if (ApplyAll)
            {
                // Show the items on the panel since mapping is ApplyAll
                spmItmWMSFont.Enabled = true;
                spmItmWMSFont.Visible = true;
            }
            else
            {
                // Hide the items on the panel since mapping is not ApplyAll
                spmItmWMSFont.Enabled = false;
                spmItmWMSFont.Visible = false;
            }
            // Add it to the list
            slcMainListCtrl.AddItem(spmItmWMSFont);
            
            // Create a SensePanelMoreItem and Add it to the list
            spmItmWMFont = new SensePanelMoreItem("spmItmWMFont");
            spmItmWMFont.ButtonAnimation = _btnAnimation;
            spmItmWMFont.ProcessEntireButton = _processEntireBtn;
            spmItmWMFont.PrimaryText = "WM Font";
            spmItmWMFont.SecondaryText = "CURRENT: " + WMFont;
            spmItmWMFont.Tag = "WMFONT";
            if (ApplyAll)
            {
                // Hide the items on the panel since mapping is ApplyAll
                spmItmWMFont.Enabled = false;
                spmItmWMFont.Visible = false;
            }
            else
            {
                // Show the items on the panel since mapping is not ApplyAll
                spmItmWMFont.Enabled = true;
                spmItmWMFont.Visible = true;
            }
            // Add it to the list
            slcMainListCtrl.AddItem(spmItmWMFont);

            // Create a SensePanelMoreItem and Add it to the list
            spmItmSFont = new SensePanelMoreItem("spmItmSFont");
            spmItmSFont.ButtonAnimation = _btnAnimation;
            spmItmSFont.ProcessEntireButton = _processEntireBtn;
            spmItmSFont.PrimaryText = "Sense Font";
            // The Sense entry shows SFont, while both WM entries show WMFont.
            spmItmSFont.SecondaryText = "CURRENT: " + SFont;
            spmItmSFont.Tag = "SFONT";
            if (ApplyAll)
            {
                // Hide the items on the panel since mapping is ApplyAll
                spmItmSFont.Enabled = false;
                spmItmSFont.Visible = false;
            }
            else
            {
                // Show the items on the panel since mapping is not ApplyAll
                spmItmSFont.Enabled = true;
                spmItmSFont.Visible = true;
            }
            // Add it to the list
            slcMainListCtrl.AddItem(spmItmSFont);

            // Add a divider to the list
            slcMainListCtrl.AddItem(new SensePanelDividerItem("spdItmSettings", "Settings"));

            // Create a SensePanelMoreItem and Add it to the list
            spmItmFSettings = new SensePanelMoreItem();
            spmItmFSettings.ButtonAnimation = _btnAnimation;
            spmItmFSettings.ProcessEntireButton = _processEntireBtn;
            spmItmFSettings.PrimaryText = "Font Settings";
            spmItmFSettings.SecondaryText = "Font Application Settings";
            spmItmFSettings.Tag = "FSETTINGS";
            // Add it to the list
            slcMainListCtrl.AddItem(spmItmFSettings);

            // Create a SensePanelMoreItem and Add it to the list
            spmItmLSettings = new SensePanelMoreItem();
            spmItmLSettings.ButtonAnimation = _btnAnimation;
            spmItmLSettings.ProcessEntireButton = _processEntireBtn;
            spmItmLSettings.PrimaryText = "Library Settings";
            spmItmLSettings.SecondaryText = "Font Library Settings";
            spmItmLSettings.Tag = "LSETTINGS";
            // Add it to the list
            slcMainListCtrl.AddItem(spmItmLSettings);

            // Add a divider to the list
            slcMainListCtrl.AddItem(new SensePanelDividerItem("spdItmApply", "Application"));
            
            // Create a SensePanelButtonItem and Add it to the list
            SensePanelButtonItem spbItmApply = new SensePanelButtonItem("spbItmApply");
            // The three action buttons sit at the top level and act on the whole device, not on
            // one panel.
            spbItmApply.LabelText = "Apply the selected font(s)";
            spbItmApply.Text = "Apply Font(s)";
            // Opens the apply form with the confirmed fonts only; choices not yet confirmed with
            // the soft key are not included.
            spbItmApply.OnClick += new SensePanelButtonItem.ClickEventHandler(ApplyFonts);
            slcMainListCtrl.AddItem(spbItmApply);

            // Create a SensePanelButtonItem and Add it to the list
            SensePanelButtonItem spbItmRestoreFonts = new SensePanelButtonItem("spbItmRestoreFonts");
            spbItmRestoreFonts.LabelText = "Restore the default fonts";
            spbItmRestoreFonts.Text = "Restore Default Fonts";
            // Puts both fonts back to "Default" and then follows the configured soft reset method.
            spbItmRestoreFonts.OnClick += new SensePanelButtonItem.ClickEventHandler(RestoreFonts);
            slcMainListCtrl.AddItem(spbItmRestoreFonts);

            // Create a SensePanelButtonItem and Add it to the list
            SensePanelButtonItem spbItmSoftReset = new SensePanelButtonItem("spbItmSoftReset");
            spbItmSoftReset.LabelText = "Soft reset the device";
            spbItmSoftReset.Text = "Soft Reset";
            // Asks the user to confirm before calling PowerManager.SoftReset.
            spbItmSoftReset.OnClick += new SensePanelButtonItem.ClickEventHandler(SoftReset);
            slcMainListCtrl.AddItem(spbItmSoftReset);

			// End loading
            slcMainListCtrl.EndUpdate();
        }
        #endregion
        
        #region Event Handlers
        /// <summary>
        /// Startup sequence. The directory must come first because every later step builds paths on
        /// it. After that the code extracts base fonts on first run, reads settings, checks or
        /// updates the library, records the current fonts, hooks the list events, builds the list
        /// and adds the preview box. The int.Parse calls throw if the stored text is not a number,
        /// so FirstRun, ApplicationMethod and LibraryUpdateMethod must hold numeric text.
        /// </summary>
        private void formFentaTecMain_Load(object sender, System.EventArgs e)
        {
            // Get current directory
            _directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            
            // Check to see if this is the first running of the program
            int firstRun = int.Parse(RegistryManager.GetKeyValue(_appName, "FirstRun"));
            // A FirstRun value of 1 unpacks the bundled base fonts into the program folder.
            // Nothing here clears the flag afterwards.
            if (firstRun == 1)
            {
                // Update the library
                FontManager.ExtractBaseFonts(_directory);
            }

            #region Check Settings
            // Get server address
            _serverAddress = RegistryManager.GetKeyValue(_appName, "ServerAddress");

            // Check for the application method
            int appMethod = int.Parse(RegistryManager.GetKeyValue(_appName, "ApplicationMethod"));
            // Only 0 and 1 are handled. Any other value leaves ApplyAll at its initial true,
            // giving the combined layout.
            switch (appMethod)
            {
                case 0:
                    // Set the application to separately
                    ApplyAll = false;
                    break;
                case 1:
                    // Set the application to together
                    ApplyAll = true;
                    break;
            }

            // Check for the update method
            int updateMethod = int.Parse(RegistryManager.GetKeyValue(_appName, "LibraryUpdateMethod"));
            // 0 is Manual (only check that the library file exists), 1 is Prompt (ask, otherwise
            // check), and 2 is Automatic (always update). Any other value skips the check, leaving
            // _libraryExists true.
            switch (updateMethod)
            {
                case 0:
                    // Check for the font library
                    _libraryExists = File.Exists(_directory + "\\DATA.xml");
                    // When the file is missing, offer an update. _libraryExists takes the update's
                    // result, so a failed update still leaves the font panels blocked.
                    if (!_libraryExists)
                    {
                        string message = "Your font library is missing!" +
                            "  Please use the 'Update Library' function to restore your font library." +
                            "\r\n\r\nWould you like to update the font library now?";
                        DialogResult selection = SenseMessageBox.Show(message, "Library Error", SenseMessageBoxButtons.YesNo);
                        if (selection == DialogResult.Yes)
                            _libraryExists = FontManager.UpdateLibrary(_directory, _serverAddress);
                    }
                    break;
                case 1:
                    // Ask to update
                    DialogResult sel = SenseMessageBox.Show("Would you like to update the font library?", "Update", SenseMessageBoxButtons.YesNo);
                    // The directory string is passed as the sender argument, which UpdateLibrary
                    // does not read. That method reports its result in a message box and may go on
                    // to ProgramUpdate, but it does not change _libraryExists.
                    if (sel == DialogResult.Yes)
                        UpdateLibrary(_directory);
                    else if (sel == DialogResult.No)
                    {
                        // Check for the font library
                        _libraryExists = File.Exists(_directory + "\\DATA.xml");
                        if (!_libraryExists)
                        {
                            string message = "Your font library is missing!" +
                            "  Please use the 'Update Library' function to restore your font library." +
                            "\r\n\r\nWould you like to update the font library now?";
                            DialogResult selection = SenseMessageBox.Show(message, "Library Error", SenseMessageBoxButtons.YesNo);
                            if (selection == DialogResult.Yes)
                                _libraryExists = FontManager.UpdateLibrary(_directory, _serverAddress);
                        }
                    }
                    break;
                case 2:
                    // Update the library
                    UpdateLibrary(_directory);
                    break;
            }

            // Grab the current fonts
            WMFont = RegistryManager.GetKeyValue(_appName, "CurrentWMFont");
            SFont = RegistryManager.GetKeyValue(_appName, "CurrentSFont");
            _wmFontCurrent = WMFont;
            _sFontCurrent = SFont;
            tempWMSFont = WMFont;
            tempWMFont = WMFont;
            tempSFont = SFont;
            #endregion

            #region Create Default List Items
            // Subscribe to the events
            slcMainListCtrl.OnBeforeShowItemChildren += new SenseListControl.BeforeShowItemChildrenHandler(OnBeforeShowItemChildren);
            slcMainListCtrl.OnShowItemChildren += new SenseListControl.ShowItemChildrenHandler(OnShowItemChildren);
            slcMainListCtrl.OnHideItemChildren += new SenseListControl.HideItemChildrenHandler(OnHideItemChildren);

            // Builds the top-level items using the ApplyAll, WMFont and SFont values just read.
            UpdateUI();

            #endregion

			// The preview box is added after the list; docked to the bottom, it takes space from
			// the filled list when it becomes visible.
			pbxPreview = new PictureBox();
			pbxPreview.Dock = DockStyle.Bottom;
			pbxPreview.Enabled = false;
			pbxPreview.Visible = false;
			this.Controls.Add(pbxPreview);
        }

        /// <summary>
        /// Detaches the three list handlers and empties the list before the form goes away. A
        /// freshly created delegate removes the earlier subscription because delegates compare
        /// equal by target and method.
        /// </summary>
        private void formFentaTecMain_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribe from the events.
            slcMainListCtrl.OnBeforeShowItemChildren -= new SenseListControl.BeforeShowItemChildrenHandler(OnBeforeShowItemChildren);
            slcMainListCtrl.OnShowItemChildren -= new SenseListControl.ShowItemChildrenHandler(OnShowItemChildren);
            slcMainListCtrl.OnHideItemChildren -= new SenseListControl.HideItemChildrenHandler(OnHideItemChildren);
            // Clear the items are prevent redrawing on close.
            slcMainListCtrl.Clear();
        }

        /// <summary>
        /// Disposes the three controls after the form has closed; the preview box exists because
        /// Load created it.
        /// </summary>
        private void formFentaTecMain_Closed(object sender, System.EventArgs e)
        {
            shcFentaTec.Dispose();
            slcMainListCtrl.Dispose();
            pbxPreview.Dispose();
        }

        //*** Data Connection Routines ***///
        private void spcItm_OnSelectedValueChanged(object Sender, object Value)
        {
            // Shared handler for every combo built in the settings panels. The combo's Tag says
            // which setting changed, and Value is the selected item's value string, for example
            // "2" for Automatic or "800" for Medium. Apart from its own side effects, each known
            // tag writes that string to the application key under the tag's name as a DWord.
            SensePanelComboItem spcItm = Sender as SensePanelComboItem;

            string key = "";
            string value = Value.ToString();
            // Changing the application method flips ApplyAll and swaps which font entries are
            // visible on the top list right away, using the same pairing as UpdateUI.
            if (spcItm.Tag.ToString() == "ApplicationMethod")
            {
                key = spcItm.Tag.ToString();
                if (value == "0")
                {
                    // Hide and disable the items since mapping is not ApplyAll
                    ApplyAll = false;

                    spmItmWMSFont.Enabled = false;
                    spmItmWMSFont.Visible = false;
                    spmItmWMFont.Enabled = true;
                    spmItmWMFont.Visible = true;
                    spmItmSFont.Enabled = true;
                    spmItmSFont.Visible = true;
                }
                else if (value == "1")
                {
                    // Show and enable the items since mapping is ApplyAll
                    ApplyAll = true;

                    spmItmWMSFont.Enabled = true;
                    spmItmWMSFont.Visible = true;
                    spmItmWMFont.Enabled = false;
                    spmItmWMFont.Visible = false;
                    spmItmSFont.Enabled = false;
                    spmItmSFont.Visible = false;
                }
            }
            else if (spcItm.Tag.ToString() == "SoftResetMethod")
            {
                key = spcItm.Tag.ToString();
            }
            else if (spcItm.Tag.ToString() == "TextSize")
            {
                // Set the value in the registry
                string path = "ControlPanel\\Stylus\\192DPI";
                // Text size is also written to the device's LocalMachine key at the path above, as
                // an integer named CurFont. int.Parse relies on the combo values being the numeric
                // strings 600 to 1100.
                int setValue = int.Parse(Value.ToString());
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey(path);
                regKey.SetValue("CurFont", setValue);
                regKey.Close();
                key = spcItm.Tag.ToString();
            }
            else if (spcItm.Tag.ToString() == "LibraryUpdateMethod")
            {
                key = spcItm.Tag.ToString();
            }

            // The item's value string is stored, so the next time a panel is built its switch on
            // "0", "1", "2" or the size strings selects the same item again.
            if (key != null)
                RegistryManager.SetKeyValue(_appName, key, value, 
                        Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Maps the checkbox state to "0"/"1" under DownloadPreview. ShowPreview reads this each
        /// time a preview file is missing, so the change takes effect on the next preview.
        /// </summary>
        private void spcItmPreview_OnStatusChanged(object Sender, ItemStatus Status)
        {
            string key = "DownloadPreview";
            string value = "";

            switch (Status.ToString())
            {
                case "Off":
                    value = "0";
                    break;
                case "On":
                    value = "1";
                    break;
            }
            RegistryManager.SetKeyValue(_appName, key, value,
                        Microsoft.Win32.RegistryValueKind.DWord);
        }
        
        /// <summary>
        /// Stores the Store Applied Fonts checkbox as "0"/"1" under StoreFontFiles.
        /// </summary>
        private void spcItmStoreFontFiles_OnStatusChanged(object Sender, ItemStatus Status)
        {
            string key = "StoreFontFiles";
            string value = "";

            switch (Status.ToString())
            {
                case "Off":
                    value = "0";
                    break;
                case "On":
                    value = "1";
                    break;
            }
            RegistryManager.SetKeyValue(_appName, key, value,
                        Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Stores the Diacritic Filter checkbox as "0"/"1" under DiacriticFilter.
        /// </summary>
        private void spcItmDiacriticFilter_OnStatusChanged(object Sender, ItemStatus Status)
        {
            string key = "DiacriticFilter";
            string value = "";

            switch (Status.ToString())
            {
                case "Off":
                    value = "0";
                    break;
                case "On":
                    value = "1";
                    break;
            }
            RegistryManager.SetKeyValue(_appName, key, value,
                        Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Stores the category checkbox as "0"/"1" under CategorySort. OnBeforeShowItemChildren
        /// reads it each time a font panel opens, so the next drill-in picks the flat or the
        /// category layout.
        /// </summary>
        private void spcItmCategorySort_OnStatusChanged(object Sender, ItemStatus Status)
        {
            string key = "CategorySort";
            string value = "";

            switch (Status.ToString())
            {
                case "Off":
                    value = "0";
                    break;
                case "On":
                    value = "1";
                    break;
            }
            RegistryManager.SetKeyValue(_appName, key, value,
                        Microsoft.Win32.RegistryValueKind.DWord);
        }
        
        /// <summary>
        /// Radio handler for every font item. Switching one item on also switches off the previous
        /// one in its group, so the Off event is ignored and only the new choice is recorded. The
        /// group name routes the choice to the matching temp field, and a real font name also
        /// triggers its preview.
        /// </summary>
        private void FontSelected(object Sender, ItemStatus Status)
        {
            // Only the font turned on is the choice; the one turned off leaves it
            if (Status == ItemStatus.Off)
                return;

            SensePanelRadioItem sprItm = Sender as SensePanelRadioItem;

            // Tag holds the font name exactly as the library lists it, or "Default" for the system
            // font; ShowPreview uses it as the preview file name.
            string font = sprItm.Tag.ToString();
            switch (sprItm.GroupName)
            {
                case "WMSFONT":
                    tempWMSFont = font;
                    break;
                case "WMFONT":
                    tempWMFont = font;
                    break;
                case "SFONT":
                    tempSFont = font;
                    break;
            }
            // Default has no preview image, so choosing it hides any preview still on screen.
            if (font != "Default")
                ShowPreview(font);
            else if (font == "Default")
            {
                pbxPreview.Enabled = false;
                pbxPreview.Visible = false;
            }
        }

        /// <summary>
        /// Handler for the search box's TextChanged. It records the text and restarts the
        /// two-second countdown: turning Enabled off and on again restarts the interval, so typing
        /// "ari" quickly runs only one search, two seconds after the last letter.
        /// </summary>
        private void StartSearchTimer(object sender, EventArgs e)
        {
            SensePanelTextboxItem sptItm = sender as SensePanelTextboxItem;

            _searchText = sptItm.Text;

            tmrSearch.Interval = 2000;
            tmrSearch.Enabled = false;
            tmrSearch.Enabled = true;
            tmrSearch.Tick += new EventHandler(SearchLibrary);
        }

        /// <summary>
        /// Runs when the search timer fires. It stops the timer, then walks sprItmFontArray in
        /// display order and scrolls to the first item whose name starts with the typed text,
        /// ignoring case. With the items Default, Arial, Arvo, the text "ar" lands on Arial, and
        /// "de" lands on the Default item. Empty text scrolls back to the first row of the list.
        /// </summary>
        private void SearchLibrary(object sender, EventArgs e)
        {
            // With no font list built yet there is nothing to search, and the method returns
            // before the timer is touched.
            if (sprItmFontArray.Count == 0)
                return;
            
            tmrSearch.Enabled = false;
            tmrSearch.Tick -= new EventHandler(SearchLibrary);

            Cursor.Current = Cursors.WaitCursor;
            foreach (SensePanelRadioItem item in sprItmFontArray)
            {
                try
                {
                    if (_searchText == "")
                    {
                        // Index 0 of the list control is its first row, so clearing the box
                        // returns the view to the top.
                        slcMainListCtrl.ScrollIntoView(slcMainListCtrl[0]);
                        slcMainListCtrl.Focus();
                        break;
                    }

                    if (item.PrimaryText.StartsWith(_searchText, StringComparison.OrdinalIgnoreCase))
                    {
                        // Uses the item's own position in the list control, since the font list
                        // sits below the search box and divider rows.
                        slcMainListCtrl.ScrollIntoView(slcMainListCtrl[item.Index]);
                        slcMainListCtrl.Focus();
                        break;
                    }
                }
                catch
                {
                    Cursor.Current = Cursors.Default;
                    return;
                }
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Opens the apply form without blocking, passing the paths and the confirmed font names;
        /// that form does the actual font installation.
        /// </summary>
        private void ApplyFonts(object Sender)
        {
            ApplyFontsForm applyForm = new ApplyFontsForm(_directory, _serverAddress, WMFont, SFont);
            applyForm.Visible = true;
            applyForm.Show(); 
        }

        /// <summary>
        /// Fires once a second after the Automatic restore starts. The fifth tick (_tickValue
        /// reaching 5, about five seconds) resets the device, matching the five-second warning
        /// text.
        /// </summary>
        private void tmrSoftReset_Tick(object sender, System.EventArgs e)
        {
            _tickValue++;

            if (_tickValue == 5)
            {
                PowerManager.SoftReset();
            }
        }

        /// <summary>
        /// Restores both fonts to the system defaults using the font file lists XMLManager returns
        /// for "WM" and "SENSE", records "Default" in the registry, then completes according to
        /// SoftResetMethod. The confirmation asks only when the load-time snapshots already say
        /// both fonts are Default.
        /// </summary>
        private void RestoreFonts(object Sender)
        {
            // Confirm restoration if both of the fonts are already the system fonts
            if (_wmFontCurrent == "Default" && _sFontCurrent == "Default")
            {
                string message = "It appears that the default fonts are already applied to the device." +
                    "\r\n\r\nWould you like to continue anyway?";
                DialogResult selection = SenseMessageBox.Show(message, "Confirm", SenseMessageBoxButtons.YesNo);
                if (selection == DialogResult.No)
                    return;
            }

            Cursor.Current = Cursors.WaitCursor;

            // Set the fonts to old
            WMFont = "Default";
            string[] WMFonts = XMLManager.GetFontFiles(_directory, "WM");
            FontManager.RestoreDefaultFont(WMFonts);
            RegistryManager.SetKeyValue(_appName, "CurrentWMFont", WMFont, 
                Microsoft.Win32.RegistryValueKind.String);

            SFont = "Default";
            string[] SFonts = XMLManager.GetFontFiles(_directory, "SENSE");
            FontManager.RestoreDefaultFont(SFonts);
            RegistryManager.SetKeyValue(_appName, "CurrentSFont", SFont, 
                Microsoft.Win32.RegistryValueKind.String);
            
            Cursor.Current = Cursors.Default;

            // "0" is Manual (just tell the user), "1" is Prompt (ask), and "2" is Automatic (count
            // down while offering OK to reset now or Cancel to stop). Any other value ends with no
            // message.
            string sMethod = RegistryManager.GetKeyValue(_appName, "SoftResetMethod");
            switch (sMethod)
            {
                case "0":
                    string message0 = "Please soft reset the device to complete default font restoration.";
                    SenseMessageBox.Show(message0, "Success", SenseMessageBoxButtons.OK);
                    break;
                case "1":
                    string message1 = "Would you like to soft reset the device to complete the default font restoration?";
                    DialogResult selection1 = SenseMessageBox.Show(message1, "Success", SenseMessageBoxButtons.YesNo);
                    if (selection1 == DialogResult.Yes)
                        PowerManager.SoftReset();
                    break;
                case "2":
                    // A new timer is started before the dialog opens so the five-second countdown
                    // runs while the user decides.
                    tmrSoftReset = new System.Windows.Forms.Timer();
                    tmrSoftReset.Interval = 1000;
                    tmrSoftReset.Enabled = true;
                    tmrSoftReset.Tick += new System.EventHandler(tmrSoftReset_Tick);
                    string message2a = "Your device will soft reset in 5 seconds.\r\nTap 'OK' to reset now." +
                        "\r\nTap 'Cancel' to keep the device from resetting.";
                    DialogResult selection2a = SenseMessageBox.Show(message2a, "Success", SenseMessageBoxButtons.OKCancel);

                    // Cancel detaches the tick handler, disposes the timer and zeroes the counter,
                    // so a later Automatic restore starts its count from 0 again.
                    if (selection2a == DialogResult.Cancel)
                    {
                        tmrSoftReset.Tick -= new System.EventHandler(tmrSoftReset_Tick);
                        tmrSoftReset.Dispose();
                        _tickValue = 0;
                        break;
                    }
                    else if (selection2a == DialogResult.OK)
                        PowerManager.SoftReset();
                    break;
            }
        }

        /// <summary>
        /// Top-level Soft Reset button: resets only after the user answers Yes.
        /// </summary>
        private void SoftReset(object Sender)
        {
            DialogResult sel = SenseMessageBox.Show("Would you like to soft reset the device?", "Confirm", 
                SenseMessageBoxButtons.YesNo);
            if (sel == DialogResult.Yes)
                PowerManager.SoftReset();
        }

        /// <summary>
        /// Fetches the library from _serverAddress into _directory under a wait cursor. On success
        /// it goes on to ProgramUpdate, which compares against the version XMLManager reads from
        /// that freshly updated library; on failure it only reports the error.
        /// </summary>
        private void UpdateLibrary(object Sender)
        {
            Cursor.Current = Cursors.WaitCursor;
            bool success = FontManager.UpdateLibrary(_directory, _serverAddress);
            Cursor.Current = Cursors.Default;
            if (success)
            {
                string message0 = "The font library has been updated successfully!";
                SenseMessageBox.Show(message0, "Update Successful", SenseMessageBoxButtons.OK);
                ProgramUpdate();
            }
            else
            {
                string message1 = "An error occurred while attempting to update the library." +
                    "\r\n\r\nPlease try again later.";
                SenseMessageBox.Show(message1, "Update Error", SenseMessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Deletes stored font files. A false result is still reported as a partial clear: the
        /// message says files in use were kept.
        /// </summary>
        private void ClearLocalFonts(object Sender)
        {
            bool success = FontManager.ClearLocalLibrary(_directory);
            string message = "";
            if (success)
                message = "The local library was successfully cleared.";
            else if (!success)
                message = "All font files not in use were cleared from the local library.";
            SenseMessageBox.Show(message, "Library Cleared", SenseMessageBoxButtons.OK);
        }
        
        /// <summary>
        /// Deletes stored preview images; as with fonts, false is reported as a partial clear of
        /// previews not in use.
        /// </summary>
        private void ClearLocalPreviews(object Sender)
        {
            bool success = FontManager.ClearLocalPreviews(_directory);
            string message = "";

            if (success)
                message = "The local library was successfully cleared.";
            else if (!success)
                message = "All font previews not in use were cleared from the device.";

            SenseMessageBox.Show(message, "Library Cleared", SenseMessageBoxButtons.OK);
        }

        /// <summary>
        /// Downloads missing previews for every active font (a null category asks for all). Files
        /// already present are skipped and not counted. With 10 fonts, 4 already stored and 5 of
        /// the other 6 downloaded, success is false and the message reads "5 of 10". If every file
        /// was already present, downloaded stays 0 but success stays true, so the all-successful
        /// message is shown.
        /// </summary>
        private void DownloadPreviews(object Sender)
        {
            bool success = true;

            string[] fonts = XMLManager.GetActiveFonts(_directory, null);
            Array.Sort(fonts);

            int downloaded = 0;
            int length = fonts.Length;
            string message = "";

            Cursor.Current = Cursors.WaitCursor;
            foreach (string font in fonts)
            {
                // Setup the download
                string source = _serverAddress + "\\PREVIEWS\\" + font + ".png";
                string dest = _directory + "\\PREVIEWS\\" + font + ".png";

                if (!File.Exists(dest))
                {
                    bool result = DownloadManager.Download(source, dest);
                    if (result)
                        downloaded++;
                    if (!result)
                        success = false;
                }
            }
            Cursor.Current = Cursors.Default;

            // Shown only when nothing was fetched and at least one download failed.
            if (downloaded == 0 && !success)
            {
                message = "An error occurred while downloading the font previews." +
                    "\r\nThe server may be temporarily unavailable.";
                SenseMessageBox.Show(message, "Error", SenseMessageBoxButtons.OK); 
                return;
            }

            if (!success)
            {
                message = downloaded + " of " + length + " font previews were downloaded successfully.";
                SenseMessageBox.Show(message, "Complete", SenseMessageBoxButtons.OK);
            }
            else if (success)
            {
                message = "All font previews were downloaded successfully!";
                SenseMessageBox.Show(message, "Complete", SenseMessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Compares the running assembly's version with the one XMLManager reads from the library
        /// folder. Only a result of -1, meaning the running copy is older, leads to an update
        /// offer. The update downloads the CAB to the device root, may first restore default fonts,
        /// then starts EvdaBex.exe with the argument "U" and exits the program. A version string
        /// the Version constructor cannot parse makes it throw.
        /// </summary>
        private void ProgramUpdate()
        {
			// Get the assembly version in the system program files directory
            Version curVer = Assembly.GetExecutingAssembly().GetName().Version;
            Version newVer = new Version(XMLManager.GetVersion(_directory));

            switch (curVer.CompareTo(newVer))
            {
                //*** current is an earlier version
                case (-1):
                    DialogResult res = SenseMessageBox.Show("A program update is available!" +
                        "\r\n\r\nWould you like to install it now?", 
                        "Update Available", SenseMessageBoxButtons.YesNo);
                    if (res == DialogResult.Yes)
                    {
                        string source = _serverAddress + "\\FentaTec.CAB";
                        string dest = "\\FentaTec.CAB";

                        Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        bool result = DownloadManager.Download(source, dest);
                        Cursor.Current = System.Windows.Forms.Cursors.Default;

                        // A failed download leaves the switch, so no fonts are restored and the
                        // program keeps running.
                        if (!result)
                        {
                            string message = "An error occurred while attempting to download the update.\r\n\r\nPlease try again later.";
                            SenseMessageBox.Show(message, "Error", SenseMessageBoxButtons.OK);
                            break;
                        }

                        // The offer appears if either pending font is not Default. The inner
                        // checks use the load-time snapshots, so only a font that was non-default
                        // at load is restored.
                        if (WMFont != "Default" || SFont != "Default")
                        {
                            DialogResult res1 = SenseMessageBox.Show("Would you like to restore the default fonts" +
                                " prior to updating?", "Restore Defaults", SenseMessageBoxButtons.YesNo);
                            if (res1 == DialogResult.Yes)
                            {
                                if (_wmFontCurrent != "Default")
                                {
                                    WMFont = "Default";
                                    string[] WMFonts = XMLManager.GetFontFiles(_directory, "WM");
                                    FontManager.RestoreDefaultFont(WMFonts);
                                    RegistryManager.SetKeyValue(_appName, "CurrentWMFont", WMFont,
                                        Microsoft.Win32.RegistryValueKind.String);
                                }
                                if (_sFontCurrent != "Default")
                                {
                                    SFont = "Default";
                                    string[] SFonts = XMLManager.GetFontFiles(_directory, "SENSE");
                                    FontManager.RestoreDefaultFont(SFonts);
                                    RegistryManager.SetKeyValue(_appName, "CurrentSFont", SFont,
                                        Microsoft.Win32.RegistryValueKind.String);
                                }
                            }
                        }

                        // The external program is started before Application.Exit, so it runs
                        // after this process ends.
                        System.Diagnostics.Process.Start("\\Windows\\EvdaBex.exe", "U");
                        Application.Exit();
                    }
                    break;
            }
        }
        #endregion

		#region Custom Methods
        /// <summary>
        /// Rebuilds the child panel of the item being opened, every time it opens, from the current
        /// registry and library state. Any tag containing FONT, including category tags such as
        /// WMSFONT-CATEGORY, goes to the font case. FSETTINGS and LSETTINGS build the two settings
        /// panels, and other tags leave the panel empty. Cancel is never set, so the panel always
        /// opens.
        /// </summary>
        private void OnBeforeShowItemChildren(SenseListControl.ISenseListItem Sender, ref bool Cancel)
        {
            SensePanelMoreItem spmItmTemp = Sender as SensePanelMoreItem;
            // Old children are dropped first so a second visit does not stack duplicate rows.
            if (spmItmTemp.Children.Count != 0)
                spmItmTemp.Children.Clear();

            string Selection = spmItmTemp.Tag.ToString();            
            if (Selection.Contains("FONT"))
                Selection = "FONT";

            switch (Selection)
            {
                #region Font Selection
                case "FONT":
                    #region Confirm Library Update
                    // With no library the user is offered an update. Refusing it, or an update
                    // that fails, breaks out and leaves the panel empty.
                    if (!_libraryExists)
                    {
                        string message = "Your font library is missing!" +
                            "  Please use the 'Update Library' function to restore your font library." +
                            "\r\n\r\nWould you like to update the font library now?";
                        DialogResult selection = SenseMessageBox.Show(message, "Library Error", SenseMessageBoxButtons.YesNo);
                        if (selection == DialogResult.Yes)
                            _libraryExists = FontManager.UpdateLibrary(_directory, _serverAddress);
                        else
                            break;
                        if (!_libraryExists)
                            break;
                    }
                    #endregion

                    string font = spmItmTemp.Tag.ToString();
                    // Category panels list only the fonts of the category named by the item's
                    // PrimaryText. The parent font type comes from the start of the tag, for
                    // example SFONT-CATEGORY gives group SFONT.
                    if (font.Contains("CATEGORY"))
                    {
                        // The search array is emptied so it holds only this panel's radio items.
                        sprItmFontArray.Clear();

                        // Create a SensePanelTextboxItem and Add it to the child panel
                        SensePanelTextboxItem sptItmSearch = new SensePanelTextboxItem("sptItmSearch");
                        sptItmSearch.LabelText = "Start typing to search the list of fonts:";
                        // Typing in the box starts the delayed search over this panel's items.
                        sptItmSearch.TextChanged += new EventHandler(StartSearchTimer);
                        spmItmTemp.Children.Add(sptItmSearch);

                        string[] fonts = XMLManager.GetActiveFonts(_directory, spmItmTemp.PrimaryText);
                        Array.Sort(fonts);
                        spmItmTemp.Children.Add(new SensePanelDividerItem("spdItmFont", spmItmTemp.PrimaryText + " - " +
                            fonts.Length + " Fonts available - Tap to preview"));

                        font = spmItmTemp.Tag.ToString();
                        // A Default item heads every font list so the system font can be chosen,
                        // and it shares its group with the fonts below it.
                        SensePanelRadioItem sprItmDefault = new SensePanelRadioItem("sprItmDefault");
                        sprItmDefault.ButtonAnimation = _btnAnimation;
                        sprItmDefault.ProcessEntireButton = _processEntireBtn;
                        sprItmDefault.PrimaryText = "Default";
                        sprItmDefault.Tag = "Default";
                        // The group name must equal WMSFONT, WMFONT or SFONT for FontSelected to
                        // route the choice to the right temp field.
                        if (font.StartsWith("WMSFONT"))
                        {
                            sprItmDefault.GroupName = "WMSFONT";
                        }
                        else if (font.StartsWith("WMFONT"))
                        {
                            sprItmDefault.GroupName = "WMFONT";
                        }
                        else if (font.StartsWith("SFONT"))
                        {
                            sprItmDefault.GroupName = "SFONT";
                        }
                        sprItmDefault.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
                        sprItmFontArray.Add(sprItmDefault);
                        spmItmTemp.Children.Add(sprItmDefault);

                        for (int i = 0; i < fonts.Length; i++)
                        {
                            // Names are numbered by position ("sprItm0", "sprItm1", …) while the
                            // Tag carries the font name that FontSelected reads.
                            SensePanelRadioItem sprItm = new SensePanelRadioItem("sprItm" + i.ToString());
                            sprItm.ButtonAnimation = _btnAnimation;
                            sprItm.ProcessEntireButton = _processEntireBtn;
                            sprItm.PrimaryText = fonts[i];
                            sprItm.Tag = fonts[i];
                            if (font.StartsWith("WMSFONT"))
                            {
                                sprItm.GroupName = "WMSFONT";
                            }
                            else if (font.StartsWith("WMFONT"))
                            {
                                sprItm.GroupName = "WMFONT";
                            }
                            else if (font.StartsWith("SFONT"))
                            {
                                sprItm.GroupName = "SFONT";
                            }
                            sprItm.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
                            sprItmFontArray.Add(sprItm);
                            spmItmTemp.Children.Add(sprItm);
                        }
                    }
                    else
                    {
                        // CategorySort "0" gives one flat list of every active font, and "1" gives
                        // a list of category entries. Any other value leaves the panel empty.
                        string type = RegistryManager.GetKeyValue(_appName, "CategorySort");
                        switch (type)
                        {
                            case "0":
                                sprItmFontArray.Clear();

                                // Create a SensePanelTextboxItem and Add it to the child panel
                                SensePanelTextboxItem sptItmSearch = new SensePanelTextboxItem("sptItmSearch");
                                sptItmSearch.LabelText = "Start typing to search the list of fonts:";
                                sptItmSearch.TextChanged += new EventHandler(StartSearchTimer);
                                spmItmTemp.Children.Add(sptItmSearch);

                                string[] fonts = XMLManager.GetActiveFonts(_directory, null);
                                Array.Sort(fonts);

                                spmItmTemp.Children.Add(new SensePanelDividerItem("spdItmFont", fonts.Length + " Fonts available - Tap to preview"));

                                SensePanelRadioItem sprItmDefault = new SensePanelRadioItem("sprItmDefault");
                                sprItmDefault.ButtonAnimation = _btnAnimation;
                                sprItmDefault.ProcessEntireButton = _processEntireBtn;
                                sprItmDefault.PrimaryText = "Default";
                                sprItmDefault.Tag = "Default";
                                // In the flat list the parent's tag is already WMSFONT, WMFONT or
                                // SFONT, so it is used as the group name directly.
                                sprItmDefault.GroupName = spmItmTemp.Tag.ToString();
                                sprItmDefault.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
                                sprItmFontArray.Add(sprItmDefault);
                                spmItmTemp.Children.Add(sprItmDefault);

                                for (int i = 0; i < fonts.Length; i++)
                                {
                                    SensePanelRadioItem sprItm = new SensePanelRadioItem("sprItm" + i.ToString());
                                    sprItm.ButtonAnimation = _btnAnimation;
                                    sprItm.ProcessEntireButton = _processEntireBtn;
                                    sprItm.PrimaryText = fonts[i];
                                    sprItm.Tag = fonts[i];
                                    sprItm.GroupName = spmItmTemp.Tag.ToString();
                                    sprItm.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
                                    sprItmFontArray.Add(sprItm);
                                    spmItmTemp.Children.Add(sprItm);
                                }

                                // Switches on the radio item whose tag matches the confirmed font
                                // so the list opens with the current choice marked. The combined
                                // WMSFONT list uses WMFont. If no tag matches, for example after a
                                // font left the library, nothing is marked.
                                switch (spmItmTemp.Tag.ToString())
                                {
                                    case "WMSFONT":
                                        foreach (SensePanelRadioItem item in sprItmFontArray)
                                        {
                                            if (item.Tag.ToString() == WMFont)
                                            {
                                                item.Status = ItemStatus.On;
                                                break;
                                            }
                                        }
                                        break;
                                    case "WMFONT":
                                        foreach (SensePanelRadioItem item in sprItmFontArray)
                                        {
                                            if (item.Tag.ToString() == WMFont)
                                            {
                                                item.Status = ItemStatus.On;
                                                break;
                                            }
                                        }
                                        break;
                                    case "SFONT":
                                        foreach (SensePanelRadioItem item in sprItmFontArray)
                                        {
                                            if (item.Tag.ToString() == SFont)
                                            {
                                                item.Status = ItemStatus.On;
                                                break;
                                            }
                                        }
                                        break;
                                }
                                break;
                            case "1":
                                // Create a divider
                                spmItmTemp.Children.Add(new SensePanelDividerItem("spdItmCategories", "Select a category"));

                                // Add the categories
                                string[] categories = XMLManager.GetFontCategories(_directory);
                                Array.Sort(categories);
                                foreach (string item in categories)
                                {
                                    // Create a SensePanelMoreItem and Add it to the child panel
                                    SensePanelMoreItem spmItmCategory = new SensePanelMoreItem();
                                    spmItmCategory.ButtonAnimation = _btnAnimation;
                                    spmItmCategory.ProcessEntireButton = _processEntireBtn;
                                    spmItmCategory.PrimaryText = item;
                                    // The tag is the parent tag plus "-CATEGORY", for example
                                    // WMFONT-CATEGORY. It still contains FONT, so opening it comes
                                    // back to this method's font case and takes the category
                                    // branch.
                                    spmItmCategory.Tag = spmItmTemp.Tag.ToString() + "-CATEGORY";
                                    spmItmTemp.Children.Add(spmItmCategory);
                                }
                                break;
                        }
                    }
                    break;
                #endregion

                #region Font Settings
                // The loop index picks which of three combos to build: 0 application method, 1
                // soft reset method, 2 device text size. Every combo reports to
                // spcItm_OnSelectedValueChanged through its Tag.
                case "FSETTINGS":
                    // Create a divider in the child panel
                    spmItmTemp.Children.Add(new SensePanelDividerItem("spdItmFSettings", "Font Application Settings"));

                    // Create the font option items and add it to the child panel
                    for (int i = 0; i < 3; i++)
                    {
                        SensePanelComboItem spcItm = new SensePanelComboItem();
                        if (i == 0)
                        {
                            // Initialize
                            spcItm.Name = "spcItmApplicationMethod";
                            spcItm.Tag = "ApplicationMethod";

                            // Enter the items
                            spcItm.LabelText = "Font Application Method";
                            // Item order fixes the index mapping: index 0 holds "1" (together) and
                            // index 1 holds "0" (separately), which is why ApplyAll true selects
                            // index 0.
                            spcItm.Items.Add(new SensePanelComboItem.Item("WM/Sense - Together", "1"));
                            spcItm.Items.Add(new SensePanelComboItem.Item("WM/Sense - Separately", "0"));

                            // Select the method
                            if (ApplyAll)
                            {
                                spcItm.SelectedIndex = 0;
                            }
                            else if (!ApplyAll)
                            {
                                spcItm.SelectedIndex = 1;
                            }

                            spcItm.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(spcItm_OnSelectedValueChanged);
                        }
                        else if (i == 1)
                        {
                            // Read before the items are added, then mapped from its stored
                            // "0"/"1"/"2" to the reversed display order Automatic, Prompt, Manual.
                            string method = RegistryManager.GetKeyValue(_appName, "SoftResetMethod");

                            // Initialize
                            spcItm.Name = "spcItmSoftResetMethod";
                            spcItm.Tag = "SoftResetMethod";

                            // Enter the items
                            spcItm.LabelText = "Soft Reset Method";
                            spcItm.Items.Add(new SensePanelComboItem.Item("Automatic", "2"));
                            spcItm.Items.Add(new SensePanelComboItem.Item("Prompt", "1"));
                            spcItm.Items.Add(new SensePanelComboItem.Item("Manual", "0"));

                            // Select the correct method
                            spcItm.SelectedIndex = 0;
                            switch (method)
                            {
                                case "0":
                                    spcItm.SelectedIndex = 2;
                                    break;
                                case "1":
                                    spcItm.SelectedIndex = 1;
                                    break;
                                case "2":
                                    spcItm.SelectedIndex = 0;
                                    break;
                            }
                            spcItm.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(spcItm_OnSelectedValueChanged);
                        }
                        else if (i == 2)
                        {
                            // The selection comes from the application's own TextSize value, not
                            // from the device key the handler also writes.
                            string size = RegistryManager.GetKeyValue(_appName, "TextSize");

                            // Initialize
                            spcItm.Name = "spcItmTextSize";
                            spcItm.Tag = "TextSize";

                            // Enter the items
                            spcItm.LabelText = "Device Text Size";
                            spcItm.Items.Add(new SensePanelComboItem.Item("Smallest", "600"));
                            spcItm.Items.Add(new SensePanelComboItem.Item("Small", "700"));
                            spcItm.Items.Add(new SensePanelComboItem.Item("Medium", "800"));
                            spcItm.Items.Add(new SensePanelComboItem.Item("Large", "1000"));
                            spcItm.Items.Add(new SensePanelComboItem.Item("Largest", "1100"));

                            // Select the correct value
                            spcItm.SelectedIndex = 0;
                            switch (size)
                            {
                                case "600":
                                    spcItm.SelectedIndex = 0;
                                    break;
                                case "700":
                                    spcItm.SelectedIndex = 1;
                                    break;
                                case "800":
                                    spcItm.SelectedIndex = 2;
                                    break;
                                case "1000":
                                    spcItm.SelectedIndex = 3;
                                    break;
                                case "1100":
                                    spcItm.SelectedIndex = 4;
                                    break;
                            }
                            spcItm.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(spcItm_OnSelectedValueChanged);
                        }

                        // Add the item to the panel
                        spmItmTemp.Children.Add(spcItm);
                    }
                    break;
                #endregion

                #region Library Settings
                // Builds the library panel: update method and update button, stored-font option
                // and clear button, the diacritic filter, the category sort switch, then preview
                // download options and buttons. Each control shows its value read from the
                // registry when the panel opens.
                case "LSETTINGS":
                    // Create a divider in the child panel
                    spmItmTemp.Children.Add(new SensePanelDividerItem("spdItmLSettings", "Font Library Settings"));

                    #region Library Update Method
                    string lUpdateMethod = RegistryManager.GetKeyValue(_appName, "LibraryUpdateMethod");
                    SensePanelComboItem spcItmUpdate = new SensePanelComboItem("spcItmUpdateMethod");
                    spcItmUpdate.Tag = "LibraryUpdateMethod";
                    spcItmUpdate.LabelText = "Library Update Method";
                    spcItmUpdate.Items.Add(new SensePanelComboItem.Item("Automatic", "2"));
                    spcItmUpdate.Items.Add(new SensePanelComboItem.Item("Prompt", "1"));
                    spcItmUpdate.Items.Add(new SensePanelComboItem.Item("Manual", "0"));
                    // Uses the same reversed order as the soft reset combo. There is no fallback
                    // here, so an unknown value keeps the combo's own starting index.
                    switch (lUpdateMethod)
                    {
                        case "0":
                            spcItmUpdate.SelectedIndex = 2;
                            break;
                        case "1":
                            spcItmUpdate.SelectedIndex = 1;
                            break;
                        case "2":
                            spcItmUpdate.SelectedIndex = 0;
                            break;
                    }
                    spcItmUpdate.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(spcItm_OnSelectedValueChanged);
                    spmItmTemp.Children.Add(spcItmUpdate);

                    // Create a SensePanelButtonItem and Add it to the child panel
                    SensePanelButtonItem spbItmUpdateLibrary = new SensePanelButtonItem("spbItmUpdateLibrary");
                    spbItmUpdateLibrary.LabelText = "Update the font library";
                    spbItmUpdateLibrary.Text = "Update Library";
                    spbItmUpdateLibrary.OnClick += new SensePanelButtonItem.ClickEventHandler(UpdateLibrary);
                    spmItmTemp.Children.Add(spbItmUpdateLibrary);
                    #endregion

                    #region Font File Options
                    // Get value and setup
                    string storeFonts = RegistryManager.GetKeyValue(_appName, "StoreFontFiles");

                    // Create a SensePanelCheckboxItem and add it to the child panel
                    SensePanelCheckboxItem spcItmStoreFontFiles = new SensePanelCheckboxItem("spcItmStoreFontFiles");
                    spcItmStoreFontFiles.PrimaryText = "Store Applied Fonts";
                    spcItmStoreFontFiles.SecondaryText = "Store applied fonts for future use";
                    // Each checkbox switch handles only "0" and "1"; any other stored text leaves
                    // the checkbox in its initial state.
                    switch (storeFonts)
                    {
                        case "0":
                            spcItmStoreFontFiles.Status = ItemStatus.Off;
                            break;
                        case "1":
                            spcItmStoreFontFiles.Status = ItemStatus.On;
                            break;
                    }
                    spcItmStoreFontFiles.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmStoreFontFiles_OnStatusChanged);
                    spmItmTemp.Children.Add(spcItmStoreFontFiles);

                    // Create a SensePanelButtonItem and Add it to the child panel
                    SensePanelButtonItem spbItmClearLocalFonts = new SensePanelButtonItem("spbItmClearLocalFonts");
                    spbItmClearLocalFonts.LabelText = "Remove stored fonts from the device";
                    spbItmClearLocalFonts.Text = "Clear Local Fonts";
                    spbItmClearLocalFonts.OnClick += new SensePanelButtonItem.ClickEventHandler(ClearLocalFonts);
                    spmItmTemp.Children.Add(spbItmClearLocalFonts);
                    #endregion

                    // Create a divider in the child panel
                    spmItmTemp.Children.Add(new SensePanelDividerItem("spdItmFilters", "Font Library Filters"));

                    #region Library Filters
                    // Get value and setup
                    string diacriticFlag = RegistryManager.GetKeyValue(_appName, "DiacriticFilter");

                    // Create a SensePanelCheckboxItem and add it to the child panel
                    SensePanelCheckboxItem spcItmDiacriticFilter = new SensePanelCheckboxItem("spcItmDiacriticFilter");
                    spcItmDiacriticFilter.PrimaryText = "Diacritic Filter";
                    spcItmDiacriticFilter.SecondaryText = "Show only fonts that include diacritic symbols";
                    switch (diacriticFlag)
                    {
                        case "0":
                            spcItmDiacriticFilter.Status = ItemStatus.Off;
                            break;
                        case "1":
                            spcItmDiacriticFilter.Status = ItemStatus.On;
                            break;
                    }
                    spcItmDiacriticFilter.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmDiacriticFilter_OnStatusChanged);
                    spmItmTemp.Children.Add(spcItmDiacriticFilter);
                    #endregion

                    #region Library Sort
                    // Get value and setup
                    string categoryFlag = RegistryManager.GetKeyValue(_appName, "CategorySort");

                    // Create a SensePanelCheckboxItem and add it to the child panel
                    SensePanelCheckboxItem spcItmCategorySort = new SensePanelCheckboxItem("spcItmCategorySort");
                    spcItmCategorySort.PrimaryText = "Sort Categorically";
                    spcItmCategorySort.SecondaryText = "Sort the font library by category";
                    switch (categoryFlag)
                    {
                        case "0":
                            spcItmCategorySort.Status = ItemStatus.Off;
                            break;
                        case "1":
                            spcItmCategorySort.Status = ItemStatus.On;
                            break;
                    }
                    spcItmCategorySort.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmCategorySort_OnStatusChanged);
                    spmItmTemp.Children.Add(spcItmCategorySort);
                    #endregion

                    // Create a divider in the child panel
                    spmItmTemp.Children.Add(new SensePanelDividerItem("spdItmPSettings", "Font Preview Settings"));

                    #region Preview Settings
                    // Get value and setup
                    string downloadFlag = RegistryManager.GetKeyValue(_appName, "DownloadPreview");
                    SensePanelCheckboxItem spcItmPreview = new SensePanelCheckboxItem("spcItmPreview");
                    spcItmPreview.PrimaryText = "Automatic Preview Download";
                    spcItmPreview.SecondaryText = "Enable automatic download of font previews";
                    switch (downloadFlag)
                    {
                        case "0":
                            spcItmPreview.Status = ItemStatus.Off;
                            break;
                        case "1":
                            spcItmPreview.Status = ItemStatus.On;
                            break;
                    }
                    spcItmPreview.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmPreview_OnStatusChanged);
                    spmItmTemp.Children.Add(spcItmPreview);

                    // Create a SensePanelButtonItem and Add it to the child panel
                    SensePanelButtonItem spbItmDownloadPreviews = new SensePanelButtonItem("spbItmDownloadPreviews");
                    spbItmDownloadPreviews.LabelText = "Download the font previews for all fonts in the library";
                    spbItmDownloadPreviews.Text = "Download Font Previews";
                    spbItmDownloadPreviews.OnClick += new SensePanelButtonItem.ClickEventHandler(DownloadPreviews);
                    spmItmTemp.Children.Add(spbItmDownloadPreviews);

                    // Create a SensePanelButtonItem and Add it to the child panel
                    SensePanelButtonItem spbItmClearLocalPreviews = new SensePanelButtonItem("spbItmClearLocalPreviews");
                    spbItmClearLocalPreviews.LabelText = "Remove stored font previews from the device";
                    spbItmClearLocalPreviews.Text = "Clear Local Previews";
                    spbItmClearLocalPreviews.OnClick += new SensePanelButtonItem.ClickEventHandler(ClearLocalPreviews);
                    spmItmTemp.Children.Add(spbItmClearLocalPreviews);
                    #endregion
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Runs after a child panel opens. It deepens _childLevel and relabels the soft keys. Font
        /// panels, including category lists, turn the left key into Confirm; any other panel blanks
        /// and disables it. The right key always becomes Back.
        /// </summary>
        private void OnShowItemChildren(SenseListControl.ISenseListItem Sender)
        {
            _childLevel++;

            string Selection = Sender.Tag.ToString();
            if (Selection.Contains("FONT"))
                Selection = "FONT";

            switch (Selection)
            {
                case "FONT":
                    mnuHelp.Text = "Confirm";
                    break;
                default:
                    mnuHelp.Enabled = false;
                    mnuHelp.Text = "";
                    break;
            }
            mnuExit.Text = "Back";
        }

        /// <summary>
        /// Runs when a child panel closes. For example, going top, then WMSFONT (0), then a
        /// category (1): one Back brings the level to 0 and the keys stay as they are, and a second
        /// Back brings it to -1 and restores Help/Exit. The closed panel's children are dropped and
        /// the preview hidden.
        /// </summary>
        private void OnHideItemChildren(SenseListControl.ISenseListItem Sender)
        {
            SensePanelMoreItem spmItmTemp = Sender as SensePanelMoreItem;

            _childLevel--;
            if (_childLevel == -1)
            {
                mnuHelp.Text = "Help";
                mnuExit.Text = "Exit";

                if (!mnuHelp.Enabled)
                    mnuHelp.Enabled = true;
            }

            spmItmTemp.Children.Clear();
            if (pbxPreview.Enabled)
                pbxPreview.Enabled = false;
            if (pbxPreview.Visible)
                pbxPreview.Visible = false;
        }
        #endregion

		#region Event Handlers
		/// <summary>
		/// Shows the preview image for a font from _directory\PREVIEWS\&lt;font&gt;.png. If the
		/// file is missing and DownloadPreview is "0", the box is hidden and nothing is fetched;
		/// otherwise the download is tried up to twice. Any failure, including loading a file that
		/// still does not exist, lands in the catch, which shows a message and hides the box.
		/// </summary>
		private void ShowPreview(string font)
		{
            try
            {
                if (!File.Exists(_directory + "\\PREVIEWS\\" + font + ".png"))
                {
                    string status = RegistryManager.GetKeyValue(_appName, "DownloadPreview");
                    if (status == "0")
                    {
                        if (pbxPreview.Enabled)
                            pbxPreview.Enabled = false;
                        if (pbxPreview.Visible)
                            pbxPreview.Visible = false;
                        return;
                    }

                    Cursor.Current = Cursors.WaitCursor;
                    string source = _serverAddress + "\\PREVIEWS\\" + font + ".png";
                    string dest = _directory + "\\PREVIEWS\\" + font + ".png";
                    bool success = DownloadManager.Download(source, dest);
                    if (!success)
                        success = DownloadManager.Download(source, dest);
                    Cursor.Current = Cursors.Default;
                }
                
                // The box takes the image's height. A picture wider than the form is stretched to
                // fit, and a narrower one is centred.
                Image image = new Bitmap(_directory + "\\PREVIEWS\\" + font + ".png");
                pbxPreview.Height = image.Height;
                if (this.Width < image.Width)
                    pbxPreview.SizeMode = PictureBoxSizeMode.StretchImage;
                else
                    pbxPreview.SizeMode = PictureBoxSizeMode.CenterImage;
                pbxPreview.BackColor = Color.FromArgb(239, 235, 239);
                // The new image is assigned before the old one is disposed, so the box never shows
                // a disposed bitmap.
                Image oldImage = pbxPreview.Image;
                pbxPreview.Image = image;
                if (oldImage != null)
                    oldImage.Dispose();
                pbxPreview.Enabled = true;
                pbxPreview.Visible = true;
                // Removing before adding keeps exactly one HidePreview subscription no matter how
                // many previews are shown; removing a handler that is not attached does nothing.
                pbxPreview.Click -= new EventHandler(HidePreview);
                pbxPreview.Click += new EventHandler(HidePreview);
            }
            catch
            {
                SenseMessageBox.Show("There is no available preview for the selected font." +
                    "\r\nPlease try again later.", "Unavailable", SenseMessageBoxButtons.OK);
                if (pbxPreview.Enabled)
                    pbxPreview.Enabled = false;
                if (pbxPreview.Visible)
                    pbxPreview.Visible = false;
            }
		}

        /// <summary>
        /// Tapping the preview picture hides it until another font is selected.
        /// </summary>
        private void HidePreview(object sender, EventArgs e)
		{
			pbxPreview.Enabled = false;
			pbxPreview.Visible = false;
		}

        /// <summary>
        /// The left soft key's label decides its action: Help opens the FAQ form, and Confirm
        /// commits the temp choices, marks the changed entries PENDING and returns to the parent
        /// list. In combined mode both fonts take tempWMSFont; a choice of Arial gives WMFont =
        /// SFont = "Arial" and the label "PENDING: Arial". In separate mode only a font that
        /// differs from its current value is changed and relabelled.
        /// </summary>
        private void mnuHelp_Click(object sender, EventArgs e)
        {
            if (mnuHelp.Text == "Help")
            {
                FAQForm helpForm = new FAQForm(_directory);
                helpForm.Visible = true;
                helpForm.Show();
            }
            else if (mnuHelp.Text == "Confirm")
            {
                if (ApplyAll)
                {
                    WMFont = tempWMSFont;
                    SFont = tempWMSFont;
                    spmItmWMSFont.SecondaryText = "PENDING: " + WMFont;
                }
                else
                {
                    if (tempWMFont != WMFont)
                    {
                        WMFont = tempWMFont;
                        spmItmWMFont.SecondaryText = "PENDING: " + WMFont;
                    }
                    if (tempSFont != SFont)
                    {
                        SFont = tempSFont;
                        spmItmSFont.SecondaryText = "PENDING: " + SFont;
                    }
                }
                slcMainListCtrl.ShowParent();
            }
        }

        /// <summary>
        /// The right soft key closes the program at the top level and goes up one panel when it
        /// reads Back.
        /// </summary>
        private void mnuExit_Click(object sender, System.EventArgs e)
        {
            if (mnuExit.Text == "Exit")
            {
                this.Close();
                Application.Exit();
            }
            else if (mnuExit.Text == "Back")
                slcMainListCtrl.ShowParent();
        }
        #endregion
    }
}
