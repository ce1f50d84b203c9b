/*
 * Records which device is using the microphone; a stop reported by a different device leaves the
 * state unchanged.
 */
namespace GarroVik
{
	public class UsingMicrophoneState
	{
		public string DeviceID { get; set; }

		public bool IsUsing { get; set; }

		public void Set (string deviceId, bool state)
		{
			if (!state && this.DeviceID.IsNotEmpty () && !this.DeviceID.Compare (deviceId))
				return;
			
			if (state)
				this.DeviceID = deviceId;
			this.IsUsing = state;
		}
	}
}
