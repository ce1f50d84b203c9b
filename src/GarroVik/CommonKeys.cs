/*
 * Provides one shared set of named string values as public static fields of CommonKeys, so other
 * code can refer to each value by its field name. The static constructor assigns all of them. It
 * first calls o35oiSlzMOrmb, then sets each field, in declaration order, to the string hjZBvPduTcf
 * returns for a fixed integer argument. The runtime runs that constructor once, before the first
 * access to any member. Because the fields are not readonly, a later write to any of them is seen
 * by every reader after it.
 */
namespace GarroVik
{
	/// <summary>
	/// Declared static, so it cannot be instantiated or subclassed. Every use goes through
	/// CommonKeys.Field, and the first such use triggers the static constructor.
	/// </summary>
	public static class CommonKeys
	{
		/// <summary>
		/// Like every field in this class, this is a writable string with no initializer; the
		/// static constructor gives it its only assignment within CommonKeys.
		/// </summary>
		public static string RS_Mode_Type;

		public static string Biz_Mode_Type;

		public static string Old_Device_Type;

		/// <summary>
		/// The seven Lib...Path fields come as Path and, except for LibadjServerPath, ShortPath
		/// variants. Each variant is read from its own argument (417140 and 417250 for the Libowl1
		/// pair), and neither is derived from the other, so a caller must pick the variant it
		/// needs.
		/// </summary>
		public static string Libowl1ServerPath;

		public static string Libowl1ServerShortPath;

		public static string LibvncServerShortPath;

		public static string LibvncServerPath;

		public static string LibowlServerShortPath;

		public static string LibowlServerPath;

		public static string LibadjServerPath;

		/// <summary>
		/// sdklevel and sdk_api_level are separate fields, read from 384970 and 415974.
		/// </summary>
		public static string sdklevel;

		public static string dk;

		public static string ak;

		public static string usewifi;

		public static string ip;

		public static string port;

		public static string token7bb;

		public static string pass;

		public static string err;

		public static string rootmode;

		public static string safemode;

		public static string safemodetip;

		public static string webrtcparam;

		public static string WebRTC;

		public static string vncalive;

		public static string result;

		public static string webrtc_voip;

		public static string errorcode;

		public static string isAccessibilityOn;

		public static string isRoot;

		public static string gesturemode;

		/// <summary>
		/// Data and data differ only by case. C# keeps them as separate fields, read from 88894 and
		/// 6598, so swapping one name for the other can change the string used.
		/// </summary>
		public static string Data;

		public static string Domain;

		public static string BizDesKey;

		public static string key;

		public static string PersonDesKey;

		/// <summary>
		/// code, Code, code_sign and Code_sign are four separate fields. code and Code come from
		/// 164 and 188926.
		/// </summary>
		public static string code;

		public static string Code;

		public static string unattend_error_code;

		public static string device_info;

		public static string pc_desc;

		public static string screen_ready;

		/// <summary>
		/// Case again decides the field: code_sign is read with 418016 and Code_sign with 418032.
		/// </summary>
		public static string code_sign;

		public static string Code_sign;

		public static string msg;

		public static string data;

		public static string cause;

		public static string auth_failed;

		public static string rsdata;

		public static string rsmessage;

		public static string type;

		public static string eventkey;

		public static string graceperiod;

		public static string servertimestamp;

		public static string accountid;

		public static string server;

		public static string uri;

		public static string pid;

		public static string b_mode;

		public static string tip;

		public static string from;

		public static string to;

		public static string ptype;

		public static string user_update;

		public static string pushclient_config;

		public static string mid;

		public static string body;

		public static string etype;

		public static string msgs;

		public static string pkey;

		public static string web;

		public static string phone;

		public static string sname;

		public static string request;

		public static string command;

		/// <summary>
		/// device_id, deviceid and DeviceIds are separate fields set from 98512, 71232 and 418530;
		/// TargetDeviceId is yet another, from 98534.
		/// </summary>
		public static string device_id;

		public static string deviceid;

		public static string devicetype;

