/*
 * Parses a ';'-separated address text into eight parts and rebuilds the text from those parts
 * whenever it is read. The constructor clears every part, then ResolveValue splits the stored
 * text. The Value setter runs the same parsing again. The part setters change only their own
 * field, and the Value getter picks those changes up because it joins the parts anew on each read.
 * A country code found in the extension dictionary wins over the eighth part of the text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
namespace quameVik.CoreFoundation
{
    public class vAddress : vItem
    {
        private string mCountry;
        private string mCountryCode;
        private string mProvince;
        private string mCity;
        private string mPostalCode;
        private string mStreet;
        private string mFloor;
        private string mHouseNumber;
        /// <summary>
        /// Parts start empty, so any part missing from the text still reads as an empty string
        /// rather than null.
        /// </summary>
        internal vAddress(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend) : base(name, parameters, value, isCustom, dictExtend)
        {
            this.mCountry = string.Empty;
            this.mCountryCode = string.Empty;
            this.mProvince = string.Empty;
            this.mCity = string.Empty;
            this.mPostalCode = string.Empty;
            this.mStreet = string.Empty;
            this.mFloor = string.Empty;
            this.mHouseNumber = string.Empty;
            this.ResolveValue(value);
        }
        /// <summary>
        /// The argument is not read; parsing works on mValue. Example: "12;;Main St;Town" gives
        /// HouseNumber "12", Floor "", Street "Main St" and City "Town", and the other four parts
        /// stay empty.
        /// </summary>
        private void ResolveValue(string value)
        {
            // The limit of 8 keeps any further semicolons inside the last part. Split cuts only
            // at unescaped ';', so the Replace below turns an escaped "\;" back into ';'.
            string[] rawParts = new Regex(@"(?<!\\);").Split(this.mValue, 8);
            string[] parts = new string[8];
            // Fills exactly eight slots, padding with empty strings when the text has fewer parts.
            for (int i = 0; i < 8; i++)
            {
                if (i < rawParts.Length)
                {
                    parts[i] = rawParts[i].Replace("\\;", ";");
                }
                else
                {
                    parts[i] = string.Empty;
                }
            }
            this.mHouseNumber = parts[0];
            this.mFloor = parts[1];
            // Carriage returns in the street are stored as '\n'.
            this.mStreet = parts[2].Replace("\r", "\n");
            this.mCity = parts[3];
            this.mProvince = parts[4];
            this.mPostalCode = parts[5];
            this.mCountry = parts[6];
            this.mCountryCode = parts[7];
            // Runs after the parts are taken, so it changes only the stored text: both the
            // two-character sequence "\n" and real line feeds become '\r', while the parts keep
            // their original line breaks.
            this.mValue = this.mValue.Replace("\\n", "\r").Replace("\n", "\r");
            string countryCodeKey = vItemKey.CountryCode;
            // An entry under the country-code key replaces the eighth part, even when that part
            // was filled.
            if (this.mDictExtend.ContainsKey(countryCodeKey))
            {
                this.mCountryCode = this.mDictExtend[countryCodeKey];
            }
        }
        public override string Value
        {
            get
            {
                // Rebuilt from the parts on every read and always ends with ';'. A ';' inside a
                // part is escaped again as "\;", as ResolveValue unescapes it.
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(Escape(this.mHouseNumber) + ";");
                stringBuilder.Append(Escape(this.mFloor) + ";");
                stringBuilder.Append(Escape(this.mStreet) + ";");
                stringBuilder.Append(Escape(this.mCity) + ";");
                stringBuilder.Append(Escape(this.mProvince) + ";");
                stringBuilder.Append(Escape(this.mPostalCode) + ";");
                stringBuilder.Append(Escape(this.mCountry) + ";");
                stringBuilder.Append(Escape(this.CountryCode) + ";");
                return stringBuilder.ToString();
            }
            set
            {
                // Writing the text re-parses it into the part properties.
                base.Value = value;
                this.ResolveValue(value);
            }
        }
        /// <summary>
        /// Null becomes empty, so an unset part still adds just its ';' to Value.
        /// </summary>
        private static string Escape(string part)
        {
            return (part ?? string.Empty).Replace(";", "\\;");
        }
        /// <summary>
        /// A part setter does not rewrite mValue; the new part shows up only through the Value
        /// getter, which rebuilds the text.
        /// </summary>
        public string HouseNumber
        {
            get
            {
                return this.mHouseNumber;
            }
            set
            {
                this.mHouseNumber = value;
            }
        }
        public string Floor
        {
            get
            {
                return this.mFloor;
            }
            set
            {
                this.mFloor = value;
            }
        }
        public string Street
        {
            get
            {
                return this.mStreet;
            }
            set
            {
                this.mStreet = value;
            }
        }
        public string City
        {
            get
            {
                return this.mCity;
            }
            set
            {
                this.mCity = value;
            }
        }
        public string Province
        {
            get
            {
                return this.mProvince;
            }
            set
            {
                this.mProvince = value;
            }
        }
        public string PostalCode
        {
            get
            {
                return this.mPostalCode;
            }
            set
            {
                this.mPostalCode = value;
            }
        }
        public string Country
        {
            get
            {
                return this.mCountry;
            }
            set
            {
                this.mCountry = value;
            }
        }
        public string CountryCode
        {
            get
            {
                return this.mCountryCode;
            }
            set
            {
                this.mCountryCode = value;
            }
        }
    }
}
