/*
 * Exposes card property names as static properties and maps a property name to vItemNameEnum. The
 * string from each property maps back through ConvertToEnum to the enum member of the same name,
 * so a name written from a property reads back as the same kind.
 */
using Newtonsoft.Json;

namespace quameVik.CoreFoundation
{
	public class vItemName
	{
		public static string Address
		{
			get
			{
				return "ADR";
			}
		}

		public static vItemNameEnum ConvertToEnum(string strName)
		{
			vItemNameEnum result = vItemNameEnum.Default;
			// The switch is case-sensitive, and names it does not match, including null, stay
			// Default. Some members accept two spellings: "DATE" and "X-ABDATE" both give Date.
			// The hyphenated phonetic name gives IM with or without the "VCARD/" prefix, while the
			// underscore forms get their own members.
			switch (strName)
			{
				case "ADR":
					result = vItemNameEnum.Address;
					break;
				case "DATE":
				case "X-ABDATE":
					result = vItemNameEnum.Date;
					break;
				case "EMAIL":
					result = vItemNameEnum.Email;
					break;
				case "X-PHONETIC-FIRST-NAME":
				case "VCARD/X-PHONETIC-FIRST-NAME":
					result = vItemNameEnum.IM;
					break;
				case "N":
					result = vItemNameEnum.Name;
					break;
				case "NICKNAME":
					result = vItemNameEnum.NickName;
					break;
				case "NOTE":
					result = vItemNameEnum.Note;
					break;
				case "ORG":
					result = vItemNameEnum.Organization;
					break;
				case "TEL":
					result = vItemNameEnum.PhoneNumber;
					break;
				case "X-RELATED":
					result = vItemNameEnum.Related;
					break;
				case "URL":
					result = vItemNameEnum.Url;
					break;
				case "PHONETIC_FIRST_NAME":
					result = vItemNameEnum.PHONETIC_FIRST_NAME;
					break;
				case "PHONETIC_LAST_NAME":
					result = vItemNameEnum.PHONETIC_LAST_NAME;
					break;
			}
			return result;
		}

		/// <summary>
		/// Returns the X-ABDATE spelling, although a plain "DATE" also maps to Date when read.
		/// </summary>
		public static string Date
		{
			get
			{
				return "X-ABDATE";
			}
		}

		public static string Email
		{
			get
			{
				return "EMAIL";
			}
		}

		/// <summary>
		/// Returns the prefixed form, but ConvertToEnum also accepts the name without "VCARD/".
		/// </summary>
		public static string IM
		{
			get
			{
				return "VCARD/X-PHONETIC-FIRST-NAME";
			}
		}

		public static string Name
		{
			get
			{
				return "N";
			}
		}

		public static string NickName
		{
			get
			{
				return "NICKNAME";
			}
		}

		public static string Note
		{
			get
			{
				return "NOTE";
			}
		}

		public static string Organization
		{
			get
			{
				return "ORG";
			}
		}

		public static string PhoneNumber
		{
			get
			{
				return "TEL";
			}
		}

		public static string Related
		{
			get
			{
				return "X-RELATED";
			}
		}

		public static string PHONETIC_FIRST_NAME
		{
			get
			{
				return "PHONETIC_FIRST_NAME";
			}
		}

		public static string PHONETIC_LAST_NAME
		{
			get
			{
				return "PHONETIC_LAST_NAME";
			}
		}

		public static string Url
		{
			get
			{
				return "URL";
			}
		}
	}
}
