/*
 * Checks the main window's font pages and settings pages through their list items. A font page is
 * a search box, a font count and radio items, with the default first and the rest in alphabetical
 * order. Category sorting puts a category page in front, and ApplicationMethod 0 splits the choice
 * into separate WM and Sense pages. Other tests cover search scrolling, previews fetched when a
 * font is tapped, and combo and checkbox settings written to the settings and the registry.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using StedySoft.SenseSDK;
using Xunit;

namespace FentaTec.Tests
{
    public class FontListTests : TestDevice
    {
        [Fact]
        public void ChooseAFontFromTheSortedListAndApplyTheChoice()
        {
            Settings(FontServer.Down, "CurrentWMFont", "Arial Neo", "CurrentSFont", "Arial Neo");
            Form main = OpenMain();

            Open(main, "Шрифт WM/Sense");

            // The count says 3 because it leaves out the default, which comes before the
            // alphabetically sorted fonts.
            Assert.Equal(new[] { "Поиск шрифта в списке:", "3 шрифт(ов) доступно - нажм. для просмотра", Default, "Arial Neo", "Book Serif", "Nordic Sans" }, Shown(main));
            Assert.Equal(ItemStatus.On, Item<SensePanelRadioItem>(main, "Arial Neo").Status);
            // The current font starts checked. Tapping another clears it, since a radio click
            // turns off the other items of the same group.
            Tap(Item<SensePanelRadioItem>(main, "Nordic Sans"));
            Assert.Equal(ItemStatus.Off, Item<SensePanelRadioItem>(main, "Arial Neo").Status);
            Menu(main, "Применить");
            // Применить returns to the main page. Its item then shows the choice as Выбранный, and
            // the first menu entry is Справка again.
            Assert.Equal("Выбранный: Nordic Sans", Item<SensePanelMoreItem>(main, "Шрифт WM/Sense").SecondaryText);
            Assert.Equal("Справка", main.Menu.MenuItems[0].Text);
        }

        [Fact]
        public void CategorySortListsTheCategoriesThenTheFontsOfOne()
        {
            Settings(FontServer.Down, "CategorySort", "1");
            Form main = OpenMain();

            Open(main, "Шрифт WM/Sense");
            Assert.Equal(new[] { "Выбор категории", "Sans", "Serif" }, Shown(main));
            Open(main, "Serif");

            // A category page counts only its own fonts (Serif has 1), and Назад goes back to the
            // category list, not to the main page.
            Assert.Equal(new[] { "Поиск шрифта в списке:", "Serif - 1 шрифт(ов) доступно - нажм. для просмотра", Default, "Book Serif" }, Shown(main));
            Menu(main, "Назад");
            Assert.Equal(new[] { "Выбор категории", "Sans", "Serif" }, Shown(main));
        }

        [Fact]
        public void SeparateApplicationChoosesTheWMAndSenseFontsApart()
        {
            Settings(FontServer.Down, "ApplicationMethod", "0");
            Form main = OpenMain();
            Assert.Equal(new[] { "Библиотека Шрифтов", "Шрифт WM", "Шрифт Sense" }, Shown(main).Take(3));

            Open(main, "Шрифт WM");
            Tap(Item<SensePanelRadioItem>(main, "Book Serif"));
            Menu(main, "Применить");

            Assert.Equal("Выбранный: Book Serif", Item<SensePanelMoreItem>(main, "Шрифт WM").SecondaryText);
            // Choosing the WM font leaves the Sense item on the current font, shown as Текущий.
            Assert.Equal("Текущий: " + Default, Item<SensePanelMoreItem>(main, "Шрифт Sense").SecondaryText);
        }

        [Fact]
        public void SearchScrollsToTheFirstFontThatStartsWithTheText()
        {
            Settings(FontServer.Down);
            Form main = OpenMain();
            // The window is shrunk to 150 pixels high, so Nordic Sans, last in the list, lies
            // below the visible part.
            main.ClientSize = new Size(240, 150);
            Open(main, "Шрифт WM/Sense");
            SensePanelRadioItem nordic = Item<SensePanelRadioItem>(main, "Nordic Sans");
            Assert.True(nordic.Bottom > List(main).ClientSize.Height);

            // Typing "no" must find Nordic Sans, so the match ignores case.
            Item<SensePanelTextboxItem>(main, "Поиск шрифта в списке:").Controls.OfType<TextBox>().Single().Text = "no";
            Pump(1500);
            // After the first Pump(1500), the list must not have scrolled yet. The second Pump is
            // given the in-view condition for Nordic Sans.
            Assert.True(nordic.Bottom > List(main).ClientSize.Height);
            Pump(1500, () => nordic.Bottom <= List(main).ClientSize.Height);

            Assert.True(nordic.Top >= 0 && nordic.Bottom <= List(main).ClientSize.Height);
        }

        [Theory]
        [InlineData("1", true, true, "")]
        [InlineData("0", true, false, "")]
        [InlineData("1", false, false, "Недоступно")]
        public void TappingAFontShowsItsPreview(string downloadPreview, bool serverUp, bool shown, string caption)
        {
            using (FontServer server = new FontServer())
            using (Answers boxes = new Answers())
            {
                Settings(serverUp ? server.Url : FontServer.Down, "DownloadPreview", downloadPreview);
                Form main = OpenMain();
                Open(main, "Шрифт WM/Sense");

                Tap(Item<SensePanelRadioItem>(main, "Nordic Sans"));

                PictureBox preview = main.Controls.OfType<PictureBox>().Single();
                Assert.Equal(shown, preview.Visible);
                Assert.Equal(shown, File.Exists(Path.Combine(AppDir, "PREVIEWS/Nordic Sans.png")));
                Assert.Equal(caption, boxes.Captions);
                if (shown)
                {
                    // The preview image is 36 pixels high, and tapping it hides it again.
                    Assert.Equal(36, preview.Image.Height);
                    Tap(preview);
                    Assert.False(preview.Visible);
                }
            }
        }

        [Fact]
        public void FontSettingsAreSavedToTheRegistry()
        {
            Settings(FontServer.Down, "SoftResetMethod", "0");
            // The DPI key is deleted first, so the registry check below proves the program creates
            // it.
            Registry.LocalMachine.DeleteSubKeyTree("ControlPanel\\Stylus\\192DPI", false);
            Form main = OpenMain();
            Open(main, "Параметры Шрифтов");
            // The stored SoftResetMethod 0 shows as combo index 2. Choosing index 1 stores 1, and
            // index 1 of the application method stores 0, so the stored values are not the combo
            // indexes.
            Assert.Equal(2, Item<SensePanelComboItem>(main, "Способ перезагрузки").SelectedIndex);

            Tap(Item<SensePanelComboItem>(main, "Способ применение шрифта"), 1);
            Tap(Item<SensePanelComboItem>(main, "Способ перезагрузки"), 1);
            // Index 3 of the size combo stores 1000, both in the settings and as CurFont under
            // ControlPanel\Stylus\192DPI.
            Tap(Item<SensePanelComboItem>(main, "Размер шрифта"), 3);

            Assert.Equal("0", Setting("ApplicationMethod"));
            Assert.Equal("1", Setting("SoftResetMethod"));
            Assert.Equal("1000", Setting("TextSize"));
            Assert.Equal(1000, Registry.LocalMachine.OpenSubKey("ControlPanel\\Stylus\\192DPI").GetValue("CurFont"));
            Menu(main, "Назад");
            Assert.Equal(new[] { "Библиотека Шрифтов", "Шрифт WM", "Шрифт Sense" }, Shown(main).Take(3));
        }

        [Fact]
        public void LibrarySettingsAreSavedToTheRegistry()
        {
            Settings(FontServer.Down);
            Form main = OpenMain();
            Open(main, "Параметры Библиотеки");

            Tap(Item<SensePanelComboItem>(main, "Способ обновления библиотеки"), 0);
            foreach (string setting in new[] { "Сохранять примененные шрифты", "Диакритический фильтр", "Сортировать по категориям", "Автоматическая загрузка превью" })
            {
                Tap(Item<SensePanelCheckboxItem>(main, setting));
            }

            // Index 0 of the update method stores 2. Each checkbox is tapped once and so flips its
            // default: StoreFontFiles starts on and ends at 0, while the other three start off and
            // end at 1.
            Assert.Equal("2 0 1 1 1", string.Join(" ", new[] { "LibraryUpdateMethod", "StoreFontFiles", "DiacriticFilter", "CategorySort", "DownloadPreview" }.Select(Setting)));
        }
    }
}
