/*
 * Row models for sending files to devices. SendFileTaskDetailInfo holds one device's result, and
 * its download_status selects a localized status text. SendFileTaskInfo holds one send task with
 * counts of files, failures, warnings, in-progress and successful sends. From those counts it
 * derives whether it can be selected and two summary strings, checking in-progress before
 * failures. Each string comes from a '|'-separated localized list. Every index is bounds-checked
 * and falls back to an empty string.
 */
using AppKit;
using Foundation;
using System;

namespace GarroVik {
	public class SendFileTaskDetailInfo : NSObject {
		public AirDevice Device { get; set; }
		public string device_id { get; set; }
		public string task_id { get; set; }
		public int download_status { get; set; }
		public string description {
			get {
				// The text is cached once non-empty. Unlike the deletion counterpart, no try/catch
				// guards this getter.
				if (_description.IsEmpty()) {
					var text = "SendFiles_TaskDetailTableViewStatus_Text".LocalBString().Split('|');
					string tag = "";
					// Status 2 reads slot 7. Status -4 reads slot 8 when a device is set and
					// IsLessVer1012() is true, and slot 5 otherwise. For example, -3 reads slot 4.
					// An unlisted status leaves the tag empty, so nothing is cached.
					switch (download_status) {
						case 0:
							tag = text.Length > 0 ? text[0] : "";
							break;
						case 1:
							tag = text.Length > 1 ? text[1] : "";
							break;
						case 2:
							tag = text.Length > 7 ? text[7] : "";
							break;
						case -1:
							tag = text.Length > 2 ? text[2] : "";
							break;
						case -2:
							tag = text.Length > 3 ? text[3] : "";
							break;
						case -3:
							tag = text.Length > 4 ? text[4] : "";
							break;
						case -4:
							if (Device != null && Device.IsLessVer1012()) {
								tag = text.Length > 8 ? text[8] : "";
							} else {
								tag = text.Length > 5 ? text[5] : "";
							}
							break;
						case -5:
							tag = text.Length > 6 ? text[6] : "";
							break;
					}
					_description = tag;
				}
				return _description;
			}
		}
		string _description = "";
		string _device_name = "";
		public SendFileTaskDetailInfo() {
			device_name = "";
			device_id = "";
		}
		public string device_name {
			get {
				if (_device_name.IsEmpty() && Device != null) return Device.Name;
				return _device_name;
			}
			set {
				_device_name = value;
			}
		}
		public string group_name {
			get {
				if (Device != null) return Device.GroupName;
				return "";
			}
		}
	}

	public class SendFileTaskInfo : NSObject {
		/// <summary>
		/// Sets the text fields used elsewhere to empty; create_time stays null.
		/// </summary>
		public SendFileTaskInfo(bool isInitial = false) {
			task_id = "";
			filename = "";
			auth_time = "";
			IsInitial = isInitial;
		}

		public bool sel { get; set; }
		public string filename { get; set; }
		public int file_count { get; set; }
		public int fail { get; set; }
		public int warn { get; set; }
		public string auth_time { get; set; }
		public string create_time { get; set; }
		public int distributing { get; set; }
		public int success { get; set; }
		public string task_id { get; set; }
		public bool IsInitial { get; set; }
        public int RefreshCount { get; set; }
        public bool IsDistributing { get; set; }
        public bool QuerySuccess { get; set; }
        public bool IsLoading { get; set; }

		/// <summary>
		/// In-progress takes precedence over failure. With distributing 1 and fail 2 the result is
		/// slot 1. With distributing 0 and fail 2, slot 0 is used as a format string with 2 as its
		/// argument. With neither, the result is slot 2.
		/// </summary>
		public string SendFailDescription {
			get {
				bool isLoading = distributing > 0;
				bool isFail = fail > 0;
				string description = "";
				var sendFailDescriptionText = "SendFiles_HistoryTask_Status_Text".LocalBString().Split('|');
				if (isLoading) {
					description = sendFailDescriptionText.Length > 1 ? sendFailDescriptionText[1] : "";
				} else if (isFail) {
					description = sendFailDescriptionText.Length > 0 ? string.Format(sendFailDescriptionText[0], fail) : "";
				} else {
					description = sendFailDescriptionText.Length > 2 ? sendFailDescriptionText[2] : "";
				}
				return description;
			}
		}

		/// <summary>
		/// Selectable only while no send is still in progress.
		/// </summary>
		public bool CanSelected {
			get {
				return distributing == 0;
			}
		}

		/// <summary>
		/// Checks in-progress, then failures, then warnings, and falls back to slot 2. Counts are
		/// appended in parentheses: fail 3 gives slot 0 followed by (3). warn 2 with no failures
		/// gives slot 3 followed by (2), but only when the list has at least four slots.
		/// </summary>
		public string deltaskfaildescripton {
			get {
				bool isLoading = distributing > 0;
				bool isFail = fail > 0;
				bool isPart = warn > 0;
				string description = "";
				var descriptionText = "DT_HistoryTask_Status_Text".LocalBString().Split('|');
				if (isLoading) {
					description = descriptionText.Length > 1 ? descriptionText[1] : "";
				} else if (isFail) {
					description = descriptionText.Length > 0 ? string.Format("{0}({1})", descriptionText[0], fail) : "";
				} else if (isPart ) {
					description = descriptionText.Length >= 4 ? string.Format("{0}({1})", descriptionText[3], warn) : "";
				} else {
					description = descriptionText.Length >= 3 ? descriptionText[2] : "";
				}
				return description;
			}
		}
	}
}
