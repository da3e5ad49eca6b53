// Stand-in for SenseSDK's header, button, message box, about-box form and drawing helpers, on plain WinForms.
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Drawing;

namespace StedySoft.SenseSDK
{
    public class SenseHeaderControl : Label
    {
        public SenseHeaderControl()
        {
            BackColor = Color.FromArgb(40, 40, 40);
            ForeColor = Color.White;
            TextAlign = ContentAlignment.MiddleLeft;
        }
    }

    public class SenseButtonControl : Button
    {
    }
}

namespace StedySoft.SenseSDK.DrawingCE
{
    public enum SenseMessageBoxButtons
    {
        OK,
        OKCancel,
        YesNo
    }

    public static class SenseFont
    {
        public enum PanelTextLineHeight
        {
            One
        }

        public enum PanelTextAlignment
        {
            Near
        }
    }

    public static class Resolution
    {
        public const int LRMargin = 8;
    }

    public static class SenseImage
    {
        public static Size GetIImageSize(IImage image)
        {
            return image.Image.Size;
        }

        public static void ReleaseIImage(IImage image)
        {
            image.Image.Dispose();
        }
    }
}

namespace StedySoft.SenseSDK.DrawingCE.SenseAPIs
{
    public static class SenseMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, SenseMessageBoxButtons.OK);
        }

        // A modal box with the text and one button for each answer; returns the answer of the button pressed.
        public static DialogResult Show(string text, string caption, SenseMessageBoxButtons buttons)
        {
            DialogResult[] answers = buttons == SenseMessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No }
                : buttons == SenseMessageBoxButtons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel }
                : new[] { DialogResult.OK };
            using (Form box = new Form())
            {
                box.Text = caption;
                box.FormBorderStyle = FormBorderStyle.FixedDialog;
                box.StartPosition = FormStartPosition.CenterScreen;
                box.ClientSize = new Size(240, 150);
                FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
                foreach (DialogResult answer in answers)
                {
                    buttonPanel.Controls.Add(new Button { Text = answer.ToString(), DialogResult = answer });
                }
                box.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(6) });
                box.Controls.Add(buttonPanel);
                return box.ShowDialog();
            }
        }
    }

    // A form that the program draws on itself and that closes when tapped.
    public class ITranslucentForm : Form
    {
        public delegate void OnRenderEventHandler(Graphics g);
        public delegate void OnMouseClickEventHandler(object sender);

        public event OnRenderEventHandler OnRender;
        public event OnMouseClickEventHandler OnSenseClick;

        public ITranslucentForm()
        {
            BackColor = Color.FromArgb(30, 30, 30);
        }

        // Covers the screen, as on the device, also where no window manager maximizes it.
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            Bounds = Screen.PrimaryScreen.Bounds;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (OnRender != null)
            {
                OnRender(e.Graphics);
            }
        }

        protected override void OnClick(System.EventArgs e)
        {
            base.OnClick(e);
            if (OnSenseClick != null)
            {
                OnSenseClick(this);
            }
        }
    }
}
