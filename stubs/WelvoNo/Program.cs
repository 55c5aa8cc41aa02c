// Stand-in for the companion program "IxleTro E-mail Shredder" (WelvoNo.exe), which holds the
// licence and shreds. When run it records its own folder in the App Paths key, as its installer
// would, and opens its window: a file named after its class in the user32 stand-in's folder
// (USER32_WINDOWS), which stays open after it returns. It answers every message with 0, so it
// always refuses the licence, and it shreds nothing.
using System;
using System.IO;
using Microsoft.Win32;

namespace WelvoNo
{
    public static class Program
    {
        public static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IxleTro Security\Paths\App Paths").SetValue("IxleTro E-mail Shredder", folder);

            string windows = Environment.GetEnvironmentVariable("USER32_WINDOWS");
            if (string.IsNullOrEmpty(windows))
            {
                windows = "/tmp/user32-windows";
            }
            Directory.CreateDirectory(windows);
            File.AppendAllText(Path.Combine(windows, "IxleTro E-mail Shredder"), "");
        }
    }
}
