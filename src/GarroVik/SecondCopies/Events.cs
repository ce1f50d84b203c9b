/*
 * Declares four callback signatures: two take a plain string, one takes page-load arguments, and
 * one takes an operation name plus a JSON token.
 */
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public delegate void TriggerNavigatingDelegate(string args);

    public delegate void TriggerPageLoadedDelegate(PageLoadedEventArgs args);

    public delegate void TriggerActiveDelegate(string operation, JToken args);

    public delegate void TriggerSMSDelegate(string args);
}
