/*
 * Holds the relative request paths and query templates used to talk to a device, plus a few bare
 * keys and two Android media content URIs. The class has no logic: each field is just text. Most
 * entries contain .NET composite-format placeholders such as {0}, which become a concrete path
 * only after arguments are substituted by index. The number and order of those arguments differ
 * from entry to entry, and nothing here validates, encodes or joins the paths to a host.
 */
namespace GarroVik
{
	/// <summary>
	/// Mixes const fields, whose text is copied into calling code at compile time, with public
	/// static non-readonly fields, which any code can reassign at runtime so that every later
	/// reader sees the new value.
	/// </summary>
	public static class AirPhoneInterface
	{
		/// <summary>
		/// A bare key with no slashes or placeholders, unlike the path entries that follow.
		/// </summary>
		public const string CONST_BIZ_SAFE_MODE_INFO = "biz_safe_mode_info";

		/// <summary>
		/// The server info request and response paths differ only in the final segment. These
		/// /cfunc/ entries have no query string and no placeholders, so they can be used exactly as
		/// written.
		/// </summary>
		public const string CONST_SERVER_INFO_REQUEST = "/cfunc/server_info_request/";

		public const string CONST_SERVER_INFO_RESPONSE = "/cfunc/server_info_response/";

		public const string CONST_LOGIN_SUB_MSG = "/cfunc/login_sub_msg/";

		public const string CONST_LOGOUT_SUB_MSG = "/cfunc/logout_sub_msg/";

		public const string CONST_UPDATE_DEVICE_NAME = "/cfunc/update_device_name/";

		public const string CONST_PASSWORD_CHANGE = "/cfunc/password_change/";

		public const string CONST_KNOCKOUT = "/cfunc/knockout/";

		public const string CONST_BIZ_STATUS_CHANGE_MSG = "/cfunc/biz_status_change_msg/";

		public const string CONST_RS_STATUS_CHANGE_MSG = "/cfunc/rs_status_change_msg/";

		public const string CONST_DATAFLOW = "/cfunc/dataflow/";

		/// <summary>
		/// The /bind_state/, /tmsg/ and /clipboard/ paths likewise take no arguments.
		/// </summary>
		public const string CONST_BIND_STATE_CHANGED = "/bind_state/changed/";

		public const string CONST_TMSG_CONTENT = "/tmsg/content/";

		/// <summary>
		/// Android MediaStore content URIs for external video and image media. They are kept
		/// verbatim and are full URIs, not relative paths like the rest.
		/// </summary>
		public const string CONST_EXTERNAL_VIDEO_MEDIA = "content://media/external/video/media";

		public const string CONST_EXTERNAL_IMAGES_MEDIA = "content://media/external/images/media";

		public const string CONST_CLIPBOARD = "/clipboard/";

		/// <summary>
		/// This is the only const that is a template: {0} becomes the touch_rotate value. For
		/// example, formatting it with 1 gives /sdctl/webrtc/rotate_config/?touch_rotate=1.
		/// </summary>
		public const string CONST_ROTATE_CONFIG = "/sdctl/webrtc/rotate_config/?touch_rotate={0}";

		/// <summary>
		/// The two kiosk and safe-mode paths take no arguments.
		/// </summary>
		public static string Url_Exit_Kiosk_Mode = "/sdctl/comm/exit_kiosk_mode/";

		public static string Url_Set_Safe_Mode = "/sdctl/comm/set_safe_mode/";

		/// <summary>
		/// Takes three arguments in the order d, position, direction. With fewer than three,
		/// string.Format throws FormatException when it reaches {2}.
		/// </summary>
		public static string Url_Perform_Gesture = "/sdctl/comm/perform_gesture/?d={0}&position={1}&direction={2}";

		public static string Url_Perform_Action = "/sdctl/comm/perform_action/?d={0}&action={1}";

