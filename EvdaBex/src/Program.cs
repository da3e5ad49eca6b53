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
            string str = args[0];
            if (str == "U")
            {
                System.Diagnostics.Process pro = System.Diagnostics.Process.Start("\\Windows\\wceload.exe", "\\FentaTec.CAB");
                pro.WaitForExit();
                System.Diagnostics.Process pro1 = System.Diagnostics.Process.Start("\\Program Files\\FentaTec\\FentaTec.exe", "");
                pro1.WaitForExit();
            }
        }
    }
}
