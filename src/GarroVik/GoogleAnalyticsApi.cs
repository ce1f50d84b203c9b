using System;
using System.Collections.Generic;
using System.Linq;

namespace GarroVik
{
	/// <summary>
	/// google analytics api.
	/// </summary>
	public static partial class GoogleAnalyticsApi
	{
		/// <summary>
		/// Tracks the event.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <param name="action">Action.</param>
		/// <param name="label">Label.</param>
		/// <param name="value">Value.</param>
		public static void TrackEvent(string category, string action, string label,  int? value = null)
		{
			// Every failure, including the argument checks in HandleRequest, is swallowed here, so
			// tracking never throws to the caller.
			try
            {
				HandleRequest(HitType.Event, category, action, label, value);
			}
			catch (Exception)
            {
            }
		}

		/// <summary>
		/// Tracks the pageview.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <param name="action">Action.</param>
		/// <param name="label">Label.</param>
		/// <param name="value">Value.</param>
		public static void TrackPageview(string category, string action, string label,  int? value = null)
		{
			try
			{
				HandleRequest(HitType.PageView, category, action, label, value);
			}
			catch (Exception)
			{
            }
		}

		/// <summary>
		/// Handles the request.
		/// </summary>
		/// <param name="hitType">Hit type.</param>
		/// <param name="category">Category.</param>
		/// <param name="action">Action.</param>
		/// <param name="label">Label.</param>
		/// <param name="value">Value.</param>
		static void HandleRequest(HitType hitType,  string category, string action, string label,  int? value = null)
		{
			// Empty counts as missing: category and action fill "an" and "av", which every hit
			// carries.
			if (string.IsNullOrEmpty(category))
			{
				throw new ArgumentNullException("category");
			}

			if (string.IsNullOrEmpty(action))
			{
				throw new ArgumentNullException("action");
			}

			var buildUrl   = "http://www.google-analytics.com/collect";

			var postData = new Dictionary<string, string>
			{
				{ "v", "1" },
				{ "tid", "UA-XXXXXXXX-X" },
				{"cid", AirConfig.Shares.GACID.ToString() },

				{ "z", hitType.ToString() },
				{ "an", category },
				{ "av", action },

				{"cd", Common.GetChannelID() },
				{"cd1", Common.GetMainScreenSize() },

				{"cd2", Common.GetSoftVersion() },
				{"cd3", AirConfig.Shares.AppType },
				{"cd4", AirHelper.GarroVikSku },
				{"cd5", AirConfig.Shares.CurrentUILanguage},//语言
			};

			// Optional fields get keys only when present, so an empty label sends no "cd6" and a
			// null value sends no "ev".
			if (!string.IsNullOrEmpty(label))
			{
				postData.Add("cd6", label);
			}

			if (value != null)
			{
				postData.Add("ev", value.ToString());
			}

			// Only values are URL-encoded; keys are fixed literals. Each pair is appended as
			// "&key=value", e.g. {"v","1"} adds "&v=1".
			string content =  postData.Aggregate("", (data, next) => string.Format("{0}&{1}={2}", data, next.Key,WebHelper.Shares.UrlEncode(next.Value))).TrimEnd('&');

			WebHelper.Shares.PostStringForGA(buildUrl, content);
		}
	}
}
