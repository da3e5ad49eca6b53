/*
 * Runs the program's real entry point and the main form from several registry and library states.
 * The tests check the defaults written at start, the files prepared, how an old server address is
 * moved, when the library is checked by the update method, and which menus a list and a sub-list
 * show. RunProgram calls the non-public Program.Main by reflection. A form timer ticking inside
 * the loop Main starts reads the list once the window shows, then quits through the menu, which
 * lets Invoke return.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FentaTec.Tests
{
    public class StartTests : TestDevice
    {
        // Program.Main as the program starts: returns what the main window's list showed, then leaves with "Выход"
        // (without pumping the message loop, which would take the quit message from Application.Run).
        private static string[] RunProgram()
        {
            string[] shown = null;
            // A Windows Forms timer ticks on the UI thread inside Application.Run, so it can read
            // and click the form while Main blocks this call.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    Form main = Application.OpenForms.OfType<formFentaTecMain>().FirstOrDefault();
                    // The shown == null check confines the snapshot and the exit click to one
                    // tick, even if the window stays visible for a few more ticks.
                    if (main != null && main.Visible && shown == null)
                    {
                        shown = Shown(main).ToArray();
                        main.Menu.MenuItems[1].PerformClick();
                    }
                };
                timer.Start();
                // Main takes no parameters, hence the null argument array; Invoke returns only
                // once Main does.
                typeof(FontManager).Assembly.GetType("FentaTec.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            return shown;
        }

        [Fact]
        public void StartWritesTheDefaultsPreparesTheDeviceAndOpensTheList()
        {
            // No Settings call here: the constructor deleted the registry key, so the program
            // starts with no stored settings. Removing the updater and writing a stale backup lets
            // the asserts show that start recreates the one and deletes the other.
            File.Delete("/Windows/EvdaBex.exe");
            File.WriteAllText("/Windows/tahoma.ttf.bak", "stale");

            string[] shown = RunProgram();

            Assert.Equal(new[] { "Библиотека Шрифтов", "Шрифт WM/Sense", "Параметры", "Параметры Шрифтов", "Параметры Библиотеки",
                "Применение", "Применить выбранный шрифт(ы)", "Восстановить шрифты по умолчанию", "Перезагрузить устройство" }, shown);
            string[] dwords = { "ApplicationMethod", "CategorySort", "DiacriticFilter", "DownloadPreview", "FirstRun",
                "LibraryUpdateMethod", "SoftResetMethod", "StoreFontFiles", "TextSize", "UPGRADE" };
            // Values follow the order of the dwords names; for example, FirstRun is expected to
            // read 0 after start.
            Assert.Equal("1 1 0 1 0 0 1 1 0 0", string.Join(" ", dwords.Select(Setting)));
            Assert.Equal(Default, Setting("CurrentWMFont"));
            Assert.Equal(Default, Setting("CurrentSFont"));
            Assert.Equal("http://127.0.0.1:8765", Setting("ServerAddress"));
            Assert.True(File.Exists("/Windows/EvdaBex.exe"));
            Assert.False(File.Exists("/Windows/tahoma.ttf.bak"));
            Assert.Equal(4, Directory.GetFiles(Path.Combine(AppDir, "FONTS"), "AN?.ttf").Length);
        }

        [Theory]
        [InlineData("http://files.example/fonts/FentaTec", "http://fonts.example/dev/wm6/apps/FentaTec")]
        [InlineData("http://127.0.0.1:1", "http://127.0.0.1:1")]
        public void StartMovesOnlyAnOldServerAddressWhenTheLibraryNamesNone(string stored, string expected)
        {
            string data = Path.Combine(AppDir, "DATA.xml");
            // Removes the SERVER element so the library names no address, and FirstRun 0 keeps the
            // start from writing first-run defaults. Only the first stored address is expected to
            // be replaced; the loopback one stays.
            File.WriteAllText(data, File.ReadAllText(data).Replace("<SERVER>http://127.0.0.1:8765</SERVER>", ""));
            Settings(stored, "FirstRun", "0");

            RunProgram();

            Assert.Equal(expected, Setting("ServerAddress"));
        }

        /// <summary>
        /// The columns are the update method, whether the library file exists, the queued answers,
        /// the expected captions, whether the served library arrived, and whether the server runs.
        /// For example, method "2" with a library present shows only the success caption, while
        /// method "0" with a library present shows no box and downloads nothing.
        /// </summary>
        [Theory]
        [InlineData("0", false, new[] { DialogResult.Yes }, "Ошибка библиотеки", true)]
        [InlineData("0", true, new DialogResult[0], "", false)]
        [InlineData("1", true, new[] { DialogResult.Yes }, "Обновление | Обновление успешно", true)]
        [InlineData("2", true, new DialogResult[0], "Обновление успешно", true)]
        [InlineData("0", false, new[] { DialogResult.Yes, DialogResult.Yes }, "Ошибка библиотеки | Ошибка библиотеки", false, false)]
        public void StartChecksTheLibraryByTheUpdateMethod(string method, bool libraryThere, DialogResult[] answers, string captions, bool updated, bool serverUp = true)
        {
            using (FontServer server = new FontServer())
            using (Answers boxes = new Answers(answers))
            {
                string data = Path.Combine(AppDir, "DATA.xml");
                if (!libraryThere)
                {
                    File.Delete(data);
                }
                Settings(serverUp ? server.Url : FontServer.Down, "LibraryUpdateMethod", method);

                Open(OpenMain(), "Шрифт WM/Sense");

                Assert.Equal(captions, boxes.Captions);
                Assert.Equal(updated, File.Exists(data) && File.ReadAllText(data).Contains("Page Serif"));
            }
        }

        [Fact]
        public void MenusLeaveASubListWithBackAndTheProgramWithExit()
        {
            Settings(FontServer.Down);
            Form main = OpenMain();
            Open(main, "Параметры Шрифтов");
            Assert.Equal(new[] { "", "Назад" }, main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));

            Menu(main, "Назад");

            Assert.Contains("Параметры Библиотеки", Shown(main));
            Assert.Equal(new[] { "Справка", "Выход" }, main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
            Menu(main, "Выход");
            Assert.False(main.Visible);
        }
    }
}
