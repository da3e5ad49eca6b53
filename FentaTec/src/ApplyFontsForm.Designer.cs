namespace FentaTec
{
    partial class ApplyFontsForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private StedySoft.SenseSDK.SenseHeaderControl shcApplyFonts;
        private System.Windows.Forms.MenuItem mnuCancel;
        private StedySoft.SenseSDK.SenseListControl slcApplyFontsListCtrl;
        private System.Windows.Forms.Panel panel1;
        private StedySoft.SenseSDK.SenseButtonControl sbApply;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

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
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // shcApplyFonts
            // 
            this.shcApplyFonts.Dock = System.Windows.Forms.DockStyle.Top;
            this.shcApplyFonts.Location = new System.Drawing.Point(0, 0);
            this.shcApplyFonts.Name = "shcApplyFonts";
            this.shcApplyFonts.Size = new System.Drawing.Size(240, 25);
            this.shcApplyFonts.TabIndex = 3;
            this.shcApplyFonts.Text = "Apply Fonts";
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
            this.panel1.BackColor = System.Drawing.Color.FromArgb(239, 235, 239);
            this.panel1.Controls.Add(this.sbApply);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 235);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 33);
            // 
            // sbApply
            // 
            this.sbApply.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sbApply.Location = new System.Drawing.Point(3, 2);
            this.sbApply.Name = "sbApply";
            this.sbApply.Size = new System.Drawing.Size(234, 28);
            this.sbApply.TabIndex = 10;
            this.sbApply.Text = "Start Font Application";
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
            this.Text = "Apply Fonts";
            this.Load += new System.EventHandler(this.ApplyFontsForm_Load);
            this.Closed += new System.EventHandler(this.ApplyFontsForm_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ApplyFontsForm_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
