using System;
using System.Text;

namespace Qiniu
{
	/// <summary>
	/// Base64 URL safe.
	/// </summary>
	public static class Base64URLSafe
	{
		/// <summary>
		/// Encode the specified text.
		/// </summary>
		/// <returns>The encode.</returns>
		/// <param name="text">Text.</param>
		public static string Encode(string text)
		{
			// Null or empty input gives "" instead of throwing.
			if (string.IsNullOrEmpty(text))
                return "";
		    var toEncodeAsBytes = Encoding.UTF8.GetBytes(text);
		    string returnValue = Convert.ToBase64String(toEncodeAsBytes);
		    // Padding '=' is kept. For example, bytes FB FF encode to "+/8=", which becomes
		    // "-_8=".
		    returnValue = returnValue.Replace('+', '-');
        
            return returnValue.Replace('/', '_');
		}

		/// <summary>
		/// Tos the base64URL safe.
		/// </summary>
		/// <returns>The base64URL safe.</returns>
		/// <param name="str">String.</param>
		public static string ToBase64URLSafe(string str)
		{
			return Encode(str);
		}

		/// <summary>
		/// Encode the specified bs.
		/// </summary>
		/// <returns>The encode.</returns>
		/// <param name="bs">Bs.</param>
		public static string Encode(byte[] bs)
		{
			// Null or empty input gives "", the same as the string overload.
			if (bs == null || bs.Length == 0)
				return "";
			return Convert.ToBase64String(bs).Replace('+', '-').Replace('/', '_');
		}
	}
}
