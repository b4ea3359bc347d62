using System;

namespace ClearAddins
{
    /// <summary>
    /// Deletes the PowerPoint add-in key NAME of every user in HKEY_USERS.
    /// Usage: ClearAddins.exe NAME
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: ClearAddins.exe NAME");
                return 2;
            }
            Install.Install.ClearUserAddins(args[0]);
            Console.WriteLine("Cleared add-in key '" + args[0] + "' of every user.");
            return 0;
        }
    }
}