		/// <summary>
		/// Most single-argument templates put the caller's d value at {0} as their only query
		/// parameter.
		/// </summary>
		public static string URL_GET_NONROOT_PARAMETER = "/sdctl/comm/get_nonroot_parameter/?d={0}";

		public static string URL_GET_CHECK_KEY_LAN_TIMESTAMP = "/sdctl/comm/get_check_key_lan_timestamp/?d={0}";

		public static string URL_HAS_INSTALL_PLUGIN = "/sdctl/comm/has_install_plugin/?d={0}";

		public static string URL_USE_GARROVIK_IME = "/sdctl/device/use_garrovik_ime/?d={0}";

		public static string URL_RECOVER_DEFAULT_IME = "/sdctl/device/recover_default_ime/?d={0}";

		public static string URL_SCREEN_LOOK = "/sdctl/comm/screen_look/?d={0}";

		public static string URL_GET_SCREENSHOT = "/sdctl/comm/get_screenshot/?d={0}";

		public static string URL_GET_SCREENSHOT_NEW = "/sdctl/comm/get_screenshot_new/?d={0}";

		public static string URL_GET_STREAM_SCREENSHOT = "/sdctl/comm/get_stream_screenshot/?d={0}";

		public static string URL_DEBLOCKING_SCREEN = "/sdctl/screenmirror/deblocking_screen/?d={0}";

		/// <summary>
		/// Has the same text as URL_INIT_VDS further down, but changing one field does not change
		/// the other.
		/// </summary>
		public static string URL_INIT_AIRMIRROR = "/sdctl/screenmirror/init/?d={0}";

		public static string URL_START_AIRMIRROR = "/sdctl/screenmirror/start_screenmirror/?d={0}";

		public static string URL_START_WEB_AIRMIRROR = "/sdctl/webrtc/start_screenmirror/?d={0}";

		public static string URL_START_STREAM = "/sdctl/screenmirror/start_stream/?d={0}";

		public static string URL_INIT_CAMERA_STREAM = "/sdctl/comm/init_camera_stream/?d={0}";

		public static string URL_START_VDS_STREAM = "/sdctl/comm/start_stream/?d={0}";

		public static string URL_STOP_WEBRTC = "/sdctl/webrtc/stop_webrtc/?d={0}";

		public static string URL_STOP_WEB_AIRMIRROR = "/sdctl/webrtc/stop_screenmirror/?d={0}";

		/// <summary>
		/// Takes two arguments: d first, then the switch_on value.
		/// </summary>
		public static string URL_SWITCH_IME = "/sdctl/screenmirror/switch_ime/?d={0}&switch_on={1}";

		public static string URL_STREAMING_SWITCH_IME = "/sdctl/comm/stream_switch_ime/?d={0}&switch_on={1}";

		public static string URL_PAUSE_WEB_AIRMIRROR = "/sdctl/webrtc/pause_screenmirror/?d={0}";

		public static string URL_RESUME_WEB_AIRMIRROR = "/sdctl/webrtc/resume_screenmirror/?d={0}";

		public static string URL_GET_SERIAL_NUMBER = "/sdctl/comm/get_serial_number/?d={0}";

		public static string URL_TURN_OFF_BRIGHTNESS = "/sdctl/comm/turn_off_brightness/?d={0}";

		public static string Url_STOP_VDS = "/sdctl/screenmirror/stop/?d={0}";

		public static string URL_START_VDS = "/sdctl/screenmirror/start/?d={0}";

		public static string URL_PAUSE_VDS = "/sdctl/comm/pause_screen/?d={0}";

		public static string URL_PAUSE_STREAM_VDS = "/sdctl/comm/pause_stream_screen/?d={0}";

		/// <summary>
		/// The argument order is reversed compared with most entries: mode is {0} and d is {1}. For
		/// example, mode 2 and d "abc" yield /sdctl/screenmirror/set_quality/?mode=2&amp;d=abc.
		/// </summary>
		public static string URL_SET_VDS_QUALITY = "/sdctl/screenmirror/set_quality/?mode={0}&d={1}";

