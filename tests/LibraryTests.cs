/*
 * Drives the library settings of the main window and the library helpers behind them, then checks
 * what ends up on disk, in the registry and in the message boxes. Each test starts from the state
 * the TestDevice constructor lays down. It writes settings with Settings, opens the form, taps
 * through the list and asserts on what an Answers instance recorded. A FontServer serves a private
 * copy of the server files, which a test may change before the program reads them. FontServer.Down
 * gives an address where the connection fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using KLIPTIKDEV;
using Microsoft.Win32;
using StedySoft.SenseSDK;
using Xunit;

namespace FentaTec.Tests
{
    public class LibraryTests : TestDevice
    {
        /// <summary>
        /// Read from disk on every access, so a check after an update sees the file as the program
        /// left it, not as the constructor copied it.
        /// </summary>
        private static string Data
        {
            get { return File.ReadAllText(Path.Combine(AppDir, "DATA.xml")); }
        }

        /// <summary>
        /// Opens the library settings sub-list by its label, then taps the named button; Item
        /// throws unless exactly one button carries that label.
        /// </summary>
        private static void TapLibraryButton(Form main, string label)
        {
            Open(main, "Параметры Библиотеки");
            Tap(Item<SensePanelButtonItem>(main, label));
        }

        [Theory]
        [InlineData(true, "Обновление успешно")]
        [InlineData(false, "Ошибка обновления")]
        public void UpdateLibraryDownloadsTheLibraryOrSaysItFailed(bool serverUp, string caption)
        {
            using (FontServer server = new FontServer())
            using (Answers boxes = new Answers())
            {
                // With serverUp false the address points at a port nothing listens on, so the
                // update fails and the failure caption is expected.
                Settings(serverUp ? server.Url : FontServer.Down);
                Form main = OpenMain();

                TapLibraryButton(main, "Обновление библиотеки шрифтов");

                Assert.Equal(caption, boxes.Captions);
                // The copied library lacks this font name and the served one has it, as the two
                // cases assert, so its presence tells whether the download replaced the file.
                Assert.Equal(serverUp, Data.Contains("Page Serif"));
            }
        }

        [Fact]
        public void ProgramUpdateDownloadsTheCabRestoresTheFontsAndStartsTheUpdater()
        {
            using (FontServer server = new FontServer())
            using (Answers boxes = new Answers(DialogResult.Yes, DialogResult.Yes))
            {
                string serverData = Path.Combine(server.Root, "DATA.xml");
                // Raises the version only in the served library, which the test expects the
                // program to report as an available update.
                File.WriteAllText(serverData, File.ReadAllText(serverData).Replace("<VERSION>1.0.0.0</VERSION>", "<VERSION>1.1.0.0</VERSION>"));
                File.Delete("/FentaTec.CAB");
                File.Delete("/tmp/evdabex-started");
                // A shell script takes the updater's place and writes its arguments to a marker
                // file; echo adds a newline, so the expected text "U\n" means the program passed
                // the single argument U.
                File.WriteAllText("/Windows/EvdaBex.exe", "#!/bin/sh\necho \"$@\" > /tmp/evdabex-started\n");
                Run("chmod", "+x /Windows/EvdaBex.exe");
                // Non-default fonts give restoring the defaults something to change, so the
                // registry check can show that it did.
                Settings(server.Url, "CurrentWMFont", "Nordic Sans", "CurrentSFont", "Nordic Sans");
                Form main = OpenMain();

                TapLibraryButton(main, "Обновление библиотеки шрифтов");
                // Waits at most three seconds and leaves as soon as the script has written its
                // marker.
                Pump(3000, () => File.Exists("/tmp/evdabex-started"));

                Assert.Equal("Обновление успешно | Доступно обновление | Восстановить шрифты по умолчанию", boxes.Captions);
                Assert.Equal(File.ReadAllBytes(Path.Combine(server.Root, "FentaTec.CAB")), File.ReadAllBytes("/FentaTec.CAB"));
                Assert.True(File.Exists("/Windows/tahoma.ttf.bak") && File.Exists("/Windows/HelveticaNeueOTS.ttf.bak"));
                Assert.Equal(Default, Setting("CurrentSFont"));
                Assert.Equal("U\n", File.ReadAllText("/tmp/evdabex-started"));
                Assert.False(main.Visible);
                File.Delete("/Windows/EvdaBex.exe");
            }
        }

        [Fact]
        public void ClearLocalFontsAndPreviewsDeletesThemWithTheirMessage()
        {
            // Writes straight into the folders the constructor emptied, so each holds exactly one
            // entry before the taps.
            File.WriteAllText(Path.Combine(AppDir, "FONTS/NS1.ttf"), "font");
            File.WriteAllText(Path.Combine(AppDir, "PREVIEWS/Nordic Sans.png"), "preview");
            using (Answers boxes = new Answers())
            {
                Settings(FontServer.Down);
                Form main = OpenMain();

                TapLibraryButton(main, "Удалить сохраненные шрифты с устройства");
                Tap(Item<SensePanelButtonItem>(main, "Удалить сохраненные превью из устройства"));

                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(AppDir, "FONTS")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(AppDir, "PREVIEWS")));
                Assert.Equal(new[] { "Библиотека очищена: Библиотека шрифтов была успешно очищена.",
                    "Библиотека очищена: Библиотека шрифтов была успешно очищена." }, boxes.Seen);
            }
        }

        /// <summary>
        /// The served copy always lacks the Book Serif preview, so the server can give at most two
        /// of three. "all" puts that preview in the local folder first (3 files), "some" leaves it
        /// out (2 files), and "none" points at a dead address (0 files).
        /// </summary>
        [Theory]
        [InlineData("all", 3, "Завершено: Превью всех шрифтов были успешно загружены!")]
        [InlineData("some", 2, "Завершено: 2 из 3 превью были успешно загружены.")]
        [InlineData("none", 0, "Ошибка: Ошибка при загрузке превью шрифтов.\r\nСервер временно недоступен.")]
        public void DownloadPreviewsCountsWhatCame(string served, int count, string message)
        {
            using (FontServer server = new FontServer())
            using (Answers boxes = new Answers())
            {
                File.Delete(Path.Combine(server.Root, "PREVIEWS/Book Serif.png"));
                Settings(served == "none" ? FontServer.Down : server.Url);
                if (served == "all")
                {
                    File.Copy(Path.Combine(RepoDir, "stubs/fontserver/PREVIEWS/Book Serif.png"), Path.Combine(AppDir, "PREVIEWS/Book Serif.png"));
                }
                Form main = OpenMain();

                TapLibraryButton(main, "Загрузить превью для всех шрифтов в библиотеке");

                Assert.Equal(new[] { message }, boxes.Seen);
                Assert.Equal(count, Directory.GetFiles(Path.Combine(AppDir, "PREVIEWS")).Length);
            }
        }

        [Fact]
        public void DownloadFetchesABackslashAddressAndReportsTheProgress()
        {
            using (FontServer server = new FontServer())
            {
                string destination = Path.Combine(AppDir, "PREVIEWS/download.png");
                List<long[]> progress = new List<long[]>();

                // The address uses backslashes, and each progress report is kept as a read/total
                // pair; the last pair must show the whole file, with both numbers equal to its
                // length.
                Assert.True(DownloadManager.Download(server.Url + "\\PREVIEWS\\Arial Neo.png", destination, (read, total) => progress.Add(new[] { read, total })));

                byte[] served = File.ReadAllBytes(Path.Combine(server.Root, "PREVIEWS/Arial Neo.png"));
                Assert.Equal(served, File.ReadAllBytes(destination));
                Assert.Equal(new long[] { served.Length, served.Length }, progress[progress.Count - 1]);
            }
        }

        [Fact]
        public void ADownloadTheServerRefusesLeavesNoFile()
        {
            using (FontServer server = new FontServer())
            {
                string destination = Path.Combine(AppDir, "PREVIEWS/Missing.png");

                // Python's http.server answers 404 for a file it lacks; the download is then
                // expected to return false and leave nothing at the destination.
                Assert.False(DownloadManager.Download(server.Url + "\\PREVIEWS\\Missing.png", destination));

                Assert.False(File.Exists(destination));
            }
        }

        /// <summary>
        /// Filter "1" drops Book Serif and category "Serif" keeps only it. Both together leave
        /// nothing, which string.Join turns into an empty string. The category list is expected to
        /// be the same in every case.
        /// </summary>
        [Theory]
        [InlineData("0", null, "Arial Neo, Nordic Sans, Book Serif")]
        [InlineData("1", null, "Arial Neo, Nordic Sans")]
        [InlineData("0", "Serif", "Book Serif")]
        [InlineData("1", "Serif", "")]
        public void TheLibraryListsActiveFontsByDiacriticsAndCategory(string diacriticFilter, string category, string fonts)
        {
            Settings(FontServer.Down, "DiacriticFilter", diacriticFilter);

            Assert.Equal(fonts, string.Join(", ", XMLManager.GetActiveFonts(AppDir, category)));
            Assert.Equal(new[] { "Sans", "Serif" }, XMLManager.GetFontCategories(AppDir));
        }

        [Fact]
        public void RegistryKeepsDwordsAsNumbersAndMissingValuesThrow()
        {
            // The value goes in as the text "1000" with DWord kind; the test reads the stored kind
            // straight from the registry and expects the helper to give the number back as "1000".
            RegistryManager.SetKeyValue("FentaTec", "TextSize", "1000", RegistryValueKind.DWord);

            Assert.Equal(RegistryValueKind.DWord, Registry.CurrentUser.OpenSubKey("Software\\FentaTec").GetValueKind("TextSize"));
            Assert.Equal("1000", Setting("TextSize"));
            Assert.Throws<NullReferenceException>(() => Setting("NoSuchValue"));
        }
    }
}
