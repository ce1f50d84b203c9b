/*
 * Contract for a content window. Its lifecycle calls each take ICWindowEventArgs, SendAction
 * passes a named action with untyped arguments, and Window and View expose its AppKit objects.
 * Url, Identify and CurrentDevice tie it to a page and a device.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public interface ICWindow
    {
        void InitControlTitles(ICWindowEventArgs e);

        void Resize(ICWindowEventArgs e);

        void Reload(ICWindowEventArgs e);

        void WhenClose(ICWindowEventArgs e);

        void Active(ICWindowEventArgs e);

        void Deactivate(ICWindowEventArgs e);

        void Load(ICWindowEventArgs e);

        String Url { get; set; }

        String Identify { get; }

        void SendAction(String actionName, params object[] args);

        NSWindow Window { get;}

        NSView View { get;}

        void BecomeResponder();

        bool ShowPushFailedView { get;}

        AirDevice CurrentDevice { get; set; }
    }
}
