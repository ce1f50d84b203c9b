/*
 * Contract for the main window: the dock badge, notify controllers added and removed by identifier
 * string, display of a notify panel, and a web login that takes an account id, an email and a
 * token.
 */
using System;
using AppKit;

namespace GarroVik
{
    public interface IMainWindow
    {
        void ShowDockTipcount(Boolean loadTipCount);
        NSWindow MainWindow { get; }
        bool WindowIsLoaded { get; }
        void AddNotifyController(String identifier, NSWindowController controller);
        void RemoveNotifyController(String identifier);
        void DisplayNotifyWindow(NSPanel panel);
        void LoginFromWeb(string accountId, string email, string token);
    }
}
