namespace FentaTec
{
    partial class FAQForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MainMenu mainMenu1;
        private StedySoft.SenseSDK.SenseHeaderControl shcFAQ;
        private StedySoft.SenseSDK.SenseListControl slcFAQListCtrl;
        private System.Windows.Forms.MenuItem mnuAbout;
        private StedySoft.SenseSDK.SenseButtonControl sbDonate;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.MenuItem mnuClose;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuAbout = new System.Windows.Forms.MenuItem();
            this.shcFAQ = new StedySoft.SenseSDK.SenseHeaderControl();
            this.slcFAQListCtrl = new StedySoft.SenseSDK.SenseListControl();
            this.sbDonate = new StedySoft.SenseSDK.SenseButtonControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mnuClose = new System.Windows.Forms.MenuItem();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add( this.mnuAbout );
            this.mainMenu1.MenuItems.Add( this.mnuClose );
            // 
            // mnuAbout
            // 
            this.mnuAbout.Text = "О программе";
            this.mnuAbout.Click += new System.EventHandler( this.ShowAbout );
            // 
            // shcFAQ
            // 
            this.shcFAQ.Dock = System.Windows.Forms.DockStyle.Top;
            this.shcFAQ.Location = new System.Drawing.Point( 0, 0 );
            this.shcFAQ.Name = "shcFAQ";
            this.shcFAQ.Size = new System.Drawing.Size( 240, 25 );
            this.shcFAQ.TabIndex = 2;
            this.shcFAQ.Text = "FAQ";
            // 
            // slcFAQListCtrl
            // 
            this.slcFAQListCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.slcFAQListCtrl.FocusedItem = null;
            this.slcFAQListCtrl.IsSecondaryScrollType = false;
            this.slcFAQListCtrl.Location = new System.Drawing.Point( 0, 25 );
            this.slcFAQListCtrl.MinimumMovement = 15;
            this.slcFAQListCtrl.Name = "slcFAQListCtrl";
            this.slcFAQListCtrl.ShowScrollIndicator = true;
            this.slcFAQListCtrl.Size = new System.Drawing.Size( 240, 210 );
            this.slcFAQListCtrl.Springback = 0.35F;
            this.slcFAQListCtrl.TabIndex = 3;
            this.slcFAQListCtrl.ThreadSleep = 100;
            this.slcFAQListCtrl.TopIndex = 0;
            this.slcFAQListCtrl.Velocity = 0.9F;
            // 
            // sbDonate
            // 
            this.sbDonate.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) );
            this.sbDonate.Location = new System.Drawing.Point( 3, 2 );
            this.sbDonate.Name = "sbDonate";
            this.sbDonate.Size = new System.Drawing.Size( 234, 28 );
            this.sbDonate.TabIndex = 9;
            this.sbDonate.Text = "--|  ПОЖЕРТВОВАТЬ  |--";
            this.sbDonate.Click += new System.EventHandler( this.Donate );
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 239 ) ) ) ), ( (int)( ( (byte)( 235 ) ) ) ), ( (int)( ( (byte)( 239 ) ) ) ) );
            this.panel1.Controls.Add( this.sbDonate );
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point( 0, 235 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size( 240, 33 );
            // 
            // mnuClose
            // 
            this.mnuClose.Text = "Закрыть";
            this.mnuClose.Click += new System.EventHandler( this.mnuClose_Click );
            // 
            // FAQForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 239 ) ) ) ), ( (int)( ( (byte)( 235 ) ) ) ), ( (int)( ( (byte)( 239 ) ) ) ) );
            this.ClientSize = new System.Drawing.Size( 240, 268 );
            this.Controls.Add( this.slcFAQListCtrl );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.shcFAQ );
            this.Menu = this.mainMenu1;
            this.Name = "FAQForm";
            this.Text = "FAQ";
            this.Load += new System.EventHandler( this.FAQForm_Load );
            this.Closed += new System.EventHandler( this.FAQForm_Closed );
            this.Closing += new System.ComponentModel.CancelEventHandler( this.FAQForm_Closing );
            this.panel1.ResumeLayout( false );
            this.ResumeLayout( false );
            Loader.ResourceApplier.load_resources( this );
        }

        #endregion
    }
}
