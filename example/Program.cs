using System;

namespace MineBex
{
    /// <summary>
    /// The example: Outlook's part as the host of MineBex. Opens the profile folder named on the
    /// command line, then reads commands from standard input until quit or its end.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            OutlookHost host = new OutlookHost(args[0]);
            host.PrintButtons();
            host.PrintFolders();

            string line;
            while (host.Running && (line = Console.ReadLine()) != null)
            {
                try
                {
                    host.Run(line.Trim());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
            if (host.Running)
            {
                host.Run("quit");
            }
        }
    }
}
