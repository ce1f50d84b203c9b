/*
 * Row models for file-deletion tasks. DeleteFileTaskDetailInfo holds one device's result and turns
 * its status and failure code into localized text. DeleteFileTaskInfo holds one file or folder
 * entry. Both derive from NSObject so AppKit code can hold them. device_name falls back to the
 * attached device's name, and group_name to its group.
 */
using AppKit;
using Foundation;
using System;

namespace GarroVik {
	public class DeleteFileTaskDetailInfo : NSObject {
		public AirDevice Device { get; set; }
		public string device_id { get; set; }
		public string task_id { get; set; }
		public int del_status { get; set; }
		public int failed_code { get; set; }
		public string description {
			get {
				try {
					// The text is cached only once it is non-empty. An unmatched status or code
					// therefore yields an empty string that is rebuilt on every read.
					if (_description.IsEmpty()) {
						var tag = "";
						if (del_status == -1) {
							var text = "DT_TaskDetailTableViewStatus_Text".LocalBString().Split('|');
							// Codes pick slots of the '|'-separated localized list. -1 uses slot 7
							// when Device.IsLessVer1020() is true and slot 0 otherwise. Code 7
							// reads slot 8, and code 3 reads slot 3. An index past the list's end
							// gives an empty tag.
							switch (failed_code) {
								case -1:
									if(Device.IsLessVer1020()) {
										tag = text.Length > 7 ? text[7] : "";
									} else {
										tag = text.Length > 0 ? text[0] : "";
									}
									break;
								case -2:
									tag = text.Length > 1 ? text[1] : "";
									break;
								case 2:
									tag = text.Length > 2 ? text[2] : "";
									break;
								case 3:
									tag = text.Length > 3 ? text[3] : "";
									break;
								case 4:
									tag = text.Length > 4 ? text[4] : "";
									break;
								case 5:
									tag = text.Length > 5 ? text[5] : "";
									break;
								case 6:
									tag = text.Length > 6 ? text[6] : "";
									break;
								case 7:
									tag = text.Length > 8 ? text[8] : "";
									break;
							}
						} else if (del_status == 1) {
							tag = "Send_DeleteTaskSucc_Prompt".LocalBString();
						} else if (del_status == 3) {
							tag = "DT_TaskDetailWarn_Text".LocalBString();
						}
						_description = tag.Trim();
					}
				} catch { }
				return _description;
			}
		}
		string _description = "";
		string _device_name = "";

		public DeleteFileTaskDetailInfo() {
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

	public class DeleteFileTaskInfo : NSObject {
		public string filename { get; set; }
		public bool is_dir { get; set; }
		public bool include_dir { get; set; }
		public int path_from { get; set; }
		public bool is_external_sd { get; set; }
		/// <summary>
		/// Taken from GetHashCode, so it is only as distinct as that hash.
		/// </summary>
		public string identifier {
			get {
				return this.GetHashCode().ToString();
			}
		}
	}
}
