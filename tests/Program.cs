using System.Windows.Forms;

namespace FentaTec.Tests
{
    // Runs a job that ends the program in a process of its own, for the test that watches it:
    // `FentaTec.Tests.exe softreset` taps the soft reset button and answers Yes; `restoretwice` restores the
    // default fonts twice and cancels each timed reset after three and a half seconds.
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "softreset")
            {
                Form main = TestDevice.OpenMain();
                using (new Answers(DialogResult.Yes))
                {
                    TestDevice.Tap(TestDevice.Item<StedySoft.SenseSDK.SensePanelButtonItem>(main, "Перезагрузить устройство"));
                }
            }
            else if (args.Length == 1 && args[0] == "restoretwice")
            {
                Form main = TestDevice.OpenMain();
                Control restore = TestDevice.Item<StedySoft.SenseSDK.SensePanelButtonItem>(main, "Восстановить шрифты по умолчанию");
                using (new Answers { After = 3500 })
                {
                    TestDevice.Tap(restore);
                    TestDevice.Tap(restore);
                }
            }
        }
    }
}
