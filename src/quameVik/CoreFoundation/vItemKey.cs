/*
 * Exposes parameter key strings used inside card lines as static properties, and maps such a
 * string back to vItemKeyEnum.
 */
using System;
using Newtonsoft.Json;

namespace quameVik.CoreFoundation
{
	public class vItemKey
	{
		public static string ABLabel
		{
			get
			{
				return "X-ABLabel";
			}
		}

		public static string AddressADR
		{
			get
			{
				return "ADR";
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive. Any other string, including null or a lowercase
		/// "type", gives vItemKeyEnum.Default.
		/// </summary>
		public static vItemKeyEnum ConvertToEnum(string strName)
		{
			vItemKeyEnum result = vItemKeyEnum.Default;
			if (strName == "X-SERVICE-TYPE")
			{
				result = vItemKeyEnum.ServiceType;
			}
			else if (strName == "ADR")
			{
				result = vItemKeyEnum.AddressADR;
			}
			else if (strName == "X-ABLabel")
			{
				result = vItemKeyEnum.ABLabel;
			}
			else if (strName == "TYPE")
			{
				result = vItemKeyEnum.Type;
			}
			else if (strName == "CHARSET")
			{
				result = vItemKeyEnum.CharSet;
			}
			return result;
		}

		public static string CharSet
		{
			get
			{
				return "CHARSET";
			}
		}

		public static string ServiceType
		{
			get
			{
				return "X-SERVICE-TYPE";
			}
		}

		public static string Type
		{
			get
			{
				return "TYPE";
			}
		}
	}
}
