/*
 * Builds a notification about remote-control requests and replies from a JSON body. The JSON
 * constructor first runs the parameterless one for defaults, then reads operate, value, icon and
 * userid. It fills fields only when operate is "remote_control" or "remote_control_reply", and
 * leaves the defaults for any other operation. Any exception is logged as a warning and swallowed,
 * so the object can come out partly filled.
 */
using System;
using System.Data;
using System.IO;
using Serilog;
namespace GarroVik
{
	public class AirServerNotify
	{
		string _ID;

		public string ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		string _Icon;

		public string Icon
		{
			get { return _Icon; }
			set { _Icon = value; }
		}

		string _icon_url;

		public string IconUrl
		{
			get { return _icon_url; }
			set { _icon_url = value; }
		}

		string _Title;

		public string Title
		{
			get { return _Title; }
			set { _Title = value; }
		}

		string _Body;

		public string Body
		{
			get { return _Body; }
			set { _Body = value; }
		}

		bool _IsBusy;

		public bool IsBusy
		{
			get { return _IsBusy; }
			set { _IsBusy = value; }
		}

		string _Type;

		public string Type
		{
			get { return _Type; }
			set { _Type = value; }
		}

		string _Date;

		public string Date
		{
			get { return _Date; }
			set { _Date = value; }
		}

		string _State;

		public string State
		{
			get { return _State; }
			set { _State = value; }
		}

		string _Email;

		public string Email
		{
			get { return _Email; }
			set { _Email = value; }
		}

		string _Operate;

		public string Operate
		{
			get { return _Operate; }
			set { _Operate = value; }
		}

		string _Url;

		public string Url
		{
			get { return _Url; }
			set { _Url = value; }
		}

		string _mid;

		public string MID
		{
			get { return _mid; }
			set { _mid = value; }
		}

		/// <summary>
		/// IconUrl, Url and MID are not set here, so they stay null until the JSON constructor
		/// assigns them.
		/// </summary>
		public AirServerNotify()
		{
			ID = "";
			Icon = "";
			Title = "";
			Body = "";
			Type = "normal";
			Date = "";
			State = "normal";
			Email = "";
			Operate = "";
		}

		public AirServerNotify(JsonObject body)
			: this()
		{
			try
			{
				string user = "";
				string device = "";
				string value = "agree";
				string icon = "";
				string userId = "";
				Operate = body.GetString("operate");
				value = body.GetString("value");
				icon = body.GetString("icon");
				userId = body.GetString("userid");
				if (Operate == "remote_control")
				{
					user = body.GetString("user");
					device = body.GetString("device");
					// A request is typed "agree", which sets it apart from replies and from the
					// default "normal".
					Type = "agree";
					Body = string.Format(ResourcesHelper.GetString("##[1]## on ##[2]## want remote control"), user, device);
					// Email joins the email and device fields as email@device, so "a" and "pc"
					// give "a@pc". Url keeps only the email.
					Email = body.GetString("email") + "@" + body.GetString("device");
					Url = body.GetString("email");
					MID = body.GetString("mid");
					if (!userId.IsEmpty() && !icon.IsEmpty())
					{
						// The icon path is the person image cache folder plus userId, a hyphen and
						// the icon's file name. For example, userid "7" with icon "x/p.png" gives
						// "7-p.png" in that folder.
						Icon = Path.Combine(Folder.PersonImageCacheFolder, userId + "-" + Path.GetFileName(icon));
						IconUrl = body.GetString("icon");
					}
				}
				else if (Operate == "remote_control_reply")
				{
					user = body.GetString("user");
					device = body.GetString("device");
					Type = "normal";
					// State takes the raw reply value. Body is set only when that value matches
					// agree or deny, so any other value leaves Body empty.
					State = value;
					if (value.Compare("agree"))
					{
						Body = string.Format(ResourcesHelper.GetString("##[1]## agreed to your remote control request from ##[2]##."), user, device);
					}
					else if (value.Compare("deny"))
					{
						Body = string.Format(ResourcesHelper.GetString("##[1]## refused to agree to your remote control request from ##[2]##."), user, device);
					}
					Email = body.GetString("email") + "@" + body.GetString("device");
					Url = body.GetString("email");
					if (!userId.IsEmpty() && !icon.IsEmpty())
					{
						Icon = Path.Combine(Folder.PersonImageCacheFolder, userId + "-" + Path.GetFileName(icon));
						IconUrl = body.GetString("icon");
					}
				}
			}
			catch (Exception exception)
			{
				Log.Warning(exception, "Object:Icon and PersonImageCache error", new object[0]);
			}
		}
	}
}
