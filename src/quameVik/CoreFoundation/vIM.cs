/*
 * Models an instant-messaging item whose service is kept in the item's parameter text. Setting
 * Service or Protocol rebuilds the parameters so that exactly one service-type entry remains. That
 * entry holds the service name, or the protocol when the service is Custom.
 */
using System;
using System.Text;
namespace quameVik.CoreFoundation
{
    public class vIM : vItem
    {
        private vIMType mService;
        private string mProtocol;
        /// <summary>
        /// Matches only upper-cased enum names, so the caller must pass an upper-cased name: "aim"
        /// fails where "AIM" matches.
        /// </summary>
        public static bool CheckIsIM(string strName)
        {
            bool result = false;
            foreach (object imType in Enum.GetValues(typeof(vIMType)))
            {
                if (imType.ToString().ToUpper() == strName)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Keeps the text after the last ':', so "aim:someone" becomes "someone". Text without ':'
        /// is left as it is.
        /// </summary>
        private void ResolveValue()
        {
            string[] parts = this.mValue.Split(new char[]
            {
                ':'
            });

            if (parts.Length > 1)
            {
                this.mValue = parts[parts.Length - 1];
            }
        }
        private void ApplyConfigToParameter()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // An entry is kept only when it splits into exactly one key and one value and the
            // upper-cased key is not the service-type key. A bare flag such as "PREF", or "a=b=c",
            // is dropped.
            string[] parameters = this.mParameters.Split(new char[]
            {
                ';'
            }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string parameter in parameters)
            {
                string[] keyValue = parameter.Split(new char[]
                {
                    '='
                }, StringSplitOptions.RemoveEmptyEntries);
                if (keyValue.Length == 2 && keyValue[0].ToUpper() != vItemKey.ServiceType)
                {
                    stringBuilder.Append(parameter + ";");
                }
            }

            if (this.mService != vIMType.Custom)
            {
                this.mParameters = stringBuilder.ToString() + string.Format("{0}={1}", vItemKey.ServiceType, this.mService.ToString());
            }
            else
            {
                this.mParameters = stringBuilder.ToString() + string.Format("{0}={1}", vItemKey.ServiceType, this.mProtocol);
            }
        }
        public vIMType Service
        {
            get
            {
                return this.mService;
            }
            set
            {
                this.mService = value;
                this.ApplyConfigToParameter();
            }
        }
        public string Protocol
        {
            get
            {
                return this.mProtocol;
            }
            set
            {
                this.mProtocol = value;
                this.ApplyConfigToParameter();
            }
        }
    }
}
