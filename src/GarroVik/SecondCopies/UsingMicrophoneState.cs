/*
 * Keeps which device holds the microphone and for which use, and lets only the matching owner and
 * use release it.
 */
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class UsingMicrophoneState
    {
        string deviceID;
        bool isUsing;
        MicrophoneUseType isUsingBy = 0;

        public string DeviceID
        {
            set
            {
                this.deviceID = value;
            }
            get
            {
                return this.deviceID;
            }
        }

        public bool IsUsing
        {
            set
            {
                this.isUsing = value;
            }

            get
            {
                return this.isUsing;
            }
        }

        /// <summary>
        /// Example: device A holds it for use X; Set("B", false, X) is ignored, Set("A", false, Y)
        /// is ignored unless disConnect is true, and Set("A", false, X) releases it. The device ID
        /// is only written on acquire, so it keeps the last owner after release.
        /// </summary>
        public void Set(string deviceId, bool state, MicrophoneUseType useBy, bool disConnect = false)
        {
            if (state == false && this.DeviceID.IsNotEmpty() && this.DeviceID.Compare(deviceId) == false)
                return;

            if (state == false && disConnect == false)
            {
                if (this.isUsingBy != MicrophoneUseType.None && this.isUsingBy != useBy)
                    return;
            }

            this.isUsingBy = useBy;

            if (state)
                this.DeviceID = deviceId;

            this.IsUsing = state;
        }
    }
}
