/*
 * Holds one message tied to an AirDevice, with sender, type, content, account and tag kept as
 * plain text.
 */
using System;

namespace GarroVik
{
	public class AirMsgBase
	{
		private AirDevice mDevice;
		public int PID;
		/// <summary>
		/// From and PType start at "-1" until a caller sets them, and Content, AccountID and Tag
		/// start empty.
		/// </summary>
		private string mFrom = "-1";
		private string mPType = "-1";
		private string mContent = "";
		private string mAccountID = "";
		private string mTag = "";
		/// <summary>
		/// New messages are marked for database insertion unless a caller clears this.
		/// </summary>
		private bool mNeedInsertToDb = true;

		public AirMsgBase(AirDevice dev)
		{
			mDevice = dev;
		}

		public string Tag
		{
			get { return mTag; }
			set { mTag = value; }
		}

		public string AccountID
		{
			get { return mAccountID; }
			set { mAccountID = value; }
		}

		public string Content
		{
			get { return mContent; }
			set { mContent = value; }
		}

		public string From
		{
			get { return mFrom; }
			set { mFrom = value; }
		}

		public AirDevice Device
		{
			get { return mDevice; }
			set { mDevice = value; }
		}

		public string PType
		{
			get { return mPType; }
			set { mPType = value; }
		}

		/// <summary>
		/// Stamped with the local time when the object is created.
		/// </summary>
		public DateTime Date = DateTime.Now;

		public bool NeedInsertToDb
		{
			get { return mNeedInsertToDb; }
			set { mNeedInsertToDb = value; }
		}
	}
}
