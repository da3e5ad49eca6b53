/*
 * Tests the help form and the updater. The help test opens the FAQ from the main window's Справка
 * menu and checks its questions and answers, the donation button and the about box. The about box
 * is inspected from a timer, so it must be open and pumping messages while the Menu call runs,
 * because the timer is disposed as soon as that call returns. The updater test replaces the
 * installed program with a shell script and runs the updater in a separate process, checking that
 * it installs the cab before starting that program.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using Xunit;

namespace FentaTec.Tests
{
    public class HelpAndUpdaterTests : TestDevice
    {
        [Fact]
        public void HelpShowsTheFaqDonatesAndShowsTheAboutBox()
        {
            using (Answers boxes = new Answers())
            {
                Settings(FontServer.Down);
                Menu(OpenMain(), "Справка");
                Form faq = Application.OpenForms.OfType<FAQForm>().Single();

                Assert.Equal(new[] { "Как применить шрифт?", "Как вернуть стандартный шрифт?" }, Shown(faq));
                SensePanelItem[] answers = List(faq).Controls.OfType<SensePanelItem>().ToArray();
                Assert.Equal("Нажмите \"Восстановить Шрифты\".", answers[1].SecondaryText);
                // The first answer needs a taller item than the short one-sentence second answer.
                Assert.True(answers[0].Height > answers[1].Height);

                // The form's single button asks for a donation: a box captioned Пожертвование
                // appears and the donation address goes to the clipboard.
                faq.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<SenseButtonControl>()).Single().PerformClick();
                Assert.Equal("Пожертвование", boxes.Captions);
                Assert.Equal("donations@mail.example", Clipboard.GetText());

                int whitePixels = -1;
                using (Timer about = new Timer { Interval = 100 })
                {
                    about.Tick += delegate
                    {
                        ITranslucentForm box = Application.OpenForms.OfType<ITranslucentForm>().SingleOrDefault();
                        // The timer ticks every 100 ms. whitePixels < 0 ensures the box is
                        // measured and tapped only once, and the tap must close it, as checked
                        // after the Menu call.
                        if (box != null && whitePixels < 0)
                        {
                            whitePixels = WhitePixels(box);
                            Tap(box);
                        }
                    };
                    about.Start();
                    Menu(faq, "О программе");
                }
                Assert.True(whitePixels > 0);
                Assert.Empty(Application.OpenForms.OfType<ITranslucentForm>());

                Menu(faq, "Закрыть");
                Assert.True(faq.IsDisposed);
            }
        }

        // What the about box draws: its name, version and copyright in white.
        private static int WhitePixels(Form box)
        {
            Size screen = Screen.PrimaryScreen.Bounds.Size;
            using (Bitmap picture = new Bitmap(screen.Width, screen.Height))
            using (Graphics graphics = Graphics.FromImage(picture))
            {
                // OnPaint is protected, so it is reached through reflection. The clip rectangle
                // covers the whole screen, and any count above zero shows the white text was
                // drawn.
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(box, new object[] { new PaintEventArgs(graphics, new Rectangle(Point.Empty, screen)) });
                int white = 0;
                for (int x = 0; x < picture.Width; x++)
                {
                    for (int y = 0; y < picture.Height; y++)
                    {
                        // GetBrightness is the HSL lightness from 0 to 1, so only near-white
                        // pixels count. A 240 by 320 screen means 76,800 GetPixel calls.
                        white += picture.GetPixel(x, y).GetBrightness() > 0.9 ? 1 : 0;
                    }
                }
                return white;
            }
        }

        [Fact]
        public void UpdaterInstallsTheCabThenStartsTheProgram()
        {
            const string program = "/Program Files/FentaTec/FentaTec.exe";
            string updater = Path.Combine(AppDir, "EvdaBex.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            // An installed FentaTec.exe is copied aside and put back in the finally block, so the
            // test can replace it with a script that only prints a line.
            bool installed = File.Exists(program);
            if (installed)
            {
                File.Copy(program, program + ".test", true);
            }
            try
            {
                File.WriteAllText(program, "#!/bin/sh\necho FentaTec started\n");
                // The script needs the execute bit to be started.
                Run("chmod", "+x \"" + program + "\"");
                File.WriteAllText("/FentaTec.CAB", "cab");

                // With the U argument, the cab install must appear before the program starts.
                // Without an argument, the updater prints nothing and exits with 0.
                Assert.Equal("wceload: installing /FentaTec.CAB\nFentaTec started\nexit 0", Run("mono", updater + " U"));
                Assert.Equal("exit 0", Run("mono", updater));
            }
            finally
            {
                File.Delete(program);
                if (installed)
                {
                    File.Move(program + ".test", program);
                }
            }
        }
    }
}
