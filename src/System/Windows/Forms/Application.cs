/*
 * Exposes process-wide paths and run-loop helpers for a WinForms-style API on top of AppKit. The
 * static constructor seeds ExecutablePath and StartupPath from the main bundle. SetPara or the
 * property setters can later overwrite them, and the remaining static members forward to
 * NSApplication or the current NSRunLoop.
 */
using System;
using AppKit;
using Foundation;
using System.IO;

namespace System.Windows.Forms
{
    public class Application
    {
        protected static string mExecutablePath;
        protected static string mStartupPath;

        static Application()
        {
            mExecutablePath = string.Empty;
            mStartupPath = string.Empty;

            // Any exception is written to the console. The fields then keep whatever was assigned
            // before it, starting from the empty strings above.
            try {            
                if (NSBundle.MainBundle != null) {
                    mExecutablePath = NSBundle.MainBundle.ExecutablePath;
                    mStartupPath = NSBundle.MainBundle.BundlePath;

                    string _exePath_filename = Path.GetFileName(mExecutablePath);
                    string _exePath_path = Path.GetDirectoryName(mExecutablePath);

                    // Replace removes each suffix wherever it occurs in the name, so "Tool.exe"
                    // becomes "Tool" before being joined back onto its directory.
                    _exePath_filename = _exePath_filename.Replace(".exe", "")
                        .Replace(".dll", "")
                        .Replace(".vshost", "")
                        .Replace(".app", "");

                    mExecutablePath = Path.Combine(_exePath_path, _exePath_filename);
                }
            } catch (Exception _e) {
                Console.WriteLine(_e.ToString());
            }
        }

        public static void SetPara(string[] arrPara)
        {
            // A null or empty array leaves both paths unchanged.
            if (arrPara == null || arrPara.Length < 1) {
                return;
            }
            mExecutablePath = arrPara[0];
            // The static constructor uses the bundle path, but here the startup path is the
            // directory of the first argument.
            mStartupPath = Path.GetDirectoryName(mExecutablePath);
        }

        public static string ExecutablePath {
            get { return mExecutablePath; }
            set { mExecutablePath = value; }
        }

        public static string StartupPath {
            get { return mStartupPath; }
            set { mStartupPath = value; }
        }

        public static void DoEvents()
        {
            //do nothing
        }

        public static System.Collections.Generic.List<NSView> OpenForms
        {
            get {
                System.Collections.Generic.List<NSView> list = new System.Collections.Generic.List<NSView>();

                // The windows are read inside a main-thread callback, and each one is mapped to a
                // view through GetForm.
                NSApplication.SharedApplication.InvokeOnMainThread(delegate ()
                {
                    foreach (var window in NSApplication.SharedApplication.Windows)
                    {
                        list.Add(window.GetForm());
                    }                
                }
                );

                return list;
            }
        }

        public static void Run()
        {
            Foundation.NSRunLoop.Current.Run ();
        }

        public static void Exit()
        {
            // Kill is reached only if Terminate returns control to this method.
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);

            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        public static void SetActivationPolicy(NSApplicationActivationPolicy policy)
        {
            // Looks up a non-public instance method by name. If NSApplication has no such method,
            // the call does nothing.
            var methodInfo = typeof(NSApplication).GetMethod("ExtendPolicy",
                                  System.Reflection.BindingFlags.Instance |
                                  System.Reflection.BindingFlags.NonPublic);

            if (methodInfo == null) {
                return;
            }
            methodInfo.Invoke(NSApplication.SharedApplication, new object[] { policy });
        }
    }
}