		/// <summary>
		/// Takes three arguments with d last: open_flash, quality, d.
		/// </summary>
		public static string URL_SET_CAMERA_QUALITY = "/sdctl/comm/set_camera_quality/?open_flash={0}&quality={1}&d={2}";

		/// <summary>
		/// command=vds_screenshot is fixed text, and the caller supplies source, width, height and
		/// d in that order. The stream variant below differs only in its save_stream_pic segment.
		/// </summary>
		public static string URL_VDS_SAVE_PIC = "/sdctl/comm/save_pic/?source={0}&command=vds_screenshot&screen_width={1}&screen_height={2}&d={3}";

		public static string URL_VDS_STREAM_SAVE_PIC = "/sdctl/comm/save_stream_pic/?source={0}&command=vds_screenshot&screen_width={1}&screen_height={2}&d={3}";

		public static string URL_INIT_VDS = "/sdctl/screenmirror/init/?d={0}";

		/// <summary>
		/// Here and in the VOIP entry, enable comes before d.
		/// </summary>
		public static string URL_AUDIO_ENABLE = "/sdctl/comm/audio_enable/?enable={0}&d={1}";

		public static string URL_VOIP_ENABLE = "/sdctl/comm/voip_enable/?enable={0}&d={1}";

		public static string URL_PING = "/sdctl/comm/ping/?d={0}";

		public static string URL_CHECKLOGIN = "/sdctl/comm/checklogin/?d={0}";

		/// <summary>
		/// Declared const, while the matching check-login path above is a static field, so only
		/// this one is baked into callers at compile time.
		/// </summary>
		public const string URL_CHECKLOGOUT = "/sdctl/comm/checklogout/?d={0}";

		public static string URL_RESTART_DEVICE = "/sdctl/restart_app/restart_device/?d={0}";

		public static string URL_STREAM_RESTART_DEVICE = "/sdctl/restart_app/stream_restart_device/?d={0}";

		/// <summary>
		/// Takes three arguments: saved_path, install_wear_app, then d.
		/// </summary>
		public static string URL_INSTALL_APK = "/sdctl/comm/install_apk/?saved_path={0}&install_wear_app={1}&d={2}";

		public static string URL_AUTO_SYNC_CLIP = "/sdctl/device/update_clip_setting/?auto={0}&proximity={1}&disable={2}&d={3}";

		public static string URL_SYNC_CLIP_MODE = "/sdctl/tmsg/switch_clipmode/?clip_mode={0}&d={1}";

		/// <summary>
		/// The LAN query entries and LAN request_many carry a fixed ver=2.0. The WAN request_many
		/// has the same path without it.
		/// </summary>
		public static string URL_QUERY_MORE_LAN = "/sdctl/comm/file_more/?ver=2.0&d={0}&path={1}&count={2}";

		/// <summary>
		/// Has no slash before the question mark, unlike file_more above. The text is kept exactly
		/// as written.
		/// </summary>
		public static string URL_QUERY_JSONPARAM = "/sdctl/comm/filelist_paramter?ver=2.0&d={0}&path={1}&count={2}";

		public static string URL_QUERY_MORE_WAN = "/sdctl/comm/query_more/?d={0}&cmd={1}";

		public static string URL_REQUESTMANY_LAN = "/sdctl/comm/request_many/?ver=2.0&d={0}&cmd={1}";

		public static string URL_REQUESTMANY_WAN = "/sdctl/comm/request_many/?d={0}&cmd={1}";

		public static string URL_GET_CONTACTSTATE = "/sdctl/comm/get_phons_state/?d={0}";