		public static string name;

		public static string model;

		public static string manu;

		public static string screens;

		public static string screenindex;

		public static string isdefault;

		public static string level;

		public static string expire;

		public static string biztokens;

		public static string ftoken;

		public static string rstokens;

		/// <summary>
		/// The error-related fields err, errorcode, unattend_error_code, rsloginerrorcode,
		/// bizloginerrorcode and rsloginerrormessage are each read independently; none is built
		/// from another.
		/// </summary>
		public static string rsloginerrorcode;

		public static string bizloginerrorcode;

		public static string rsloginerrormessage;

		public static string is_remotecontrol_disabled;

		public static string is_filetransfer_disabled;

		public static string refuse;

		public static string devicename;

		public static string note;

		public static string modetype;

		public static string utoken;

		public static string DeviceIds;

		/// <summary>
		/// AppVersion, appver, version and ver are separate fields (75992, 78240, 45622, 12), and
		/// none is computed from another.
		/// </summary>
		public static string AppVersion;

		public static string TargetDeviceId;

		public static string TargetDeviceType;

		public static string company_info;

		public static string signaling_type;

		public static string phonebindgraceperiod;

		/// <summary>
		/// e2eencpubkeyhash and e2eencpubkey are distinct fields, read from 97928 and 97896.
		/// </summary>
		public static string e2eencpubkeyhash;

		public static string e2eencpubkey;

		public static string appver;

		public static string networktype;

		public static string q;

		public static string mac;

		/// <summary>
		/// uniqueid and uniqueId differ in the case of one letter only, and come from 75894 and
		/// 418636.
		/// </summary>
		public static string uniqueid;

		public static string uniqueId;

		public static string mail;

		public static string pwd;

		public static string uuid;

		public static string pubkey;

		/// <summary>
		/// lang and language are separate, read from 301742 and 387244.
		/// </summary>
		public static string lang;

		public static string localport;

		public static string packageid;

		public static string language;

		public static string version;

		public static string ver;

		public static string bid;

		public static string time;

		public static string osverion;

		public static string sdk_api_level;

		public static string support_2d_camera;

		public static string support_ar;

		public static string id;

		public static string rsistrial;

		public static string bizistrial;

		public static string needbindphone;

		public static string country;

		public static string netopts;

		public static string token;

		public static string rskey;

		public static string stepinterval;

		public static string userid;

		public static string lefttime;

		public static string timeexpiringduration;

		public static string innerver;

		public static string canignore;

		public static string forceupdate;

		public static string md5;

		public static string urldownload;

		public static string urlupdatelog;

		public static string urlnavigate;

		public static string channel;

		public static string localip;

		public static string ostype;

		public static string appchannel;

		public static string code2fa;

		public static string codetype2fa;

		public static string deploycode;

		public static string unattendeddeploycode;

		public static string fullnamearr;

