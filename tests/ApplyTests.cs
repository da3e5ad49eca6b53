/*
 * Drives the font apply flow through the main window and the apply form, using helpers inherited
 * from TestDevice. Fonts are chosen as radio items, the apply form is opened from a button item
 * and its start button is clicked. The tests then check the files under /Windows, the saved font
 * settings, the item statuses, the progress bars and the message box captions. Other cases cover a
 * download server that is down, font names whose path leads out of the font folder, applying the
 * default, FontManager.ApplyFont called directly, the restore button and the soft reset, which
 * runs in a separate process.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using Xunit;

namespace FentaTec.Tests
{
    public class ApplyTests : TestDevice
    {
        // Chooses the font for WM and Sense together in the main window, or with a Sense font the two apart,
        // and opens the apply form with it.
        private static Form OpenApplyForm(string font, string senseFont = null)
        {
            Form main = OpenMain();
            // With no Sense font, one round picks the font on the combined page. With one, two
            // rounds pick the fonts apart: OpenApplyForm("Nordic Sans", "Book Serif") taps Nordic
            // Sans under Шрифт WM and Book Serif under Шрифт Sense. That form only works when the
            // main window shows the two pages apart, as with ApplicationMethod 0.
            string[][] choices = senseFont == null ? new[] { new[] { "Шрифт WM/Sense", font } }
                : new[] { new[] { "Шрифт WM", font }, new[] { "Шрифт Sense", senseFont } };
            foreach (string[] choice in choices)
            {
                Open(main, choice[0]);
                Tap(Item<SensePanelRadioItem>(main, choice[1]));
                // Each choice is confirmed with the Применить menu, which leaves the page's item
                // marked Выбранный, before the next page is opened.
                Menu(main, "Применить");
            }
            Tap(Item<SensePanelButtonItem>(main, "Применить выбранный шрифт(ы)"));
            // Single fails the test unless the button opened exactly one ApplyFontsForm.
            return Application.OpenForms.OfType<ApplyFontsForm>().Single();
        }

        private static Button StartButton(Form form)
        {
            // The start button is not a direct child of the form, so it is searched for among the
            // children of each top-level control, and Single fails on none or several. It is
            // returned as a Button so tests can call PerformClick and read Text and Enabled.
            return form.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<SenseButtonControl>()).Single();
        }

        private static bool WindowsFontIs(string file, string content)
        {
            return File.ReadAllText("/Windows/" + file) == content;
        }

        /// <summary>
        /// Every row expects the same result whatever the reset method and the answer given.
        /// Neither of them changes anything checked here, and the only box seen is captioned
        /// Успешно.
        /// </summary>
        [Theory]
        [InlineData("0", DialogResult.OK)]
        [InlineData("1", DialogResult.No)]
        [InlineData("2", DialogResult.Cancel)]
        public void ApplyDownloadsTheMissingFilesCopiesThemOverWindowsAndOffersTheReset(string softResetMethod, DialogResult answer)
        {
            using (FontServer server = new FontServer())
            using (Answers boxes = new Answers(answer))
            {
                Settings(server.Url, "SoftResetMethod", softResetMethod);
                Form apply = OpenApplyForm("Nordic Sans");
                // Even with the combined choice, the apply form lists the WM and Sense fonts as
                // two entries, followed by the progress section with its download bar and apply
                // bar.
                Assert.Equal(new[] { "Шрифт WM", "Nordic Sans", "Шрифт Sense", "Nordic Sans", "Прогресс выполнения", "Загрузка выбранного", "Применение выбранного" }, Shown(apply));
                Assert.All(List(apply).Controls.OfType<SensePanelItem>(), font => Assert.Equal("Статус: Выбранный", font.SecondaryText));

                StartButton(apply).PerformClick();

                Assert.Equal("Успешно", boxes.Captions);
                // Particular numbered server files replace particular system fonts: NS1 becomes
                // tahoma.ttf and NS4 becomes HelveticaNeueOTS-Bold.ttf.
                Assert.Equal(File.ReadAllText(Path.Combine(server.Root, "FONTS/NS1.ttf")), File.ReadAllText("/Windows/tahoma.ttf"));
                Assert.Equal(File.ReadAllText(Path.Combine(server.Root, "FONTS/NS4.ttf")), File.ReadAllText("/Windows/HelveticaNeueOTS-Bold.ttf"));
                // Both settings and both list statuses change from Выбранный to Применен only
                // after a successful run.
                Assert.Equal("Nordic Sans", Setting("CurrentWMFont"));
                Assert.Equal("Nordic Sans", Setting("CurrentSFont"));
                Assert.All(List(apply).Controls.OfType<SensePanelItem>(), font => Assert.Equal("Статус: Применен", font.SecondaryText));
                Assert.Equal(new[] { "Загрузка завершена", "Применение шрифта завершено" },
                    List(apply).Controls.OfType<SensePanelTrackbarItem>().Select(t => t.Text));
                // Each bar ends at 100, the default ProgressBar maximum, which is also the upper
                // bound of the clamp in AnimateValueTo.
                Assert.All(List(apply).Controls.OfType<SensePanelTrackbarItem>(), t => Assert.Equal(100, t.Controls.OfType<ProgressBar>().Single().Value));
                // After a success, the start button turns into the reset button.
                Assert.Equal("Перезагрузка", StartButton(apply).Text);
                Menu(apply, "Закрыть");
                // Закрыть disposes the form rather than only hiding it.
                Assert.True(apply.IsDisposed);
            }
        }

        [Fact]
        public void AFailedDownloadStopsTheApplication()
        {
            using (Answers boxes = new Answers())
            {
                // With the server set to FontServer.Down, the download fails. The run must stop
                // before anything is changed: tahoma.ttf keeps its text, CurrentWMFont stays
                // Default and the start button is enabled again for a retry.
                Settings(FontServer.Down);
                Form apply = OpenApplyForm("Nordic Sans");

                StartButton(apply).PerformClick();

                Assert.Equal(new[] { "Ошибка: Произошла ошибка при загрузке файлов.\r\nПожалуйста, повторите попытку." }, boxes.Seen);
                Assert.True(WindowsFontIs("tahoma.ttf", "stand-in system font tahoma.ttf\n"));
                Assert.Equal(Default, Setting("CurrentWMFont"));
                Assert.True(StartButton(apply).Enabled);
            }
        }

        /// <summary>
        /// Book Serif's short name is rewritten to ..\BS, which points one folder above FONTS. In
        /// the first row both fonts are Book Serif, so both fail and CurrentWMFont stays Default.
        /// In the second row only the Sense font fails, and the WM font Nordic Sans is still
        /// applied.
        /// </summary>
        [Theory]
        [InlineData("Book Serif", "шрифты для WM и Sense", Default)]
        [InlineData("Nordic Sans", "шрифт для Sense", "Nordic Sans")]
        public void FontFilesOutsideTheFontFolderAreNeverAppliedAndTheDefaultsAreForced(string wmFont, string failed, string wmFontAfter)
        {
            using (FontServer server = new FontServer())
            using (Answers boxes = new Answers())
            {
                string data = Path.Combine(AppDir, "DATA.xml");
                // The replacement only changes DATA.xml if it holds exactly this Book Serif entry.
                File.WriteAllText(data, File.ReadAllText(data).Replace("<N>Book Serif</N><S>BS</S>", "<N>Book Serif</N><S>..\\BS</S>"));
                // BS?.ttf matches BS plus one character, such as BS1.ttf. The copies at the server
                // root let a download of the ..\BS files succeed, so what stops them is the path
                // and not a failed download.
                foreach (string file in Directory.GetFiles(Path.Combine(server.Root, "FONTS"), "BS?.ttf"))
                {
                    File.Copy(file, Path.Combine(server.Root, Path.GetFileName(file)));
                }
                // Removed so that its return shows the failure forced the defaults back.
                File.Delete("/KDF-DF.cab");
                Settings(server.Url, "ApplicationMethod", "0");
                Form apply = OpenApplyForm(wmFont, "Book Serif");

                StartButton(apply).PerformClick();

                Assert.Equal(new[] { "Ошибка: Ошибка при попытке применить " + failed + ".\r\nПожалуйста, повторите попытку." }, boxes.Seen);
                Assert.True(File.Exists("/KDF-DF.cab"));
                // HelveticaNeueOTS.ttf keeps its original text, so no Book Serif file reached
                // /Windows.
                Assert.True(WindowsFontIs("HelveticaNeueOTS.ttf", "stand-in system font HelveticaNeueOTS.ttf\n"));
                Assert.Equal(wmFontAfter, Setting("CurrentWMFont"));
                Assert.Equal(Default, Setting("CurrentSFont"));
                Assert.True(StartButton(apply).Enabled);
                // A failed run does not offer the reset.
                Assert.NotEqual("Перезагрузка", StartButton(apply).Text);
            }
        }

        [Fact]
        public void ApplyingTheDefaultOverAFontRestoresTheSystemFonts()
        {
            using (Answers boxes = new Answers())
            {
                // The server is down, yet applying the default succeeds, because restoring the
                // system fonts needs no download.
                Settings(FontServer.Down, "CurrentWMFont", "Nordic Sans", "CurrentSFont", "Nordic Sans");
                Form apply = OpenApplyForm(Default);

                StartButton(apply).PerformClick();

                Assert.Equal("Успешно", boxes.Captions);
                // After the default is applied, no listed system font remains under its own name
                // in /Windows; each is present only as a .bak file.
                Assert.True(WindowsFonts.All(font => !File.Exists("/Windows/" + font) && File.Exists("/Windows/" + font + ".bak")));
                Assert.Equal(Default, Setting("CurrentWMFont"));
            }
        }

        [Fact]
        public void ApplyingSkipsMissingSystemFontsAndDeletesTheSourcesUnlessStored()
        {
            // ApplyFont is called directly with short name AN and suffixes 1 and 2, paired in
            // order with tahoma.ttf and tahomabd.ttf. The callback receives the count done and the
            // total. StoreFontFiles 0 has the sources deleted afterwards.
            Settings(FontServer.Down, "StoreFontFiles", "0");
            // Removing tahomabd.ttf means its pair must be skipped rather than created. Progress
            // still counts it, so applied ends at 2 and the call returns true.
            File.Delete("/Windows/tahomabd.ttf");
            File.WriteAllText(Path.Combine(AppDir, "FONTS/AN1.ttf"), "AN1");
            File.WriteAllText(Path.Combine(AppDir, "FONTS/AN2.ttf"), "AN2");
            int applied = 0;

            Assert.True(FontManager.ApplyFont(AppDir, "AN", new[] { "1", "2" }, new[] { "tahoma.ttf", "tahomabd.ttf" }, (done, total) => applied = done));

            Assert.True(WindowsFontIs("tahoma.ttf", "AN1"));
            Assert.False(File.Exists("/Windows/tahomabd.ttf"));
            Assert.Equal(2, applied);
            // With StoreFontFiles off, the font folder ends empty, so MissingFontFiles reports
            // AN1.ttf as missing again.
            Assert.Empty(Directory.GetFiles(Path.Combine(AppDir, "FONTS")));
            Assert.Equal(new[] { "AN1.ttf" }, FontManager.MissingFontFiles(AppDir, "AN", new[] { "1" }));
        }

        /// <summary>
        /// With a font in use, the restore runs at once and only the success box shows. With the
        /// default already in use, a confirmation captioned Применить comes first: Yes goes on to
        /// restore, and No leaves everything as it was.
        /// </summary>
        [Theory]
        [InlineData("Nordic Sans", new DialogResult[0], "Успешно")]
        [InlineData(Default, new[] { DialogResult.Yes }, "Применить | Успешно")]
        [InlineData(Default, new[] { DialogResult.No }, "Применить")]
        public void RestoreRenamesTheSystemFontsAndSetsTheDefaults(string current, DialogResult[] answers, string captions)
        {
            using (Answers boxes = new Answers(answers))
            {
                // An older backup already exists. A restore must overwrite it with the current
                // tahoma.ttf; without a restore it keeps this text.
                File.WriteAllText("/Windows/tahoma.ttf.bak", "older backup");
                Settings(FontServer.Down, "CurrentWMFont", current, "CurrentSFont", current);
                Form main = OpenMain();

                Tap(Item<SensePanelButtonItem>(main, "Восстановить шрифты по умолчанию"));

                // Whether a restore happened is read from the last caption: "Применить | Успешно"
                // gives true and "Применить" gives false.
                bool restored = captions.EndsWith("Успешно");
                Assert.Equal(captions, boxes.Captions);
                Assert.Equal(restored, TestDevice.WindowsFonts.All(font => !File.Exists("/Windows/" + font) && File.Exists("/Windows/" + font + ".bak")));
                Assert.Equal(restored, File.ReadAllText("/Windows/tahoma.ttf.bak") == "stand-in system font tahoma.ttf\n");
                Assert.Equal(restored ? Default : current, Setting("CurrentSFont"));
            }
        }

        [Fact]
        public void SoftResetAsksThenResetsTheDevice()
        {
            // Answering No to the confirmation leaves the main window open. The reset itself is
            // checked in a separate process, because PowerManager.SoftReset calls
            // Environment.Exit.
            using (Answers boxes = new Answers(DialogResult.No))
            {
                Settings(FontServer.Down);
                Form main = OpenMain();
                Tap(Item<SensePanelButtonItem>(main, "Перезагрузить устройство"));
                Assert.Equal("Применить", boxes.Captions);
                Assert.True(main.Visible);
            }

            // The child must print the soft reset line and then exit with 0, so the reset is the
            // last thing it does.
            Assert.Equal("soft reset\nexit 0", Run("mono", Path.Combine(AppDir, "FentaTec.Tests.exe") + " softreset"));
        }

        [Fact]
        public void ACancelledTimedResetCountsTheFullFiveSecondsTheNextTime()
        {
            // The scenario runs in a separate process, since a reset would end it. The expected
            // output is only exit 0 with no soft reset line, so no reset may happen anywhere in
            // the scenario.
            Settings(FontServer.Down, "SoftResetMethod", "2", "CurrentWMFont", "Nordic Sans", "CurrentSFont", "Nordic Sans");

            Assert.Equal("exit 0", Run("mono", Path.Combine(AppDir, "FentaTec.Tests.exe") + " restoretwice"));
        }
    }
}
