/*
 * Gathers the JSON key names for user and account data as static string fields on one static
 * class, so code reads each key through a field instead of repeating the literal. The fields are
 * static but not readonly, so assigning one changes the key for every reader in the process. Keys
 * are matched by their string value, not by the field name, and the two often differ in spelling
 * or meaning.
 */
using System;
using Serilog;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GarroVik
{
	public static class AirRSUserKeys{
		public static String RSData = "rsdata";
		public static String Code = "code";
		public static String Data = "data";
		public static String ID = "id";
		public static String NickName = "nickName";
		public static String OrganizationaName = "organizationName";
		public static String CompanyName = "companyName";
		public static String UniqueId = "uniqueId";
		public static String BizId = "bizId";
		public static String DeviceId = "deviceId";
		public static String Session = "session";
		public static String Country = "country";
		public static String LogoUrl = "logoURL";
		public static String Mail = "mail";
		public static String ServerTimestamp = "serverTimestamp";
		public static String RoleId = "roleId";
		public static String CounselorLimit = "counselorLimit";
		public static String counselor_using_count = "counselorUsingCount";
		/// <summary>
		/// From here on most keys use snake_case, while those above use camelCase, so match the
		/// exact string.
		/// </summary>
		public static String RemarkName = "remark_name";
		public static String IsTrial = "is_trial";
		/// <summary>
		/// The string is "has_unsigned_user", which is not what the field name suggests; lookups
		/// use the string.
		/// </summary>
		public static String HasUnattended = "has_unsigned_user";
		public static String Status = "status";
		public static String Avatar = "avatar";
		public static String OwnerId = "ownerId";
		/// <summary>
		/// Lookups use the string "reach_limit", not a key named after the field.
		/// </summary>
		public static String RSStatus = "reach_limit";
		public static String TotalTime = "total_time";
		public static String UsedTime = "trial_used_time";
		/// <summary>
		/// The key is "remaining_time_status"; keep field and string in mind separately when adding
		/// keys.
		/// </summary>
		public static String RSTimeStatus = "remaining_time_status";
		public static String RSType = "account_type";
		public static String CustomizeRole = "customize_role";
		public static String Name = "name";
		public static String FeatureInfo = "feature_info";
		public static String FeatureId = "feature_id";
		public static String AuthStatus = "auth_status";
		public static String RSTrialExpireTime = "trial_expire_time";
		public static String has_bought = "has_bought";
		public static String Device_Limit = "device_limit";

	}
}
