using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using AppKit;
using Foundation;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using CoreGraphics;
using Serilog;
namespace GarroVik
{
    public static class ObjectExtension
	{
		/// <summary>
		/// Performs a plain cast, not a conversion. A boxed value unboxes only to its own type, so
		/// (object)5 read as long falls into the catch and yields default, 0. Null input also gives
		/// default.
		/// </summary>
		public static T ToObject<T>(this object objValue)
        {
            T result;
			result = default(T);
			try
			{
				if (objValue != null)
				{
					result = (T)objValue;
				}
			}
			catch
			{
				result = default(T);
			}
			return result;
		}
		/// <summary>
		/// Unlike ToObject, this converts through Convert.ChangeType, so the string "42" read as
		/// int gives 42. Null and DBNull give the supplied default. A failed conversion, such as
		/// "abc" as int, also leaves the default in place because the assignment never happens.
		/// </summary>
		public static T GetValue<T>(this object dbData, T defaltValue)
		{
			T result = defaltValue;
			try
			{
				if (dbData != null && !(dbData is DBNull))
				{
					result = (T)System.Convert.ChangeType(dbData, typeof(T));
				}
				else
				{
					result = defaltValue;
				}
			}
			catch
			{
			}
			return result;
		}
		/// <summary>
		/// Type.IsSubclassOf is false for interfaces, so a type that only implements interface T
		/// returns false. Only T itself or classes derived from it return true.
		/// </summary>
		public static bool IsEqualOrSubclassOf<T>(this Type type)
		{
			Type typeFromHandle = typeof(T);
			return type.Equals(typeFromHandle) || type.IsSubclassOf(typeFromHandle);
		}
		/// <summary>
		/// Same test on the runtime type of an instance; null gives false instead of throwing.
		/// </summary>
		public static bool IsEqualOrSubclassOf<T>(this object typeObject)
		{
			bool result;
			if (typeObject == null)
			{
				result = false;
			}
			else
			{
				Type typeFromHandle = typeof(T);
				Type type = typeObject.GetType();
				result = (type.Equals(typeFromHandle) || type.IsSubclassOf(typeFromHandle));
			}
			return result;
		}
		public static JsonObject ToJsonParser(this string value)
		{
			JsonObject result;
			// IsNotEmpty trims, so a whitespace-only string returns null without reaching the
			// parser.
			if (value.IsNotEmpty())
			{
				result = JsonParser.ParseString(value);
			}
			else
			{
				result = null;
			}
			return result;
		}
		public static string ToSaveString(this JsonObject json)
		{
			return JsonParser.SaveString(json);
		}
		/// <summary>
		/// Reads a key as a boolean whatever its JSON type. A JSON boolean is taken as is. A number
		/// is true only when it truncates to 1, so 1 and 1.9 give true while 2 and 0 give false.
		/// Any other value is true when its ToString equals "true", ignoring case and surrounding
		/// spaces. A missing key, a null object or an exception gives false.
		/// </summary>
		public static bool GetBool(this JsonObject jsObj, string strKey)
		{
			bool result = false;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					JsonTypeCode jsonTypeCode = jsonType.JsonTypeCode;
					if (jsonTypeCode == JsonTypeCode.Boolean)
					{
						result = (jsonType as JsonBoolean).Value;
					}
					else if (jsonTypeCode == JsonTypeCode.Number)
					{
						result = ((int)(jsonType as JsonNumber).Value == 1);
					}
					else
					{
						result = jsonType.ToString().Compare("true");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonBool", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// Numbers are truncated toward zero by the cast, so 3.9 gives 3 and -3.9 gives -3. Other
		/// non-null types go through ToString and ToInt32, which gives 0 when the text does not
		/// parse. A missing key, JSON null, a null object or an exception all give 0, and
		/// exceptions are logged.
		/// </summary>
		public static int GetInt(this JsonObject jsObj, string strKey)
		{
			int result = 0;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					JsonTypeCode jsonTypeCode = jsonType.JsonTypeCode;
					if (jsonTypeCode != JsonTypeCode.Null)
					{
						if (jsonTypeCode == JsonTypeCode.Number)
						{
							result = (int)(jsonType as JsonNumber).Value;
						}
						else
						{
							result = jsonType.ToString().ToInt32();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonInt", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// Same rules as GetInt with a long result: numbers truncate, text is parsed by ToLong, and
		/// failures or missing keys give 0.
		/// </summary>
		public static long GetLong(this JsonObject jsObj, string strKey)
		{
			long result = 0L;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					JsonTypeCode jsonTypeCode = jsonType.JsonTypeCode;
					if (jsonTypeCode != JsonTypeCode.Null)
					{
						if (jsonTypeCode == JsonTypeCode.Number)
						{
							result = (long)(jsonType as JsonNumber).Value;
						}
						else
						{
							result = jsonType.ToString().ToLong();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonLong", new object[]{});
			}
			return result;
		}
		public static double GetDouble(this JsonObject jsObj, string strKey)
		{
			double result = 0.0;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					JsonTypeCode jsonTypeCode = jsonType.JsonTypeCode;
					if (jsonTypeCode != JsonTypeCode.Null)
					{
						if (jsonTypeCode == JsonTypeCode.Number)
						{
							result = (jsonType as JsonNumber).Value;
						}
						else
						{
							result = jsonType.ToString().ToDouble();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonDouble", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// Returns the value only when it is a JSON array. A key holding any other type gives null,
		/// the same as a missing key, so callers cannot tell the two apart.
		/// </summary>
		public static JsonArray GetArray(this JsonObject jsObj, string strKey)
		{
			JsonArray result = null;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					if (jsonType != null)
					{
						if (jsonType.JsonTypeCode == JsonTypeCode.Array)
						{
							result = (jsonType as JsonArray);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonArray", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// Object counterpart of GetArray: any non-object value gives null.
		/// </summary>
		public static JsonObject GetObject(this JsonObject jsObj, string strKey)
		{
			JsonObject result = null;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					if (jsonType != null)
					{
						if (jsonType.JsonTypeCode == JsonTypeCode.Object)
						{
							result = (jsonType as JsonObject);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonObject", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// Handles values stored as JSON text inside a string, such as {"data":"{\"a\":1}"}, by
		/// parsing the string as a second document. Non-string values and empty or whitespace-only
		/// strings give null.
		/// </summary>
		public static JsonObject GetObjectByString(this JsonObject jsObj, string strKey)
		{
			JsonObject result = null;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					if (jsonType != null)
					{
						if (jsonType.JsonTypeCode == JsonTypeCode.String)
						{
							string json = (jsonType as JsonString).Value;
							if (json.IsNotEmpty())
							{
								result = JsonParser.ParseString(json);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonObject", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// Tries strKey first and reads strOptionalKey only when strKey is absent. If both keys
		/// exist, strKey wins even when its value is JSON null, which then gives "".
		/// </summary>
		public static string GetString(this JsonObject jsObj, string strKey, string strOptionalKey, bool saveString = false)
		{
			string empty = string.Empty;
			try
			{
				string key = strKey;
				if (jsObj != null && !jsObj.ContainsKey(strKey) && jsObj.ContainsKey(strOptionalKey))
				{
					key = strOptionalKey;
				}
				if (jsObj != null && jsObj.ContainsKey(key))
				{
					IJsonType jsonType = jsObj[key];
					JsonTypeCode jsonTypeCode = jsonType.JsonTypeCode;
					// String values are returned raw and JSON null gives "". Other types are
					// serialized through JsonParser.SaveString when saveString is set, and
					// otherwise through their ToString.
					if (jsonTypeCode == JsonTypeCode.String)
					{
						empty = (jsonType as JsonString).Value;
					}
					else if (jsonTypeCode != JsonTypeCode.Null)
					{
						if (saveString)
						{
							empty = JsonParser.SaveString(jsonType);
						}
						else
						{
							empty = jsonType.ToString();
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonString", new object[]{});
			}
			return empty;
		}
		/// <summary>
		/// Same reading rules as the overload above, without the fallback key.
		/// </summary>
		public static string GetString(this JsonObject jsObj, string strKey, bool saveString = false)
		{
			string empty = string.Empty;
			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					IJsonType jsonType = jsObj[strKey];
					JsonTypeCode jsonTypeCode = jsonType.JsonTypeCode;
					if (jsonTypeCode == JsonTypeCode.String)
					{
						empty = (jsonType as JsonString).Value;
					}
					else if (jsonTypeCode != JsonTypeCode.Null)
					{
						if (saveString)
						{
							empty = JsonParser.SaveString(jsonType);
						}
						else
						{
							empty = jsonType.ToString();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetJsonString", new object[]{});
			}
			return empty;
		}
	  /// <summary>
	  /// Rounded half to even through double, e.g. 2.5 gives 2 and 3.5 gives 4 (as quameVik's
	  /// ClassExtend3 does).
	  /// </summary>
	  public static int ToInt(this nfloat num)
	  {
		return Convert.ToInt32((double)num);
	  }

	  /// <summary>
	  /// Casting to int truncates toward zero rather than rounding, so (1.7, -1.7) becomes (1, -1).
	  /// </summary>
	  public static CGPoint ToInt(this CGPoint point)
	  {
		nfloat x = point.X;
		nfloat y = point.Y;
		return new CGPoint((float)((int)x), (float)((int)y));
	  }

	  /// <summary>
	  /// Sizes are rounded up instead, so 10.2 x 5.0 becomes 11 x 5. This differs from the CGRect
	  /// overload, which truncates width and height.
	  /// </summary>
	  public static CGSize ToInt(this CGSize size)
	  {
		nfloat width = size.Width;
		nfloat height = size.Height;
		return new CGSize(Math.Ceiling((double)width), Math.Ceiling((double)height));
	  }

	  /// <summary>
	  /// All four values truncate toward zero, so a rect of 0.5, 0.5, 10.9, 10.9 becomes 0, 0, 10,
	  /// 10, and its size can shrink.
	  /// </summary>
	  public static CGRect ToInt(this CGRect rect)
	  {
		nfloat x = rect.X;
		nfloat y = rect.Y;
		nfloat width = rect.Width;
		nfloat height = rect.Height;
		return new CGRect((float)((int)x), (float)((int)y), (float)((int)width), (float)((int)height));
	  }

	  /// <summary>
	  /// Computed directly from origin and size without standardizing, so a rect with negative
	  /// height gives a MaxY smaller than MinY.
	  /// </summary>
	  public static nfloat MaxY(this CGRect rect)
	  {
		return rect.Y + rect.Height;
	  }

	  public static nfloat MaxX(this CGRect rect)
	  {
		return rect.X + rect.Width;
	  }

	  /// <summary>
	  /// MinY and MinX return the origin as stored, so they are the minimum only for a rect with
	  /// non-negative size.
	  /// </summary>
	  public static nfloat MinY(this CGRect rect)
	  {
		return rect.Y;
	  }

	  public static nfloat MinX(this CGRect rect)
	  {
		return rect.X;
	  }

		/// <summary>
		/// A null thread reads as not alive. The abort helpers below do nothing for a null or
		/// finished thread.
		/// </summary>
		public static bool IsALiveExt(this System.Threading.Thread thd)
		{
			bool result = false;
			if (thd != null)
			{
				result = thd.IsAlive;
			}
			return result;
		}
		public static void AbortExt(this System.Threading.Thread thd)
		{
			if (thd != null && thd.IsAlive)
			{
				thd.Abort();
			}
		}
		/// <summary>
		/// Join blocks the calling thread until the aborted thread has actually finished, which
		/// AbortExt does not wait for.
		/// </summary>
		public static void AbortWithJoinExt(this System.Threading.Thread thd)
		{
			if (thd != null && thd.IsAlive)
			{
				thd.Abort();
				thd.Join();
			}
		}


		/// <summary>
		/// Accepts only padded base64 whose length is a multiple of four, with '=' padding only at
		/// the end. "QQ==" and "QUJD" match, while "QQ", an empty string, or text with spaces or
		/// line breaks do not.
		/// </summary>
		public static bool IsBase64(this string value)
		{
			Regex reg = new Regex("^([A-Za-z0-9+/]{4})*([A-Za-z0-9+/]{4}|[A-Za-z0-9+/]{3}=|[A-Za-z0-9+/]{2}==)$");

			if (reg.IsMatch(value))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Falls back to the UTF-8 bytes of the text itself when the text is not valid base64. For
		/// example, "hello!" (six characters) returns its six UTF-8 bytes, so callers get bytes
		/// either way and cannot tell which path ran.
		/// </summary>
		public static byte[] FromBase64String(this string value)
		{
			byte[] bytes = null;
			try
			{
				bytes = Convert.FromBase64String(value);
			}
			catch
			{
				bytes = Encoding.UTF8.GetBytes(value);
			}
			return bytes;
		}
		public static string TrimStart(this string value, string replaceStr)
		{
			string result = value;
			if (value.IndexOf(replaceStr, StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = value.Substring(replaceStr.Length);
			}
			return result;
		}
		/// <summary>
		/// Empty or whitespace-only input gives "" without calling the helper, so text made only of
		/// spaces is never encoded.
		/// </summary>
		public static string ToUrlEncode(this string value)
		{
			if (value.IsNotEmpty())
			{
				return WebHelper.ShareInstance.UrlEncode(value);
			}
			return "";
		}
		public static string ToUrlDecode(this string value)
		{
			if (value.IsNotEmpty())
			{
				return WebHelper.ShareInstance.UrlDecode(value);
			}
			return "";
		}
		public static string FormatExt(this string format, params object[] args)
		{
			return string.Format(format, args);
		}
		/// <summary>
		/// Both comparisons ignore case with ordinal rules, so "Photo.JPG".EndsWithEx(".jpg") is
		/// true.
		/// </summary>
		public static bool StartsWithEx(this string sourceValue, string value)
		{
			return sourceValue.StartsWith(value, StringComparison.OrdinalIgnoreCase);
		}
		public static bool EndsWithEx(this string sourceValue, string value)
		{
			return sourceValue.EndsWith(value, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Picks an icon in three steps. First it tries a bundled image named after the extension,
		/// so "report.PDF" looks for "file_pdf.png". Next it tries a category image for known
		/// picture, music, video and spreadsheet extensions. Finally it falls back to the generic
		/// file image. Path.GetExtension keeps only the last extension, so "a.tar.gz" is looked up
		/// as "gz".
		/// </summary>
		public static NSImage GetExtensionImage(this string fileName, bool isDirectory = false)
		{
			string extension = Path.GetExtension(fileName).ToLower().TrimStart(new char[]
			{

				'.'
			});
			string iconFile = "";
			NSImage icon = null;
			if (extension.IsNotEmpty())
			{
				iconFile = string.Format("file_{0}.png", extension);
				icon = NSImageExtension.LocalImage(iconFile);
				if (icon == null)
				{
					switch (extension)
					{
					case "app":
						iconFile = "file_files.png";
						break;
					case "eps":
					case "dib":
					case "rgb":
					case "tif":
					case "gig":
					case "bmp":
					case "psd":
					case "tiff":
					case "jpe":
					case "pcx":
					case "gif":
						iconFile = "file_picture.png";
						break;
					case "ra":
					case "mod":
					case "wav":
					case "wma":
					case "cd":
					case "md":
					case "asf":
					case "aac":
					case "mp3pro":
					case "vqf":
					case "flac":
					case "ape":
					case "mid":
					case "ogg":
					case "m4a":
					case "aiff":
					case "au":
					case "mp1":
					case "mp2":
					case "cda":
						iconFile = "file_music.png";
						break;
					case "avi":
					case "rmvb":
					case "rm":
					case "mov":
					case "wmv":
					case "dat":
					case "mkv":
					case "flv":
					case "mpeg":
					case "mpg":
					case "qt":
					case "ram":
					case "viv":
					case "mp4":
						iconFile = "file_video.png";
						break;
					case "xls":
					case "xlsx":
						iconFile = "file_xls.png";
						break;
					default:
						iconFile = "file_file.png";
						break;
					}
					icon = NSImageExtension.LocalImage(iconFile);
				}
			}
			else if (isDirectory)
			{
				// Reached only when the name has no extension. A directory whose name contains a
				// dot, such as "x.app", takes the extension path instead.
				icon = NSImageExtension.LocalImage("file_files.png");
			}
			// Covers every case where no image was found, including a missing category image and a
			// name with no extension that is not a directory.
			if (icon == null)
			{
				icon = NSImageExtension.LocalImage("file_file.png");
			}
			return icon;
		}
		/// <summary>
		/// Returns only the icon file name. The image loaded for the extension check is disposed
		/// here, and the name returned for a directory is chosen without checking that the file
		/// exists.
		/// </summary>
		public static string GetExtensionImageFile(this string fileName, bool isDirectory = false)
		{
			string extension = Path.GetExtension(fileName).ToLower().TrimStart(new char[]
			{

				'.'
			});
			// Stays empty when the name has no extension and isDirectory is false, so that case
			// returns an empty string rather than a file name.
			string iconFile = "";
			NSImage icon = null;
			if (extension.IsNotEmpty())
			{
				iconFile = string.Format("file_{0}.png", extension);
				icon = NSImageExtension.LocalImage(iconFile);
				if (icon == null)
				{
					switch (extension)
					{
					case "app":
						iconFile = "file_files.png";
						break;
					case "eps":
					case "dib":
					case "rgb":
					case "tif":
					case "gig":
					case "bmp":
					case "psd":
					case "tiff":
					case "jpe":
					case "pcx":
					case "gif":
						iconFile = "file_picture.png";
						break;
					case "ra":
					case "mod":
					case "wav":
					case "wma":
					case "cd":
					case "md":
					case "asf":
					case "aac":
					case "mp3pro":
					case "vqf":
					case "flac":
					case "ape":
					case "mid":
					case "ogg":
					case "m4a":
					case "aiff":
					case "au":
					case "mp1":
					case "mp2":
					case "cda":
						iconFile = "file_music.png";
						break;
					case "avi":
					case "rmvb":
					case "rm":
					case "mov":
					case "wmv":
					case "dat":
					case "mkv":
					case "flv":
					case "mpeg":
					case "mpg":
					case "qt":
					case "ram":
					case "viv":
					case "mp4":
						iconFile = "file_video.png";
						break;
					case "xls":
					case "xlsx":
						iconFile = "file_xls.png";
						break;
					default:
						iconFile = "file_file.png";
						break;
					}
				}
			}
			else if (isDirectory)
			{
				iconFile = "file_files.png";
			}
			// The generic image is loaded here only so that it can be disposed below; it does not
			// change the returned name.
			if (icon == null)
			{
				icon = NSImageExtension.LocalImage("file_file.png");
			}
			if (icon != null)
			{
				icon.DisposeEx();
			}
			return iconFile;
		}
		/// <summary>
		/// With allowEmpty set (the default), an array whose elements are all empty gives ""
		/// instead of bare separators. So {"", ""} gives "" here but "(][)" when allowEmpty is
		/// false, while {"a","b"} gives "a(][)b" either way.
		/// </summary>
		public static string ToJoin(this string[] arr, string joinStr = "(][)", bool allowEmpty = true)
		{
			string joined = "";
			if (allowEmpty)
			{

				string str = string.Join("", arr);
				if (str.Length != 0)
				{
					joined = string.Join(joinStr, arr);
				}
			}
			else
			{
				joined = string.Join(joinStr, arr);
			}
			return joined;
		}
		/// <summary>
		/// The parsed object goes straight to GetInt, which returns 0 for a null object or a
		/// missing key.
		/// </summary>
		public static int GetIntFromJson(this string value, string key)
		{
			return JsonParser.ParseString(value).GetInt(key);
		}
		public static long GetLongFromJson(this string value, string key)
		{
			return JsonParser.ParseString(value).GetLong(key);
		}
		public static string GetJsonContent(this string value, AirDevice dev)
		{
			return JSonHelper.GetJsonContent(value, dev);
		}
		public static string GetJsonError(this string value, AirDevice dev)
		{
			return JSonHelper.GetJsonError(value, dev);
		}
		/// <summary>
		/// Null gives "". Otherwise the result is the decimal text of string.GetHashCode, which can
		/// be negative, such as "-123456".
		/// </summary>
		public static string GetHash(this string value)
		{
			string result = "";
			if (value != null)
			{
				result = value.GetHashCode().ToString();
			}
			return result;
		}
		/// <summary>
		/// Hashes the UTF-8 bytes and returns 32 lowercase hex digits, with the dashes of the
		/// BitConverter output removed.
		/// </summary>
		public static string ToMD5(this string value)
		{
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value));
			return BitConverter.ToString(hash).Replace("-", "").ToLower();
		}
		/// <summary>
		/// Encryption and decryption both pass the same key from AirCommon.
		/// </summary>
		public static string ToEncrypt(this string value)
		{
			return AirHelper.GetEncryptString(value, AirCommon.Get_Business_Key);
		}
		public static string ToDecrypt(this string value)
		{
			return AirHelper.GetDecryptString(value, AirCommon.Get_Business_Key);
		}
		/// <summary>
		/// Returns the text after the last splitChar: "a/b/c" with '/' gives "c". Both "a/" and
		/// text without the character give "".
		/// </summary>
		public static string LastIndexString(this string value, char splitChar)
		{
			string result = "";
			if (value == null)
			{
				result = "";
			}
			else
			{
				int index = value.LastIndexOf(splitChar);
				if (index != -1)
				{
				    result = value.Substring(index + 1);
				}
			}
			return result;
		}
	  /// <summary>
	  /// Converts full-width forms to ASCII. The ideographic space U+3000 becomes a normal space,
	  /// and U+FF01..U+FF5E are shifted down by 65248 (0xFEE0) onto U+0021..U+007E. For example,
	  /// full-width 'Ａ' (U+FF21) becomes 'A' (U+0041).
	  /// </summary>
	  public static string ToDBC(this string input)
	  {
			char[] chars = input.ToCharArray();

			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] == '　')
				{
					chars[i] = ' ';
				}
				else if (chars[i] > '\uff00' && chars[i] < '\uff5f')
				{
					chars[i] = (char)(chars[i] - 65248);
				}
			}
			return new string(chars);
	  }

		/// <summary>
		/// TryParse sets the result to 0 on failure, so null, "", "12.5" and out-of-range text all
		/// give 0.
		/// </summary>
		public static int ToInt32(this string str)
		{
			int result = 0;
			int.TryParse(str, out result);
			return result;
		}
		public static byte[] ToBytes(this string str)
		{
			return Encoding.UTF8.GetBytes(str);
		}
		public static long ToLong(this string str)
		{
			long result = 0L;
			long.TryParse(str, out result);
			return result;
		}
		/// <summary>
		/// double.TryParse uses the current culture's number format here, and any text it rejects
		/// gives 0.0.
		/// </summary>
		public static double ToDouble(this string str)
		{
			double result = 0.0;
			double.TryParse(str, out result);
			return result;
		}
		/// <summary>
		/// Case-insensitive equality after trimming both sides, so " True " equals "true". A null
		/// on either side gives false, even when both are null.
		/// </summary>
		public static bool Compare(this string strA, string strB)
		{
			bool result = false;
			if (strA != null && strB != null)
			{
				result = (string.Compare(strA.Trim(), strB.Trim(), true) == 0);
			}
			return result;
		}
		/// <summary>
		/// Delegates to the StringComparison overload with case ignored.
		/// </summary>
		public static bool ContainsEx(this string a, string b)
		{
			return a.ContainsEx(b, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// A ';' in b makes it a list of alternatives, any one of which may match: "report.pdf"
		/// contains "doc;pdf" is true. An empty alternative, as from a trailing ';', is found at
		/// index 0 and so matches any text. A null a gives false.
		/// </summary>
		public static bool ContainsEx(this string a, string b, StringComparison comparison)
		{
			bool result = false;
			if (a != null)
			{
				if (b.Contains(";"))
				{
					string[] alternatives = b.Split(';', StringSplitOptions.None);
					for (int i = 0; i < alternatives.Length; i++)
					{
						string value = alternatives[i];
						if (a.IndexOf(value, comparison) >= 0)
						{
							result = true;
							return result;
						}
					}
				}
				else
				{
					result = (a.IndexOf(b, comparison) >= 0);
				}
			}
			return result;
		}
		/// <summary>
		/// Only a has its spaces removed, so a search term that itself holds a space does not
		/// match: "a b c" with removeSpace and "b c" gives false. Tabs and other whitespace are
		/// kept.
		/// </summary>
		public static bool ContainsEx(this string a, string b, bool removeSpace = false)
		{
			bool result = false;
			if (a != null)
			{
				if (removeSpace)
				{
					a = a.Replace(" ", "");
				}
				result = (a.ToLower().IndexOf(b.ToLower(), StringComparison.OrdinalIgnoreCase) >= 0);
			}
			return result;
		}
		/// <summary>
		/// A null source or value gives -1, the same as not found.
		/// </summary>
		public static int StringIndexOf(this string source, string value, StringComparison comparisonType)
		{
			int result = -1;
			if (source != null && value != null)
			{
				result = source.IndexOf(value, comparisonType);
			}
			return result;
		}
		/// <summary>
		/// Whitespace-only strings count as empty, so IsNotEmpty("  ") is false.
		/// </summary>
		public static bool IsEmpty(this string str)
		{
			bool result = false;
			if (str == null)
			{
				result = true;
			}
			else if (str.Trim().Length == 0)
			{
				result = true;
			}
			return result;
		}
		public static bool IsNotEmpty(this string str)
		{
			return !str.IsEmpty();
		}
		/// <summary>
		/// Image nodes contribute nothing; the Values of the other nodes are concatenated in order.
		/// </summary>
		public static string ToJoin(this List<LinkNode> nodes)
		{
			string joined = "";
			foreach (LinkNode current in nodes)
			{
				joined += (current.IsImage ? "" : current.Value);
			}
			return joined;
		}
		/// <summary>
		/// Splits markup such as "a&lt;b&gt;x&lt;/b&gt;c" into nodes. Text before a tag becomes a
		/// plain node. A tag whose next closing tag has the same name (trimmed, case-insensitive)
		/// becomes a node holding that name and its inner text. Text after the last tag becomes
		/// another plain node.
		/// </summary>
		public static List<LinkNode> ToLinkNodes(this string text)
		{
			int start = -1;
			int end = -1;
			int location = 0;
			List<LinkNode> list = new List<LinkNode>();
			start = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);
			if (start != -1)
			{
				while (start != -1)
				{
					if (start > 0)
					{
						list.Add(new LinkNode(text.Substring(0, start)));
					}
					// The ">" is searched from the "<", so for "a<b>x</b>c" end is 3 and tagName
					// is "b".
					end = text.IndexOf(">", start, StringComparison.OrdinalIgnoreCase);
					if (end != -1)
					{
						string tagName = text.Substring(start + 1, end - start - 1).Trim();
						string value = "";
						int closeStart = -1;
						int closeEnd = -1;
						bool matched = false;
						// Only the first closing tag after the opening one is checked. For
						// "<b><i>x</i></b>" that is "</i>", which does not match "b", so "<b>" is
						// kept as literal text and nested tags are not paired.
						closeStart = text.IndexOf("</", end, StringComparison.OrdinalIgnoreCase);
						if (closeStart >= 0)
						{
							closeEnd = text.IndexOf(">", closeStart + 2, StringComparison.OrdinalIgnoreCase);
							// If "</" has no later ">", closeEnd is -1 and Substring throws; callers
							// get the exception.
							if (text.Substring(closeStart + 2, closeEnd - closeStart - 2).Trim().Compare(tagName))
							{
								start = end + 1;
								end = closeStart;
								value = text.Substring(start, end - start);
								list.Add(new LinkNode(tagName, value, location));
								// The consumed part is cut off the text, so every later index,
								// including start for the next prefix, is relative to what
								// remains.
								text = text.Substring(closeEnd + 1);
								matched = true;
							}
						}
						// An opening tag without a matching close is kept as a plain node holding
						// the tag text itself, such as "<br>", and parsing resumes after it.
						if (!matched)
						{
							list.Add(new LinkNode(text.Substring(start, end - start + 1)));
							text = text.Substring(end + 1);
						}
					}
					else
					{
						// With no ">" after the "<", the current text is added as one plain node
						// and parsing stops.
						list.Add(new LinkNode(text));
						break;
					}
					start = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);
					// Adds the tail after the last tag. When the text ends right after a tag,
					// nothing is added.
					if (text.IsNotEmpty() && start == -1)
					{
						list.Add(new LinkNode(text));
					}
				}
			}
			else
			{
				list.Add(new LinkNode(text));
			}
			// Location is recomputed here as the combined length of all earlier nodes' Values,
			// replacing the location passed to the tag constructor.
			string joined = "";
			foreach (LinkNode current in list)
			{
				current.Location = joined.Length;
				joined += current.Value;
			}
			return list;
		}
		/// <summary>
		/// Looks the key up in the general resources. A result equal to the key (trimmed,
		/// case-insensitive) counts as not found, and the business resources are tried next. The
		/// false argument stops LocalBString from calling back, so at most two lookups happen. Null
		/// or empty keys are returned as they are.
		/// </summary>
		public static string LocalString(this string key, bool localBusiness = true)
		{
			string localized = string.IsNullOrEmpty(key) ? key : ResourcesHelper.GetString(key);
			bool notFound = localized.Compare(key);
			if (notFound & localBusiness)
			{
				localized = key.LocalBString(false);
			}
			return localized;
		}
		/// <summary>
		/// Mirror of LocalString: business resources first, with the general ones as the fallback.
		/// </summary>
		public static string LocalBString(this string key, bool localString = true)
		{
			string localized = string.IsNullOrEmpty(key) ? key : ResourcesHelper.GetBusinessString(key);
			bool notFound = localized.Compare(key);
			if (notFound & localString)
			{
				localized = key.LocalString(false);
			}
			return localized;
		}
		/// <summary>
		/// Splits on the character and returns the part at index, or "" when there are too few
		/// parts. "a,b,c" with ',' and 1 gives "b", and with 5 gives "".
		/// </summary>
		public static string GetValueFromArray(this string value, char split, int index)
		{
			string result = "";
			string[] parts = value.Split(split, StringSplitOptions.None);
			if (parts.Length > index)
			{
				result = parts[index];
			}
			return result;
		}
		/// <summary>
		/// True when any one of these characters appears, including the apostrophe and both curly
		/// double quotes.
		/// </summary>
		public static bool ContainsInvalidCharacter(this string str)
		{
			char[] anyOf = new char[]
			{
				'\\', '/', ':', '*', '"', '>', '<', '|', '\'', '&', '“', '”'
			};
			return str.IndexOfAny(anyOf) >= 0;
		}
		/// <summary>
		/// A missing key or null object gives default(T). A value that cannot be converted to T is
		/// logged and also gives default(T).
		/// </summary>
		public static T GetValue<T>(this Newtonsoft.Json.Linq.JObject jobj, string key)
		{
			T result = default(T);
			if (jobj != null)
			{
				try
				{
					Newtonsoft.Json.Linq.JToken input;
					if (jobj.TryGetValue(key, out input))
					{
						result = Newtonsoft.Json.Linq.Extensions.Value<T>(input);
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "JObject.GetValue<T>", new object[]{});
				}
			}
			return result;
		}
		/// <summary>
		/// True whenever the key is present, even if its value is JSON null.
		/// </summary>
		public static bool Contains(this Newtonsoft.Json.Linq.JObject jobj, string key)
		{
			bool result;
			if (jobj == null)
			{
				result = false;
			}
			else
			{
				
				Newtonsoft.Json.Linq.JToken jToken;
				if (jobj.TryGetValue(key, out jToken))
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}
		/// <summary>
		/// Unlike the two-argument overload, conversion errors from Value&lt;T&gt; are not caught
		/// and reach the caller. Only a null object or an absent property gives defaultValue.
		/// </summary>
		public static T GetValue<T>(this Newtonsoft.Json.Linq.JObject jobject, string name, T defaultValue)
		{
			T result;
			if (jobject == null)
			{
				result = defaultValue;
			}
			else if (jobject.Property(name) != null)
			{
				result = jobject.Value<T>(name);
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}
		/// <summary>
		/// Writes the lowest length bytes of value in big-endian order. 258 with length 4 gives 00
		/// 00 01 02, and with length 2 gives 01 02, dropping the higher bytes.
		/// </summary>
		public static byte[] ToBytes(this int value, int length = 4)
		{

			byte[] bytes = new byte[length];
			for (int i = 0; i < length; i++)
			{
				bytes[length - 1 - i] = (byte)(value >> i * 8 & 255);
			}
			return bytes;
		}
		/// <summary>
		/// Keys and values are written as they are, without URL encoding, and the final '&amp;' is
		/// trimmed. For example, a=1 and b=2 give "a=1&amp;b=2", and an empty collection gives "".
		/// TrimEnd removes every trailing '&amp;', including any at the end of the last value.
		/// </summary>
		public static string ToWebString(this System.Collections.Specialized.NameValueCollection value)
		{
			StringBuilder stringBuilder = new StringBuilder();

			foreach (string key in value.Keys)
			{
				string keyValue = value[key];
				stringBuilder.AppendFormat("{0}={1}&", key, keyValue);
			}
			return stringBuilder.ToString().TrimEnd(new char[]
			{

				'&'
			});
		}
		/// <summary>
		/// False for missing files and for files NSImage cannot read, and any exception is
		/// swallowed as false. The image is disposed once checked, since only its validity is
		/// returned.
		/// </summary>
		public static bool IsValidImageFile(this string file)
		{
			bool result = false;
			try
			{
				if (File.Exists(file))
				{
					NSImage image = new NSImage(file);
					if (image != null && image.IsValid)
					{
						result = true;
					}
					if (image != null)
					{
						image.Dispose();
						image = null;
					}
				}
			}
			catch
			{

			}
			return result;
		}
		/// <summary>
		/// Returns CGSize.Empty when the image cannot be loaded or is not valid. The image is
		/// disposed after its size is read.
		/// </summary>
		public static CGSize GetImageSize(this string fileName)
		{
			CGSize result = CGSize.Empty;
			try
			{
				NSImage image = fileName.ToImage(false);
				if (image != null && NSImageExtension.IsValid(image))
				{
					result = image.Size;
				}
				if (image != null)
				{
					image.Dispose();
					image = null;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetImageSize", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// Counts an empty path or an already-missing file as success. Only IOException is caught
		/// and logged, giving false. Other exceptions, such as UnauthorizedAccessException, reach
		/// the caller.
		/// </summary>
		public static bool DeleteFile(this string filename)
		{
			bool result = false;
			try
			{
				if (filename.IsEmpty())
				{
					result = true;
				}
				else
				{
					if (File.Exists(filename))
					{
						File.Delete(filename);
					}
					result = true;
				}
			}
			catch (IOException e)
			{
				Log.Warning(e, "DeleteFile", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// The destination is deleted first because File.Move throws when the target exists. As a
		/// result, a move that then fails has already removed the old destination file. Any
		/// exception, including one DeleteFile lets through, is logged and gives false.
		/// </summary>
		public static bool MoveFile(this string sourceFile, string destFile)
		{
			bool result = false;
			try
			{
				destFile.DeleteFile();
				File.Move(sourceFile, destFile);
				result = true;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileMoveTo", new object[]{});
			}
			return result;
		}
		/// <summary>
		/// A socket with no User is treated the same as a missing socket.
		/// </summary>
		public static bool Invalid(this AirSocket socket)
		{
			bool result = false;
			if (socket == null)
			{
				result = true;
			}
			else if (socket.User == null)
			{
				result = true;
			}
			return result;
		}
		public static bool IsValid(this AirSocket socket)
		{
			return !socket.Invalid();
		}
		public static string ToHexString(this byte[] bytes)
		{
			return Common.ToHexString(bytes);
		}
		public static string ToHexString(this string value)
		{
			// Hex of the text's UTF-8 bytes.
			return ToHexString(ToBytes(value));
		}
		/// <summary>
		/// Reads two hex digits per byte, in either case: "0aFF" gives {0x0A, 0xFF}. An odd-length
		/// string drops its last digit, and a non-hex pair throws FormatException.
		/// </summary>
		public static byte[] ConvertHexToBytes(this string value)
		{
			byte[] bytes = new byte[value.Length / 2];

			for (int i = 0; i < value.Length / 2; i++)
			{
				bytes[i] = System.Convert.ToByte(value.Substring(i * 2, 2), 16);
			}
			return bytes;
		}
		/// <summary>
		/// The integer division runs first, so any remainder below a whole 1048576 is dropped
		/// before scaling. For example, 3,000,000 gives 2 × 1,000,000 = 2,000,000.
		/// </summary>
		public static long ToLinuxByte(this long value)
		{
			return value / 1048576L * 1000000L;
		}
		/// <summary>
		/// For a List&lt;T&gt;, this overload is chosen over LINQ's Enumerable.Last because
		/// List&lt;T&gt; is the more specific parameter type. Unlike LINQ, it returns default(T) on
		/// an empty list instead of throwing.
		/// </summary>
		public static T Last<T>(this List<T> lst)
		{
			T result;
			if (lst.Count == 0)
			{
				result = default(T);
			}
			else
			{
				result = lst[lst.Count - 1];
			}
			return result;
		}
		/// <summary>
		/// Null or empty lists give 0 without calling the predicate. An exception from the
		/// predicate is logged and 0 is returned.
		/// </summary>
		public static int Removes<T>(this List<T> lst, Predicate<T> match)
		{
			int result = 0;
			if (lst == null || lst.Count == 0)
			{
				result = 0;
			}
			else
			{
				try
				{
					result = lst.RemoveAll(match);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "Removes", new object[]{});
				}
			}
			return result;
		}
		public static bool IsNotEmpty(this CGSize size)
		{
			return !size.IsEmpty;
		}
		public static bool IsNotEmpty(this CGRect rect)
		{
			return !rect.IsEmpty;
		}
		/// <summary>
		/// Rounded half away from zero at the given digits, e.g. 1.2345f at 2 gives 1.23.
		/// </summary>
		public static double ToRound(this float value, int digits)
		{
			// The float is widened to double first, so its binary value decides ties. A float that
			// only reads as a midpoint in decimal can therefore round down.
			return Math.Round((double)value, digits, MidpointRounding.AwayFromZero);
		}
		/// <summary>
		/// With escape, characters a URL may not hold (spaces, non-ASCII) are percent-encoded and
		/// escapes already in the text are kept. A null or empty text gives null.
		/// </summary>
		public static NSUrl ToNSUrl(this string url, bool escape = false)
		{
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}
			Uri uri;
			// Relative or otherwise unparseable text fails TryCreate and is passed to NSUrl
			// unescaped, even when escape is set.
			if (escape && Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				url = uri.AbsoluteUri;
			}
			return new NSUrl(url);
		}
		/// <summary>
		/// Markup read by ExtensionsObject.ToAttributeItems: "&lt;bold&gt;text&lt;/bold&gt;".
		/// </summary>
		public static string ToBolodStyle(this string text)
		{
			return string.Format("<{0}>{1}</{0}>", AttributeNode.Bold_Key, text);
		}
		/// <summary>
		/// A link span whose key is the given name: "&lt;Link&gt;text&lt;/Link&gt;".
		/// </summary>
		public static string ToLinkStyle(this string text, string key = AttributeNode.Link_Key)
		{
			return string.Format("<{0}>{1}</{0}>", key, text);
		}
		/// <summary>
		/// A cursor span (link colour, pointing hand) whose key value is the given name:
		/// "&lt;cursor=name&gt;text&lt;/cursor&gt;".
		/// </summary>
		public static string ToCursorStyle(this string text, string name)
		{
			return string.Format("<{0}={1}>{2}</{0}>", AttributeNode.Cursor_Key, name, text);
		}
		/// <summary>
		/// Puts the text on the general pasteboard.
		/// </summary>
		public static void ToPasteboard(this string text)
		{
			PasteboardWatcher.ShareWatcher.SetTextToClipboard(text);
		}
		/// <summary>
		/// True when the text holds a character outside the Basic Multilingual Plane (where nearly
		/// all emoji are), a symbol or dingbat of U+2600..U+27BF or U+2B00..U+2BFF, or an emoji
		/// variation selector (U+FE0F).
		/// </summary>
		public static bool ContainsEmoji(this string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			foreach (char c in text)
			{
				// char.IsSurrogate is true for each half of a surrogate pair, so U+1F600, stored
				// as two chars, is caught at its first half. The loop returns at the first hit.
				if (char.IsSurrogate(c) || (c >= '\u2600' && c <= '\u27BF') || (c >= '\u2B00' && c <= '\u2BFF') || c == '\uFE0F')
				{
					return true;
				}
			}
			return false;
		}
	}
}
