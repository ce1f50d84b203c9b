/*
 * Carries a JSON object and a numeric window id as event data; both are plain settable properties
 * with no checks.
 */
using System;

namespace GarroVik
{
    public class ShowServicesErrorTipEventArgs : EventArgs
    {
        private JsonObject _jsonObject;
        private long _windowId;

        public JsonObject JsonObject
        {
            get => _jsonObject;
            set => _jsonObject = value;
        }

        public long WindowId
        {
            get => _windowId;
            set => _windowId = value;
        }
    }
}
