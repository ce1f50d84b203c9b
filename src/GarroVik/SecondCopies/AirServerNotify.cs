/*
 * Builds a friend notification from a server JSON message, choosing the text and fields by its uri
 * value. A friend request gets type 1 and a reply to one gets type 0. In both cases the localized
 * body is filled with the sender's nickname and mail. Other uri values leave the defaults from the
 * parameterless constructor.
 */
using System;
using System.IO;
using System.Text;

namespace GarroVik
{
	public class AirServerNotify
	{
		public string ID { get; set; }
		public string Icon { get; set; }
		public string IconUrl { get; set; }
		public string Title { get; set; }
		public string Body { get; set; }
		public bool IsBusy { get; set; }
		public string Type { get; set; }
		public string Date { get; set; }
		public string State { get; set; }
		public string Email { get; set; }
		public string Operate { get; set; }
		public string Url { get; set; }
		public string MID { get; set; }

		/// <summary>
		/// IconUrl, Url and MID are not set here and stay null until a case below fills them.
		/// </summary>
		public AirServerNotify()
		{
			ID = "";
			Icon = "";
			Title = "";
			Body = "";
			Type = "0";
			Date = "";
			State = "0";
			Email = "";
			Operate = "";
		}

		public AirServerNotify(JsonObject body) : this()
		{
			try
			{
				string name = "";
				string email = "";
				string status = "1";
				string favatar = "";
				string favatarTime = "";

				Operate = body.GetString("uri");
				status = body.GetString("status");
				favatar = body.GetString("favatar");
				favatarTime = body.GetString("favatar_time");

				switch (Operate)
				{
				case "/friend/addreq/":
					name = body.GetString("fnickname");
					email = body.GetString("fmail");

					Type = "1";
					Body = string.Format(ResourcesHelper.GetString("Notify_Friend_Verify_Add"), name, email);
					// Email joins the friend id and mail with a caret, so id 12 and mail m give
					// "12^m".
					Email = body.GetString("fid") + "^" + body.GetString("fmail");
					Url = body.GetString("fid");
					MID = body.GetString("mid");

					if (!favatar.IsEmpty() && !favatarTime.IsEmpty())
					{
						// The cached icon name is the avatar time, an underscore and the avatar
						// file name, so time 100 and .../a.jpg give 100_a.jpg. Both values must be
						// present.
						Icon = Path.Combine(Folder.PersonImageCacheFolder, favatarTime + "_" + Path.GetFileName(favatar));
						IconUrl = body.GetString("favatar");
					}

					break;
				case "/friend/addresp/":
					name = body.GetString("fnickname");
					email = body.GetString("fmail");
					Type = "0";
					State = status;
					// A status other than 1 or 2 leaves Body empty.
					if (status.Compare("1"))
					{
						Body = string.Format(ResourcesHelper.GetString("Notify_Friend_Verify_Accept"), name, email);
					}
					else if (status.Compare("2"))
					{
						Body = string.Format(ResourcesHelper.GetString("Notify_Friend_Verify_Refuse"), name, email);
					}

					Email = body.GetString("fid") + "^" + body.GetString("fmail");
					Url = body.GetString("fid");
					if (!favatar.IsEmpty() && !favatarTime.IsEmpty())
					{
						Icon = Path.Combine(Folder.PersonImageCacheFolder, favatarTime + "_" + Path.GetFileName(favatar));
						IconUrl = body.GetString("favatar");
					}
					break;
				}
			}
			catch (Exception ex)
			{
				// Errors are logged, and the object keeps whatever was set before the failure.
				Log.Warning(ex, "AirServerNotify");
			}
		}
	}
}
