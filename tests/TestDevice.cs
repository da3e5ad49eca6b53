/*
 * Sets up the device the tests run against and supplies the helpers they share. Before each test
 * the TestDevice constructor resets the registry key, the library file, the FONTS and PREVIEWS
 * folders and the system fonts, and Dispose closes every form afterwards. In between, a test
 * writes settings, opens the main form and drives its list through Item, Open, Tap and Menu, each
 * of which pumps the message loop so handlers and timers run. Answers uses such a timer to click
 * through modal boxes, and FontServer runs python's http.server on a private copy of the server
 * files. Tests run one at a time because they share the registry key, the program folder and
 * /Windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using KLIPTIKDEV;
using Microsoft.Win32;
using StedySoft.SenseSDK;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FentaTec.Tests
{
    // The stand-in device as the tests lay it out: the program's folder is the one FentaTec.exe was copied to,
    // the registry is the test run's own, and \Windows is /Windows.
    public abstract class TestDevice : IDisposable
    {
        public const string Default = "По умолчанию";
        public static readonly string AppDir = Path.GetDirectoryName(typeof(FontManager).Assembly.Location);
        /// <summary>
        /// Static initialisers run in textual order, so AppDir is already set when FindRepo reads
        /// it.
        /// </summary>
        public static readonly string RepoDir = FindRepo();
        public static readonly string[] WindowsFonts = { "tahoma.ttf", "tahomabd.ttf", "HelveticaNeueOTS.ttf", "HelveticaNeueOTS-Bold.ttf" };

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        protected TestDevice()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\FentaTec", false);
            File.Copy(Path.Combine(RepoDir, "FentaTec/data/DATA.xml"), Path.Combine(AppDir, "DATA.xml"), true);
            foreach (string folder in new[] { "FONTS", "PREVIEWS" })
            {
                string path = Path.Combine(AppDir, folder);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                Directory.CreateDirectory(path);
            }
            foreach (string font in WindowsFonts)
            {
                // Each system font is rewritten and its backup removed, so a check for .bak files
                // sees only the ones made in the current test.
                File.WriteAllText("/Windows/" + font, "stand-in system font " + font + "\n");
                File.Delete("/Windows/" + font + ".bak");
            }
        }

        public virtual void Dispose()
        {
            // ToList takes a snapshot, because closing a form removes it from OpenForms during the
            // loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            Pump(50);
        }

        private static string FindRepo()
        {
            string dir = AppDir;
            // Climbs parent folders until one holds stubs/fontserver; past the root,
            // GetDirectoryName gives null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs/fontserver")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        // The settings that Program.Main would write, with the font server at url and no prompts at start.
        public static void Settings(string url, params string[] namesAndValues)
        {
            string[] dwords = { "ApplicationMethod", "1", "CategorySort", "0", "DiacriticFilter", "0", "DownloadPreview", "0",
                "FirstRun", "0", "LibraryUpdateMethod", "0", "SoftResetMethod", "0", "StoreFontFiles", "1", "TextSize", "0" };
            for (int i = 0; i < dwords.Length; i += 2)
            {
                RegistryManager.SetKeyValue("FentaTec", dwords[i], dwords[i + 1], RegistryValueKind.DWord);
            }
            RegistryManager.SetKeyValue("FentaTec", "CurrentWMFont", Default, RegistryValueKind.String);
            RegistryManager.SetKeyValue("FentaTec", "CurrentSFont", Default, RegistryValueKind.String);
            RegistryManager.SetKeyValue("FentaTec", "ServerAddress", url, RegistryValueKind.String);
            // namesAndValues alternates name and value. A value that parses as int becomes a DWord
            // and anything else a string, so "1" gives DWord 1 and "Nordic Sans" a string. An odd
            // count throws at the last name, and pairs written here overwrite the defaults above.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                int number;
                RegistryManager.SetKeyValue("FentaTec", namesAndValues[i], namesAndValues[i + 1],
                    int.TryParse(namesAndValues[i + 1], out number) ? RegistryValueKind.DWord : RegistryValueKind.String);
            }
        }

        public static string Setting(string name)
        {
            return RegistryManager.GetKeyValue("FentaTec", name);
        }

        // Runs the message loop until the condition holds or the time is up.
        public static void Pump(int milliseconds, Func<bool> until = null)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // until is checked before each pass, so a condition that already holds returns at once
            // without pumping; with no condition the loop runs for the whole time.
            while (DateTime.Now < end && (until == null || !until()))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static formFentaTecMain OpenMain()
        {
            formFentaTecMain form = new formFentaTecMain();
            form.Show();
            Pump(100);
            return form;
        }

        public static SenseListControl List(Form form)
        {
            return form.Controls.OfType<SenseListControl>().Single();
        }

        public static string Label(Control item)
        {
            SensePanelTextItem textItem = item as SensePanelTextItem;
            SensePanelLabeledItem labeledItem = item as SensePanelLabeledItem;
            // Text items are known by PrimaryText, labeled items by LabelText and anything else by
            // Text; this label is what Shown lists and Item matches.
            return textItem != null ? textItem.PrimaryText : labeledItem != null ? labeledItem.LabelText : item.Text;
        }

        public static List<string> Shown(Form form)
        {
            return List(form).Controls.Cast<Control>().Where(c => c.Visible).Select(Label).ToList();
        }

        public static T Item<T>(Form form, string label) where T : Control
        {
            // Hidden items are searched too; Single throws when no item or more than one matches.
            return List(form).Controls.OfType<T>().Single(c => Label(c) == label);
        }

        // A tap: on a button item its button, on a combo item the choice of an entry, on the rest the item itself.
        public static void Tap(Control item, int choice = 0)
        {
            if (item is SensePanelButtonItem)
            {
                item.Controls.OfType<Button>().Single().PerformClick();
            }
            else if (item is SensePanelComboItem)
            {
                // Setting SelectedIndex raises the change only when the index differs, so choosing
                // the entry already selected does nothing.
                item.Controls.OfType<ComboBox>().Single().SelectedIndex = choice;
            }
            else
            {
                // OnClick is protected, so reflection raises Click as a tap on the item would.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { EventArgs.Empty });
            }
            Pump(20);
        }

        public static void Open(Form form, string label)
        {
            Tap(Item<SensePanelMoreItem>(form, label));
        }

        public static void Menu(Form form, string text)
        {
            form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
            Pump(20);
        }

        public static string Run(string file, string arguments, int timeout = 30000)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP lets the child process under Mono accept paths in any letter case and
            // with either slash.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Reading all output before waiting keeps a full pipe from blocking the child. The
                // result ends with the exit code, for example "exit 0" for a silent success.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(timeout));
                return output + "exit " + process.ExitCode;
            }
        }
    }

    // Answers the modal message boxes as a user would, and keeps what they said: each question takes the next
    // answer given (else the last button, No or Cancel), a message its OK, once it has been open After milliseconds.
    public sealed class Answers : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        public int After;
        /// <summary>
        /// Records when each box was first seen, so After counts from the box's opening rather than
        /// from the timer's start.
        /// </summary>
        private readonly Dictionary<Form, DateTime> _opened = new Dictionary<Form, DateTime>();
        private readonly Queue<DialogResult> _answers;
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };

        public Answers(params DialogResult[] answers)
        {
            _answers = new Queue<DialogResult>(answers);
            _timer.Tick += delegate
            {
                // A form timer still ticks while a modal box runs its own loop, so boxes are found
                // among the modal forms in OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // Buttons are looked for one level below the box's direct children; the text
                    // is its first direct Label.
                    List<Button> buttons = box.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).ToList();
                    Label text = box.Controls.OfType<Label>().FirstOrDefault();
                    if (!_opened.ContainsKey(box))
                    {
                        _opened[box] = DateTime.Now;
                    }
                    // A form with no Label or no buttons is skipped on every tick; a box open less
                    // than After milliseconds is retried on a later tick.
                    if (text == null || buttons.Count == 0 || DateTime.Now < _opened[box].AddMilliseconds(After))
                    {
                        continue;
                    }
                    Seen.Add(box.Text + ": " + text.Text);
                    // A one-button box is clicked without taking from the queue, so queued answers
                    // go only to questions. Single throws if no button carries the chosen result.
                    DialogResult answer = buttons.Count > 1 && _answers.Count > 0 ? _answers.Dequeue() : buttons.Last().DialogResult;
                    buttons.Single(b => b.DialogResult == answer).PerformClick();
                }
            };
            _timer.Start();
        }

        public string Captions
        {
            // Cuts each entry at its first colon: with Seen holding "A: x" and "B: y" this gives
            // "A | B", and with nothing seen an empty string.
            get { return string.Join(" | ", Seen.Select(s => s.Substring(0, s.IndexOf(':')))); }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    // The stand-in font server, on a free port of 127.0.0.1, serving a copy of stubs/fontserver that a test may change.
    public sealed class FontServer : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fontserver-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        private readonly Process _process;

        public FontServer()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(TestDevice.RepoDir, "stubs/fontserver"), "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the stub folder, now under Root.
                string copy = Root + file.Substring(Path.Combine(TestDevice.RepoDir, "stubs/fontserver").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            int port = FreePort();
            Url = "http://127.0.0.1:" + port;
            _process = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + port + " --directory " + Root)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Reading both streams asynchronously keeps the redirected pipes from filling and
            // stalling the server.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Polls up to 100 times, 50 ms apart (about five seconds), until a connection
            // succeeds; the constructor returns either way.
            for (int i = 0; i < 100 && !Listening(port); i++)
            {
                Thread.Sleep(50);
            }
        }

        // An address where nothing answers.
        public static string Down
        {
            get { return "http://127.0.0.1:" + FreePort(); }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener stops at once, so the returned
            // port has nothing bound to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listening(int port)
        {
            try
            {
                // A refused connection raises SocketException, which counts as not listening yet.
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