		/// <summary>
		/// Has no d placeholder and a fixed isc=1. Its four arguments are count, start, sort_by and
		/// keyword.
		/// </summary>
		public static string URL_GET_CONTACT_ALL = "/sdctl/comm/contact2?count={0}&start={1}&sort_by={2}&keyword={3}&isc=1";

		public static string URL_GET_CONTACT_PICTURE = "/sdctl/comm/query_contact_photo_v21/?d={0}&contact_id={1}&photo_id={2}";

		/// <summary>
		/// The hw size is fixed at 260 here. The LAN variant below instead takes hw as its third
		/// argument and places d first.
		/// </summary>
		public static string URL_GET_CONTACT_PICTURE2 = "/sdctl/comm/get_thumbnail_v21/?source={0}&d={1}&type={2}&hw=260";

		public static string URL_Get_Contact_Picture_Lan = "/sdctl/comm/get_thumbnail_v21/?d={0}&source={1}&type=photo&hw={2}";

		/// <summary>
		/// sid=0 is fixed, and the four arguments are d, keyword, count, start.
		/// </summary>
		public static string URL_SEARCH_SMS_BY_CONTENT = "/sdctl/comm/sms2?d={0}&keyword={1}&sid=0&count={2}&start={3}";

		public static string URL_SEARCH_SMS_BY_NAME = "/sdctl/comm/sms2?d={0}&name={1}";

		/// <summary>
		/// Has the same text as URL_DELETE_MESSAGE below. sids at {1} receives whatever id list the
		/// caller formats in.
		/// </summary>
		public static string URL_DEL_SMS_SINGLE = "/sdctl/comm/sms_delete_batch2?d={0}&sids={1}";

		public static string URL_GET_SMSGROUP = "/sdctl/comm/sms_session_list?number={0}&count={1}&start={2}";

		/// <summary>
		/// Takes six arguments, none of them d: number, count, sid, type, ishead, search.
		/// </summary>
		public static string URL_GET_SMS = "/sdctl/comm/sms?number={0}&count={1}&sid={2}&type={3}&ishead={4}&search={5}";

		/// <summary>
		/// Only number is variable; uuid, count and start are fixed at 1, 1 and 0.
		/// </summary>
		public static string URL_GET_SMS_SID = "/sdctl/comm/sms_session_list?number={0}&uuid=1&count=1&start=0";

		public static string URL_GET_SMS_OVERVIEW = "/sdctl/comm/sms/overview?utc_offset={0}";

		public static string URL_CLEAR_UNREAD_GROUP = "/sdctl/comm/sms_session_clear?d={0}&number={1}";

		public static string URL_CLEAR_UNREAD_MESSAGE = "/sdctl/comm/sms_read_batch?d={0}&sids={1}";

		public static string URL_DELETE_GROUP = "/sdctl/comm/sms_session_batch_delete?d={0}&numbers={1}";

		public static string URL_DELETE_MESSAGE = "/sdctl/comm/sms_delete_batch2?d={0}&sids={1}";

		public static string URL_DELETE_MESSAGE_LIST = "/sdctl/comm/sms_gui_delete?number={0}&error_sids={1}";

		/// <summary>
		/// search=1 is fixed, and the arguments are d, number, start.
		/// </summary>
		public static string URL_GET_SMSGROUP_FROM_PHONE = "/sdctl/comm/query_more/?d={0}&cmd=get_session_by_phone_number&number={1}&search=1&start={2}";

		/// <summary>
		/// Both message_send entries use the tmsg prefix. Resend takes d and id; new takes d,
		/// number and content.
		/// </summary>
		public static string URL_SEND_SINGLE_SMS = "/sdctl/tmsg/message_send/?d={0}&cmd=message_resend&id={1}";

		public static string URL_SEND_SINGLE_SMS_NUMBER = "/sdctl/tmsg/message_send/?d={0}&cmd=message_new&number={1}&content={2}";

		public static string URL_CALL_GET_CALLLOG = "/sdctl/comm/call_log/?count={0}&start={1}";

