using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// The part of AirSocket that the rest of the built set (AirSocket.cs, .Receive, .PushMessages, .Callbacks,
	/// .Friend) lacks: members its callers use. Taken from the second copy (SecondCopies/AirSocket*.cs) where it has them
	/// (BizUser, RSUser, AccountID, the RS groups), written from the callers otherwise.
	/// </summary>
	public partial class AirSocket : NSObject
	{
		private AirRSUser m_rsUser = null;

		/// <summary>
		/// The business account. The second copy keeps it as BizUser; in this set it is User.
		/// </summary>
		public AirUser BizUser
		{
			get { return User; }
			set { User = value; }
		}

		/// <summary>
		/// The remote-support account, created empty on first read. The previous one is disposed
		/// before it is replaced.
		/// </summary>
		public AirRSUser RSUser
		{
			get
			{
				if (m_rsUser == null)
				{
					m_rsUser = new AirRSUser();
				}
				return m_rsUser;
			}
			set
			{
				if (m_rsUser != null)
				{
					m_rsUser.Dispose(false);
				}
				m_rsUser = value;
			}
		}

		public string AccountID => User?.AccountId ?? m_rsUser?.AccountId ?? "";

		public string Biz_DeviceID => DeviceID;

		public string RS_Device_ID => RS_DeviceID;

		public List<AirDevice> BizDevices => UserDevices;

		public List<AirDevice> RSDevices => RSUser.Devices;

		/// <summary>
		/// The signed-in user's device groups, reloaded with the device list.
		/// </summary>
		public List<BusinessItem> UserDeviceGroups { get; set; }

		public List<BusinessItem> RSDeviceGroups
		{
			get { return m_rsUser?.DeviceGroups; }
			set
			{
				if (m_rsUser != null)
				{
					m_rsUser.DeviceGroups = value;
				}
			}
		}

		public int DeviceCount => UserDevices.Count;

		/// <summary>
		/// Unread counts behind the red badges: system messages and nearby devices.
		/// </summary>
		public int TipCountOfSystem { get; set; }

		public int TipCountOfNearby { get; set; }

		public bool PushIsWorking => PushConnectState == AirPushConnectState.Connected;
	}
}
