/*
 * Provides the main screen of a font manager built on a Sense list control. Load reads the seeded
 * settings, may update the font library, loads the committed WM and Sense fonts, hooks the list's
 * show/hide events and builds the top-level list once. Opening an item calls
 * OnBeforeShowItemChildren, which rebuilds its children from its Tag as font radio lists, category
 * lists or settings controls whose handlers write the registry at once. Font picks go into temp
 * fields and become WMFont/SFont only when the left soft key, relabelled on entry, is pressed;
 * ApplyFonts passes those committed values to ApplyFontsForm.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;

using KLIPTIKDEV;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using Microsoft.Win32;
using SenseMessageBox = StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox;


namespace FentaTec
{
	public class formFentaTecMain : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
        private StedySoft.SenseSDK.SenseHeaderControl shcFentaTec;
        private StedySoft.SenseSDK.SenseListControl slcMainListCtrl;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Counts one-second ticks of tmrSoftReset; the reset fires when it reaches 5.
		/// </summary>
		private int _tickValue = 0;
		private System.Windows.Forms.PictureBox pbxPreview;
		private StedySoft.SenseSDK.SensePanelMoreItem spmItmWMSFont;
		private StedySoft.SenseSDK.SensePanelMoreItem spmItmWMFont;
		private StedySoft.SenseSDK.SensePanelMoreItem spmItmSFont;
		private StedySoft.SenseSDK.SensePanelMoreItem spmItmFSettings;
		private StedySoft.SenseSDK.SensePanelMoreItem spmItmLSettings;
		private System.Windows.Forms.Timer tmrSoftReset;

		/// <summary>
		/// True shows the combined WM/Sense item and hides the separate ones; false does the
		/// opposite. Set from ApplicationMethod in Load and changed by its combo.
		/// </summary>
		bool _applyAll = true;
		bool _btnAnimation = true;
		/// <summary>
		/// Starts true and is set in Load and after library updates. When false, opening any font
		/// item first asks to update the library.
		/// </summary>
		bool _libraryExists = true;
		bool _processEntireBtn = true;
		/// <summary>
		/// Depth of the open child list: -1 at the top level, raised by OnShowItemChildren and
		/// lowered by OnHideItemChildren.
		/// </summary>
		int _childLevel = -1;
		string _appName = "FentaTec";
		string _directory = "";
		string _searchText = "";
		string _serverAddress = "";
		/// <summary>
		/// Fonts read at Load and only assigned there. RestoreFonts and ProgramUpdate compare them
		/// with the default label, not the later WMFont/SFont.
		/// </summary>
		string _sFontCurrent = "";
		string _wmFontCurrent = "";
		string _WMFont = "";
		string _SFont = "";
		/// <summary>
		/// Pending radio selections, one per group name. Load copies in the committed fonts, so
		/// pressing Apply without a new pick keeps the same value.
		/// </summary>
		string  tempWMSFont = "";
		string tempWMFont = "";
		string tempSFont = "";
		/// <summary>
		/// Radio items of the most recently built font list, default item first. SearchLibrary
		/// walks it, and the uncategorised list uses it to preselect the committed font.
		/// </summary>
		ArrayList sprItmFontArray = new ArrayList();
		/// <summary>
		/// Debounce timer for the search box. StartSearchTimer arms it and SearchLibrary disarms
		/// it.
		/// </summary>
		Timer tmrSearch = new Timer();

		public bool ApplyAll
		{
			get { return _applyAll; }
			set { _applyAll = value; }
		}

		public string WMFont
		{
			get { return _WMFont; }
			set { _WMFont = value; }
		}

		public string SFont
		{
			get { return _SFont; }
			set { _SFont = value; }
		}

		/// <summary>
		/// pbxPreview and tmrSoftReset are not created here; Load creates the preview box and
		/// RestoreFonts creates the timer.
		/// </summary>
		public formFentaTecMain()
		{
			
			InitializeComponent();

			this.MinimizeBox = true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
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
			this.mnuHelp.Text = "Справка";
			this.mnuHelp.Click += new System.EventHandler(this.mnuHelp_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "Выход";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// shcFentaTec
			// 
			this.shcFentaTec.Dock = System.Windows.Forms.DockStyle.Top;
			this.shcFentaTec.Location = new System.Drawing.Point(0, 0);
			this.shcFentaTec.Name = "shcFentaTec";
			this.shcFentaTec.Size = new System.Drawing.Size(240, 25);
			this.shcFentaTec.TabIndex = 1;
			this.shcFentaTec.Text = "KD-Font";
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
			this.Text = "KD-Font";
			this.Load += new System.EventHandler(this.formFentaTecMain_Load);
			this.Closed += new System.EventHandler(this.formFentaTecMain_Closed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.formFentaTecMain_Closing);
			this.ResumeLayout(false);
			Loader.ResourceApplier.load_resources(this);
		}
		#endregion

		/// <summary>
		/// Builds the top-level list. Tags set here (WMSFONT, WMFONT, SFONT, FSETTINGS, LSETTINGS)
		/// are what OnBeforeShowItemChildren switches on when an item is opened.
		/// </summary>
		private void UpdateUI()
		{
			// ======================================================================
			// > Font Library Panel
			// ======================================================================
			slcMainListCtrl.BeginUpdate();

			SensePanelDividerItem spdItmFont = new SensePanelDividerItem("spdItmFont", "Библиотека Шрифтов");
			slcMainListCtrl.AddItem(spdItmFont);

			// WM/Sense Font
			spmItmWMSFont = new SensePanelMoreItem("spmItmWMSFont");
			spmItmWMSFont.ButtonAnimation = _btnAnimation;
			spmItmWMSFont.ProcessEntireButton = _processEntireBtn;

			spmItmWMSFont.PrimaryText = "Шрифт WM/Sense";
			// The combined item shows WMFont, because Apply in combined mode writes the same font
			// into both WMFont and SFont.
			spmItmWMSFont.SecondaryText = "Текущий: " + WMFont;
			spmItmWMSFont.Tag = "WMSFONT";

			// Exactly one layout is visible: either this item, or the WM and Sense items below.
			// spcItm_OnSelectedValueChanged repeats these toggles when the setting changes.
			if (ApplyAll)
			{
				spmItmWMSFont.Enabled = true;
				spmItmWMSFont.Visible = true;
			}
			else
			{
				spmItmWMSFont.Enabled = false;
				spmItmWMSFont.Visible = false;
			}
			
			slcMainListCtrl.AddItem(spmItmWMSFont);



			// WM Font
			spmItmWMFont = new SensePanelMoreItem("spmItmWMFont");
			spmItmWMFont.ButtonAnimation = _btnAnimation;
			spmItmWMFont.ProcessEntireButton = _processEntireBtn;

			spmItmWMFont.PrimaryText = "Шрифт WM";
			spmItmWMFont.SecondaryText = "Текущий: " + WMFont;
			spmItmWMFont.Tag = "WMFONT";

			if (ApplyAll)
			{
				spmItmWMFont.Enabled = false;
				spmItmWMFont.Visible = false;
			}
			else
			{
				spmItmWMFont.Enabled = true;
				spmItmWMFont.Visible = true;
			}
			
			slcMainListCtrl.AddItem(spmItmWMFont);



			// Sense Font
			spmItmSFont = new SensePanelMoreItem("spmItmSFont");
			spmItmSFont.ButtonAnimation = _btnAnimation;
			spmItmSFont.ProcessEntireButton = _processEntireBtn;

			spmItmSFont.PrimaryText = "Шрифт Sense";
			spmItmSFont.SecondaryText = "Текущий: " + SFont;
			spmItmSFont.Tag = "SFONT";

			if (ApplyAll)
			{
				spmItmSFont.Enabled = false;
				spmItmSFont.Visible = false;
			}
			else
			{
				spmItmSFont.Enabled = true;
				spmItmSFont.Visible = true;
			}
			
			slcMainListCtrl.AddItem(spmItmSFont);


			// ======================================================================
			// > Settings
			// ======================================================================
			SensePanelDividerItem spdItmSettings = new SensePanelDividerItem("spdItmSettings", "Параметры");
			slcMainListCtrl.AddItem(spdItmSettings);

			// Font Settings
			spmItmFSettings = new SensePanelMoreItem();
			spmItmFSettings.ButtonAnimation = _btnAnimation;
			spmItmFSettings.ProcessEntireButton = _processEntireBtn;

			spmItmFSettings.PrimaryText = "Параметры Шрифтов";
			spmItmFSettings.SecondaryText = "Настройка применяемых шрифтов";
			spmItmFSettings.Tag = "FSETTINGS";
			
			slcMainListCtrl.AddItem(spmItmFSettings);



			// Library Settings
			spmItmLSettings = new SensePanelMoreItem();
			spmItmLSettings.ButtonAnimation = _btnAnimation;
			spmItmLSettings.ProcessEntireButton = _processEntireBtn;

			spmItmLSettings.PrimaryText = "Параметры Библиотеки";
			spmItmLSettings.SecondaryText = "Настройка библиотеки шрифтов";
			spmItmLSettings.Tag = "LSETTINGS";
			
			slcMainListCtrl.AddItem(spmItmLSettings);




			// ======================================================================
			// > Apply Panel
			// ======================================================================
			SensePanelDividerItem spdItmApply = new SensePanelDividerItem("spdItmApply", "Применение");
			slcMainListCtrl.AddItem(spdItmApply);
			
			// Apply Fonts
			SensePanelButtonItem spbItmApply = new SensePanelButtonItem("spbItmApply");
			spbItmApply.LabelText = "Применить выбранный шрифт(ы)";
			spbItmApply.Text = "Применить Шрифт(ы)";
			// Each button calls its handler through the Sense click delegate, which passes only
			// the sender.
			spbItmApply.OnClick += new SensePanelButtonItem.ClickEventHandler(ApplyFonts);
			slcMainListCtrl.AddItem(spbItmApply);

			
			
			// Restore Default Font Button
			SensePanelButtonItem spbItmRestoreFonts = new SensePanelButtonItem("spbItmRestoreFonts");
			spbItmRestoreFonts.LabelText = "Восстановить шрифты по умолчанию";
            spbItmRestoreFonts.Text = "Восстановить Шрифты";
			spbItmRestoreFonts.OnClick += new SensePanelButtonItem.ClickEventHandler(RestoreFonts);
			slcMainListCtrl.AddItem(spbItmRestoreFonts);



			// Soft Reset Button
			SensePanelButtonItem spbItmSoftReset = new SensePanelButtonItem("spbItmSoftReset");
			spbItmSoftReset.LabelText = "Перезагрузить устройство";
			spbItmSoftReset.Text = "Перезагрузка";
			spbItmSoftReset.OnClick += new SensePanelButtonItem.ClickEventHandler(SoftReset);
			slcMainListCtrl.AddItem(spbItmSoftReset);


			slcMainListCtrl.EndUpdate();
		}

		/// <summary>
		/// Rebuilds the opened item's children on every open; old children are cleared first, and
		/// OnHideItemChildren clears them again. A Tag containing "FONT" (WMSFONT, WMFONT, SFONT
		/// and their -CATEGORY forms) collapses to the FONT case, while the settings tags pass
		/// through unchanged.
		/// </summary>
		private void OnBeforeShowItemChildren(SenseListControl.ISenseListItem Sender, ref bool Cancel)
		{
			SensePanelMoreItem spmItm = Sender as SensePanelMoreItem;

			if (spmItm.Children.Count != 0)
			{
				spmItm.Children.Clear();
			}

			string itmTag = spmItm.Tag.ToString();

			if (itmTag.Contains("FONT"))
			{
				itmTag = "FONT";
			}
			switch (itmTag)
			{
				// ----------------------------------------
				// > Font List
				// ----------------------------------------
				case "FONT":
					// If the user declines the update, or the update fails, the method returns
					// with no children added.
					if (!_libraryExists) 
					{
						string message = "Шрифты отсутствуют в библиотеке! Пожалуйста, Обновите Библиотеку, для восстановления шрифтов.\r\n\r\nХотите обновить библиотеку шрифтов сейчас?";
						DialogResult dlg = SenseMessageBox.Show(message, "Ошибка библиотеки", SenseMessageBoxButtons.YesNo);

						if (dlg == DialogResult.Yes)
							_libraryExists = FontManager.UpdateLibrary(_directory, _serverAddress);
						else
							return;

						if (!_libraryExists)
							return;
					}
					
					// The original Tag is re-read because itmTag was overwritten with "FONT".
					string fontTag = spmItm.Tag.ToString();

					// ======================================================================
					// > Font Category List
					// ======================================================================
					if (fontTag.Contains("CATEGORY"))
					{
						// The list is replaced so that search and later lookups see only this
						// category's items.
						sprItmFontArray.Clear();

						SensePanelTextboxItem sptItmSearch = new SensePanelTextboxItem("sptItmSearch");
						sptItmSearch.LabelText = "Поиск шрифта в списке:";
						sptItmSearch.TextChanged += new EventHandler(StartSearchTimer);

						spmItm.Children.Add(sptItmSearch);

						string[] fonts = XMLManager.GetActiveFonts(_directory, spmItm.PrimaryText);
						Array.Sort(fonts);

						spmItm.Children.Add(new SensePanelDividerItem("spdItmFont", spmItm.PrimaryText + " - " + fonts.Length.ToString() + " шрифт(ов) доступно - нажм. для просмотра"));


						// The default entry's Tag equals the label stored for the default font, so
						// picking it records that label like any font name.
						SensePanelRadioItem sprItmDefault = new SensePanelRadioItem("sprItmDefault");
						sprItmDefault.ButtonAnimation = _btnAnimation;
						sprItmDefault.ProcessEntireButton = _processEntireBtn;

						sprItmDefault.PrimaryText = "По умолчанию";
						sprItmDefault.Tag = "По умолчанию";
						if (fontTag.StartsWith("WMSFONT"))
						{
							sprItmDefault.GroupName = "WMSFONT";
						}
						else if (fontTag.StartsWith("WMFONT"))
						{
							sprItmDefault.GroupName = "WMFONT";
						}
						else if (fontTag.StartsWith("SFONT"))
						{
							sprItmDefault.GroupName = "SFONT";
						}
							
						sprItmDefault.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
						
						sprItmFontArray.Add(sprItmDefault);
						spmItm.Children.Add(sprItmDefault);



						// ======================================================================
						// > Add Font Objects
						// ======================================================================
						for (int i = 0; i < fonts.Length; i++)
						{
							// Items are named by their position in the sorted array, for example
							// sprItm0 for the alphabetically first font.
							SensePanelRadioItem sprItm = new SensePanelRadioItem("sprItm" + i.ToString());
							sprItm.ButtonAnimation = _btnAnimation;
							sprItm.ProcessEntireButton = _processEntireBtn;

							sprItm.PrimaryText = fonts[i];
							sprItm.Tag = fonts[i];
							if (fontTag.StartsWith("WMSFONT"))
							{
								sprItm.GroupName = "WMSFONT";
							}
							else if (fontTag.StartsWith("WMFONT"))
							{
								sprItm.GroupName = "WMFONT";
							}
							else if (fontTag.StartsWith("SFONT"))
							{
								sprItm.GroupName = "SFONT";
							}
							
							sprItm.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
							
							sprItmFontArray.Add(sprItm);
							spmItm.Children.Add(sprItm);
						}
						break;
					}


					// CategorySort "0" lists all fonts directly and "1" lists categories. Any
					// other value adds no children.
					string categorySettings = RegistryManager.GetKeyValue(_appName, "CategorySort");
					switch (categorySettings)
					{
						// ======================================================================
						// > No Categories: Regular Font Sorting
						// ======================================================================
						case "0":
							sprItmFontArray.Clear();

							SensePanelTextboxItem sptItmSearch = new SensePanelTextboxItem("sptItmSearch");
							sptItmSearch.LabelText = "Поиск шрифта в списке:";
							sptItmSearch.TextChanged += new EventHandler(StartSearchTimer);

							spmItm.Children.Add(sptItmSearch);

							string[] fonts = XMLManager.GetActiveFonts(_directory, null);
							Array.Sort(fonts);

							spmItm.Children.Add(new SensePanelDividerItem("spdItmFont", fonts.Length.ToString() + " шрифт(ов) доступно - нажм. для просмотра"));


							SensePanelRadioItem sprItmDefault = new SensePanelRadioItem("sprItmDefault");
							sprItmDefault.ButtonAnimation = _btnAnimation;
							sprItmDefault.ProcessEntireButton = _processEntireBtn;

							sprItmDefault.PrimaryText = "По умолчанию";
							sprItmDefault.Tag = "По умолчанию";
							// Using the parent Tag (WMSFONT, WMFONT or SFONT) as the group name
							// lets FontSelected route the pick to the matching temp field.
							sprItmDefault.GroupName = spmItm.Tag.ToString();
							
							sprItmDefault.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
							
							sprItmFontArray.Add(sprItmDefault);
							spmItm.Children.Add(sprItmDefault);



							// ======================================================================
							// > Add Font Objects
							// ======================================================================
							for (int i = 0; i < fonts.Length; i++)
							{
								SensePanelRadioItem sprItm = new SensePanelRadioItem("sprItm" + i.ToString());
								sprItm.ButtonAnimation = _btnAnimation;
								sprItm.ProcessEntireButton = _processEntireBtn;

								sprItm.PrimaryText = fonts[i];
								sprItm.Tag = fonts[i];
								sprItm.GroupName = spmItm.Tag.ToString();
								
								sprItm.OnStatusChanged += new SensePanelRadioItem.StatusEventHandler(FontSelected);
								
								sprItmFontArray.Add(sprItm);
								spmItm.Children.Add(sprItm);
							}


							// Switches on the item whose Tag equals the committed font. The
							// combined item compares against WMFont, because Apply sets WMFont and
							// SFont alike. The loop stops at the first match.
							switch (spmItm.Tag.ToString())
							{
								case "WMSFONT":
									foreach (SensePanelRadioItem itm in sprItmFontArray)
									{
										if (itm.Tag.ToString() == WMFont)
										{
											itm.Status = ItemStatus.On;
											break;
										}
									}
									break;
								case "WMFONT":
									foreach (SensePanelRadioItem itm in sprItmFontArray)
									{
										if (itm.Tag.ToString() == WMFont)
										{
											itm.Status = ItemStatus.On;
											break;
										}
									}
									break;
								case "SFONT":
									foreach (SensePanelRadioItem itm in sprItmFontArray)
									{
										if (itm.Tag.ToString() == SFont)
										{
											itm.Status = ItemStatus.On;
											break;
										}
									}
									break;
							}

							break;


						// ======================================================================
						// > Categories Sorting
						// ======================================================================
						case "1":
							// Each category becomes a nested more-item. Its "-CATEGORY" tag brings
							// a later open back into this method through the CATEGORY branch.
							spmItm.Children.Add(new SensePanelDividerItem("spdItmCategories", "Выбор категории"));

							string[] fontCategories = XMLManager.GetFontCategories(_directory);
							Array.Sort(fontCategories);

							foreach (string category in fontCategories)
							{
								SensePanelMoreItem spmItmCategory = new SensePanelMoreItem();
								spmItmCategory.ButtonAnimation = _btnAnimation;
								spmItmCategory.ProcessEntireButton = _processEntireBtn;

								spmItmCategory.PrimaryText = category;
								spmItmCategory.Tag = spmItm.Tag.ToString() + "-CATEGORY";

								spmItm.Children.Add(spmItmCategory);
							}

							break;
					}

					break;

				
				// ======================================================================
				// > Font Settings
				// ======================================================================
				case "FSETTINGS":
					spmItm.Children.Add(new SensePanelDividerItem("spdItmFSettings", "Настройка применяемых шрифтов"));


					
					// Builds three combos in a fixed order. Each Tag is the registry value name
					// that spcItm_OnSelectedValueChanged writes.
					for (int i = 0; i < 3; i++)
					{
						SensePanelComboItem spcItm = new SensePanelComboItem();

						// ----------------------------------------
						// > Font Application Method
						// ----------------------------------------
						if (i == 0)
						{
							spcItm.Name = "spcItmApplicationMethod";
							spcItm.Tag = "ApplicationMethod";
							spcItm.LabelText = "Способ применение шрифта";

							// Item values match the ApplicationMethod registry codes: "1" means
							// together and "0" means separately.
							spcItm.Items.Add(new SensePanelComboItem.Item("WM/Sense - Вместе", "1"));
							spcItm.Items.Add(new SensePanelComboItem.Item("WM/Sense - Отдельно", "0"));

							if (_applyAll)
							{
								spcItm.SelectedIndex = 0;
							}
							else if (!_applyAll)
							{
								spcItm.SelectedIndex = 1;
							}
							
							spcItm.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(spcItm_OnSelectedValueChanged);
						}

						
						// ----------------------------------------
						// > Soft Reset Method
						// ----------------------------------------
						if (i == 1)
						{
							string softResetMethod = RegistryManager.GetKeyValue(_appName, "SoftResetMethod");

							spcItm.Name = "spcItmSoftResetMethod";
							spcItm.Tag = "SoftResetMethod";
							spcItm.LabelText = "Способ перезагрузки";

							spcItm.Items.Add(new SensePanelComboItem.Item("Автоматически", "2"));
							spcItm.Items.Add(new SensePanelComboItem.Item("Запрос", "1"));
							spcItm.Items.Add(new SensePanelComboItem.Item("Вручную", "0"));
							
							// Index 0 is the fallback, so a stored value outside "0"–"2" shows
							// Automatic.
							spcItm.SelectedIndex = 0;

							switch (softResetMethod)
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


						// ----------------------------------------
						// > Font Size
						// ----------------------------------------
						if (i == 2)
						{
							string textSize = RegistryManager.GetKeyValue(_appName, "TextSize");

							spcItm.Name = "spcItmTextSize";
							spcItm.Tag = "TextSize";
							spcItm.LabelText = "Размер шрифта";

							// These values are also written to the stylus CurFont value when
							// picked. For example, "Большой" stores 1000.
							spcItm.Items.Add(new SensePanelComboItem.Item("Наименьший", "600"));
							spcItm.Items.Add(new SensePanelComboItem.Item("Маленький", "700"));
							spcItm.Items.Add(new SensePanelComboItem.Item("Средний", "800"));
							spcItm.Items.Add(new SensePanelComboItem.Item("Большой", "1000"));
							spcItm.Items.Add(new SensePanelComboItem.Item("Наибольший", "1100"));

							spcItm.SelectedIndex = 0;

							switch (textSize)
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

						spmItm.Children.Add(spcItm);
					}
					break;


				// ======================================================================
				// > Library Settings
				// ======================================================================
				case "LSETTINGS":

					spmItm.Children.Add(new SensePanelDividerItem("spdItmLSettings", "Настройка библиотеки шрифтов"));




					// Library Update Options
					// ----------------------------------------
					string updateMethod = RegistryManager.GetKeyValue(_appName, "LibraryUpdateMethod");

					SensePanelComboItem spcItmUpdateMethod = new SensePanelComboItem("spcItmUpdateMethod");

					spcItmUpdateMethod.Tag = "LibraryUpdateMethod";
					spcItmUpdateMethod.LabelText = "Способ обновления библиотеки";

					spcItmUpdateMethod.Items.Add(new SensePanelComboItem.Item("Автоматически", "2"));
					spcItmUpdateMethod.Items.Add(new SensePanelComboItem.Item("Запрос", "1"));
					spcItmUpdateMethod.Items.Add(new SensePanelComboItem.Item("Вручную", "0"));

					
					// Stored codes map in reverse order to positions: "2" gives index 0, "0" gives
					// index 2.
					switch (updateMethod)
					{
						case "0":
							spcItmUpdateMethod.SelectedIndex = 2;
							break;
						case "1":
							spcItmUpdateMethod.SelectedIndex = 1;
							break;
						case "2":
							spcItmUpdateMethod.SelectedIndex = 0;
							break;
					}

					
					spcItmUpdateMethod.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(spcItm_OnSelectedValueChanged);

					spmItm.Children.Add(spcItmUpdateMethod);




					// Update Library Button
					// ----------------------------------------
					SensePanelButtonItem spbItmUpdateLibrary = new SensePanelButtonItem("spbItmUpdateLibrary");
					spbItmUpdateLibrary.LabelText = "Обновление библиотеки шрифтов";
					spbItmUpdateLibrary.Text = "Обновить Библиотеку";
					spbItmUpdateLibrary.OnClick += new SensePanelButtonItem.ClickEventHandler(UpdateLibrary);
					spmItm.Children.Add(spbItmUpdateLibrary);




					// Store Font Files
					// ----------------------------------------
					string storeFontFiles = RegistryManager.GetKeyValue(_appName, "StoreFontFiles");

					SensePanelCheckboxItem spcItmStoreFontFiles = new SensePanelCheckboxItem("spcItmStoreFontFiles");

					spcItmStoreFontFiles.PrimaryText = "Сохранять примененные шрифты";
					spcItmStoreFontFiles.SecondaryText = "Хранить шрифты для использ. в будущем";

					// Only "0" and "1" set a status; any other stored value leaves the checkbox at
					// its initial state.
					switch (storeFontFiles)
					{
						case "0":
							spcItmStoreFontFiles.Status = ItemStatus.Off;
							break;
						case "1":
							spcItmStoreFontFiles.Status = ItemStatus.On;
							break;
					}
					spcItmStoreFontFiles.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmStoreFontFiles_OnStatusChanged);

					spmItm.Children.Add(spcItmStoreFontFiles);





					// Clear Local Fonts Button
					// ----------------------------------------
					SensePanelButtonItem spbItmClearLocalFonts = new SensePanelButtonItem("spbItmClearLocalFonts");
					spbItmClearLocalFonts.LabelText = "Удалить сохраненные шрифты с устройства";
					spbItmClearLocalFonts.Text = "Удалить шрифты";
					spbItmClearLocalFonts.OnClick += new SensePanelButtonItem.ClickEventHandler(ClearLocalFonts);
					spmItm.Children.Add(spbItmClearLocalFonts);





					// Library Filter Divider
					// ----------------------------------------
					spmItm.Children.Add(new SensePanelDividerItem("spdItmFilters", "Фильтры библиотеки шрифтов"));




					// Diacritic Filter
					// ----------------------------------------
					string diacriticFilter = RegistryManager.GetKeyValue(_appName, "DiacriticFilter");

					SensePanelCheckboxItem spcItmDiacriticFilter = new SensePanelCheckboxItem("spcItmDiacriticFilter");

					spcItmDiacriticFilter.PrimaryText = "Диакритический фильтр";
					spcItmDiacriticFilter.SecondaryText = "Только шрифты с диакритическими знаками";

					switch (diacriticFilter)
					{
						case "0":
							spcItmDiacriticFilter.Status = ItemStatus.Off;
							break;
						case "1":
							spcItmDiacriticFilter.Status = ItemStatus.On;
							break;
					}
					spcItmDiacriticFilter.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmDiacriticFilter_OnStatusChanged);

					spmItm.Children.Add(spcItmDiacriticFilter);



					// Category Sorting
					// ----------------------------------------
					string categorySort = RegistryManager.GetKeyValue(_appName, "CategorySort");

					SensePanelCheckboxItem spcItmCategorySort = new SensePanelCheckboxItem("spcItmCategorySort");

					spcItmCategorySort.PrimaryText = "Сортировать по категориям";
					spcItmCategorySort.SecondaryText = "Сортировать шрифты по категориям";

					switch (categorySort)
					{
						case "0":
							spcItmCategorySort.Status = ItemStatus.Off;
							break;
						case "1":
							spcItmCategorySort.Status = ItemStatus.On;
							break;
					}
					spcItmCategorySort.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmCategorySort_OnStatusChanged);

					spmItm.Children.Add(spcItmCategorySort);

				







					// Font Preview Settings Divider
					// ----------------------------------------
					spmItm.Children.Add(new SensePanelDividerItem("spdItmPSettings", "Настройки предпросмотра шрифтов"));


					// Font Library Preview Option
					// ----------------------------------------
					
					// Preview
					string downloadPreview = RegistryManager.GetKeyValue(_appName, "DownloadPreview");

					SensePanelCheckboxItem spcItmPreview = new SensePanelCheckboxItem("spcItmPreview");

					spcItmPreview.PrimaryText = "Автоматическая загрузка превью";
					spcItmPreview.SecondaryText = "Вкл. автоматическую загрузку превью";

					switch (downloadPreview)
					{
						case "0":
							spcItmPreview.Status = ItemStatus.Off;
							break;
						case "1":
							spcItmPreview.Status = ItemStatus.On;
							break;
					}
					spcItmPreview.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(spcItmPreview_OnStatusChanged);

					spmItm.Children.Add(spcItmPreview);





					// Download Previews Button
					// ----------------------------------------
					SensePanelButtonItem spbItmDownloadPreviews = new SensePanelButtonItem("spbItmDownloadPreviews");
					spbItmDownloadPreviews.LabelText = "Загрузить превью для всех шрифтов в библиотеке";
					spbItmDownloadPreviews.Text = "Скачать превью шрифтов";
					spbItmDownloadPreviews.OnClick += new SensePanelButtonItem.ClickEventHandler(DownloadPreviews);
					spmItm.Children.Add(spbItmDownloadPreviews);

					

					
					// Clear Local Previews Button
					// ----------------------------------------
					SensePanelButtonItem spbItmClearLocalPreviews = new SensePanelButtonItem("spbItmClearLocalPreviews");
					spbItmClearLocalPreviews.LabelText = "Удалить сохраненные превью из устройства";
					spbItmClearLocalPreviews.Text = "Удалить превью";
					spbItmClearLocalPreviews.OnClick += new SensePanelButtonItem.ClickEventHandler(ClearLocalPreviews);
					spmItm.Children.Add(spbItmClearLocalPreviews);

					break;
			}

		}

		/// <summary>
		/// For font lists the left soft key becomes Apply. Every other list disables it and blanks
		/// its text, and the right soft key always becomes Back.
		/// </summary>
		private void OnShowItemChildren(SenseListControl.ISenseListItem Sender)
		{
			_childLevel++;

			string itmTag = Sender.Tag.ToString();

			if (itmTag.Contains("FONT"))
			{
				itmTag = "FONT";
			}

			switch (itmTag)
			{
				case "FONT":
					mnuHelp.Text = "Применить";
					break;
				default:
					this.mnuHelp.Enabled = false;
					mnuHelp.Text = "";
					break;
			}
			
			mnuExit.Text = "Назад";
		}

		/// <summary>
		/// Runs when a child list closes. Labels and the left key are restored only once the level
		/// returns to -1, so going back from a category's fonts to the category list keeps Apply
		/// and Back.
		/// </summary>
		private void OnHideItemChildren(SenseListControl.ISenseListItem Sender)
		{
			SensePanelMoreItem spmItm = Sender as SensePanelMoreItem;

			_childLevel--;

			

			if (_childLevel == -1)
			{
				mnuHelp.Text = "Справка";
				mnuExit.Text = "Выход";

				if (!mnuHelp.Enabled)
				{
					mnuHelp.Enabled = true;
				}
			}

			// Children are dropped so the next open rebuilds them from current settings.
			spmItm.Children.Clear();

			if (pbxPreview.Enabled)
			{
				pbxPreview.Enabled = false;
			}
			if (pbxPreview.Visible)
			{
				pbxPreview.Visible = false;
			}
		}

		/// <summary>
		/// Previews are cached at _directory\PREVIEWS\&lt;font&gt;.png. A missing file is fetched
		/// from the same relative path under _serverAddress with one retry, unless DownloadPreview
		/// is "0". The download result is not checked: if the file is still missing, the Bitmap
		/// constructor throws and the catch shows the unavailable message and hides the box.
		/// </summary>
		private void ShowPreview(string font)
		{
			try
			{
				// Will download the preview file if it does not exist
				if (!System.IO.File.Exists(_directory + "\\PREVIEWS\\" + font + ".png"))
				{
					string downloadPreview = RegistryManager.GetKeyValue(_appName, "DownloadPreview");
					if (downloadPreview == "0")
					{
						if (pbxPreview.Enabled)
						{
							pbxPreview.Enabled = false;
						}
						if (pbxPreview.Visible)
						{
							pbxPreview.Visible = false;
						}
						return;
					}


					Cursor.Current = Cursors.WaitCursor;

					string previewFile = _serverAddress + "\\PREVIEWS\\" + font + ".png";
					string localPath = _directory + "\\PREVIEWS\\" + font + ".png";

					bool dlStatus = DownloadManager.Download(previewFile, localPath);

					if (!dlStatus)
						dlStatus = DownloadManager.Download(previewFile, localPath);

					Cursor.Current = Cursors.Default;
				}

				Image picIm = new Bitmap(System.IO.Path.GetFullPath(_directory + "\\PREVIEWS\\" + font + ".png"));

				// The box takes the image's height. A wider-than-form image is stretched;
				// otherwise it is centred.
				pbxPreview.Height = picIm.Height;

				if (this.Width < picIm.Width)
				{
					pbxPreview.SizeMode = PictureBoxSizeMode.StretchImage;
				}
				else
				{
					pbxPreview.SizeMode = PictureBoxSizeMode.CenterImage;
				}

				pbxPreview.BackColor = Color.FromArgb(239, 235, 239);
				// The previous image is disposed only after the new one is assigned, so the box
				// never shows a disposed bitmap.
				Image oldIm = pbxPreview.Image;
				pbxPreview.Image = picIm;
				if (oldIm != null)
					oldIm.Dispose();
				pbxPreview.Enabled = true;
				pbxPreview.Visible = true;

				// Removing before adding keeps exactly one HidePreview subscription, because
				// delegates to the same method on the same instance compare equal.
				pbxPreview.Click -= new EventHandler(HidePreview);
				pbxPreview.Click += new EventHandler(HidePreview);
			}
			catch
			{
				SenseMessageBox.Show("Предпросмотр выбранного шрифта недоступен.\r\nПожалуйста, попробуйте позднее.", "Недоступно");

				if (pbxPreview.Enabled)
				{
					pbxPreview.Enabled = false;
				}
				if (pbxPreview.Visible)
				{
					pbxPreview.Visible = false;
				}
			}
		}

		private void HidePreview(object sender, EventArgs e)
		{
			pbxPreview.Enabled = false;
			pbxPreview.Visible = false;
		}

		/// <summary>
		/// Order matters here. _directory and _serverAddress must be set before any library update,
		/// and the fonts must be loaded before UpdateUI shows them. A FirstRun of 1 triggers
		/// ExtractBaseFonts. An ApplicationMethod other than 0 or 1 keeps _applyAll at its initial
		/// true.
		/// </summary>
		private void formFentaTecMain_Load(object sender, System.EventArgs e)
		{
			_directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			int firstRun = int.Parse(RegistryManager.GetKeyValue(_appName, "FirstRun"));
			if (firstRun == 1)
			{
				FontManager.ExtractBaseFonts(_directory);
			}

			_serverAddress = RegistryManager.GetKeyValue(_appName, "ServerAddress");

			// Get the font application setting
			int applicationMethod;
			applicationMethod = int.Parse(RegistryManager.GetKeyValue(_appName, "ApplicationMethod"));
			switch (applicationMethod)
			{
				// Apply 'WM/Sense' Individually
				case 0:
					_applyAll = false;
					break;
				// Apply 'WM/Sense' Together
				case 1:
					_applyAll = true;
					break;
			}


			// Get the database update settings
			int updateMethod;
			updateMethod = int.Parse(RegistryManager.GetKeyValue(_appName, "LibraryUpdateMethod"));
			// Manual (0) only checks for DATA.xml. Request (1) asks first. Automatic (2) always
			// calls UpdateLibrary, whose string argument only fills the unused sender parameter;
			// on success that path may run ProgramUpdate, which can exit the application.
			switch (updateMethod)
			{
				// If Manual, Check If Database Exists
				case 0:
					_libraryExists = System.IO.File.Exists(_directory + "\\DATA.xml");

					if (!_libraryExists)
					{
						string message = "Шрифты отсутствуют в библиотеке! Пожалуйста, Обновите Библиотеку, для восстановления шрифтов.\r\n\r\nХотите обновить библиотеку шрифтов сейчас?";
						DialogResult dlg = SenseMessageBox.Show(message, "Ошибка библиотеки", SenseMessageBoxButtons.YesNo);

						if (dlg == DialogResult.Yes)
							_libraryExists = FontManager.UpdateLibrary(_directory, _serverAddress);
					}
					break;
				// If Request, Ask To Update
				case 1:
					DialogResult dResult = SenseMessageBox.Show("Вы хотите обновить библиотеку шрифтов?", "Обновление", SenseMessageBoxButtons.YesNo);
					if(dResult == DialogResult.Yes)
					{
						// Download & Generate New Database
						UpdateLibrary(_directory);
					} 
					else if (dResult == DialogResult.No)
					{
						_libraryExists = System.IO.File.Exists(_directory + "\\DATA.xml");

						if (!_libraryExists)
						{
							string message = "Шрифты отсутствуют в библиотеке! Пожалуйста, Обновите Библиотеку, для восстановления шрифтов.\r\n\r\nХотите обновить библиотеку шрифтов сейчас?";
							DialogResult dlg = SenseMessageBox.Show(message, "Ошибка библиотеки", SenseMessageBoxButtons.YesNo);

							if (dlg == DialogResult.Yes)
								_libraryExists = FontManager.UpdateLibrary(_directory, _serverAddress);
						}
					}

					break;
				// If Automatic, Always Update
				case 2:
					UpdateLibrary(_directory);
					break;
			}


			// Committed fonts, startup snapshots and pending picks all start from the same
			// registry values.
			WMFont = RegistryManager.GetKeyValue(_appName, "CurrentWMFont");
			SFont = RegistryManager.GetKeyValue(_appName, "CurrentSFont");
			_wmFontCurrent = WMFont;
			_sFontCurrent = SFont;
			tempWMSFont = WMFont;
			tempWMFont = WMFont;
			tempSFont = SFont;



			// Hook the list events and create the menu
			slcMainListCtrl.OnBeforeShowItemChildren += new SenseListControl.BeforeShowItemChildrenHandler(OnBeforeShowItemChildren);
			slcMainListCtrl.OnShowItemChildren += new SenseListControl.ShowItemChildrenHandler(OnShowItemChildren);
			slcMainListCtrl.OnHideItemChildren += new SenseListControl.HideItemChildrenHandler(OnHideItemChildren);

			UpdateUI();

			// Created after the list so it docks below it. It stays hidden until ShowPreview
			// succeeds; the show/hide and selection handlers all use this instance.
			pbxPreview = new PictureBox();
			pbxPreview.Dock = DockStyle.Bottom;
			pbxPreview.Enabled = false;
			pbxPreview.Visible = false;
			this.Controls.Add(pbxPreview);
		}

		private void formFentaTecMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The list handlers are detached and the items cleared while the controls still exist;
			// Closed then disposes the controls.
			slcMainListCtrl.OnBeforeShowItemChildren -= new SenseListControl.BeforeShowItemChildrenHandler(OnBeforeShowItemChildren);
			slcMainListCtrl.OnShowItemChildren -= new SenseListControl.ShowItemChildrenHandler(OnShowItemChildren);
			slcMainListCtrl.OnHideItemChildren -= new SenseListControl.HideItemChildrenHandler(OnHideItemChildren);

			slcMainListCtrl.Clear();
		}

		private void formFentaTecMain_Closed(object sender, System.EventArgs e)
		{
			shcFentaTec.Dispose();
			slcMainListCtrl.Dispose();
			pbxPreview.Dispose();
		}

		/// <summary>
		/// The combo's Tag selects the setting, and the chosen item's value is written as a DWORD
		/// under that same name. Every combo built in OnBeforeShowItemChildren carries one of the
		/// four tags tested here, so regName is set for each of them.
		/// </summary>
		private void spcItm_OnSelectedValueChanged(object Sender, object Value)
		{
			SensePanelComboItem spcItm = Sender as SensePanelComboItem;

			string regName = "";
			string regValue = Value.ToString();

			if (spcItm.Tag.ToString() == "ApplicationMethod")
			{
				regName = spcItm.Tag.ToString();

				if (regValue == "0")
				{
					_applyAll = false;

					spmItmWMSFont.Enabled = false;
					spmItmWMSFont.Visible = false;

					spmItmWMFont.Enabled = true;
					spmItmWMFont.Visible = true;

					spmItmSFont.Enabled = true;
					spmItmSFont.Visible = true;
				}
				else if (regValue == "1")
				{
					_applyAll = true;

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
				regName = spcItm.Tag.ToString();
			}
			else if (spcItm.Tag.ToString() == "TextSize")
			{
				// TextSize is also written as an integer CurFont under
				// HKLM\ControlPanel\Stylus\192DPI. CreateSubKey opens the key, or creates it if
				// absent. For example, picking "Средний" writes CurFont 800 and TextSize 800.
				string keyPath = "ControlPanel\\Stylus\\192DPI";

				int curFont = int.Parse(Value.ToString());

				Microsoft.Win32.RegistryKey stylusKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyPath);

				stylusKey.SetValue("CurFont", curFont);
				stylusKey.Close();

				regName = spcItm.Tag.ToString();
			}
			else if (spcItm.Tag.ToString() == "LibraryUpdateMethod")
			{
				regName = spcItm.Tag.ToString();
			}

			RegistryManager.SetKeyValue(_appName, regName, regValue, RegistryValueKind.DWord);
		}

		/// <summary>
		/// Each checkbox handler maps On to "1" and Off to "0". Any other status leaves the value
		/// empty before the write.
		/// </summary>
		private void spcItmPreview_OnStatusChanged(object Sender, ItemStatus Status)
		{
			string regName = "DownloadPreview";
			string regValue = "";

			switch (Status)
			{
				case ItemStatus.Off:
					regValue = "0";
					break;
				case ItemStatus.On:
					regValue = "1";
					break;
			}

			RegistryManager.SetKeyValue(_appName, regName, regValue, RegistryValueKind.DWord);
		}

		private void spcItmStoreFontFiles_OnStatusChanged(object Sender, ItemStatus Status)
		{
			string regName = "StoreFontFiles";
			string regValue = "";

			switch (Status)
			{
				case ItemStatus.Off:
					regValue = "0";
					break;
				case ItemStatus.On:
					regValue = "1";
					break;
			}

			RegistryManager.SetKeyValue(_appName, regName, regValue, RegistryValueKind.DWord);
		}

		private void spcItmDiacriticFilter_OnStatusChanged(object Sender, ItemStatus Status)
		{
			string regName = "DiacriticFilter";
			string regValue = "";

			switch (Status)
			{
				case ItemStatus.Off:
					regValue = "0";
					break;
				case ItemStatus.On:
					regValue = "1";
					break;
			}

			RegistryManager.SetKeyValue(_appName, regName, regValue, RegistryValueKind.DWord);
		}

		private void spcItmCategorySort_OnStatusChanged(object Sender, ItemStatus Status)
		{
			string regName = "CategorySort";
			string regValue = "";

			switch (Status)
			{
				case ItemStatus.Off:
					regValue = "0";
					break;
				case ItemStatus.On:
					regValue = "1";
					break;
			}

			RegistryManager.SetKeyValue(_appName, regName, regValue, RegistryValueKind.DWord);
		}

		/// <summary>
		/// The radio's group name chooses which pending field changes: WMSFONT, WMFONT or SFONT. A
		/// real font shows its preview; the default entry hides the preview box.
		/// </summary>
		private void FontSelected(object Sender, ItemStatus Status)
		{
			// only the font turned on is the choice; the one turned off leaves it
			if (Status == ItemStatus.Off)
				return;

			SensePanelRadioItem sprItm = Sender as SensePanelRadioItem;

			string value = sprItm.Tag.ToString();
			string group = sprItm.GroupName;

			switch (group)
			{
				case "WMSFONT":
					tempWMSFont = value;
					break;
				case "WMFONT":
					tempWMFont = value;
					break;
				case "SFONT":
					tempSFont = value;
					break;
			}

			if (value != "По умолчанию")
			{
				ShowPreview(value);
			}
			else if (value == "По умолчанию")
			{
				pbxPreview.Enabled = false;
				pbxPreview.Visible = false;
			}
		}

		/// <summary>
		/// Each text change stores the text and switches the timer off then on, which restarts the
		/// 2000 ms interval, so the search runs about two seconds after the last keystroke.
		/// </summary>
		private void StartSearchTimer(object sender, EventArgs e)
		{
			SensePanelTextboxItem searchBox = sender as SensePanelTextboxItem;

			this._searchText = searchBox.Text;

			this.tmrSearch.Interval = 2000;
			this.tmrSearch.Enabled = false;
			this.tmrSearch.Enabled = true;
			this.tmrSearch.Tick += new EventHandler(this.SearchLibrary);
		}

		/// <summary>
		/// Scrolls to the first item in sprItmFontArray (default first, then sorted fonts) whose
		/// text starts with the search text, ignoring case; for example "ar" stops at the first
		/// font beginning "Ar". Empty text scrolls to the list's first item. Any exception resets
		/// the cursor and ends the search.
		/// </summary>
		private void SearchLibrary(object sender, EventArgs e)
		{
			if (sprItmFontArray.Count == 0)
				return;

			tmrSearch.Enabled = false;
			tmrSearch.Tick -= new EventHandler(this.SearchLibrary);

			Cursor.Current = Cursors.WaitCursor;

			foreach (SensePanelRadioItem itm in sprItmFontArray)
			{
				try
				{
					if (_searchText == "")
					{
						slcMainListCtrl.ScrollIntoView(slcMainListCtrl[0]);
						this.slcMainListCtrl.Focus();
						break;
					}

					if (itm.PrimaryText.StartsWith(_searchText, StringComparison.OrdinalIgnoreCase))
					{
						slcMainListCtrl.ScrollIntoView(slcMainListCtrl[itm.Index]);
						this.slcMainListCtrl.Focus();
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
		/// Passes the committed WMFont/SFont, not the pending picks, so a selection must be applied
		/// with the soft key first.
		/// </summary>
		private void ApplyFonts(object Sender)
		{
			ApplyFontsForm applyFonts = new ApplyFontsForm(_directory, _serverAddress, WMFont, SFont);
			applyFonts.Visible = true;
			applyFonts.Show();
		}

		private void tmrSoftReset_Tick(object sender, EventArgs e)
		{
			_tickValue++;

			// With the 1000 ms interval, the fifth tick comes about five seconds after the timer
			// starts, matching the countdown in RestoreFonts.
			if (_tickValue == 5)
			{
				PowerManager.SoftReset();
			}
		}

		private void RestoreFonts(object Sender)
		{
			// The check uses the startup snapshots, so it asks for confirmation only when both
			// fonts were already default at launch.
			if (_wmFontCurrent == "По умолчанию" && _sFontCurrent == "По умолчанию")
			{
				string message = "Шрифты по умолчанию уже применяются на устройстве.\r\n\r\nПродолжить в любом случае?";
				DialogResult dlg = SenseMessageBox.Show(message, "Применить", SenseMessageBoxButtons.YesNo);

				if (dlg == DialogResult.No)
					return;
			}


			// Restores the WM files first and then the Sense files, storing the default label for
			// each so the registry matches what was restored.
			Cursor.Current = Cursors.WaitCursor;

			WMFont = "По умолчанию";

			string[] wmFonts = XMLManager.GetFontFiles(_directory, "WM");
			FontManager.RestoreDefaultFont(wmFonts);

			RegistryManager.SetKeyValue(_appName, "CurrentWMFont", WMFont, RegistryValueKind.String);


			SFont = "По умолчанию";

			string[] sFonts = XMLManager.GetFontFiles(_directory, "SENSE");
			FontManager.RestoreDefaultFont(sFonts);

			RegistryManager.SetKeyValue(_appName, "CurrentSFont", SFont, RegistryValueKind.String);

			Cursor.Current = Cursors.Default;

			// ======================================================================
			// > Soft Reset
			// ======================================================================
			string softResetMethod = RegistryManager.GetKeyValue(_appName, "SoftResetMethod");

			// SoftResetMethod "0" only tells the user to reset, "1" asks, and "2" starts the
			// five-second timer and offers OK (reset now) or Cancel. Cancel detaches the handler,
			// disposes the timer and zeroes _tickValue so a later countdown starts from zero.
			switch (softResetMethod)
			{
				// Manual Soft Reset
				case "0":
					string compMessage = "Перезагрузите устройство для завершения восстановления шрифта по умолчанию.";
					SenseMessageBox.Show(compMessage, "Успешно");
					break;
				case "1":
					string message = "Перезагрузить устройство для завершения установки шрифта по умолчанию?";
					DialogResult dlg = SenseMessageBox.Show(message, "Успешно", SenseMessageBoxButtons.YesNo);

					if (dlg == DialogResult.Yes)
					{
						PowerManager.SoftReset();
					}
					break;
				case "2":
					tmrSoftReset = new Timer();
					tmrSoftReset.Interval = 1000;
					tmrSoftReset.Enabled = true;
					tmrSoftReset.Tick += new EventHandler(tmrSoftReset_Tick);

					string message2 = "Устройство будет перезагружено через 5 секунд.\r\nНажмите \"ОК\" для перезагрузки сейчас.\r\nНажмите \"Отмена\", чтобы отменить перезагрузку.";
					DialogResult dlg2 = SenseMessageBox.Show(message2, "Успешно", SenseMessageBoxButtons.OKCancel);

					if (dlg2 == DialogResult.Cancel)
					{
						this.tmrSoftReset.Tick -= new EventHandler(this.tmrSoftReset_Tick);
						this.tmrSoftReset.Dispose();
						_tickValue = 0;
						return;
					}
					else if (dlg2 == DialogResult.OK)
					{
						PowerManager.SoftReset();
					}
					break;
			}
		}

		private void SoftReset(object Sender)
		{
			string messageToDisplay = "Вы хотите перезагрузить устройство?";
			DialogResult dlg = SenseMessageBox.Show(messageToDisplay, "Применить", SenseMessageBoxButtons.YesNo);
			if (dlg == DialogResult.Yes)
			{
				PowerManager.SoftReset();
			}
		}

		/// <summary>
		/// Button handler, also called from Load. A successful update goes straight on to
		/// ProgramUpdate to check for a newer program version.
		/// </summary>
		private void UpdateLibrary(object Sender)
		{
			Cursor.Current = Cursors.WaitCursor;

			bool updateStatus = FontManager.UpdateLibrary(_directory, _serverAddress);

			Cursor.Current = Cursors.Default;

			if (updateStatus)
			{
				string itmMessageToDisplay = "Библиотека шрифтов успешно обновлена!";
				SenseMessageBox.Show(itmMessageToDisplay, "Обновление успешно");
				ProgramUpdate();
			}
			else if (!updateStatus)
			{
				string itmMessageToDisplay2 = "Произошла ошибка при попытке обновления библиотеки.\r\n\r\nПожалуйста, повторите попытку позже.";
				SenseMessageBox.Show(itmMessageToDisplay2, "Ошибка обновления");
			}
		}

		private void ClearLocalFonts(object Sender)
		{
			// True gets the cleared message; false gets the message that only unused fonts were
			// removed.
			bool clearStatus = FontManager.ClearLocalLibrary(_directory);

			string itmMessageToDisplay = "";

			if (clearStatus)
			{
				itmMessageToDisplay = "Библиотека шрифтов была успешно очищена.";
			}
			else if (!clearStatus)
			{
				itmMessageToDisplay = "Все не использующиеся шрифты были удалены из библиотеки.";
			}

			SenseMessageBox.Show(itmMessageToDisplay, "Библиотека очищена");
		}

		private void ClearLocalPreviews(object Sender)
		{
			bool clearStatus = FontManager.ClearLocalPreviews(_directory);

			string itmMessageToDisplay = "";

			if (clearStatus)
			{
				itmMessageToDisplay = "Библиотека шрифтов была успешно очищена.";
			}
			else if (!clearStatus)
			{
				itmMessageToDisplay = "Превью всех неиспользуемых шрифтов удалены.";
			}

			SenseMessageBox.Show(itmMessageToDisplay, "Библиотека очищена");
		}

		/// <summary>
		/// Downloads only the previews not yet cached. fontCount is the total number of fonts, not
		/// the missing ones: with 10 fonts and 3 missing, of which 2 download, the message reads "2
		/// из 10". With nothing missing, dlCompletedStatus stays true and the all-done message
		/// shows. With every attempt failed, the error message shows.
		/// </summary>
		private void DownloadPreviews(object Sender)
		{
			bool dlStatus;

			string[] fonts = XMLManager.GetActiveFonts(_directory, null);
			Array.Sort(fonts);

			bool dlCompletedStatus = true;
			int successCounter = 0;
			int fontCount = fonts.Length;
			string messageToDisplay = "";

			Cursor.Current = Cursors.WaitCursor;

			foreach (string fontName in fonts)
			{
				// Will download the preview file if it does not exist
				string previewFile = _serverAddress + "\\PREVIEWS\\" + fontName + ".png";
				string localPath = _directory + "\\PREVIEWS\\" + fontName + ".png";

				if (!System.IO.File.Exists(localPath))
				{
					dlStatus = DownloadManager.Download(previewFile, localPath);

					if (dlStatus)
						successCounter += 1;

					if (!dlStatus)
						dlCompletedStatus = false;
				}
			}

			Cursor.Current = Cursors.Default;

			if (successCounter == 0 && !dlCompletedStatus)
			{
				messageToDisplay = "Ошибка при загрузке превью шрифтов.\r\nСервер временно недоступен.";
				SenseMessageBox.Show(messageToDisplay, "Ошибка");
			}
			else if (!dlCompletedStatus)
			{
				messageToDisplay = successCounter +" из " + fontCount +" превью были успешно загружены.";
				SenseMessageBox.Show(messageToDisplay, "Завершено");
			}
			else if (dlCompletedStatus)
			{
				messageToDisplay = "Превью всех шрифтов были успешно загружены!";
				SenseMessageBox.Show(messageToDisplay, "Завершено");
			}
		}

		/// <summary>
		/// Compares the running assembly version with the one from XMLManager.GetVersion. Only the
		/// -1 case, a running version older than that value, offers an install. After a successful
		/// download it may restore default fonts, then starts \Windows\EvdaBex.exe with "U" and
		/// exits.
		/// </summary>
		private void ProgramUpdate()
		{
			Version currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			Version installVersion = new Version(XMLManager.GetVersion(_directory));
			switch (currentVersion.CompareTo(installVersion))
			{
				case -1:
					DialogResult installResult = SenseMessageBox.Show("Доступно обновление программы!\r\n\r\nХотите установить его?", "Доступно обновление", SenseMessageBoxButtons.YesNo);
					if (installResult == DialogResult.Yes)
					{
						string downloadFile = _serverAddress + "\\FentaTec.CAB";

						Cursor.Current = Cursors.WaitCursor;

						bool dlStatus = DownloadManager.Download(downloadFile, "\\FentaTec.CAB");

						Cursor.Current = Cursors.Default;

						if (!dlStatus)
						{
							string message2 = "Ошибка при загрузке обновления.\r\n\r\nПожалуйста, повторите попытку позднее.";
							SenseMessageBox.Show(message2, "Ошибка");
							return;
						}
						// The prompt depends on the committed fonts, but which fonts are restored
						// depends on the startup snapshots.
						if (_WMFont != "По умолчанию" || _SFont != "По умолчанию")
						{
							DialogResult restoreResult = SenseMessageBox.Show("Вы хотите восстановить шрифты по умолчанию до обновления?", "Восстановить шрифты по умолчанию", SenseMessageBoxButtons.YesNo);
							if (restoreResult == DialogResult.Yes)
							{
								if (_wmFontCurrent != "По умолчанию")
								{
									WMFont = "По умолчанию";

									string[] wmFonts = XMLManager.GetFontFiles(_directory, "WM");
									FontManager.RestoreDefaultFont(wmFonts);

									RegistryManager.SetKeyValue(_appName, "CurrentWMFont", WMFont, RegistryValueKind.String);
								}


								if (_sFontCurrent != "По умолчанию")
								{
									SFont = "По умолчанию";

									string[] sFonts = XMLManager.GetFontFiles(_directory, "SENSE");
									FontManager.RestoreDefaultFont(sFonts);

									RegistryManager.SetKeyValue(_appName, "CurrentSFont", SFont, RegistryValueKind.String);
								}
							}
						}
						Process.Start("\\Windows\\EvdaBex.exe", "U");
						Application.Exit();
					}

					break;
				case 0:
					break;
				case 1:
					break;
			}
		}

		/// <summary>
		/// The menu text acts as the mode. "Справка" opens FAQForm. "Применить" commits pending
		/// picks: in combined mode tempWMSFont goes into both WMFont and SFont; in separate mode
		/// each font changes only if its pick differs. ShowParent then closes the list, which runs
		/// OnHideItemChildren.
		/// </summary>
		private void mnuHelp_Click(object sender, System.EventArgs e)
		{
			if (mnuHelp.Text == "Справка")
			{
				FAQForm faqForm = new FAQForm(_directory);
				faqForm.Visible = true;
				faqForm.Show();
			}
			else if (mnuHelp.Text == "Применить")
			{
				if (_applyAll)
				{
					WMFont = tempWMSFont;
					SFont = tempWMSFont;

					spmItmWMSFont.SecondaryText = "Выбранный: " + WMFont;
				}
				else
				{
					if ( tempWMFont != WMFont)
					{
						WMFont = tempWMFont;

						spmItmWMFont.SecondaryText = "Выбранный: " + WMFont;
					}
					if ( tempSFont != SFont)
					{
						SFont = tempSFont;

						spmItmSFont.SecondaryText = "Выбранный: " + SFont;
					}
				}
				slcMainListCtrl.ShowParent();
			}
		}

		/// <summary>
		/// "Выход" closes the form and exits; "Назад" returns one level in the list.
		/// </summary>
		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			if (mnuExit.Text == "Выход")
			{
				this.Close();
				Application.Exit();
			}
			else if (mnuExit.Text == "Назад")
			{
				slcMainListCtrl.ShowParent();
			}
		}
	}
}
