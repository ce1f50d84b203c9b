/*
 * Structured parts of a contact record as plain property bags: postal addresses, instant-messaging
 * entries, organization details and personal names. AddressItem and NameItem extend LabelItem,
 * while IMItem and OrganizationItem extend ContactItem and so also carry its Value string, which
 * Contact.CompanyName uses for the company name. The constructors set each declared string field
 * to string.Empty, so a new instance reads no nulls there, though the setters store null as given.
 * Contact reaches NameItem and OrganizationItem through its lazily creating name and company
 * accessors.
 */
namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Holds both a split-out address (street, city, province, postal code and more) and a single
    /// Address string, plus an IsSimple flag. No member here derives one form from the other or
    /// reads IsSimple.
    /// </summary>
    public class AddressItem : LabelItem
    {
        private string _city;
        private string _country;
        private string _countryCode;
        private string _postalCode;
        private string _province;
        private string _street;
        private string _postBox;
        private string _neighborhood;
        private string _region;
        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        private bool _isSimple;
        private string _address;

        public AddressItem()
        {
            this._city = string.Empty;
            this._country = string.Empty;
            this._countryCode = string.Empty;
            this._postalCode = string.Empty;
            this._province = string.Empty;
            this._street = string.Empty;
            this._postBox = string.Empty;
            this._neighborhood = string.Empty;
            this._region = string.Empty;
            this._address = string.Empty;

        }

        public string City
        {
            get
            {
                return this._city;
            }
            set
            {
                this._city = value;
            }
        }

        public string Country
        {
            get
            {
                return this._country;
            }
            set
            {
                this._country = value;
            }
        }

        /// <summary>
        /// Kept separately from Country; nothing here keeps the two in step.
        /// </summary>
        public string CountryCode
        {
            get
            {
                return this._countryCode;
            }
            set
            {
                this._countryCode = value;
            }
        }

        public string PostalCode
        {
            get
            {
                return this._postalCode;
            }
            set
            {
                this._postalCode = value;
            }
        }

        public string Province
        {
            get
            {
                return this._province;
            }
            set
            {
                this._province = value;
            }
        }

        public string Street
        {
            get
            {
                return this._street;
            }
            set
            {
                this._street = value;
            }
        }

        public string PostBox
        {
            get
            {
                return this._postBox;
            }
            set
            {
                this._postBox = value;
            }
        }

        public string Neighborhood
        {
            get
            {
                return this._neighborhood;
            }
            set
            {
                this._neighborhood = value;
            }
        }

        public string Region
        {
            get
            {
                return this._region;
            }
            set
            {
                this._region = value;
            }
        }

        public bool IsSimple
        {
            get
            {
                return this._isSimple;
            }
            set
            {
                this._isSimple = value;
            }
        }

        /// <summary>
        /// Free-form address text, stored independently of the split fields above.
        /// </summary>
        public string Address
        {
            get
            {
                return this._address;
            }
            set
            {
                this._address = value;
            }
        }
    }

    /// <summary>
    /// IMType is not set by the constructor, so it starts at the enum's default (zero) value;
    /// IMCustom starts empty.
    /// </summary>
    public class IMItem : ContactItem
    {
        private IMType _type;
        private string _imCustom;

        public IMItem()
        {
            this._imCustom = string.Empty;
        }

        public IMType IMType
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        public string IMCustom
        {
            get
            {
                return this._imCustom;
            }
            set
            {
                this._imCustom = value;
            }
        }
    }

    /// <summary>
    /// Contact.CompanyName reads and writes the inherited Value, and Contact.Department and
    /// JobTitle map to Department and Title. The other fields are reached only through this item.
    /// </summary>
    public class OrganizationItem : ContactItem
    {
        private string _title;
        private string _department;
        private string _jobDescription;
        private string _symbol;
        private string _phoneticName;
        private string _officeLocation;
        private string _phoneticNameStyle;

        public OrganizationItem()
        {
            this._title = string.Empty;
            this._department = string.Empty;
            this._jobDescription = string.Empty;
            this._symbol = string.Empty;
            this._phoneticName = string.Empty;
            this._officeLocation = string.Empty;
            this._phoneticNameStyle = string.Empty;
        }

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }

        public string Department
        {
            get
            {
                return this._department;
            }
            set
            {
                this._department = value;
            }
        }

        public string JobDescription
        {
            get
            {
                return this._jobDescription;
            }
            set
            {
                this._jobDescription = value;
            }
        }

        public string Symbol
        {
            get
            {
                return this._symbol;
            }
            set
            {
                this._symbol = value;
            }
        }

        public string PhoneticName
        {
            get
            {
                return this._phoneticName;
            }
            set
            {
                this._phoneticName = value;
            }
        }

        public string OfficeLocation
        {
            get
            {
                return this._officeLocation;
            }
            set
            {
                this._officeLocation = value;
            }
        }

        public string PhoneticNameStyle
        {
            get
            {
                return this._phoneticNameStyle;
            }
            set
            {
                this._phoneticNameStyle = value;
            }
        }
    }

    /// <summary>
    /// Contact's FirstName, MiddleName, LastName, Prefix, Suffix and their Pinyin variants map to
    /// the given, middle, family, prefix, suffix and phonetic fields here. DisplayName has no
    /// Contact accessor and is reached only through Contact.NameItem.
    /// </summary>
    public class NameItem : LabelItem
    {
        private string _displayName;
        private string _givenName;
        private string _familyName;
        private string _prefix;
        private string _middleName;
        private string _suffix;
        private string _phoneticGivenName;
        private string _phoneticMiddleName;
        private string _phoneticFamilyName;

        public NameItem()
        {
            this._displayName = string.Empty;
            this._givenName = string.Empty;
            this._familyName = string.Empty;
            this._prefix = string.Empty;
            this._middleName = string.Empty;
            this._suffix = string.Empty;
            this._phoneticGivenName = string.Empty;
            this._phoneticMiddleName = string.Empty;
            this._phoneticFamilyName = string.Empty;
        }

        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this._displayName = value;
            }
        }

        public string GivenName
        {
            get
            {
                return this._givenName;
            }
            set
            {
                this._givenName = value;
            }
        }

        public string FamilyName
        {
            get
            {
                return this._familyName;
            }
            set
            {
                this._familyName = value;
            }
        }

        public string Prefix
        {
            get
            {
                return this._prefix;
            }
            set
            {
                this._prefix = value;
            }
        }

        public string MiddleName
        {
            get
            {
                return this._middleName;
            }
            set
            {
                this._middleName = value;
            }
        }

        public string Suffix
        {
            get
            {
                return this._suffix;
            }
            set
            {
                this._suffix = value;
            }
        }

        /// <summary>
        /// Written by Contact.FirstNamePinyin; the middle and family phonetic fields below are
        /// written by the matching Contact accessors.
        /// </summary>
        public string PhoneticGivenName
        {
            get
            {
                return this._phoneticGivenName;
            }
            set
            {
                this._phoneticGivenName = value;
            }
        }

        public string PhoneticMiddleName
        {
            get
            {
                return this._phoneticMiddleName;
            }
            set
            {
                this._phoneticMiddleName = value;
            }
        }

        public string PhoneticFamilyName
        {
            get
            {
                return this._phoneticFamilyName;
            }
            set
            {
                this._phoneticFamilyName = value;
            }
        }
    }

}
