/*
 * Interprets server JSON replies with two checks of the "code" field for success and two
 * extractors that turn a Base64, URL-encoded or device-encrypted field into plain text. Parsing
 * goes through JsonParser. The extractors catch their own failures and fall back to an empty
 * string or to the raw input.
 */
using System;
using System.Text;

namespace GarroVik
{
    public class JSonHelper
    {
        /// <summary>
        /// Succeeds only when "code" is a number whose value, cast to long, is 1; otherwise the
        /// reply's "msg" is logged under funcName. Nothing here catches exceptions, so a "code" or
        /// "msg" of another JSON type throws to the caller.
        /// </summary>
        public static bool IsStatSuccess(string strResult, string funcName)
        {
            var json = JsonParser.ParseString(strResult);
            if (json != null && json.ContainsKey("code")) {
                if ((long)(((JsonNumber)json["code"]).Value) == 1) {
                    return true;
                }

                if (json.ContainsKey("msg")) {
                    Log.Debug("IsStatSuccess-> {0} msg = {1}", funcName, ((JsonString)json["msg"]).Value);
                }
            }
            
            return false;
        }

        public static bool IsStatSuccess(string strResult)
        {
            bool isSuccess = false;
            try
            {
                var json = JsonParser.ParseString(strResult);
                if (json != null && json.ContainsKey("code"))
                {
                    // The result is whatever GetBool makes of "code"; any parse or conversion
                    // failure is logged and reads as false.
                    isSuccess = json.GetBool("code");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbCommon.IsStatSuccess");
            }

            return isSuccess;
        }

        /// <summary>
        /// Returns the "err" string, Base64-decoded to UTF-8 and then URL-decoded. It returns empty
        /// when the field is missing, is not a string, or fails to decode.
        /// </summary>
        public static string GetJsonError(string strJson, AirDevice dev)
        {
            string ret = string.Empty;
            try
            {
                if (!strJson.IsEmpty())
                {
                    JsonObject json = JsonParser.ParseString(strJson);
                    if (json != null && json.ContainsKey("err") && json["err"].JsonTypeCode == JsonTypeCode.String)
                    {
                        ret = json.GetString("err");
                        ret = Encoding.UTF8.GetString(ret.FromBase64String());
                        ret = WebHelper.ShareInstance.UrlDecode(ret);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetContent");
            }

            return ret;
        }

        /// <summary>
        /// Returns strJson unchanged unless it holds a string "content". That field is decrypted
        /// with the device keys, or Base64- and URL-decoded when it carries no encryption. A
        /// failure midway returns whatever ret held at that point, which can be the raw content
        /// field instead of the whole reply.
        /// </summary>
        public static string GetJsonContent(string strJson, AirDevice dev)
        {
            string ret = strJson;
            try
            {
                // The substring test skips parsing for replies that cannot contain the field.
                if (!strJson.IsEmpty() && strJson.ContainsEx("content"))
                {
                    JsonObject json = JsonParser.ParseString(strJson);
                    if (json != null && json.ContainsKey("content"))
                    {
                        // Replies without "etype" are treated as DES.
                        AirEncryptType etype = AirEncryptType.DES;
                        IJsonType type = json["content"];
                        if (json.ContainsKey("etype")) {
                            etype = (AirEncryptType)json.GetInt("etype");
                        }

                        if (type.JsonTypeCode == JsonTypeCode.String)
                        {
                            ret = json.GetString("content");
                            if (dev.EnKey.IsEmpty())
                            {
                                ret = Encoding.UTF8.GetString(ret.FromBase64String());
                                ret = WebHelper.ShareInstance.UrlDecode(ret);
                            }
                            else
                            {
                                if (etype == AirEncryptType.AES) {
                                    var str = new AESHelper(dev.ASKey, Common.AES_KEY).Decrypto(ret);
                                    // An AES result equal to its input counts as a failed
                                    // decryption: it is reported as DecryptoE2eeFail, and ret
                                    // keeps the ciphertext.
                                    if (str.Compare(ret)) {
                                        TDConnector.ShareInstance.Collect(null, AirModelKey.Other, AirModelKey.DecryptoE2eeFail);
                                    }
                                    else {
                                        ret = str;
                                    }
                                }
                                else
                                {
                                    ret = AirHelper.GetDecryptString(ret, dev);
                                }
                            }

                            // If no decryption changed the value, the content is treated as plain
                            // Base64 text. A payload sent unencrypted to a device that has a key
                            // therefore still decodes.
                            if (ret.Compare(json.GetString("content")))
                            {
                                ret = Encoding.UTF8.GetString(ret.FromBase64String());
                                ret = WebHelper.ShareInstance.UrlDecode(ret);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetContent");
            }

            return ret;
        }
    }
}
