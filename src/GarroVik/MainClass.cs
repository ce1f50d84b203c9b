/*
 * Starts the AppKit application and, if it throws, cleans up and records the crash. The cleanup
 * logs out of the shared socket only when it is connected, appends the exception to a crash file,
 * then logs it as fatal. Each helper swallows its own exceptions, so one failing step doesn't
 * block the next.
 */
using System;
using System.Net.Sockets;
using SeldeVia;
using System.IO;
using Serilog;

namespace GarroVik
{
    class MainClass
    {
        static void Main(string[] args)
        {
            try
            {
                // Init must run before Main, which runs the application's event loop.
                AppKit.NSApplication.Init();
                AppKit.NSApplication.Main(args);
            }
            catch(System.Exception ex)
            {
                logout();
                writeError(ex);
                Log.Fatal(ex, "Main");
            }
        }

        static void writeError(Exception ex)
        {
            try
            {
                // The true argument opens the file in append mode, so earlier crash entries are
                // kept.
                using (StreamWriter fs = new StreamWriter(Path.Combine(Folder.DocumentFolder, "Crashed.dat"), true))
                {
                    fs.WriteLine(string.Format("-- Time:{0}, Ver:{1} --", System.DateTime.Now.ToString(), Common.GetSoftVersion(true)));
                    fs.WriteLine("Function Name: Main");
                    fs.WriteLine(ex.ToString());
                    fs.WriteLine();
                    fs.Flush();
                }
            }
            catch
            {
            }
        }

        private static void logout()
        {
            try
            {
                if (AirSocket.ShareInstance.IsConnected)
                {
                    AirSocket.ShareInstance.Logout();
                }
            }
            catch { }
        }
    }
}
