/*
 * Carries a login result's numeric code, message text and JSON payload to handlers.
 */
using Newtonsoft.Json.Linq;
namespace GarroVik
{
    public class LoginEventArgs
    {
        public int Code { get; set; }
        public string Text { get; set; }
        public JsonObject Value { get; set; }

        public LoginEventArgs(int code, string text, JsonObject msg)
        {
            Code = code;
            Text = text;
            Value = msg;
        }
    }
}