		public static string URL_CALL_DELETE_CALLLOG = "/sdctl/comm/call_log_batch_delete/?d={0}&ids={1}";

		public static string URL_CALL_ANSWER_CALL = "/sdctl/tmsg/call_answer/?d={0}";

		public static string URL_CALL_END_CALL = "/sdctl/tmsg/call_reject/?d={0}";

		public static string URL_CALL_MUTE_CALL = "/sdctl/tmsg/call_silent/?d={0}";

		public static string URL_GET_CALLSTATE = "/sdctl/comm/get_call_state/?d={0}";

		/// <summary>
		/// Has the same text as URL_NOTIFY_GET_BLACKLIST below.
		/// </summary>
		public static string URL_GET_NOTIFY_BACKLIST = "/sdctl/comm/notify_blacklist/?d={0}";

		public static string URL_NOTIFY_ACTION_SINGLE = "/sdctl/comm/notify_action_single/?d={0}&key={1}&action={2}";

		public static string URL_NOTIFY_BLACKLIST_ADD = "/sdctl/comm/notify_blacklist_add/?d={0}&pkg={1}";

		public static string URL_NOTIFY_BLACKLIST_REMOVE = "/sdctl/comm/notify_blacklist_remove/?d={0}&pkg={1}";

		/// <summary>
		/// Clear-all and the single clear and click entries fix the action in the text, while
		/// URL_NOTIFY_ACTION_SINGLE takes it as {2}.
		/// </summary>
		public static string URL_NOTIFY_CLEAR_ALL = "/sdctl/comm/notify_action_all/?d={0}&action=clear";

		public static string URL_NOTIFY_CLEAR_SINGLE = "/sdctl/comm/notify_action_single/?d={0}&key={1}&action=clear";

		public static string URL_NOTIFY_CLICK_SINGLE = "/sdctl/comm/notify_action_single/?d={0}&key={1}&action=click";

		public static string URL_NOTIFY_GET_REPLY_ICON = "/sdctl/comm/get_notify_thumbnail?d={0}&key={1}";

		public static string URL_NOTIFY_GET_BLACKLIST = "/sdctl/comm/notify_blacklist/?d={0}";

		public static string URL_NOTIFY_QUICK_REPLY = "/sdctl/comm/quick_reply/?d={0}&key={1}&content={2}";

		/// <summary>
		/// The placeholders are out of order: userid is {2} and count is {3}, so arguments go uts,
		/// reverse, userid, count. For example, uts 0, reverse 1, userid 7, count 20 yield
		/// ?uts=0&amp;reverse=1&amp;count=20&amp;userid=7. The list entry below uses the same
		/// layout.
		/// </summary>
		public static string URL_AIRCLOUD_ASK_UTS = "/sdctl/backup/activities?uts={0}&reverse={1}&count={3}&userid={2}";

		public static string URL_AIRCLOUD_ASK_LIST = "/sdctl/backup/list?uts={0}&reverse={1}&count={3}&userid={2}";

		public static string URL_AIRCLOUD_FILE_STATUS = "/sdctl/comm/cloud_backup_allowed/?d={0}&newmedia={1}&newcontact={2}";

		public static string URL_AIRCLOUD_CONNECT_STATUS = "/sdctl/comm/airclound_status/?cloud_server_connected={0}";

		/// <summary>
		/// The cancel, backup-status and heartbeat paths have no placeholders.
		/// </summary>
		public static string URL_AIRCLOUD_CANCEL = "/sdctl/backup/cancel";

		public static string URL_AIRCLOUD_BACKUP_STATUS = "/sdctl/comm/airclound_backup_status";

		public static string URL_SEND_AIRCLOUD_HEARTBEAT = "/sdctl/comm/curr_time";

		public static string URL_CLIPBOARD_SET = "/sdctl/comm/clipboard_set/?d={0}";

