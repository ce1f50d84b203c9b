/*
 * Models contact-card items. An organization item keeps its raw value and a Company/Department
 * pair in step, while phone, URL and related items are plain items whose collections add entries
 * with default label settings. Setting Company or Department rebuilds the raw value through a
 * format string. Setting Value re-parses it into the two fields through ParseDetail and
 * SplitUnescaped. GetDetail writes the pair back with separators escaped, in a form ParseDetail
 * reads back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

using quameVik.Core;

namespace quameVik.CoreFoundation
{
	public class vOrganization : vItem
	{
		#region public_members
		public string Company
		{
			get { return m_Company; }
			set
			{
				m_Company = value;
				// The field is assigned first so the formatted value carries the new company with
				// the current department; no re-parse runs here.
				mValue = string.Format(s_Organization_Format, m_Company, m_Department);
			}
		}

		public string Department
		{
			get { return m_Department; }
			set
			{
				m_Department = value;
				mValue = string.Format(s_Organization_Format, m_Company, m_Department);
			}
		}
		#endregion

		#region constructor
		internal vOrganization(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend)
			: base(name, parameters, value, isCustom, dictExtend)
		{
			m_Company = "";
			m_Department = "";

			// The base constructor has already stored the raw value, so parsing here overwrites
			// the empty defaults with its parts.
			this.ParseDetail();
		}
		#endregion

		#region public_override_property
		public override string Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
				// The base value is set first so ParseDetail reads the new raw value.
				ParseDetail();
			}
		}
		#endregion

		#region internal_funcs

		internal void ParseDetail ()
		{
			// Drops one trailing unescaped ';' and splits into at most two parts on the first
			// unescaped ';', so a value without ';' leaves Department empty and any further ';'
			// stays in Department; null entries never occur.
			var ary = SplitUnescaped(mValue);
			var ary2 = new string[5];
			for (int i = 0; i < 5; ++i)
			{
				if (ary != null && i < ary.Length)
				{
					// Slots past the parts found get empty strings, and escaped separators inside
					// each part become plain ones.
					ary2[i] = ary[i].Replace(s_strEscapedSeperator, s_strSeperator);
				}
				else {
					ary2[i] = string.Empty;
				}
			}
			m_Company = ary2[0];
			m_Department = ary2[1];			
		}

		private string[] SplitUnescaped(string value)
		{
			// A trailing escaped separator is kept because it is part of the text.
			if (value.EndsWith(s_strSeperator, StringComparison.Ordinal) && !value.EndsWith(s_strEscapedSeperator, StringComparison.Ordinal))
				value = value.Substring(0, value.Length - s_strSeperator.Length);
			for (int i = 0; i < value.Length; )
			{
				// The escaped form is tested first so its separator is stepped over instead of
				// splitting there.
				if (string.CompareOrdinal(value, i, s_strEscapedSeperator, 0, s_strEscapedSeperator.Length) == 0)
					i += s_strEscapedSeperator.Length;
				else if (string.CompareOrdinal(value, i, s_strSeperator, 0, s_strSeperator.Length) == 0)
					return new string[] { value.Substring(0, i), value.Substring(i + s_strSeperator.Length) };
				else
					++i;
			}
			return new string[] { value };
		}

		/// <summary>
		/// For Company X and Department Y this gives X, separator, Y, separator. SplitUnescaped
		/// drops the final separator and splits at the other one, returning X and Y.
		/// </summary>
		internal string GetDetail()
		{
			var str = new StringBuilder();
			str.Append(m_Company.Replace(s_strSeperator, s_strEscapedSeperator) + s_strSeperator);
			str.Append(m_Department.Replace(s_strSeperator, s_strEscapedSeperator) + s_strSeperator);
			return str.ToString();
		}
		#endregion

		#region private
		string m_Company;
		string m_Department;
		#endregion
	}

	public class vPhoneNumber : vItem
	{
		/// <summary>
		/// The isCustom argument is ignored, and the base always gets false.
		/// </summary>
		internal vPhoneNumber(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend)
			: base(name, parameters, value, false, dictExtend)
		{
		}
	}

	public class vPhoneNumberCollection : vCustomItemCollection<vPhoneNumber>
	{
		internal vPhoneNumberCollection(vCard owner)
			: base(owner)
		{
		}

		public void Add(string value)
		{
			// Defaults to vLabelType.Other with an empty label.
			Add(value, vLabelType.Other, string.Empty);
		}

		public void Add(string value, vLabelType type, string label)
		{
			Add(new vPhoneNumber(value, type, label));
		}
	}

	public class vUrl : vItem
	{
		internal vUrl(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend)
			: base(name, parameters, value, false, dictExtend)
		{
		}

		public override string ToString()
		{
			return base.ToString();
		}
	}

	public class vUrlCollection : vCustomItemCollection<vUrl>
	{
		internal vUrlCollection(vCard owner)
			: base(owner)
		{
		}

		public void Add(string value)
		{
			Add(value, vLabelType.Other, string.Empty);
		}

		public void Add(string value, vLabelType type, string label)
		{
			Add(new vUrl(value, type, label));
		}
	}

	public class vRelated : vItem
	{		
		/// <summary>
		/// The base always gets true for isCustom, whatever value is passed.
		/// </summary>
		internal vRelated(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend)
			: base(name, parameters, value, true, dictExtend)
		{
		}
	}


	public class vRelatedCollection : vCustomItemCollection<vRelated>
	{
		internal vRelatedCollection(vCard owner)
			: base(owner)
		{
		}

		public void Add(string value)
		{
			Add(value, vLabelType.Other, string.Empty);
		}

		public void Add(string value, vLabelType type, string label)
		{
			Add(new vRelated(value, type, label));
		}
	}
}
