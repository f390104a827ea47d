/*
 * Makes sure the process runs as administrator, relaunching itself with the "runas" verb if it is
 * not. When elevated, it tries four registry INSTALL keys in a fixed order and puts the first
 * key's Path value in front of the current Path. It then runs a fixed-name installer with that
 * combined Path and waits for it to finish.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;

namespace Unity11hotfixPatcher
{
    class Program
    {
        static void Main(string[] args)
        {
            if (!IsAdministrator())
            {
                //restart app as administrator
                string exe = Process.GetCurrentProcess().MainModule.FileName;
                ProcessStartInfo startInfo = new ProcessStartInfo(exe);
                startInfo.Verb = "runas";
                // The non-elevated instance returns right after starting the elevated copy and
                // does not wait for it.
                Process.Start(startInfo);
            }
            else
            {
                // Each ?? is tried only if the key before it is missing, so when several editions
                // are installed the XL key wins.
                var unityProInstall =
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\WOW6432Node\Schneider Electric\Unity Pro XL\ProductVersion0\INSTALL") ??
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\WOW6432Node\Schneider Electric\Unity Pro L\ProductVersion0\INSTALL") ??
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\WOW6432Node\Schneider Electric\Unity Pro S\ProductVersion0\INSTALL") ??
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\WOW6432Node\Schneider Electric\Unity Pro XLS\ProductVersion0\INSTALL");

                if (unityProInstall == null)
                {
                    Console.WriteLine("Unity Pro Installation not found. Press any key to exit");
                    // This reads a whole line, so it waits for Enter rather than a single key.
                    Console.ReadLine();
                    return;
                }

                string currentPath = Environment.GetEnvironmentVariable("Path");
                // An install Path of C:\X and a current Path of C:\Windows give "C:\X;C:\Windows",
                // so the install folder is searched first.
                string newPath = $"{unityProInstall.GetValue("Path")};{currentPath}";

                Console.WriteLine("New path :" + newPath);

                Console.WriteLine("Please make sure UnityPro_V110_HF_PES_Adaptation2.exe is in current path. Press any key to start installation.");
                Console.ReadLine();

                var startInfo = new ProcessStartInfo("UnityPro_V110_HF_PES_Adaptation2.exe");
                // Replacing the child's environment only takes effect because UseShellExecute is
                // false on the next line.
                startInfo.EnvironmentVariables["Path"] = newPath;
                startInfo.UseShellExecute = false;
                startInfo.Verb = "runas";

                try
                {
                    Process installer = new Process { EnableRaisingEvents = true, StartInfo = startInfo };

                    installer.Start();
                    installer.WaitForExit();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    // The exception is printed and then rethrown, so a failed launch still ends
                    // the program with an error.
                    throw;
                }
            }
        }
        private static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