		public static string URL_CLIPBOARD_GET = "/sdctl/comm/clipboard_get/?d={0}";

		public static string URL_GET_IMECONFIG = "/sdctl/comm/get_imeconfig/";

		public static string URL_DOWNLOAD_INSTALL = "/sdctl/comm/download_install/?d={0}";

		public static string URL_FEEDBACK_SENDLOG = "/sdctl/comm/feedback_sendlog/?d={0}";

		/// <summary>
		/// Another const template, taking file and cur_path as its two arguments.
		/// </summary>
		public const string URL_Query_File = "/sdctl/file_v21/query_file?file={0}&cur_path={1}";

		public static string URL_File_V21_Query_Uri = "/sdctl/file_v21/query_uri?uri={0}&event={1}&genuine=1";

		/// <summary>
		/// All thumbnail variants share gen_thumb=1, and the video one adds is_video=1. The
		/// is_pcsocket=0 forms take hw as {2}, while the is_pcsocket=1 form puts d at {2}.
		/// </summary>
		public static string URL_File_Video_Thumbnail = "/sdctl/file_v21/query_file?file={0}&cur_path={1}&gen_thumb=1&is_pcsocket=0&is_video=1&no_dir_attr=1&hw={2}";

		public static string URL_File_V21_Thumbnail = "/sdctl/file_v21/query_file?file={0}&cur_path={1}&gen_thumb=1&is_pcsocket=0&no_dir_attr=1&hw={2}";

		public static string URL_File_Thumbnail = "/sdctl/file_v21/query_file?file={0}&cur_path={1}&gen_thumb=1&is_pcsocket=1&d={2}";

		/// <summary>
		/// Throughout the file_v21 entries, is_pcsocket=0 variants omit d and is_pcsocket=1
		/// variants append d as the last placeholder. The two versions of each pair therefore
		/// differ by one argument.
		/// </summary>
		public static string URL_File_V21_Query = "/sdctl/file_v21/query_file?file={0}&cur_path={1}&is_pcsocket=0";

		public static string URL_File_Query = "/sdctl/file_v21/query_file?file={0}&cur_path={1}&is_pcsocket=1&d={2}";

		public static string URL_File_Overview = "/sdctl/file/overview?d={0}&more_storage=1";

		/// <summary>
		/// Takes four arguments: offset, start_size, path_param, source. The is_pcsocket=1 export
		/// drops keep_alive=1, adds file_trans=1 and takes d as {4}.
		/// </summary>
		public static string URL_File_V21_Export = "/sdctl/file_v21/export_file?offset={0}&start_size={1}&method=GET&keep_alive=1&path_param={2}&source={3}&is_pcsocket=0";

		public static string URL_File_Export = "/sdctl/file_v21/export_file?offset={0}&start_size={1}&method=GET&is_pcsocket=1&path_param={2}&file_trans=1&source={3}&d={4}";

		public static string URL_File_Dir_Upload_State = "/sdctl/file_v21/refresh?cur_path={0}&query=0";

		public static string URL_File_Upload_Dir = "/sdctl/file_v21/add_task_for_folder?src_path={0}&cur_path={1}&rename={2}&d={3}";

		/// <summary>
		/// The ?&amp; opening leaves an empty first parameter, and it is kept verbatim in the
		/// create, delete, rename and move entries.
		/// </summary>
		public static string URL_File_V21_CreateDir = "/sdctl/file_v21/create_dir?&cur_path={0}&name={1}&is_pcsocket=0";

		public static string URL_File_CreateDir = "/sdctl/file_v21/create_dir?&cur_path={0}&name={1}&is_pcsocket=1&d={2}";

		public static string URL_File_V21_Delete = "/sdctl/file_v21/delete_file?&cur_path={0}&file={1}&is_pcsocket=0";

