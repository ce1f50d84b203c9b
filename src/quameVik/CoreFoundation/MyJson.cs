/*
 * Converts between .NET objects, an in-memory JSON node tree (IJsonType, JsonObject, JsonArray and
 * related nodes) and JSON text, using reflection over public instance fields and properties.
 * Serializing runs SerializeToObject, which reduces an object graph to List<object>,
 * Dictionary<object, object> and leaf values. ConvertToJson then turns that into nodes, and
 * JsonParser writes the text. Deserializing parses text with JsonParser and flattens the nodes
 * with ConvertFromJson into the same list and dictionary shapes. DeserializeFromObject then fills
 * a new or supplied instance of the target type, recursing into nested members, arrays and generic
 * lists; a second overload applies the same rules straight to nodes. Most conversion errors are
 * logged through Common.LogException or the console and the affected value is skipped, so calls
 * tend to return partial results or defaults.
 */
using System;
using AppKit;
using Foundation;
using CoreFoundation;
using CoreGraphics;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Linq.Expressions;
using System.Linq;
using GarroVik;
using System.Windows.Forms;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Holds no state apart from the static type table, which the static constructor fills once and
	/// every other member only reads.
	/// </summary>
	public static class MyJson
	{
		/// <summary>
		/// Object 的类型
		/// </summary>
		private static	System.Type 				objectType = typeof(Object);
		/// <summary>
		/// 值类型 列表
		/// </summary>
		private static	List<System.Type> 			valueTypes;
		/// <summary>
		/// Sets a non-indexed property by reflection, passing no index arguments; several property
		/// writes in the deserializers go through it.
		/// </summary>
		public static void SetValueEx(PropertyInfo propertyInfo, object obj, object value)
		{
			propertyInfo.SetValue(obj, value, null);
		}


		/// <summary>
		/// 静态构造函数
		/// 做一些静态处理
		/// </summary>
		static	MyJson()
		{
			// Types in this list are treated as leaves. IsClass returns false for them, so
			// SerializeToObject passes them through unchanged. A generic list being deserialized
			// drops a null element of one of these types instead of adding it.
			valueTypes = new List<System.Type>();
			// 是值类型 的 类.
			valueTypes.Add(typeof(String));
			valueTypes.Add(typeof(Char));
			valueTypes.Add(typeof(Boolean));
			valueTypes.Add(typeof(DateTime));
			valueTypes.Add(typeof(Double));
			valueTypes.Add(typeof(Single));
			valueTypes.Add(typeof(Int64));
			valueTypes.Add(typeof(Int32));
			valueTypes.Add(typeof(Int16));
			valueTypes.Add(typeof(Byte));
			valueTypes.Add(typeof(UInt64));
			valueTypes.Add(typeof(UInt32));
			valueTypes.Add(typeof(UInt16));
			valueTypes.Add(typeof(SByte));
			valueTypes.Add(typeof(Decimal));
			valueTypes.Add(typeof(nint));

			// CoreGraphics structs, Padding and the native-size numbers are leaves too;
			// ConvertToJson writes the structs and Padding as small JSON objects.
			valueTypes.Add(typeof(CGPoint));
			valueTypes.Add(typeof(CGSize));
			valueTypes.Add(typeof(CGRect));
			valueTypes.Add(typeof(Padding));
			valueTypes.Add(typeof(nfloat));
			valueTypes.Add(typeof(nint));
			valueTypes.Add(typeof(nuint));
		}




		#region Class with IJsonType

		/// <summary>
		/// 将值类型 转换为 JsonType
		/// </summary>
		public static IJsonType ConvertToJson(object objValue, bool convertEnumToLong = true)
		{
			// Starts as JsonNull.Null, so null input, an unsupported type and any caught exception
			// all return the JSON null node, never a C# null.
			IJsonType		jsonValue = JsonNull.Null;
			try
			{
				if (objValue == null)
				{
					goto P_Exit;
				}

				// Type checks run in order and the first match wins. Char is tested before the
				// numeric cases and is stored as its character code, so 'A' becomes the number 65.
				if (objValue is Char)
				{
					jsonValue = new JsonNumber(Convert.ToInt32(objValue));
				}

				else if (objValue is String)
				{
					jsonValue = new JsonString((String)objValue);
				}
				else if (objValue is nint)
				{
					// Native-size integers are widened to 64 bits through IntPtr before being
					// wrapped.
					jsonValue = new JsonNumber(((IntPtr)(nint)objValue).ToInt64());
				}

				else if (objValue is Int16)
				{
					jsonValue = new JsonNumber((Int16)objValue);
				}
				else if (objValue is UInt16)
				{
					jsonValue = new JsonNumber((UInt16)objValue);
				}

				else if (objValue is Int32)
				{
					jsonValue = new JsonNumber((Int32)objValue);
				}
				else if (objValue is UInt32)
				{
					jsonValue = new JsonNumber((UInt32)objValue);
				}

				else if (objValue is Int64)
				{
					jsonValue = new JsonNumber((Int64)objValue);
				}
				else if (objValue is UInt64)
				{
					jsonValue = new JsonNumber((UInt64)objValue);
				}

				else if (objValue is Single)
				{
					// Single is widened to Double, which can expose extra digits: 0.1f becomes
					// about 0.100000001490116.
					jsonValue = new JsonNumber((Double)(Single)objValue);
				}
				else if (objValue is Double)
				{
					jsonValue = new JsonNumber((Double)objValue);
				}
				else if (objValue is Boolean || objValue is System.Boolean)
				{
					jsonValue = (bool)objValue ? JsonBoolean.True : JsonBoolean.False;
				}

				else if (objValue is Byte || objValue is System.Byte)
				{
					jsonValue = new JsonNumber((Byte)objValue);
				}
				else if (objValue is SByte || objValue is System.SByte)
				{
					jsonValue = new JsonNumber((SByte)objValue);
				}

				else if (objValue is DateTime)
				{
					// Dates become text with whole seconds only, so 14:05:09.750 is written as
					// 14:05:09; reading it back yields that string, because ConvertFromJson keeps
					// strings as strings.
					jsonValue = new JsonString(((DateTime)objValue).ToString("yyyy-MM-dd HH:mm:ss"));
				}
				else if (objValue is Byte[])
				{
					// A byte array given directly becomes Base64 text. SerializeToObject turns
					// arrays into lists first, so byte arrays reaching here through
					// SerializeToJsonString arrive as lists of numbers.
					jsonValue = new JsonString(Convert.ToBase64String((Byte[])objValue));
				}
				else if (objValue is Enum)
				{
					// Enums become their numeric value by default, or their ToString name when
					// convertEnumToLong is false.
					if (convertEnumToLong)
					{
						jsonValue = new JsonNumber(Convert.ToInt64(objValue));
					}
					else
					{
						jsonValue = new JsonString(objValue.ToString());
					}
				}

				else if (objValue is Padding)
				{
					// Padding becomes an object with the keys Left, Right, Top and Bottom.
					Padding		padForm = (Padding)objValue;
					jsonValue = new JsonObject()
					{
						{ "Left", padForm.Left },
						{ "Right", padForm.Right },
						{ "Top", padForm.Top },
						{ "Bottom", padForm.Bottom }
					};
				}
				else if (objValue is CGPoint)
				{
					// Coordinates are cast to int, which truncates toward zero: X of 3.7 gives 3
					// and -2.5 gives -2.
					CGPoint		point = (CGPoint)objValue;
					jsonValue = new JsonObject()
					{
						{ "x", (int)point.X },
						{ "y", (int)point.Y }
					};
				}
				else if (objValue is CGSize)
				{
					CGSize		point = (CGSize)objValue;
					jsonValue = new JsonObject()
					{
						{ "cx", (int)point.Width },
						{ "cy", (int)point.Height }
					};
				}
				else if (objValue is CGRect)
				{
					CGRect		rect = (CGRect)objValue;
					jsonValue = new JsonObject()
					{
						{ "x", (int)rect.X },
						{ "y", (int)rect.Y },
						{ "cx", (int)rect.Width },
						{ "cy", (int)rect.Height }
					};
				}
				else if (objValue is nint)
				{
					jsonValue = new JsonNumber((long)(nint)objValue);
				}
				else if (objValue is nuint)
				{
					jsonValue = new JsonNumber((ulong)(nuint)objValue);
				}
				else if (objValue is nfloat)
				{
					jsonValue = new JsonNumber((double)(nfloat)objValue);
				}
				else if (objValue is System.Collections.Generic.IList<Object>
				        || objValue is System.Collections.Generic.IList<Object>)
				{
					// Only values whose runtime type implements IList<object> or
					// IDictionary<object, object>, such as List<object> and Dictionary<object,
					// object>, reach these branches. Generic interfaces are invariant, so a
					// List<int> falls to the unsupported-type log below.
					jsonValue = ConvertToArray(objValue, convertEnumToLong);
				}
				else if (objValue is System.Collections.Generic.IDictionary<Object, Object>)
				{
					jsonValue = ConvertToDictionary(objValue, convertEnumToLong);
				}
				else
				{
					// Unsupported types, class instances included, are logged and yield the JSON
					// null node; SerializeToObject must expand objects before they come here.
					Common.LogException("Convert not support class. type:" + objValue.GetType().FullName);
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
		P_Exit:
			return jsonValue;
		}

		/// <summary>
		/// 将值类型 转换为 array
		/// </summary>
		public static JsonArray ConvertToArray(object objValue, bool convertEnumToLong = true)
		{
			// Returns null, not an empty array, when the input is null or not an IList<object>.
			// Each element goes back through ConvertToJson, so nested containers convert
			// recursively and an unconvertible element is stored as the JSON null node.
			JsonArray ja = null;
			try
			{
				if (objValue != null && objValue is System.Collections.Generic.IList<object>)
				{
					ja = new JsonArray();
					foreach (Object item in (objValue as System.Collections.Generic.IList<Object>))
					{
						IJsonType jsonItem = ConvertToJson(item, convertEnumToLong);
						ja.Add(jsonItem);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
			return ja;
		}

		/// <summary>
		/// 将值类型 转换为 Dictionary
		/// </summary>
		public static JsonObject ConvertToDictionary(object objValue, bool convertEnumToLong=true)
		{
			// Returns null for input that is not an IDictionary<object, object>. Keys are stored
			// by their ToString text, so an int key 5 becomes "5". If Add throws part-way, the
			// exception is logged and the partly filled object is returned.
			JsonObject jo = null;
			try
			{
				if (objValue != null && objValue is IDictionary<object, object>)
				{
					jo = new JsonObject();
					foreach (KeyValuePair<object, object> pair in (ICollection<KeyValuePair<object, object>>)(objValue as IDictionary<object, object>))
					{
						IJsonType item = ConvertToJson(pair.Value, convertEnumToLong);
						jo.Add(pair.Key.ToString(), item);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
			return jo;
		}

		/// <summary>
		/// 把json格式string 转换为objc
		/// </summary>
		public static object ConvertFromJsonString(String strJson)
		{
			// A string argument binds to this overload rather than the object one. Null or empty
			// text returns null without calling the parser, and a null parse result also gives
			// null.
			object		objValue = null;
			if(!string.IsNullOrEmpty(strJson))
			{
		  		IJsonType	jsonValue = JsonParser.ParseJson(strJson);
		  		if(jsonValue != null)
		  		{
					objValue = ConvertFromJson(jsonValue);
		  		}
			}
			return objValue;
		}

		/// <summary>
		/// 把 JsonType 转换为 object
		/// </summary>
		public static object ConvertFromJson(IJsonType objValue)
		{
			object		ret = null;
			try
			{
				// A JSON null and a null node both map to C# null, so callers cannot tell a
				// missing value from an explicit null.
				if (objValue == null || objValue is JsonNull)
				{
					goto P_Exit;
				}
				if (objValue is JsonString)
				{
					ret = ((JsonString)objValue).Value;
				}
				else if (objValue is JsonNumber)
				{
					// The number is passed on in whatever boxed type JsonNumber.Value holds; the
					// deserializers rely on ChangeType to reach the target type.
					ret = ((JsonNumber)objValue).Value;
				}
				else if (objValue is JsonBoolean)
				{
					ret = ((JsonBoolean)objValue).Value;
				}
				else if (objValue is JsonArray)
				{
					// Arrays become List<object> and objects become Dictionary<object, object>
					// with string keys; the object-input DeserializeFromObject overload recognises
					// these shapes by type name.
					ret = ConvertFromArray(objValue);
				}
				else if (objValue is JsonObject)
				{
					ret = ConvertFromDictionary(objValue);
				}
				else
				{
					Common.LogException("Convert not support class. type:" + objValue.GetType().FullName);
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
		P_Exit:
			return ret;
		}

		/// <summary>
		/// Convert from Array
		/// </summary>
		public static List<object> ConvertFromArray(IJsonType objValue)
		{
			// Always returns a list, empty when the node is null or not a JsonArray; elements keep
			// their order and JSON nulls stay as null entries.
			List<object>		list = new List<Object>();
			try
			{
				if (objValue != null && objValue is JsonArray)
				{
					foreach (IJsonType item in objValue as JsonArray)
					{
						object		childValue = ConvertFromJson(item);
						list.Add(childValue);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
			return list;
		}

		/// <summary>
		/// Convert from Dictionary
		/// </summary>
		public static Dictionary<object, object> ConvertFromDictionary(IJsonType objValue)
		{
			// Always returns a dictionary, empty for a null or non-object node. If Add throws on a
			// repeated key, the exception is logged and the entries added so far are kept.
			Dictionary<object, object>	di = new Dictionary<object, object>();
			try
			{
				if (objValue != null && objValue is JsonObject)
				{
					foreach (KeyValuePair<String, IJsonType> pair in (ICollection<KeyValuePair<String, IJsonType>>)(objValue as JsonObject))
					{
						object     childKey = pair.Key;
						object     childValue = ConvertFromJson(pair.Value);
						di.Add(childKey, childValue);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
			return di;
		}

		#endregion




		#region Class with String

		/// <summary>
		/// 把任意objc转换为 json格式string
		/// </summary>
		public static String ConvertToJsonString(object objValue, bool convertEnumToLong = true)
		{
			// An IJsonType is written as it is; anything else goes through ConvertToJson. A result
			// equal to the JsonNull.Null instance returns the empty string, so null input and
			// unsupported types, class instances included, both give "".
			String		strJson = string.Empty;
			if (objValue is IJsonType)
			{
				strJson = JsonParser.SaveString((IJsonType)objValue);
			}
			else
			{
				IJsonType	jsonValue = ConvertToJson(objValue, convertEnumToLong);
				if (jsonValue != JsonNull.Null)
				{
					strJson = JsonParser.SaveString(jsonValue);
				}
			}
			return strJson;
		}

		/// <summary>
		/// 把json格式string 转换为objc
		/// </summary>
		public static object ConvertFromJsonString(object objJson)
		{
			// Unlike the string overload, this one hands the parser whatever ToString returns,
			// including an empty string; it skips the parser only for null.
			object		objValue = null;
			if (objJson != null)
			{
		  		IJsonType	jsonValue = JsonParser.ParseJson(objJson.ToString());
		  		if(jsonValue != null)
		  		{
					objValue = ConvertFromJson(jsonValue);
		  		}
			}
			return objValue;
		}

		/// <summary>
		/// 把json格式string 转换为Dictory
		/// </summary>
		public static Dictionary<object, object> ConvertFromJsonStringAsDictionary(object objJson)
		{
			// Returns null when the root is an array or a scalar, because the as-cast fails.
			return ConvertFromJsonString(objJson) as Dictionary<object, object>;
		}
		/// <summary>
		/// 把json格式string 转换为Array
		/// </summary>
		public static List<object> ConvertFromJsonStringAsArray(object objJson)
		{
			// Returns null unless the root is an array.
			return ConvertFromJsonString(objJson) as List<object>;
		}

		/// <summary>
		/// Deserialize an object from a Json file
		/// </summary>
		public static T DeserializeFromJsonFile<T>(string jsonFile)
		{
			return MyJson.DeserializeFromJsonFile<T>(jsonFile, default(T));
		}
		/// <summary>
		/// Deserialize an object from a Json file
		/// </summary>
		public static T DeserializeFromJsonFile<T>(string jsonFile, T defaultValue)
		{
			// A missing file or empty contents returns defaultValue untouched; the text is read as
			// UTF-8.
			T dstValue = defaultValue;
			if (System.IO.File.Exists(jsonFile))
			{
				string jsonText = System.IO.File.ReadAllText(jsonFile, Encoding.UTF8);
				if (!string.IsNullOrEmpty(jsonText))
				{
					dstValue = MyJson.DeserializeFromJsonString<T>(jsonText, defaultValue);
				}
			}
			return dstValue;
		}

		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static object DeserializeFromJsonString(System.Type t, String strJson)
		{
			// The shorter Type-based overloads default to a null fallback and case-insensitive
			// member matching.
			return DeserializeFromJsonString(t, strJson, null, true);
		}

		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static object DeserializeFromJsonString(System.Type t, String strJson, bool ignoreCase)
		{
			return DeserializeFromJsonString(t, strJson, null, ignoreCase);
		}

		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static object DeserializeFromJsonString(System.Type t, String strJson, object defaultValue)
		{
			return DeserializeFromJsonString(t, strJson, defaultValue, true);
		}

		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static object DeserializeFromJsonString(System.Type t, String strJson, object defaultValue, bool ignoreCase)
		{
			object dstValue = defaultValue;
			// Only a JSON object with at least one key is deserialized. "{}", an array root, a
			// scalar root or unparseable text all return defaultValue.
			Dictionary<object, object> jsonValue = MyJson.ConvertFromJsonString(strJson) as Dictionary<object, object>;
			if (jsonValue != null && jsonValue.Count > 0)
			{
				dstValue = DeserializeFromObject(t, jsonValue, defaultValue, ignoreCase);
			}
			return dstValue;
		}

		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static T DeserializeFromJsonString<T>(String strJson)
		{
			// The shorter generic overloads default to default(T) and case-insensitive matching.
			return MyJson.DeserializeFromJsonString<T>(strJson, default(T), true);
		}

		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static T DeserializeFromJsonString<T>(String strJson, bool ignoreCase)
		{
			return MyJson.DeserializeFromJsonString<T>(strJson, default(T), ignoreCase);
		}

		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static T DeserializeFromJsonString<T>(string strJson, T defaultValue)
		{
			return MyJson.DeserializeFromJsonString<T>(strJson, defaultValue, true);
		}
		/// <summary>
		/// 反序列化（json格式string 转换为 指定类型的检查）
		/// </summary>
		public static T DeserializeFromJsonString<T>(String strJson, T defaultValue, bool ignoreCase)
		{
			T		dstValue = defaultValue;
			// Unlike the Type-based overload, any non-null root is passed on, so an array root can
			// fill a T[] or List<T> and a scalar root converts through ChangeType.
			object		jsonValue = MyJson.ConvertFromJsonString(strJson);
			if (jsonValue != null)
			{
				dstValue = DeserializeFromObject<T>(jsonValue, defaultValue, ignoreCase);
			}
			return dstValue;
		}

		#endregion




		#region Class with Object

		public static System.Type GetEnumUnderlyingType(System.Type t)
		{
			if (!t.IsEnum)
			{
				throw new ArgumentException("Type 'enumType' is not an Enum.", "enumType");
			}
			// Every enum type has exactly one instance field, the backing value, whose type is the
			// underlying integer type: an enum declared as : byte returns typeof(byte). Any other
			// type throws ArgumentException.
			FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (fields == null || fields.Length != 1)
			{
				throw new ArgumentException("Type 'enumType' is not an Enum.", "enumType");
			}
			return fields[0].FieldType;
		}

		public static object GetEnum(System.Type t, object enumValue)
		{
			object dstValue = null;
			System.Type enumUnderlyingType = GetEnumUnderlyingType(t);
			// A node is reduced to its ToString text first, then matched as a name or as a number.
			if (enumValue is IJsonType)
			{
				enumValue = enumValue.ToString();
			}
			// Text for which Common.GetNumber returns nothing is treated as a member name. It is
			// compared exactly and case-sensitively with each defined value's name, and no match
			// leaves the result null.
			if (enumValue is String && Common.GetNumber((string)enumValue, false).Length == 0)
			{
				String enumName = enumValue.ToString();
				foreach (object item in Enum.GetValues(t))
				{
					if (item.ToString() == enumName)
					{
						dstValue = item;
						break;
					}
				}
			}
			else
			{
				// Other input is converted to the underlying type and compared with each defined
				// member converted the same way. For enum Color : int { Red = 1, Green = 2 }, an
				// input of 2.0 becomes Int32 2 and returns Color.Green. Input that cannot convert
				// throws out of this method to the caller's handler.
				object dstValueBase = ChangeType(enumValue, enumUnderlyingType);
				foreach (object item in Enum.GetValues(t))
				{
					if (ChangeType(item, enumUnderlyingType).Equals(dstValueBase))
					{
						dstValue = item;
						break;
					}
				}
				// A number with no defined member returns the boxed underlying value itself: 5 for
				// Color gives Int32 5, not a Color.
				if (dstValue == null)
				{
					dstValue = dstValueBase;
				}
			}
			if (dstValue == null)
			{
				// Only an unmatched name reaches here with null; it is written to the console, not
				// to Common.LogException.
				Console.WriteLine(string.Format("Convert enum falid. value:'{0}'; type:'{1}'", enumValue, t.FullName));
			}
			return dstValue;
		}


		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static T DeserializeFromObject<T>(object objValue)
		{
			// Generic wrappers box defaultValue, call the Type-based overload and cast its object
			// result back to T.
			return (T)MyJson.DeserializeFromObject(typeof(T), objValue, null, true);
		}
		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static T DeserializeFromObject<T>(object objValue, bool ignoreCase)
		{
			return (T)MyJson.DeserializeFromObject(typeof(T), objValue, null, ignoreCase);
		}
		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static T DeserializeFromObject<T>(object objValue, T defaultValue)
		{
			return (T)MyJson.DeserializeFromObject(typeof(T), objValue, defaultValue, true);
		}
		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static T DeserializeFromObject<T>(object objValue, T defaultValue, bool ignoreCase)
		{
			return (T)MyJson.DeserializeFromObject(typeof(T), objValue, defaultValue, ignoreCase);
		}

		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static object DeserializeFromObject(System.Type t, object objValue)
		{
			// These wrappers default to no fallback and case-insensitive matching.
			return MyJson.DeserializeFromObject(t, objValue, null, true);
		}
		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static object DeserializeFromObject(System.Type t, object objValue, bool ignoreCase)
		{
			return MyJson.DeserializeFromObject(t, objValue, null, ignoreCase);
		}
		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static object DeserializeFromObject(System.Type t, object objValue, object objDefaultValue)
		{
			return MyJson.DeserializeFromObject(t, objValue, objDefaultValue, true);
		}

		/// <summary>
		/// 反序列化，通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static object DeserializeFromObject(System.Type t, object objValue, object objDefaultValue, bool ignoreCase)
		{
			object		dstValue = null;

			try
			{
				// Works on the plain shapes from ConvertFromJson: Dictionary<object, object> for
				// objects, List<object> for arrays, leaf values otherwise. A null type or value
				// returns null, not objDefaultValue.
				if ((t == null) || (objValue == null))
				{
					goto P_Exit;
				}
				if (objValue is IJsonType)
				{
					// The as-cast gives the argument the static type IJsonType, so this call binds
					// to the node overload rather than back to this one.
					dstValue = DeserializeFromObject(t, objValue as IJsonType, objDefaultValue, ignoreCase);
				}
				else
				{
					System.Type srcValueType = objValue.GetType();
					// Source kinds are recognised by type-name prefix, so any closed Dictionary<,>
					// or List<> matches. The bodies then cast to Dictionary<object, object> or
					// enumerate as IEnumerable.
					if (srcValueType.FullName.StartsWith("System.Collections.Generic.Dictionary`2"))
					{
						// A target of object takes the dictionary unchanged.
						if (t == objectType)
						{
							dstValue = objValue;
							goto P_Exit;
						}
						Dictionary<object, object>   jsonDi = objValue as Dictionary<object, object>;
						// A fallback whose runtime type is exactly t is filled in place and
						// returned, so members absent from the input keep their values. Otherwise
						// Activator.CreateInstance builds a new instance; if that throws, for
						// example for a class with no parameterless constructor, the outer handler
						// logs it and the call returns null.
						if (objDefaultValue != null && objDefaultValue.GetType() == t)
						{
							dstValue = objDefaultValue;
						}
						else
						{
							dstValue = Activator.CreateInstance(t);
						}
						if (dstValue == null)
						{
							Common.LogException(string.Format("Can not create instance for class '{0}'", t.FullName));
						}
						// Dictionary targets take key and value types from their generic
						// arguments. For Dictionary<int, string>, key "7" becomes Int32 7 through
						// ChangeType and each value is deserialized as string. A failing entry is
						// printed to the console and skipped. Values go through the two-argument
						// overload, so their nested member names match case-insensitively whatever
						// ignoreCase is.
						if (dstValue is System.Collections.IDictionary)
						{
							System.Collections.IDictionary		di = dstValue as System.Collections.IDictionary;
							System.Type[]	pairTypes = di.GetType().GetGenericArguments();
							foreach (KeyValuePair<object, object> pair in jsonDi)
							{
								try
								{
									object key = ChangeType(pair.Key, pairTypes[0]);
									object value = DeserializeFromObject(pairTypes[1], pair.Value);
									di[key] = value;
								}
								catch (Exception ex)
								{
									Console.WriteLine(string.Format("Dictionary ({0},{1}) => ({2},{3}) conver falid for get '{4}:{5}'", new object[]
										                  {
										pairTypes[0].FullName,
										pair.Key.ToString(),
										pairTypes[1].FullName,
										pair.Value.ToString()
									}) + " reason:" + ex.Message);
								}
							}
						}
						else
						{
							int	matchCount = 0;
							// GetMembers also returns methods, constructors and events; only
							// fields and properties are written, by the switch below.
							foreach (MemberInfo memInfo in t.GetMembers(BindingFlags.Instance | BindingFlags.Public))
							{
								string ftName = string.Empty;
								object jsonChildValue = null;
								try
								{
									// Keys are enumerated as strings, and the first one equal to
									// the member name under ignoreCase wins. With ignoreCase on,
									// "name" and "Name" in the same input resolve to whichever the
									// dictionary yields first.
									foreach (String srcKey in jsonDi.Keys)
									{
										if (string.Compare(srcKey, memInfo.Name, ignoreCase) == 0)
										{
											jsonChildValue = jsonDi[srcKey];
											break;
										}
									}
									// A missing key and a JSON null both skip the member, leaving
									// its current value.
									if (jsonChildValue == null)
										continue;
									// The count rises for every member whose name matched, before
									// its kind is checked, so a matching method name or a
									// read-only property still counts.
									matchCount++;
									switch (memInfo.MemberType)
									{
										case MemberTypes.Field:
											FieldInfo	fieldInfo = memInfo as FieldInfo;
											ftName = fieldInfo.FieldType.FullName;
											// A nested object or array aimed at a string member is
											// re-serialized to JSON text. For other member types
											// it is deserialized recursively, and a null result
											// leaves the member untouched.
											if (jsonChildValue is Dictionary<object, object>
											        || jsonChildValue is List<object>)
											{
												if (fieldInfo.FieldType == typeof(String))
												{
													fieldInfo.SetValue(dstValue, MyJson.SerializeToJsonString(jsonChildValue, true, false));
												}
												else
												{
													object fieldValue = MyJson.DeserializeFromObject(fieldInfo.FieldType, jsonChildValue, null, ignoreCase);
													if (fieldValue != null)
													{
														fieldInfo.SetValue(dstValue, fieldValue);
													}
												}
											}
											else if (fieldInfo.FieldType.IsEnum)
											{
												object fieldValue = MyJson.GetEnum(fieldInfo.FieldType, jsonChildValue);
												if (fieldValue != null)
												{
													fieldInfo.SetValue(dstValue, fieldValue);
												}
											}
											else
											{

												// Field conversion failures are printed to the
												// console and the loop moves on. The property branch
												// has no inner handler, so its failures reach
												// Common.LogException through the outer catch.
												try
												{
													fieldInfo.SetValue(dstValue, ChangeType(jsonChildValue, fieldInfo.FieldType));
												}
												catch (Exception ie)
												{
													Console.WriteLine(string.Format("Set value for field '{0}({1})' fail. reason: {2}",
														ftName,
														jsonChildValue != null ? jsonChildValue.ToString() : "null",
														ie.ToString()));
												}
											}
											break;
										case MemberTypes.Property:
											PropertyInfo propertyInfo = memInfo as PropertyInfo;
											ftName = propertyInfo.PropertyType.FullName;
											// Properties without a setter are skipped.
											if (!propertyInfo.CanWrite)
												continue;
											if (jsonChildValue is Dictionary<object, object>
											        || jsonChildValue is List<object>)
											{
												if (propertyInfo.PropertyType == typeof(String))
												{
													MyJson.SetValueEx(propertyInfo, dstValue, MyJson.SerializeToJsonString(jsonChildValue, true, false));
												}
												else
												{
													object propertyValue = MyJson.DeserializeFromObject(propertyInfo.PropertyType, jsonChildValue, null, ignoreCase);
													if (propertyValue != null)
													{
														// 反射设置
														propertyInfo.SetValue(dstValue, propertyValue, null);
													}
												}
											}
											else if (propertyInfo.PropertyType.IsEnum)
											{
												object propertyValue = MyJson.GetEnum(propertyInfo.PropertyType, jsonChildValue);
												if (propertyValue != null)
												{
													propertyInfo.SetValue(dstValue, propertyValue, null);
												}
											}
											else
											{
												propertyInfo.SetValue(dstValue, ChangeType(jsonChildValue, propertyInfo.PropertyType), null);
											}
											break;
									}
								}
								catch (Exception ie)
								{
									Common.LogException(string.Format("Set value for field '{0}({1})' fail. reason: {2}",
										ftName,
										jsonChildValue != null ? jsonChildValue.ToString() : "null",
										ie.ToString()));
								}
							}
							if (matchCount == 0)
							{
								// Same rule as the JSON-node path: zero matched members returns
								// the supplied default (null if none) in place of the created instance.
								dstValue = objDefaultValue;
							}
						}
					}
					else if (srcValueType.FullName.StartsWith("System.Collections.Generic.List`1"))
					{
						//  数组
						if (t.IsArray)
						{
							// 获得数据元素Type
							System.Type arElementType = t.GetElementType();

							// Elements collect in an ArrayList and are copied to a typed array at
							// the end, because the final length is known only after failed
							// elements are dropped.
							ArrayList	ary = new ArrayList();
							foreach (Object jsonChildValue in objValue as System.Collections.IEnumerable)
							{
								try
								{
									ary.Add(jsonChildValue is Dictionary<object, object> || jsonChildValue is List<object>
										? DeserializeFromObject(arElementType, jsonChildValue, null, ignoreCase)
										: ChangeType(jsonChildValue, arElementType));
								}
								catch(Exception ie)
								{
									Common.LogException(ie.ToString());
								}
							}
							// A plain element that fails to convert is logged and left out, so the
							// array can be shorter than the source list.
							dstValue = ary.ToArray(arElementType);
						}
						// 泛型-List
						else if (t.IsGenericType)
						{
							// 获得数据元素Type
							System.Type[] ary = t.GetGenericArguments();
							// Only the first type argument is used. A generic target whose
							// instance is not an IList, or a target that is neither an array nor
							// generic, leaves the result null.
							if (ary == null || ary.Length == 0)
							{
								Console.WriteLine(string.Format("Can not fetch generic argument. type '{0}'; value: '{1}'", t.FullName, objValue.ToString()));
								goto P_Exit;
							}
							System.Type childType = ary[0];

							// 创建列表对象
							System.Collections.IList dstList = Activator.CreateInstance(t) as System.Collections.IList;
							if (dstList == null)
								goto P_Exit;

							// 遍历  列表
							foreach (object jsonChildValue in objValue as System.Collections.IEnumerable)
							{
								try
								{
									// Elements go through the two-argument overload, so nested
									// members match case-insensitively.
									object childValue = DeserializeFromObject(childType, jsonChildValue);
									if (childValue == null)
									{
										// A null result for an enum or listed leaf type is
										// dropped, while nulls of other element types are added.
										// For List<int> from [1, "x", 3], "x" fails in ChangeType,
										// comes back null and is skipped, giving [1, 3].
										if (childType.IsEnum || valueTypes.Contains(childType))
										{
											continue;
										}
									}
									dstList.Add(childValue);
								}
								catch (Exception ex)
								{
									Common.LogException(ex.ToString());
								}
							}
							dstValue = dstList;
						}
					}
					else if (t.IsEnum)
					{
						// An enum target goes through GetEnum, which can return the raw underlying
						// number for an undefined value.
						dstValue = MyJson.GetEnum(t, objValue);
					}
					else
					{
						// Everything else goes through ChangeType: "12" aimed at int gives 12,
						// while "abc" throws and the handler below leaves the result null.
						dstValue = ChangeType(objValue, t);
					}
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
		 	P_Exit:
			return dstValue;
		}

		public static object ChangeType(object value, System.Type valueType)
		{
			if(valueType == typeof(nfloat))
			{
				return (nfloat)(double)Convert.ChangeType(value, typeof(double));
			}
			if(valueType == typeof(nuint))
			{
				return (nuint)(ulong)Convert.ChangeType(value, typeof(ulong));
			}
			if(valueType == typeof(nint))
			{
				// nint/nuint/nfloat targets go through Convert.ChangeType to their 64-bit type, so
				// any number converts (JSON numbers come as double, hand-built values as int or long).
				// Every other target type goes to Convert.ChangeType directly.
				return (nint)(long)Convert.ChangeType(value, typeof(long));
			}

			// Convert.ChangeType rounds to nearest with ties to even when narrowing, so 2.5 to
			// Int32 gives 2 and 3.5 gives 4. A null value yields null for reference-type targets
			// but throws InvalidCastException for value types.
			return Convert.ChangeType(value, valueType);
		}

		/// <summary>
		/// 反序列化，JsonType 通过指定类型Type把object转换为指定的raw object
		/// </summary>
		public static object DeserializeFromObject(System.Type t, IJsonType objValue, object objDefaultValue, bool ignoreCase)
		{
			object		dstValue = null;
			try
			{
				// Mirrors the plain-object overload, but reads IJsonType nodes directly; a change
				// to member matching or conversion rules has to be made in both. A null type or
				// node returns null.
				if ((t == null) || (objValue == null))
				{
					goto P_Exit;
				}
				System.Type srcValueType = objValue.GetType();
				if (srcValueType == typeof(JsonObject))
				{
					if (t == objectType)
					{
						// 如果目标类型为 object 类型, 直接返回Json 对象
						dstValue = MyJson.ConvertFromJson(objValue);
						goto P_Exit;
					}
					JsonObject				jsonDi = objValue as JsonObject;
					if (objDefaultValue != null && objDefaultValue.GetType() == t)
					{
						dstValue = objDefaultValue;
					}
					else
					{
						dstValue = Activator.CreateInstance(t);
					}
					// As in the plain-object path, an exactly typed fallback is filled in place,
					// and a failing CreateInstance reaches the outer handler and returns null.
					if (dstValue == null)
					{
						Common.LogException(string.Format("Can not create instance for class '{0}'", t.FullName));
					}
					if (dstValue is System.Collections.IDictionary)
					{
						//   Dictionary

						System.Collections.IDictionary		di = dstValue as System.Collections.IDictionary;
						System.Type[]						pairTypes = di.GetType().GetGenericArguments();

						foreach (KeyValuePair<String, IJsonType> pair in jsonDi)
						{
							try
							{
								object				key = ChangeType(pair.Key, pairTypes[0]);
								// Dictionary values are always read with case-insensitive
								// matching, whatever ignoreCase is.
								object				value = DeserializeFromObject(pairTypes[1], pair.Value, null, true);
								di[key] = value;
							}
							catch (Exception ex)
							{
								Console.WriteLine(string.Format("Dictionary ({0},{1}) => ({2},{3}) conver falid for get '{4}:{5}'",
																new object[]
																{
									pairTypes[0].FullName,
									pair.Key.ToString(),
									pairTypes[1].FullName,
									pair.Value.ToString()
								}) + " reason:" + ex.Message);
							}
						}
					}
					else
					{
						int			matchCount = 0;
						foreach (MemberInfo memInfo in t.GetMembers(BindingFlags.Instance | BindingFlags.Public))
						{
							string	ftName = string.Empty;
							IJsonType jsonChildValue = null;
							try
							{
								foreach (String srcKey in jsonDi.Keys)
								{
									// Each key goes through JsonString so that the comparison and
									// the lookup use its Value.
									JsonString	keyNode = (JsonString)srcKey;
									if (string.Compare(keyNode.Value, memInfo.Name, ignoreCase) == 0)
									{
										jsonChildValue = jsonDi[keyNode.Value];
										break;
									}
								}
								// A missing key or a JSON null node skips the member, which keeps
								// whatever value it had.
								if (jsonChildValue == null || jsonChildValue == JsonNull.Null)
									continue;
								matchCount++;
								switch (memInfo.MemberType)
								{
									case MemberTypes.Field:
										FieldInfo fieldInfo = memInfo as FieldInfo;
										ftName = fieldInfo.FieldType.FullName;
										if (jsonChildValue is JsonObject
											     || jsonChildValue is JsonArray)
										{
											if (fieldInfo.FieldType == typeof(String))
											{
												fieldInfo.SetValue(dstValue, JsonParser.SaveString(jsonChildValue));
											}
											else
											{
												object fieldValue = MyJson.DeserializeFromObject(fieldInfo.FieldType, jsonChildValue, null, ignoreCase);
												if (fieldValue != null)
												{
													fieldInfo.SetValue(dstValue, fieldValue);
												}
											}
										}
										else if (fieldInfo.FieldType.IsEnum)
										{
											object fieldValue = MyJson.GetEnum(fieldInfo.FieldType, jsonChildValue);
											if (fieldValue != null)
											{
												fieldInfo.SetValue(dstValue, fieldValue);
											}
										}
										else
										{

											try
											{
												// Node kinds other than string, number or boolean
												// leave nodeValue null, which ChangeType accepts
												// only for reference-type members.
												object nodeValue = null;
												if (jsonChildValue is JsonString)
												{
													nodeValue = ((JsonString)jsonChildValue).Value;
													// An empty string is skipped for any non-string
													// field, so "" leaves an int field as it was. The
													// property branch has no such check and instead
													// prints the failed conversion.
													if (string.IsNullOrEmpty((string)nodeValue) && fieldInfo.FieldType != typeof(string))
													{
														continue;
													}
												}
												else if (jsonChildValue is JsonNumber)
												{
													nodeValue = ((JsonNumber)jsonChildValue).Value;
												}
												else if (jsonChildValue is JsonBoolean)
												{
													nodeValue = ((JsonBoolean)jsonChildValue).Value;
												}

												fieldInfo.SetValue(dstValue, ChangeType(nodeValue, fieldInfo.FieldType));
											}
											catch (Exception ie)
											{
												Console.WriteLine(string.Format("Set value for field '{0}({1})' fail. reason: {2}",
													ftName,
													jsonChildValue != null ? jsonChildValue.ToString() : "null",
													ie.ToString()));
											}
										}
										break;
									case MemberTypes.Property:
										PropertyInfo	propertyInfo = memInfo as PropertyInfo;
										ftName = propertyInfo.PropertyType.FullName;
										if (!propertyInfo.CanWrite)
											continue;
										if (jsonChildValue is JsonObject
											     || jsonChildValue is JsonArray)
										{
											if (propertyInfo.PropertyType == typeof(String))
											{
												MyJson.SetValueEx(propertyInfo, dstValue, JsonParser.SaveString(jsonChildValue));
											}
											else
											{
												object propertyValue = MyJson.DeserializeFromObject(propertyInfo.PropertyType, jsonChildValue, null, ignoreCase);
												if (propertyValue != null)
												{
													// 反射设置
													MyJson.SetValueEx(propertyInfo, dstValue, propertyValue);
												}
											}
										}
										else if (propertyInfo.PropertyType.IsEnum)
										{
											object propertyValue = MyJson.GetEnum(propertyInfo.PropertyType, jsonChildValue);
											if (propertyValue != null)
											{
												propertyInfo.SetValue(dstValue, propertyValue, null);
											}
										}
										else
										{
											try
											{

												object	nodeValue = null;
												if (jsonChildValue is JsonString)
												{
													nodeValue = ((JsonString)jsonChildValue).Value;
												}
												else if (jsonChildValue is JsonNumber)
												{
													nodeValue = ((JsonNumber)jsonChildValue).Value;
												}
												else if (jsonChildValue is JsonBoolean)
												{
													nodeValue = ((JsonBoolean)jsonChildValue).Value;
												}

												MyJson.SetValueEx(propertyInfo, dstValue, ChangeType(nodeValue, propertyInfo.PropertyType));
											}
											catch (Exception ie)
											{
												Console.WriteLine(string.Format("Set value for field '{0}({1})' fail. reason: {2}",
													ftName,
													jsonChildValue != null ? jsonChildValue.ToString() : "null",
													ie.ToString()));
											}
										}

										break;
								}
							}
							catch (Exception ie)
							{
								Common.LogException(string.Format("Set value for field '{0}({1})' fail. reason: {2}",
									ftName,
									jsonChildValue != null ? jsonChildValue.ToString() : "null",
									ie.ToString()));
							}
						}
						// When no public member matched any key, the result is the supplied
						// default (null if none) rather than the new instance.
						if (matchCount == 0)
						{
							// 未匹配到任何字段!
							dstValue = objDefaultValue;
						}
					}
				}
				else if (srcValueType == typeof(JsonArray))
				{
					//  数组
					if (t.IsArray)
					{
						// 获得数据元素Type
						System.Type arElementType = t.GetElementType();
						ArrayList	ary = new ArrayList();
						// Arrays here follow the same collect-then-copy steps as the plain-list
						// path.
						foreach (IJsonType jsonChildValue in objValue as System.Collections.IEnumerable)
						{
							try
							{
								// Object and array elements are read as nested values, as a field
								// of that type would be; other elements are first turned into plain
								// values, then converted to the element type. A plain element that
								// fails is logged and left out, so the array can be shorter than the source.
								ary.Add(jsonChildValue is JsonObject || jsonChildValue is JsonArray
									? DeserializeFromObject(arElementType, jsonChildValue, null, ignoreCase)
									: ChangeType(MyJson.ConvertFromJson(jsonChildValue), arElementType));
							}
							catch(Exception ie)
							{
								Common.LogException(ie.ToString());
							}
						}
						dstValue = ary.ToArray(arElementType);
					}
					//  泛型-List
					else if (t.IsGenericType)
					{
						// 获得数据元素Type
						System.Type[]			ary = t.GetGenericArguments();
						if (ary == null || ary.Length == 0)
						{
							Console.WriteLine(string.Format("Can not fetch generic argument. type '{0}'; value: '{1}'", t.FullName, objValue.ToString()));
							goto P_Exit;
						}
						System.Type				childType = ary[0];
						// 创建列表对象
						object					dstValueBase = Activator.CreateInstance(t);
						// A target whose instance is not an IList returns null, and so does a
						// target that is neither an array nor generic.
						if (!(dstValueBase is System.Collections.IList))
							goto P_Exit;
						System.Collections.IList		dstList = dstValueBase as System.Collections.IList;
						// 遍历  列表
						foreach (IJsonType jsonChildValue in objValue as System.Collections.IEnumerable)
						{
							try
							{
								// Unlike the plain-list path, child elements receive the caller's
								// ignoreCase; the null-dropping rule is the same.
								object					childValue = DeserializeFromObject(childType, jsonChildValue, null, ignoreCase);
								if (childValue == null)
								{
									if (childType.IsEnum || valueTypes.Contains(childType))
									{
										continue;
									}
								}
								dstList.Add(childValue);
							}
							catch (Exception ex)
							{
								Common.LogException(ex.ToString());
							}
						}
						dstValue = dstList;
					}
				}
				else if (t.IsEnum)
				{
					// Enum targets go through GetEnum, which matches the node by its ToString
					// text.
					dstValue = MyJson.GetEnum(t, objValue);
				}
				else
				{
					try
					{

						// Scalars are unwrapped to their CLR value first; any other node kind
						// leaves null. A conversion failure is printed to the console and the
						// result stays null.
						object nodeValue = null;
						if (objValue is JsonString)
						{
							nodeValue = ((JsonString)objValue).Value;
						}
						else if (objValue is JsonNumber)
						{
							nodeValue = ((JsonNumber)objValue).Value;
						}
						else if (objValue is JsonBoolean)
						{
							nodeValue = ((JsonBoolean)objValue).Value;
						}

						dstValue = ChangeType(nodeValue, t);
					}
					catch(Exception ex)
					{
						Console.WriteLine(ex.Message);
					}
				}
			}
			
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
			P_Exit:
			return dstValue;
		}

		/// <summary>
		/// 序列化(把一个对象转换为 可以序列化的对象 dictionary/list/string/number)
		/// </summary>
		public static Dictionary<object, object> SerializeToDictionary(object objValue, bool convertEnumToLong = true)
		{
			// Returns an empty dictionary, never null, for null input. Fields are written first
			// and then properties, each keyed by member name. A getter that throws, including an
			// indexer read with no index, ends both loops, and the members gathered so far are
			// returned.
			Dictionary<object, object>		dictionary = new Dictionary<object, object>();
			try
			{
				if (objValue == null)
				{
					goto P_Exit;
				}
				System.Type						type = objValue.GetType();
				foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					dictionary[fieldInfo.Name] = MyJson.SerializeToObject(fieldInfo.GetValue(objValue), convertEnumToLong);
				}
				foreach (PropertyInfo propertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					dictionary[propertyInfo.Name] = MyJson.SerializeToObject(propertyInfo.GetValue(objValue, null), convertEnumToLong);
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
		P_Exit:
			return dictionary;
		}

		/// <summary>
		/// 序列化(将一个class转换为 可以序列化的对象 dictionary/list/string/number)
		/// </summary>
		public static object SerializeToObject(object objValue, bool convertEnumToLong=true)
		{
			object							value = null;
			try
			{
				if (objValue == null)
				{
					goto P_Exit;
				}
				System.Type		t = objValue.GetType();

				// Delegates serialize as null.
				if (t.IsSubclassOf(typeof(System.Delegate)))
				{
					goto P_Exit;
				}
				// Sequences are matched by type name or array-ness: List<>, arrays, ArrayList and
				// HashSet<> become List<object>, each element serialized in turn. Other
				// IEnumerable types fall through to the class rule. This also turns byte[] into a
				// list of numbers.
				if (t.FullName.StartsWith("System.Collections.Generic.List`1") || t.IsArray || t.Name == "ArrayList" || t.Name == "HashSet`1")
				{
					List<object> list = new List<object>();
					foreach (object current in (objValue as IEnumerable))
					{
						if (current == null)
						{
							list.Add(null);
						}
						else
						{
							list.Add(MyJson.SerializeToObject(current, convertEnumToLong));
						}
					}
					value = list;
				}
				else if (t.FullName.StartsWith("System.Collections.Generic.Dictionary`2"))
				{
					// Dictionary<,> becomes Dictionary<object, object> with keys kept as they are;
					// ConvertToJson later writes them with ToString.
					Dictionary<object, object> dictionary = new Dictionary<object, object>();
					foreach (DictionaryEntry dictionaryEntry in (objValue as IDictionary))
					{
						if (dictionaryEntry.Value == null)
						{
							dictionary.Add(dictionaryEntry.Key, null);
						}
						else
						{
							dictionary.Add(dictionaryEntry.Key, MyJson.SerializeToObject(dictionaryEntry.Value, convertEnumToLong));
						}
					}
					value = dictionary;
				}
				else if (t.IsEnum)
				{
					// With convertEnumToLong off, the value still becomes a number of the
					// underlying type, so a byte-based enum value 3 gives (byte)3; enum names are
					// never produced on this path.
					if (convertEnumToLong)
					{
						value = Convert.ToInt64(objValue);
					}
					else
					{
						System.Type enumUnderlyingType = MyJson.GetEnumUnderlyingType(t);
						value = MyJson.ChangeType(objValue, enumUnderlyingType);
					}
				}
				else if (MyJson.IsClass(t))
				{
					// Anything not in valueTypes and not a List, Dictionary or IJsonType counts as
					// a class and becomes a member dictionary, so a Guid or TimeSpan is expanded
					// into its public instance fields and properties.
					value = MyJson.SerializeToDictionary(objValue, convertEnumToLong);
				}
				else
				{
					// Leaf values pass through unchanged for ConvertToJson to encode.
					value = objValue;
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
		P_Exit:
			return value;
		}

		/// <summary>
		/// objc deep search
		/// </summary>
		public static object SearchObjectByKey(object objValue, string strKey)
		{
			// Searches depth-first for the first dictionary entry whose key text equals strKey.
			// Only List<>, arrays, ArrayList, HashSet<> and Dictionary<,> are descended. A null
			// result means either no match or a matching key that holds null.
			object	valueNode = null;
			try
			{
				if (objValue == null)
				{
					goto P_Exit;
				}
				System.Type		t = objValue.GetType();
				if (t.FullName.StartsWith("System.Collections.Generic.List`1") || t.IsArray || t.Name == "ArrayList" || t.Name == "HashSet`1")
				{
					foreach (object current in (objValue as IEnumerable))
					{
						valueNode = MyJson.SearchObjectByKey(current, strKey);
						if (valueNode != null)
							break;
					}
				}
				else if (t.FullName.StartsWith("System.Collections.Generic.Dictionary`2"))
				{
					foreach (DictionaryEntry dictionaryEntry in (objValue as IDictionary))
					{
						// Entries are taken in enumeration order, and each key is tested before
						// its value is searched, so a match nested in an earlier entry beats a key
						// in a later one.
						if (dictionaryEntry.Key.ToString() == strKey)
						{
							valueNode = dictionaryEntry.Value;
							break;
						}
						valueNode = MyJson.SearchObjectByKey(dictionaryEntry.Value, strKey);
						if (valueNode != null)
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex, "");
			}
		P_Exit:
			return valueNode;
		}


		#region judge value/class

		/// <summary>
		/// 判断类型 - 是否为值类型
		/// </summary>
		public static bool IsValue(System.Type t)
		{
			// Only exact types in the list count; enums, nullable forms and arrays return false.
			return valueTypes.Contains(t);
		}

		/// <summary>
		/// 判断类型 - 是否为class类型
		/// </summary>
		public static bool IsClass(System.Type t)
		{
			bool		blIsClass = true;
			// Lists and dictionaries are recognised by type-name prefix, so every closed List<>
			// and Dictionary<,> counts as not a class.
			if (valueTypes.Contains(t)
				|| t.FullName.StartsWith("System.Collections.Generic.List`1")
				|| t.FullName.StartsWith("System.Collections.Generic.Dictionary`2")
				|| t.IsSubclassOf(typeof(IJsonType))
				|| t == typeof(IJsonType))
			{
				blIsClass = false;
			}
			return blIsClass;
		}

		#endregion





		/// <summary>
		/// Serialize an object model to a string
		/// </summary>
		public static string SerializeToJsonString(object objValue, bool convertEnumToLong = true, bool useInWebKit = false)
		{
			string jsonString = string.Empty;
			if (objValue != null)
			{
				object serModel = MyJson.SerializeToObject(objValue, convertEnumToLong);
				if (serModel != null)
				{
					// Containers and class instances become JSON text through ConvertToJson and
					// JsonParser. A scalar result is written with ToString instead of as a JSON
					// literal, so the string abc gives abc without quotes and true gives True.
					if (serModel is System.Collections.IList || serModel is System.Collections.IDictionary)
					{
						jsonString = JsonParser.SaveString(MyJson.ConvertToJson(serModel, convertEnumToLong), useInWebKit);
					}
					else
					{
						jsonString = serModel.ToString();
					}
				}
			}
			return jsonString;
		}
		/// <summary>
		/// Serialize an object model String format
		/// </summary>
		public static string SerializeToJsonFormat(object objValue, bool convertEnumToLong = true)
		{
			string jsonString = string.Empty;
			if (objValue != null)
			{
				object serModel = MyJson.SerializeToObject(objValue, convertEnumToLong);
				if (serModel != null)
				{
					// Same steps as SerializeToJsonString, but containers are written through
					// JsonParser.SaveStringAsFormat and there is no useInWebKit option.
					if (serModel is System.Collections.IList || serModel is System.Collections.IDictionary)
					{
						jsonString = JsonParser.SaveStringAsFormat(MyJson.ConvertToJson(serModel, convertEnumToLong));
					}
					else
					{
						jsonString = serModel.ToString();
					}
				}
			}
			return jsonString;
		}

		/// <summary>
		/// 序列化Json格式到文件
		/// </summary>
		/// <param name="objValue"></param>
		/// <param name="savePath"></param>
		public static bool SerializeToJsonFile(object objValue, string savePath)
		{
			bool	blSuccess = false;
			// Returns false without touching the disk when serialization gives an empty string,
			// for example for null input.
			string	jsonString = SerializeToJsonString(objValue, true, false);
			if (!string.IsNullOrEmpty(jsonString))
			{
				Folder.CheckFolder(System.IO.Path.GetDirectoryName(savePath));
				// Overwrites any existing file; with Encoding.UTF8, StreamWriter writes a
				// byte-order mark at the start.
				using (System.IO.StreamWriter sr = new System.IO.StreamWriter(savePath, false, Encoding.UTF8))
				{
					sr.Write(jsonString);
				}
				blSuccess = true;
			}
			return blSuccess;
		}




		/// <summary>
		///  克隆 ( 可以从string 或 任意object 和 目标object 进行克隆)
		/// </summary>
		public static T Clone<T>(object srcValue, T dstValue)
		{
			// A string source is taken as JSON text; anything else is serialized first. When
			// dstValue's runtime type is exactly T, its members are overwritten in place and the
			// same instance comes back, with unmatched members kept; otherwise a new T is built.
			// An empty serialization or a null result returns dstValue.
			T		newModel = dstValue;
			string	jsonString = string.Empty;
			if (srcValue is string)
			{
				jsonString = (string)srcValue;
			}
			else
			{
				jsonString = MyJson.SerializeToJsonString(srcValue, true, false);
			}
			if (!string.IsNullOrEmpty(jsonString))
			{
				T		ver2 = MyJson.DeserializeFromJsonString<T>(jsonString, dstValue, true);
				if (ver2 != null)
				{
					newModel = ver2;
				}
			}
			return newModel;
		}

		#endregion
	}
}
