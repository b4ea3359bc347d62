using System;
using ProService;

namespace ServiceClient
{
    /// <summary>
    /// Sends one request to a service opened with MyService.OpenService, as the PowerPoint add-in does,
    /// and prints the reply. Usage: ServiceClient.exe NAME KEY[=VALUE] ...
    /// A value that is a whole number is sent as an int (as Commit reads it).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: ServiceClient.exe NAME KEY[=VALUE] ...");
                return 2;
            }
            Param p = new Param();
            for (int i = 1; i < args.Length; i++)
            {
                string[] kv = args[i].Split(new char[] { '=' }, 2);
                int n;
                if (kv.Length < 2) p.Pa[kv[0]] = "";
                else if (int.TryParse(kv[1], out n)) p.Pa[kv[0]] = n;
                else p.Pa[kv[0]] = kv[1];
            }
            Param res = MyService.GetService(args[0]).Request(p);
            if (res == null)
            {
                Console.WriteLine("(no reply)");
                return 1;
            }
            foreach (var kv in res.Pa) Console.WriteLine(kv.Key + " = " + kv.Value);
            return 0;
        }
    }
}