		/// <summary>
		/// Unlike the other is_pcsocket=1-style file entries, this one has neither is_pcsocket nor
		/// d, so it takes just cur_path and file.
		/// </summary>
		public static string URL_File_Delete = "/sdctl/file_v21/delete_file?&cur_path={0}&file={1}";

		/// <summary>
		/// Takes seven arguments: cur_path, p1 through p4, file, name. The next entry adds d as
		/// {7}.
		/// </summary>
		public static string URL_File_V21_Rename = "/sdctl/file_v21/rename?&cur_path={0}&p1={1}&p2={2}&p3={3}&p4={4}&file={5}&name={6}&is_pcsocket=0";

		public static string URL_File_Rename = "/sdctl/file_v21/rename?&cur_path={0}&p1={1}&p2={2}&p3={3}&p4={4}&file={5}&name={6}&is_pcsocket=1&d={7}";

		/// <summary>
		/// Takes nine arguments ending in to_type. The next entry adds d as {9}, making ten in all.
		/// </summary>
		public static string URL_File_V21_Moveto = "/sdctl/file_v21/move_to?&cur_path={0}&file={1}&target_path={2}&p1={3}&p2={4}&p3={5}&p4={6}&from_type={7}&to_type={8}&is_pcsocket=0";

		public static string URL_File_Moveto = "/sdctl/file_v21/move_to?&cur_path={0}&file={1}&target_path={2}&p1={3}&p2={4}&p3={5}&p4={6}&from_type={7}&to_type={8}&is_pcsocket=1&d={9}";

		/// <summary>
		/// Takes four arguments and has no d.
		/// </summary>
		public static string URL_File_Media_Image_Set_Orientation_V2 = "/sdctl/file_v21/media_image_set_orientation_v2?path={0}&uri={1}&bookmark={2}&type={3}";

		/// <summary>
		/// The camera entries differ in path segment and use flag. Start is /1/ with use=1, pause
		/// is /2/ with use=0, stop has no segment and use=0, and switch, flash and frame use /0/
		/// with use=1.
		/// </summary>
		public static string URL_Camera_Start = "/sdctl/comm/use_camera/1/?use=1&d={0}";

		public static string URL_Camera_Frame2 = "/sdctl/comm/get_camera_frame/?d={0}";

		public static string URL_Camera_Stop = "/sdctl/comm/use_camera/?use=0&d={0}";

		public static string URL_Camera_Pause = "/sdctl/comm/use_camera/2/?use=0&d={0}";

		public static string URL_CAMERA_SWITCH = "/sdctl/comm/use_camera/0/?use=1&camera_id={0}&d={1}";

		/// <summary>
		/// Takes three arguments: d, camera_id, hw, with command=shoot fixed. The streaming variant
		/// below has the same layout under use_camera_stream_capture.
		/// </summary>
		public static string URL_CAMERA_TAKE_PIC = "/sdctl/comm/use_camera_capture/0/?d={0}&command=shoot&camera_id={1}&hw={2}";

		public static string URL_CAMERA_FLASH = "/sdctl/comm/use_camera/0/?use=1&open_flash={0}&d={1}";

		/// <summary>
		/// The argument order is quality then d, and play=1 is fixed.
		/// </summary>
		public static string URL_Camera_Frame = "/sdctl/comm/use_camera/0/?use=1&quality={0}&d={1}&play=1";

		public static string URL_CAMERA_STREAMING_TAKE_PIC = "/sdctl/comm/use_camera_stream_capture/0/?d={0}&command=shoot&camera_id={1}&hw={2}";

		/// <summary>
		/// The stream switch and flash entries take camera_id or open_flash first and d second.
		/// </summary>
		public static string URL_CAMERA_STREAM_SWITCH = "/sdctl/comm/camera_stream_switch/0/?use=1&camera_id={0}&d={1}";

		public static string URL_CAMERA_STREAM_OPEN_FLASH = "/sdctl/comm/camera_stream_open_flash/0/?use=1&open_flash={0}&d={1}";
	}
}
