/*
 * Patch holds one hunk: a list of Diff entries plus start and length values for two texts.
 * ToString renders a header from those numbers, then each diff as a sign character and its
 * URL-encoded text followed by a fixed suffix. The whole result then passes through
 * diff_match_patch.unescapeForEncodeUriCompatability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace GarroVik
{
	public class Patch
	{
		public List<Diff> diffs;

		/// <summary>
		/// start1 and length1 feed the first header coordinate; start2 and length2 feed the second,
		/// by the same rules.
		/// </summary>
		public int start1;

		public int start2;

		public int length1;

		public int length2;

		public override string ToString()
		{
			string value2;
			// Length 0 prints start unchanged plus a suffix, e.g. start1=7 gives 7 then that
			// suffix; length 1 prints only start+1, giving 8.
			if (length1 == 0)
			{
				int num3 = start1;
				value2 = num3 + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(382212);
			}
			else if (length1 == 1)
			{
				value2 = Convert.ToString(start1 + 1);
			}
			else
			{
				// Longer ranges print start+1, a separator, then the length: start1=7, length1=3
				// gives 8, separator, 3.
				int num3 = start1 + 1;
				value2 = num3 + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122) + length1;
			}
			string value3;
			if (length2 == 0)
			{
				int num3 = start2;
				value3 = num3 + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(382212);
			}
			else if (length2 == 1)
			{
				value3 = Convert.ToString(start2 + 1);
			}
			else
			{
				int num3 = start2 + 1;
				value3 = num3 + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122) + length2;
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419246)).Append(value2)
				.Append(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(164232))
				.Append(value3)
				.Append(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419258));
			foreach (Diff diff in diffs)
			{
				switch (diff.operation)
				{
				case Operation.INSERT:
					stringBuilder.Append('+');
					break;
				case Operation.DELETE:
					stringBuilder.Append('-');
					break;
				case Operation.EQUAL:
					stringBuilder.Append(' ');
					break;
				}
				// UrlEncode turns spaces into '+', and Replace restores them; a literal '+' was
				// already encoded as %2B, so it survives.
				stringBuilder.Append(HttpUtility.UrlEncode(diff.text, new UTF8Encoding()).Replace('+', ' ')).Append(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(55494));
			}
			return diff_match_patch.unescapeForEncodeUriCompatability(stringBuilder.ToString());
		}

		public Patch()
		{
			WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
			// A new Patch starts with no diffs, so its ToString produces the header alone.
			diffs = new List<Diff>();
		}
	}
}
