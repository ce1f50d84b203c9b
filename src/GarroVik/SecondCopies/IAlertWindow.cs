/*
 * Contract for an alert window tied to an NSWindow: title and text, a bool confirm call, and flags
 * for modal and child display.
 */
using System;
using AppKit;

namespace GarroVik
{
    public interface IAlertWindow
    {
        NSWindow DocWindow { get; set; }
        Boolean ConfirmShow();
        Boolean IsLoaded { get; set; }
        String Title { get; set; }
        String MessageText { get; set; }
        bool IsRunModal { get; set; }
        void OnShow();
        bool AddChild { get; set; }
    }
}
