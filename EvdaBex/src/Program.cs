/*
 * With first argument "U", installs the FentaTec cabinet through wceload, then runs the installed
 * program and waits for it to exit; any other argument, or none, does nothing.
 */
namespace EvdaBex
{
    class Program
    {
        static void Main(string[] args)
        {
            if(args.Length==0)
            {
                return;
            }
            if (args[0] == "U")
            {
                System.Diagnostics.Process install = System.Diagnostics.Process.Start("\\Windows\\wceload.exe", "\\FentaTec.CAB");
                // Waiting here ensures the cabinet has finished installing before its program is
                // started.
                install.WaitForExit();
                System.Diagnostics.Process fentaTec = System.Diagnostics.Process.Start("\\Program Files\\FentaTec\\FentaTec.exe", "");
                fentaTec.WaitForExit();
            }
        }
    }
}
