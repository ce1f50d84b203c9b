/*
 * Carries one plain message: its source, source device, type, timestamp, content, the sending
 * account's ID and tag, a PID field and a database-insert flag. The constructor gives every string
 * property a non-null default, and stores the device as given.
 */
using System;


namespace GarroVik
{
	/// <summary>
	/// 纯消息，无装饰。
	/// </summary>
	public class AirMsgBase
	{
		string _from;

		/// <summary>
		/// 消息来源。
		/// </summary>
		public string From
		{
			get { return _from; }
			set { _from = value; }
		}

		AirDevice _device;

		/// <summary>
		/// 消息来源的设备对象。
		/// </summary>
		public AirDevice Device
		{
			get { return _device; }
			set { _device = value; }
		}

		string _p_type;

		public string PType
		{
			get { return _p_type; }
			set { _p_type = value; }
		}

		public DateTime Date;

		string _content;

		/// <summary>
		/// 消息内容。
		/// </summary>
		public string Content
		{
			get { return _content; }
			set { _content = value; }
		}

		string _accountID;

		/// <summary>
		/// 发送消息的账号的 ID。
		/// </summary>
		public string AccountID
		{
			get { return _accountID; }
			set { _accountID = value; }
		}

		string _account_tag;

		/// <summary>
		/// 发送消息的账户的昵称或者 email。
		/// </summary>
		public string Tag
		{
			get { return _account_tag; }
			set { _account_tag = value; }
		}

		public int PID;

		bool _need_insert_to_db;

		public bool NeedInsertToDb
		{
			get { return _need_insert_to_db; }
			set { _need_insert_to_db = value; }
		}

		public AirMsgBase(AirDevice dev)
		{
			_from = "-1";
			_p_type = "-1";
			// Date is stamped with local time when the object is built, and keeps that value
			// unless it is overwritten later.
			Date = DateTime.Now;
			_content = "";
			_accountID = "";
			_account_tag = "";
			// Defaults to true, so every new message is marked for database insertion unless the
			// flag is cleared.
			_need_insert_to_db = true;

			_device = dev;
		}
	}
}
