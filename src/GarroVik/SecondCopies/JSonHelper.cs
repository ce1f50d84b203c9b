/*
 * Reads fields out of server JSON replies. IsStatSuccess reads a boolean status key, either from
 * an already-parsed JsonObject or by parsing the text, and returns false on any exception.
 * GetJsonError and GetJsonContent pull a string field and undo its encoding: Base64 to UTF-8, then
 * URL decoding, and for content, decryption with the device's keys first.
 */
using System;

namespace GarroVik
{
	public class JSonHelper
	{
		public static bool IsStatSuccess(ExecuteResult result, string keyName = "code")
		{
			bool ret = false;
			try
			{
				ret = result.JsonObject == null ? JsonParser.ParseString(result.ToString()).GetBool(keyName) : result.JsonObject.GetBool(keyName);
			}
			catch(Exception err)
			{
				Log.Warning(err, "GarroVik IsStatSuccess ExecuteResult");
			}
			return ret;
		}

		public static bool IsStatSuccess(string strResult, string keyName = "code")
		{
			bool ret = false;
			try
			{
				ret = JsonParser.ParseString(strResult).GetBool(keyName);
			}
			catch(Exception err)
			{
				Log.Warning(err, "GarroVik IsStatSuccess String");
			}
			return ret;
		}

		public static string GetJsonError(string strJson, AirDevice dev)
		{
			string ret = string.Empty;
			try
			{
				if (!strJson.IsEmpty())
				{
					JsonObject obj =  JsonParser.ParseString(strJson);
					// Only a string-typed error_desc is decoded; a missing or differently typed
					// field leaves the result as the empty string.
					if (obj != null && obj.ContainsKey("error_desc") && obj["error_desc"].JsonTypeCode == JsonObject.JSONTypeCode.String)
					{
						ret = obj.GetString("error_desc", false);
						ret = System.Text.Encoding.UTF8.GetString(ret.FromBase64String());
						ret = WebHelper.Shares.UrlDecode(ret);
					}
				}
			}
			catch(Exception err)
			{
				Log.Warning(err, "GarroVik GetJsonError");
			}

			return ret;
		}

		public static string GetJsonContent(string strJson, AirDevice dev)
		{
			// Starts as the raw input, so text without a "content" field, a non-string content
			// value, or an exception returns strJson unchanged.
			string ret = strJson;

			try
			{
				if (!strJson.IsEmpty() && strJson.ContainsEx("content"))
				{
					JsonObject obj = JsonParser.ParseString(strJson);
					if (obj != null && obj.ContainsKey("content"))
					{
						// DES is assumed unless the reply carries an encrypt_type number, which is
						// cast straight to AirEncryptType.
						AirEncryptType encrypt_type = AirEncryptType.DES;

						IJsonType type = obj["content"];

                        if(obj.ContainsKey("encrypt_type"))
						{
							encrypt_type = (AirEncryptType)obj.GetInt("encrypt_type");
						}
	

						if (type.JsonTypeCode == JsonObject.JSONTypeCode.String)
						{
							ret = obj.GetString("content", false);
							// With no EnKey on the device, content is treated as plain Base64 plus
							// URL encoding.
							if (dev.EnKey.IsEmpty())
							{
								ret = System.Text.Encoding.UTF8.GetString(ret.FromBase64String());
								ret = WebHelper.Shares.UrlDecode(ret);
							}
							else
							{
								if (encrypt_type == AirEncryptType.AES)
								{
									AESHelper aes = new AESHelper(dev.ASKey, Common.AES_KEY);
									string today = aes.Decrypto(ret);

									// When the AES output equals its input, decryption is treated
									// as failed: the failure is recorded through TD.Shares.Collect
									// and the raw value is kept.
									if (today.Compare(ret))
									{
										TD.Shares.Collect(null, AirModelKey.Other, AirModelKey.DecryptoE2eeFail, "", FunctionSucceed.None);
									}
									else
									{
										ret = today;
									}
								}
								else
								{
									ret = AirHelper.GetDecryptString(ret, dev);
								}
							
                                // If decryption left the value equal to the raw content field, it
                                // falls back to Base64 and URL decoding as if it were unencrypted.
                                if (ret.Compare(obj.GetString("content", false)))
                                {
                                    ret = System.Text.Encoding.UTF8.GetString(ret.FromBase64String());
                                    ret = WebHelper.Shares.UrlDecode(ret);
                                }
							}
						}
						
					}
				}
			}
			catch(Exception err)
			{
				Log.Warning(err,"GarroVik GetJsonContent");
			}

			return ret;
		}
	}
}
