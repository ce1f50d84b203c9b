using Newtonsoft.Json;
namespace GarroVik
{
	/// <summary>
	/// 发送事件总线类,进行消息的事件发送
	/// </summary>
	public class AirMirrorEventBusArgs
	{
		/// <summary>
		/// Carries which device a mirroring event concerns, the event type string and whether
		/// mirroring is running.
		/// </summary>
		private AirDevice device;

		/// <summary>
		/// Gets or sets the device.
		/// </summary>
		/// <value>The device.</value>
		public AirDevice Device
		{
			get
			{
				return device;
			}
			set
			{
				device = value;
			}
		}

		private string eventType;
		/// <summary>
		/// Gets or sets the type of the event.
		/// </summary>
		/// <value>The type of the event.</value>
		public string EventType
		{
			get
			{
				return eventType;
			}
			set
			{
				eventType = value;
			}
		}

		private bool isRunning;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is running.
		/// </summary>
		/// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
		public bool IsRunning
		{
			get
			{
				return isRunning;
			}
			set
			{
				isRunning = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AirMirrorEventBusArgs"/> class.
		/// </summary>
		/// <param name="device">Device.</param>
		/// <param name="eventType">Event type.</param>
		/// <param name="isRunning">If set to <c>true</c> is running.</param>
		public AirMirrorEventBusArgs(AirDevice device, string eventType, bool isRunning)
		{
			Device = device;
			EventType = eventType;
			IsRunning = isRunning;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="AirMirrorEventBusArgs"/> class.
		/// </summary>
		/// <param name="device">Device.</param>
		/// <param name="eventType">Event type.</param>
		public AirMirrorEventBusArgs(AirDevice device, string eventType)
		{
			Device = device;
			EventType = eventType;
		}
	}
}