		/// <summary>
		/// If any call in this constructor throws, the runtime raises TypeInitializationException,
		/// and every later access to CommonKeys fails the same way. One failing lookup therefore
		/// leaves no field usable.
		/// </summary>
		static CommonKeys()
		{
			// Runs before the first field is assigned, the same first step the Diff and Patch
			// constructors take; nothing is read from it.
			WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
			// From here on, each line passes a fixed integer to hjZBvPduTcf and stores the
			// returned string, and no line reads another CommonKeys field. Adding a field means
			// declaring it above and adding one such line here.
			RS_Mode_Type = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(304220);
			Biz_Mode_Type = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70752);
			Old_Device_Type = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(156046);
			Libowl1ServerPath = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417140);
			Libowl1ServerShortPath = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417250);
			LibvncServerShortPath = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417286);
			LibvncServerPath = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417320);
			LibowlServerShortPath = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417428);
			LibowlServerPath = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417462);
			LibadjServerPath = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417568);
			sdklevel = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(384970);
			dk = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(283740);
			ak = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76534);
			usewifi = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(384916);
			ip = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(198);
			port = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(384858);
			token7bb = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(384990);
			pass = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(307950);
			err = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417674);
			rootmode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417684);
			safemode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76938);
			safemodetip = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417706);
			webrtcparam = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417736);
			WebRTC = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90400);
			vncalive = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417764);
			result = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228);
			webrtc_voip = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417786);
			errorcode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417812);
			isAccessibilityOn = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417836);
			isRoot = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417874);
			gesturemode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76862);
			Data = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(88894);
			Domain = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417890);
			BizDesKey = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417906);
			key = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70140);
			PersonDesKey = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417928);
			code = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(164);
			Code = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(188926);
			unattend_error_code = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417956);
			device_info = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76270);
			pc_desc = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417998);
			screen_ready = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76542);
			code_sign = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418016);
			Code_sign = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418032);
			msg = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(176);
			data = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(6598);
			cause = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418048);
			auth_failed = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418062);
			rsdata = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(401808);
			rsmessage = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418088);
			type = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(78);
			eventkey = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(73200);
			graceperiod = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418112);
			servertimestamp = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(401928);
			accountid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(72220);
			server = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418140);
			uri = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(45574);
			pid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70946);
			b_mode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76960);
			tip = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76976);
			from = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418156);
			to = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(210084);
			ptype = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418168);
			user_update = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(77560);
			pushclient_config = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(77522);
			mid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132860);
			body = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70702);
			etype = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70738);
			msgs = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418182);
			pkey = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70758);
			web = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(81578);
			phone = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418194);
			sname = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418208);
			request = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(77656);
			command = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76252);
			device_id = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(98512);
			deviceid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(71232);
			devicetype = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(71368);
			name = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(4118);
			model = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(23362);
			manu = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(75960);
			screens = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418222);
			screenindex = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418266);
			isdefault = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418310);
			level = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(14406);
			expire = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(70164);
			biztokens = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418334);
			ftoken = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(415670);
			rstokens = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418358);
			rsloginerrorcode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418380);
			bizloginerrorcode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418422);
			rsloginerrormessage = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418466);
			is_remotecontrol_disabled = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76622);
			is_filetransfer_disabled = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76570);
			refuse = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418514);
			devicename = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(415794);
			note = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(416318);
			modetype = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(71720);
			utoken = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(71704);
			DeviceIds = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418530);
			AppVersion = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(75992);
			TargetDeviceId = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(98534);
			TargetDeviceType = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(98570);
			company_info = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76326);
			signaling_type = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418554);
			phonebindgraceperiod = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418586);
			e2eencpubkeyhash = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(97928);
			e2eencpubkey = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(97896);
			appver = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(78240);
			networktype = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(415820);
			q = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(197874);
			mac = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(62842);
			uniqueid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(75894);
			uniqueId = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418636);
			mail = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76198);
			pwd = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(97886);
			uuid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(323772);
			pubkey = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(98032);
			lang = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(301742);
			localport = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(75936);
			packageid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(97970);
			language = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(387244);
			version = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(45622);
			ver = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(12);
			bid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418656);
			time = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(186);
			osverion = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418666);
			sdk_api_level = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(415974);
			support_2d_camera = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76042);
			support_ar = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76370);
			id = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(76318);
			rsistrial = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418688);
			bizistrial = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418714);
			needbindphone = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418742);
			country = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(79168);
			netopts = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(98404);
			token = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(21160);
			rskey = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418776);
			stepinterval = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418792);
			userid = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418822);
			lefttime = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418840);
			timeexpiringduration = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418862);
			innerver = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418910);
			canignore = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418932);
			forceupdate = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418956);
			md5 = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(206);
			urldownload = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(418984);
			urlupdatelog = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419012);
			urlnavigate = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419042);
			channel = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(186668);
			localip = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(75916);
			ostype = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419070);
			appchannel = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(387218);
			code2fa = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419088);
			codetype2fa = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419108);
			deploycode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(416652);
			unattendeddeploycode = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419138);
			// fullnamearr is the last assignment; despite its name, it is declared as a single
			// string, not an array.
			fullnamearr = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419186);
		}
	}
}
