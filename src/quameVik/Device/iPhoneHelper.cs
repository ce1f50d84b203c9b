/*
 * Converts between the text forms used on the device and the program's ContentType, IMType and
 * LabelType enums, shifts times by the computer's UTC offset, and makes upper-case GUID strings.
 * All methods are static, and the only state they share is that offset, which the static
 * constructor reads once. Every text constant comes from StringDecoder.Decode with a numeric key.
 * Where a type has both a parse method and a format method, they use the same keys, so the two
 * must be changed together.
 */
using System;
using quameVik.CoreFoundation;
using StringProtection;

namespace quameVik.Device
{
	// Helper class
	public class iPhoneHelper
	{
		/// <summary>
		/// Set once, when the class is first used, from the local zone at that moment. Nothing
		/// reassigns it, so a daylight-saving change later in the process is not picked up by
		/// either conversion.
		/// </summary>
		static TimeSpan timeZoneOffset;
		public static TimeSpan TimeZone
		{
			get { return timeZoneOffset; }
		}

		static iPhoneHelper()
		{
			// GetUtcOffset at DateTime.Now gives the offset in effect at start-up, including any
			// daylight-saving shift active then.
			timeZoneOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
		}

		// Convert local time to phone time.
		public static DateTime ConvertTimeToPhone(
			DateTime dtPc)
		{
			// Subtracts the local offset, minutes included: with an offset of +8:00, 14:00 on the
			// computer becomes 06:00 on the phone. The DateTime kind is not changed.
			return dtPc.Subtract(timeZoneOffset);
		}
		// Convert phone time to local time.
		public static DateTime ConvertTimeToPc(
			DateTime dtPhone)
		{
			// The full offset is applied, so a zone such as UTC+5:30 shifts by 5 hours and
			// 30 minutes. The same holds for the reverse conversion, so the two calls undo each
			// other.
			return dtPhone.Add(timeZoneOffset);
		}

		// Convert string to ContentType
		public static ContentType ContentTypeFromString(
			string strType)
		{
			// Starts at TextPlain, so null, empty or unrecognised input all come back as
			// TextPlain.
			ContentType type = ContentType.TextPlain;
			if (!string.IsNullOrEmpty(strType))
			{
				// Lower-cased with the current culture, then compared exactly, so a branch matches
				// only if its decoded constant equals the lower-cased text.
				string str = strType.ToLower();
				if (str==StringDecoder.Decode(114264))
					type = ContentType.ApplicationSmil;
				else if (str==StringDecoder.Decode(114300))
					type = ContentType.AudioAmr;
				else if (str==StringDecoder.Decode(114322))
					type = ContentType.ImageJpeg;
				else if (str==StringDecoder.Decode(114346))
					type = ContentType.ImagePng;
				else if (str==StringDecoder.Decode(114368))
					type = ContentType.TextPlain;
				else if (str==StringDecoder.Decode(114390))
					type = ContentType.TextPlain;
				else if (str==StringDecoder.Decode(114414))
					type = ContentType.Video3gpp;
			}
			return type;
		}

		// Convert ContentType to string
		public static string ContentTypeToString(
			ContentType type)
		{
			string strRet = string.Empty;
			// Enum values without a case leave strRet empty.
			switch(type)
			{
			case ContentType.ApplicationSmil:
				strRet = StringDecoder.Decode(114264);
				break;
			case ContentType.AudioAmr:
				strRet = StringDecoder.Decode(114300);
				break;
			case ContentType.ImageJpeg:
				strRet = StringDecoder.Decode(114322);
				break;
			case ContentType.ImagePng:
				strRet = StringDecoder.Decode(114346);
				break;
			// TextPlain is written with key 114390, the second of the two keys, 114368 and 114390,
			// that ContentTypeFromString accepts for it. So text matching 114368 parses to
			// TextPlain but is written back as the 114390 form.
			case ContentType.TextPlain:
				strRet = StringDecoder.Decode(114390);
				break;
			case ContentType.Video3gpp:
				strRet = StringDecoder.Decode(114414);
				break;
			}
			return strRet;
		}

		// Convert string to IMType
		public static IMType IMTypeFromString(
			string strType)
		{
			// Unrecognised text yields AIM, the same result as a match on the first key, so
			// callers cannot tell the two cases apart.
			IMType type = IMType.AIM;
			// Unlike ContentTypeFromString, there is no null or empty check here, so a null
			// argument makes ToLower throw NullReferenceException.
			string str = strType.ToLower();

			if (str==StringDecoder.Decode(114438))
				type = IMType.AIM;
			else if (str==StringDecoder.Decode(114448))
				type = IMType.GoogleTalk;
			else if (str==StringDecoder.Decode(114472))
				type = IMType.Yahoo;
			else if (str==StringDecoder.Decode(114486))
				type = IMType.MSN;
            else if (str == StringDecoder.Decode(114496))
				type = IMType.ICQ;
			else if (str==StringDecoder.Decode(114506))
				type = IMType.Jabber;
			else if (str==StringDecoder.Decode(114522))
				type = IMType.Skype;
			else if (str==StringDecoder.Decode(114536))
				type = IMType.QQ;
			else if(str==StringDecoder.Decode(114544))
				type = IMType.Facebook;
			else if(str==StringDecoder.Decode(114564))
				type = IMType.GaduGadu;

			return type;
		}

