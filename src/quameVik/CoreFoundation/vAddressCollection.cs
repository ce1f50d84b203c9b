/*
 * Builds address entries for a card from separate parts and adds them through the shared
 * typed-collection Add, which also registers them with the card. The two shorter overloads pass
 * empty strings for the missing label or country code.
 */
using System;
using System.Text;
namespace quameVik.CoreFoundation
{
    public class vAddressCollection : vCustomItemCollection<vAddress>
    {
        internal vAddressCollection(vCard owner) : base(owner)
        {
        }
        public void Add(vLabelType type, string postOfficeAddress, string extendedAddress, string street, string city, string province, string postalCode, string country)
        {
            this.Add(type, string.Empty, postOfficeAddress, extendedAddress, street, city, province, postalCode, country, string.Empty);
        }
        public void Add(vLabelType type, string label, string postOfficeAddress, string extendedAddress, string street, string city, string province, string postalCode, string country)
        {
            this.Add(type, label, postOfficeAddress, extendedAddress, street, city, province, postalCode, country, string.Empty);
        }
        /// <summary>
        /// Joins the eight parts with ';', escaping any ';' inside a part as "\;", and puts no ';'
        /// after the country code. Every text argument must be non-null, since Replace is called on
        /// each.
        /// </summary>
        public void Add(vLabelType type, string label, string postOfficeAddress, string extendedAddress, string street, string city, string province, string postalCode, string country, string countryCode)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(postOfficeAddress.Replace(";", "\\;") + ";");
            stringBuilder.Append(extendedAddress.Replace(";", "\\;") + ";");
            stringBuilder.Append(street.Replace(";", "\\;") + ";");
            stringBuilder.Append(city.Replace(";", "\\;") + ";");
            stringBuilder.Append(province.Replace(";", "\\;") + ";");
            stringBuilder.Append(postalCode.Replace(";", "\\;") + ";");
            stringBuilder.Append(country.Replace(";", "\\;") + ";");
            stringBuilder.Append(countryCode.Replace(";", "\\;"));
            this.Add(new vAddress(stringBuilder.ToString(), type, label));
        }
    }
}
