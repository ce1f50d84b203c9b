/*
 * Carries a numeric code, a text message and a JSON object as one login event payload, all set by
 * the constructor.
 */
using GarroVik;
using Newtonsoft.Json;

namespace GarroVik
{
    public class LoginEventArg
    {
        public int Code { get; set; }
        public string Text { get; set; }
        public JsonObject Value { get; set; }
        public LoginEventArg(int code, string text, JsonObject msg)
        {
            this.Code = code;
            this.Text = text;
            this.Value = msg;
        }
    }
}
