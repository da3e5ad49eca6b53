/*
 * Shows a list of question-and-answer entries read from a given directory, along with a menu, a
 * donation button and a full-screen about box. The constructor stores the directory and the Load
 * handler fills the list through UpdateUI, so the list is populated only after the form loads.
 * Closing empties the list and Closed disposes the controls. The nested about box draws its whole
 * screen in a render callback. Its result comes back through a static field that the click handler
 * sets before closing the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

using Microsoft.Drawing;

using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace FentaTec
{
    public partial class FAQForm : Form
    {
        /// <summary>
        /// Directory passed to XMLManager for the question and answer data. It is set once in the
        /// constructor and read only when the form loads.
        /// </summary>
        private string _directory = "";

        public FAQForm( string directory )
        {
            this.InitializeComponent();
            // Stored after InitializeComponent, which is early enough because UpdateUI does not
            // read it until the Load event.
            _directory = directory;
        }

        private void UpdateUI()
        {
            // BeginUpdate and EndUpdate bracket every AddItem call and height change, so the list
            // lays itself out once at the end.
            this.slcFAQListCtrl.BeginUpdate();

            string[] faqQuestions = XMLManager.GetFAQQuestions( _directory );
            // Answers are matched to questions by position, so the answer array needs at least as
            // many entries as the question array.
            string[] faqAnswers = XMLManager.GetFAQAnswers( _directory );

            //Перебираем вопросы и ответы
            for( int i = 0; i < faqQuestions.Length; i++ )
            {
                StedySoft.SenseSDK.SensePanelItem panelItem = new StedySoft.SenseSDK.SensePanelItem();

                //Строка вопроса
                panelItem.PrimaryText = faqQuestions[i];
                panelItem.PrimaryTextLineHeight = SenseFont.PanelTextLineHeight.One;
                panelItem.PrimaryTextAlignment = SenseFont.PanelTextAlignment.Near;

                //Строка ответа
                panelItem.SecondaryText = faqAnswers[i];
                panelItem.SecondaryTextAlignment = SenseFont.PanelTextAlignment.Near;

                // The height change below happens after the item is added and starts from the
                // item's height at that point.
                this.slcFAQListCtrl.AddItem( panelItem );

                //Если ответ больше 45 символов увеличиваем строку на число n 
                if (faqAnswers[i].Length > 45)
                {
                    // Each started block of 45 characters adds 0.167 of the item's height. For a
                    // 100-character answer, n = ceil(2.22) = 3, which scales to 0.501, so an item
                    // of height 60 becomes 60 * 1.501 = 90.06, stored as 90. Answers of 45
                    // characters or fewer keep their height.
                    double n = Math.Ceiling(faqAnswers[i].Length / 45d);

                    n *= 0.167;

                    double height = panelItem.Height * (n + 1);

                    // Convert.ToInt32 rounds to the nearest integer, and a value exactly halfway
                    // goes to the even neighbour.
                    panelItem.Height = Convert.ToInt32(height);
                }
            }

            this.slcFAQListCtrl.EndUpdate();
        }

        /// <summary>
        /// Loads the embedded PNG named FentaTec.Resources.&lt;resource&gt;.png as an
        /// imaging-library image. The caller owns the result and must release it, as
        /// ITranslucentForm_OnRender does with SenseImage.ReleaseIImage.
        /// </summary>
        private static IImage GetIImageFromResource( string resource )
        {
            IImage iImage;

            using( MemoryStream bmpStream = new MemoryStream() )
            {
                Assembly.GetExecutingAssembly().GetManifestResourceStream( "FentaTec.Resources." + resource + ".png" ).CopyTo( bmpStream );
                // GetBuffer can be longer than the bytes written, so the stream's Length limits
                // the image to the copied data.
                ImagingFactory.GetImaging().CreateImageFromBuffer( bmpStream.GetBuffer(), (uint)bmpStream.Length, BufferDisposalFlag.BufferDisposalFlagNone, out iImage );
            }

            return ( iImage );
        }

        private void FAQForm_Load( object sender, EventArgs e )
        {
            this.UpdateUI();
        }

        private void FAQForm_Closing( object sender, CancelEventArgs e )
        {
            // Empties the list while the form is closing. The Closed handler then disposes the
            // controls themselves.
            this.slcFAQListCtrl.Clear();
        }

        private void FAQForm_Closed( object sender, EventArgs e )
        {
            this.shcFAQ.Dispose();
            this.slcFAQListCtrl.Dispose();
            this.sbDonate.Dispose();
        }

        /// <summary>
        /// Copies the address to the clipboard before showing the message, because the message
        /// tells the user it is already there. After the message box call, Process.Start opens the
        /// link.
        /// </summary>
        private void Donate( object sender, EventArgs e )
        {
            string url = "https://www.paypal.com";
            string paypal = "donations@mail.example";

            //Копируем адрес в буфер обмена
            Clipboard.SetDataObject( paypal );

            string dlgMessage = "Пожалуйста, сделайте пожертвование:\r\n\r\n" + paypal
                + "\r\n\r\nСсылка будет скопирована в буфер обмена для вашего удобства.";

            //Сообщение
            SenseMessageBox.Show( dlgMessage, "Пожертвование", SenseMessageBoxButtons.OK );

           //Открываем IE  
            Process.Start( url, "" );
        }

        private void ShowAbout( object sender, EventArgs e )
        {
            SenseAboutBox.Show();
        }

        /// <summary>
        /// Dispose follows Close, so the form's resources are released at once instead of being
        /// left to whoever opened the form.
        /// </summary>
        private void mnuClose_Click( object sender, EventArgs e )
        {
            this.Close();
            this.Dispose();
        }

        internal sealed class SenseAboutBox
        {
            /// <summary>
            /// Dialog result shared between calls. The click handler sets it to OK before closing
            /// the form, and Show returns it after ShowDialog comes back.
            /// </summary>
            static DialogResult _dr;

            internal static DialogResult Show()
            {
                // The using block disposes the form once ShowDialog returns.
                using( ITranslucentForm oITranslucentForm = new ITranslucentForm() )
                {
                    oITranslucentForm.SuspendLayout();

                    oITranslucentForm.AutoScaleMode = AutoScaleMode.Inherit;
                    oITranslucentForm.ClientSize = new System.Drawing.Size( 240, 320 );
                    oITranslucentForm.ControlBox = false;
                    oITranslucentForm.FormBorderStyle = FormBorderStyle.None;
                    oITranslucentForm.Location = new System.Drawing.Point( 0, 0 );
                    oITranslucentForm.MinimizeBox = false;
                    oITranslucentForm.Name = "FentaTecAboutBox";
                    // With no border and a maximized window, the rendered content covers the whole
                    // screen.
                    oITranslucentForm.WindowState = FormWindowState.Maximized;

                    oITranslucentForm.ResumeLayout( false );

                    // Both handlers are attached before ShowDialog, which does not return until
                    // the click handler closes the form.
                    oITranslucentForm.OnRender += new ITranslucentForm.OnRenderEventHandler( ITranslucentForm_OnRender );
                    oITranslucentForm.OnSenseClick += new ITranslucentForm.OnMouseClickEventHandler( oITranslucentForm_OnSenseClick );
                    oITranslucentForm.ShowDialog();
                }

                return ( _dr );
            }

            //Событие по нажатии на форму
            static void oITranslucentForm_OnSenseClick( object sender )
            {
                //Возвращаем результат диалогового окна
                _dr = DialogResult.OK;

                //Закрываем окно
                ( sender as Form ).Close();
            }

            static void ITranslucentForm_OnRender( Graphics g )
            {
                System.Drawing.Rectangle r = Screen.PrimaryScreen.Bounds;

                //Ширина/длина экрана
                int height = r.Height;
                int width = Screen.PrimaryScreen.Bounds.Width;
                // Half the screen height, used to place the icon and the version line. On a
                // 240x320 screen it is 160.
                int bounds = height / 2;

                //Иконка
                IImage iconItem = FAQForm.GetIImageFromResource( "KDFIcon" );
                System.Drawing.Size iconImageSize = SenseImage.GetIImageSize( iconItem );
                // The icon's right edge sits at one third of the width, and the icon is centred
                // vertically in the top quarter. For a 48x48 icon on 240x320, left = 80 - 48 = 32
                // and top = 80 - 24 = 56.
                int iconLeft = (int)Math.Round( width / 3d - iconImageSize.Width );
                int iconTop = (int)Math.Round( ( bounds / 2d ) - ( iconImageSize.Height / 2d ) );

                //Рисуем иконку
                g.DrawImageAlphaChannel( iconItem, new System.Drawing.Rectangle( iconLeft, iconTop, iconImageSize.Width, iconImageSize.Height ) );

                //Освобождаем ресурс
                SenseImage.ReleaseIImage( iconItem );

                //Название
                using( Font nameFont = new Font( "Helvetica Neue OTS", 18, FontStyle.Underline ) )
                {
                    string str = "KD-Font";

                    SizeF sz = g.MeasureString( str, nameFont );
                    // Counts the lines the text needs when wrapped to the width between the side
                    // margins. Top is then the gap that centres those lines within half the
                    // screen.
                    int numLines = (int)Math.Ceiling( ( sz.Width + 1.0f ) / ( width - Resolution.LRMargin * 2 ) );
                    int top = (int)( ( ( ( height / 2 ) - ( numLines * sz.Height ) ) / 2 ) );

                    // The name starts at the icon's right edge. Its width stops two margins short
                    // of the screen's width minus that edge.
                    int textLeft = iconLeft + iconImageSize.Width;
                    int textRight = iconLeft + iconImageSize.Width + Resolution.LRMargin * 2;

                    // The rectangle starts one text line plus the centring gap above the screen's
                    // middle.
                    System.Drawing.Rectangle rectNameString = new System.Drawing.Rectangle( textLeft, ( height / 2 ) - ( top + (int)sz.Height ), width - textRight - 1, ( height / 2 ) - 1 - 2 * top );

                    using( Brush brushNameString = new SolidBrush( System.Drawing.Color.White ) )
                        using( StringFormat drawFormat = new StringFormat() )
                        {
                            drawFormat.Alignment = StringAlignment.Center;
                            g.DrawString( str, nameFont, brushNameString, rectNameString, drawFormat );
                        }
                }

                //Версия
                using( Font versionFont = new Font( "Helvetica Neue OTS", 10, FontStyle.Regular ) )
                {
                    string str = "Версия: " + Assembly.GetExecutingAssembly().GetName().Version; 

                    SizeF sz = g.MeasureString( str, versionFont );
                    // The rectangle is one text line high, centred on the screen's middle, and
                    // spans the width between the margins.
                    System.Drawing.Rectangle r2 = new System.Drawing.Rectangle( Resolution.LRMargin, bounds - ( (int)( sz.Height / 2 ) ), width - Resolution.LRMargin * 2, (int)( sz.Height ) );

                    using( Brush brushVersionString = new SolidBrush( System.Drawing.Color.White ) )
                        using( StringFormat drawFormat2 = new StringFormat() )
                        {
                            drawFormat2.Alignment = StringAlignment.Center;
                            g.DrawString( str, versionFont, brushVersionString, r2, drawFormat2 );
                        }
                }

                //Авторские права
                using( Font aboutFont = new Font( "Helvetica Neue OTS", 9, FontStyle.Regular ) )
                {
                    string str = "Авторское право ©2010 Sample Software\r\nВсе права защищены" +
                        "\r\n\r\nЛокализация: translator@mail.example";

                    SizeF sz = g.MeasureString( str, aboutFont );
                    int numLines = (int)Math.Ceiling( ( sz.Width + 1.0f ) / ( width - Resolution.LRMargin * 2 ) );
                    int top = (int)( ( ( ( height / 2 ) - ( numLines * sz.Height ) ) / 2 ) );
                    System.Drawing.Rectangle r2 = new System.Drawing.Rectangle( Resolution.LRMargin, ( height / 2 ) + top, width - Resolution.LRMargin * 2 - 1, ( height / 2 ) - 1 - 2 * top );

                    using( Brush brushAboutString = new SolidBrush( System.Drawing.Color.White ) )
                        using( StringFormat drawFormat2 = new StringFormat() )
                        {
                            drawFormat2.Alignment = StringAlignment.Center;
                            g.DrawString( str, aboutFont, brushAboutString, r2, drawFormat2 );
                        }
                }
            }
        }
    }
}