		// Convert string to LabelType
		public static LabelType LabelTypeFromString(
			string strType)
		{
			// Text that matches no branch, empty text included, falls back to Other.
			LabelType type = LabelType.Other;
			string str = strType.ToLower();

			if (str == StringDecoder.Decode(114584))
				type = LabelType.Anniversary;
			else if (str==StringDecoder.Decode(114610))
				type = LabelType.Mobile;
			else if (str==StringDecoder.Decode(114626))
				type = LabelType.iPhone;
			else if (str==StringDecoder.Decode(114642))
				type = LabelType.Home;
			else if (str==StringDecoder.Decode(114654))
				type = LabelType.Work;
			else if (str==StringDecoder.Decode(114666))
				type = LabelType.Main;
			else if (str==StringDecoder.Decode(114678))
				type = LabelType.HomePage;
			else if (str==StringDecoder.Decode(114700))
				type = LabelType.HomeFax;
			else if (str==StringDecoder.Decode(114720))
				type = LabelType.WorkFax;
			else if (str==StringDecoder.Decode(114740))
				type = LabelType.Pager;
			else if (str==StringDecoder.Decode(21396))
				type = LabelType.Parent;
			else if (str==StringDecoder.Decode(114754))
				type = LabelType.Brother;
			else if (str==StringDecoder.Decode(114772))
				type = LabelType.Sister;
			else if (str==StringDecoder.Decode(114788))
				type = LabelType.Father;
			else if (str==StringDecoder.Decode(114804))
				type = LabelType.Mother;
			else if (str==StringDecoder.Decode(114820))
				type = LabelType.Child;
			else if (str == StringDecoder.Decode(114834))
				type = LabelType.Friend;
			else if (str==StringDecoder.Decode(114850))
				type = LabelType.Spouse;
			else if (str==StringDecoder.Decode(114866))
				type = LabelType.Partner;
			else if (str==StringDecoder.Decode(114884))
				type = LabelType.Assistant;
			else if (str == StringDecoder.Decode(114906))
				type = LabelType.Manager;
			return type;
		}
		// Convert LabelType to string
		public static string LabelTypeToString(
			LabelType t)
		{
			string strRet = string.Empty;
			switch(t)
			{
				case LabelType.Anniversary:
					strRet = StringDecoder.Decode(114584);
					break;
				case LabelType.Mobile:
					strRet = StringDecoder.Decode(114610);
					break;
				case LabelType.iPhone:
					strRet = StringDecoder.Decode(114626);
					break;
				case LabelType.Home:
					strRet = StringDecoder.Decode(114642);
					break;
				case LabelType.Work:
					strRet = StringDecoder.Decode(114654);
					break;
				case LabelType.Main:
					strRet = StringDecoder.Decode(114666);
					break;
				case LabelType.HomePage:
					strRet = StringDecoder.Decode(114678);
					break;
				case LabelType.HomeFax:
					strRet = StringDecoder.Decode(114700);
					break;
				case LabelType.WorkFax:
					strRet = StringDecoder.Decode(114720);
					break;
				case LabelType.Pager:
					strRet = StringDecoder.Decode(114740);
					break;
				// Parent uses key 21396, outside the 114584 to 114906 run of the other labels,
				// both here and in LabelTypeFromString, so both places must change together.
				case LabelType.Parent:
					strRet = StringDecoder.Decode(21396);
					break;
				case LabelType.Brother:
					strRet = StringDecoder.Decode(114754);
					break;
				case LabelType.Sister:
					strRet = StringDecoder.Decode(114772);
					break;
				case LabelType.Father:
					strRet = StringDecoder.Decode(114788);
					break;
				case LabelType.Mother:
					strRet = StringDecoder.Decode(114804);
					break;
				case LabelType.Child:
					strRet = StringDecoder.Decode(114820);
					break;
				case LabelType.Friend:
					strRet = StringDecoder.Decode(114834);
					break;
				case LabelType.Spouse:
					strRet = StringDecoder.Decode(114850);
					break;
				case LabelType.Partner:
					strRet = StringDecoder.Decode(114866);
					break;
				case LabelType.Assistant:
					strRet = StringDecoder.Decode(114884);
					break;
				case LabelType.Manager:
					strRet = StringDecoder.Decode(114906);
					break;
				// Other, and any value without a case, is written with key 114924.
				// LabelTypeFromString has no branch for that key, and Other is what it returns
				// when nothing matches.
				default:
					strRet = StringDecoder.Decode(114924);
					break;
			}
			return strRet;
		}
		
		public static string NewGuidString()
		{
			// Each call makes a new random GUID, formats it with the decoded format specifier and
			// upper-cases the result.
			return Guid.NewGuid().ToString(StringDecoder.Decode(76998)).ToUpper();
		}
	}
}
