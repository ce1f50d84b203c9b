/*
 * Diff pairs an Operation with a text segment. Two Diffs are equal when both parts match, the hash
 * combines the same two parts, and ToString shows newlines as ¶.
 */
using System;
using System.Web;

namespace GarroVik
{
	public class Diff
	{
		public Operation operation;

		public string text;

		public Diff(Operation operation, string text)
		{
			WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
			this.operation = operation;
			this.text = text;
		}

		public override string ToString()
		{
			string str = text.Replace('\n', '¶');
			return $"{E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419216)}{operation}{E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419230)}{str}{E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(419238)}";
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			// The as cast also accepts subclasses, so a derived Diff with equal parts compares
			// equal.
			Diff diff = obj as Diff;
			if (diff == null)
			{
				return false;
			}
			if (diff.operation == operation)
			{
				return diff.text == text;
			}
			return false;
		}

		public bool Equals(Diff obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj.operation == operation)
			{
				return obj.text == text;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// XOR of both hashes keeps equal Diffs hashing alike; a null text throws here and in
			// ToString.
			return text.GetHashCode() ^ operation.GetHashCode();
		}
	}
}
