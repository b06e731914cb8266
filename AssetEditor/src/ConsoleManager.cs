using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Asset_Editor
{
    /// <summary>
    /// Opens a console window for the unpack log and closes it again.
    /// </summary>
    public static class ConsoleManager
    {
        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        public static void Show()
        {
            AllocConsole();
            // The writer is made anew, so a console opened a second time is reached too.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }

        public static void Hide()
        {
            FreeConsole();
        }
    }
}
