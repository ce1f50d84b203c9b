/*
 * Event data carrying an action key and an untyped value, raised through WebRSEventHandler.
 */
using System;

namespace GarroVik
{
    public class WebRSActionEventArg : EventArgs
    {
        public string ActionKey { get; set; }
        public object Value { get; set; }
    }
}
