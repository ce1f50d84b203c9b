/*
 * Holds one address-book contact as a mutable record. It keeps scalar fields for identifiers, name
 * parts, birthday, organization and photo, plus lists of labelled items for phones, emails,
 * addresses, IMs, URLs, dates, related entries, nicknames and notes. Name, company and photo
 * accessors create their NameItem, OrganizationItem or PictureItem holder on first write, and read
 * as empty or null until then. NickName and Notes are single-string views over their ...Ex lists.
 * Setting ChangeType to None or Del pushes that state down into six of the item lists, and None
 * also drops items already marked deleted.
 */
namespace quameVik.CoreFoundation
{
    using AppKit;
    using System;
    using System.Collections.Generic;

    public class Contact
    {
        /// <summary>
        /// Independent of _pictureItem: neither the Photo nor the PictureItem setter updates this
        /// flag.
        /// </summary>
        private bool _hasPhoto;
        private bool _isFindDate;
        /// <summary>
        /// Backing field for IdentifierBackup; the Identifier setter never changes it.
        /// </summary>
        private string _originID;
        /// <summary>
        /// Current identifier; changes made through Identifier reach IdentifierChanged listeners,
        /// writes to this field don't.
        /// </summary>
        private string _recordID;
        private DateTime _birthday;
        /// <summary>
        /// _pictureItem and _nameItem stay null until a setter creates them, and the getters report
        /// that as null or string.Empty.
        /// </summary>
        private PictureItem _pictureItem;
        private NameItem _nameItem;
        /// <summary>
        /// _nickName and _notes hold the last string set through NickName and Notes; those setters
        /// compare against it to find which Ex entry to rewrite.
        /// </summary>
        private string _nickName;
        private List<ContactItem> _nickNameEx;
        private string _notes;
        private List<ContactItem> _notesEx;
        private OrganizationItem _organization;
        private List<ContactItem> _phoneNumbers;
        private List<ContactItem> _emails;
        private List<ContactItem> _relateds;
        private List<ContactItem> _urls;
        private List<ContactItem> _dates;
        private List<AddressItem> _addresses;
        private List<IMItem> _imItems;
        /// <summary>
        /// Change state for the whole contact; its setter can also rewrite the per-item states in
        /// six of the lists.
        /// </summary>
        private ChangeType _changeType;

        /// <summary>
        /// Raised by the Identifier setter with the new and old IDs, before the stored ID changes.
        /// </summary>
        public event EventHandler<ContactEventArgs> IdentifierChanged;

        /// <summary>
        /// Starts every list and string empty, Birthday at DateTime.MinValue and ChangeType at
        /// None. The record ID then takes a value from SubItem.NewGuidString rather than staying
        /// empty.
        /// </summary>
        public Contact()
        {
            this._originID = "";
            this._recordID = "";
            this._birthday = DateTime.MinValue;
            this._nickName = string.Empty;
            this._nickNameEx = new List<ContactItem>();
            this._notes = string.Empty;
            this._notesEx = new List<ContactItem>();
            this._phoneNumbers = new List<ContactItem>();
            this._emails = new List<ContactItem>();
            this._relateds = new List<ContactItem>();
            this._urls = new List<ContactItem>();
            this._dates = new List<ContactItem>();
            this._addresses = new List<AddressItem>();
            this._imItems = new List<IMItem>();
            this._changeType = ChangeType.None;
            this._recordID = SubItem.NewGuidString();
        }

        /// <summary>
        /// Removes every item whose ChangeType is Del from a list. It takes object so one method
        /// serves the differently typed lists; the argument must be a non-null IList whose elements
        /// cast to BaseItem. Matches are gathered first and removed in a second pass, because
        /// removing from a List&lt;T&gt; while enumerating it throws InvalidOperationException.
        /// </summary>
        private void CleanChangeTypeDel(object obj)
        {
            List<BaseItem> list = new List<BaseItem>();
            foreach (BaseItem item in (System.Collections.IEnumerable)obj)
            {
                if (item.ChangeType == ChangeType.Del)
                {
                    list.Add(item);
                }
            }
            foreach (BaseItem item in list)
            {
                ((System.Collections.IList)obj).Remove(item);
            }
        }

        /// <summary>
        /// Sets every item in the list to Ct, with the same non-null and BaseItem-cast requirements
        /// as CleanChangeTypeDel.
        /// </summary>
        private void ChangeListItemChangeType(object obj, ChangeType Ct)
        {
           
            foreach (BaseItem item in (System.Collections.IEnumerable)obj)
            {
                item.ChangeType = Ct;
            }
      
        }

        #region Public Property

        
        public bool HasPhoto
        {
            get { return this._hasPhoto; }
            set { this._hasPhoto = value; }
        }
        
        /// <summary>
        /// Null writes are ignored, so the backup keeps its previous value, which starts empty.
        /// </summary>
        public string IdentifierBackup
        {
            set
            {
                if (value != null)
                {
                    this._originID = value;
                }
            }
            get
            {
                return this._originID;
            }
        }

        
        /// <summary>
        /// A null value, or one equal to the current ID, is ignored and raises nothing. Otherwise
        /// handlers get (new, old) while the field still holds the old ID, so a handler that reads
        /// Identifier sees the old value. Example: ID "a", then set "b": handlers get NewID "b" and
        /// OldID "a", and then the field becomes "b". If a handler throws, the ID stays unchanged.
        /// </summary>
        public string Identifier
        {
            set
            {
                if ((value != null) && (value != this._recordID))
                {
                    if (this.IdentifierChanged != null)
                    {
                        this.IdentifierChanged(this, new ContactEventArgs(value, this._recordID));
                    }
                    this._recordID = value;
                }
            }
            get
            {
                return this._recordID;
            }
        }

        
        public DateTime Birthday
        {
            set
            {
                this._birthday = value;
            }
            get
            {
                return this._birthday;
            }
        }

        
        /// <summary>
        /// The name accessors from here through Prefix share one pattern. A write creates the
        /// NameItem if it is absent, even for a null or empty value, and a read returns
        /// string.Empty when none exists. FirstName maps to GivenName.
        /// </summary>
        public string FirstName
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.GivenName = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.GivenName;
            }
        }

        
        /// <summary>
        /// Maps to PhoneticGivenName; setting only a pinyin field still creates a NameItem whose
        /// other parts are empty.
        /// </summary>
        public string FirstNamePinyin
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.PhoneticGivenName = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.PhoneticGivenName;
            }
        }

        
        /// <summary>
        /// Setting null when no PictureItem exists does nothing, so no empty holder is made; a
        /// non-null value creates one. With an existing holder the value goes to PictureItem.Photo,
        /// which disposes a different prior image and marks the holder modified.
        /// </summary>
        public NSImage Photo
        {
            set
            {
                if (this._pictureItem == null)
                {
                    if (value != null)
                    {
                        PictureItem item1 = new PictureItem();
                        item1.Photo = value;
                        this._pictureItem = item1;
                    }
                }
                else
                {
                    this._pictureItem.Photo = value;
                }
            }
            get
            {
                if (this._pictureItem == null)
                {
                    return null;
                }
                return this._pictureItem.Photo;
            }
        }

        
        /// <summary>
        /// Replaces the holder outright without the Photo setter's dispose step; nothing here
        /// disposes the old PictureItem's image.
        /// </summary>
        public PictureItem PictureItem
        {
            set
            {
                this._pictureItem = value;
            }
            get
            {
                return this._pictureItem;
            }
        }

        
        /// <summary>
        /// Maps to FamilyName; LastNamePinyin below maps to PhoneticFamilyName.
        /// </summary>
        public string LastName
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.FamilyName = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.FamilyName;
            }
        }

        
        public string LastNamePinyin
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.PhoneticFamilyName = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.PhoneticFamilyName;
            }
        }

        
        public string MiddleName
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.MiddleName = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.MiddleName;
            }
        }

        
        public string MiddleNamePinyin
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.PhoneticMiddleName = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.PhoneticMiddleName;
            }
        }

        
        public string Suffix
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.Suffix = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.Suffix;
            }
        }

        
        public string Prefix
        {
            set
            {
                if (this._nameItem == null)
                {
                    this._nameItem = new NameItem();
                }
                this._nameItem.Prefix = value;
            }
            get
            {
                if (this._nameItem == null)
                {
                    return string.Empty;
                }
                return this._nameItem.Prefix;
            }
        }

        
        /// <summary>
        /// Direct access to the shared name holder; assigning null makes every name getter return
        /// string.Empty again.
        /// </summary>
        public NameItem NameItem
        {
            set
            {
                this._nameItem = value;
            }
            get
            {
                return this._nameItem;
            }
        }

        
        /// <summary>
        /// The getter returns the first NickNameEx entry and falls back to the stored string only
        /// when the list is empty. The setter appends a new entry when the list is empty; otherwise
        /// it rewrites every entry whose Value equals the previous NickName string and leaves the
        /// others. Example: setting "Bob" on a fresh contact gives ["Bob"], then setting "Rob"
        /// gives ["Rob"]. If the list was replaced with ["A","B"] while the string is still empty,
        /// setting "C" matches no entry and the getter keeps returning "A".
        /// </summary>
        public string NickName
        {
            set
            {
                if (this._nickNameEx.Count > 0)
                {
                    foreach (ContactItem obj in this._nickNameEx)
                    {
                        if (obj.Value == this._nickName)
                        {
                            obj.Value = value;
                        }
                    }
                }
                else
                {
                    ContactItem contactItem1 = new ContactItem();
                    contactItem1.Value = value;
                    this._nickNameEx.Add(contactItem1);
                }
                this._nickName = value;
            }
            get
            {
                if (this._nickNameEx.Count > 0)
                {
                    return this._nickNameEx[0].Value;
                }
                return this._nickName;
            }
        }

        
        /// <summary>
        /// Replacing the list does not update the stored nickname string that later NickName writes
        /// match against. A null list makes the next NickName read or write throw
        /// NullReferenceException on Count.
        /// </summary>
        public List<ContactItem> NickNameEx
        {
            set
            {
                this._nickNameEx = value;
            }
            get
            {
                return this._nickNameEx;
            }
        }

        
        /// <summary>
        /// Works like NickName, over NotesEx and the stored notes string.
        /// </summary>
        public string Notes
        {
            set
            {
                if (this._notesEx.Count > 0)
                {
                    foreach (ContactItem obj in this._notesEx)
                    {
                        if (obj.Value == this._notes)
                        {
                            obj.Value = value;
                        }
                    }
                }
                else
                {
                    ContactItem contactItem1 = new ContactItem();
                    contactItem1.Value = value;
                    this._notesEx.Add(contactItem1);
                }
                this._notes = value;
            }
            get
            {
                if (this._notesEx.Count > 0)
                {
                    return this._notesEx[0].Value;
                }
                return this._notes;
            }
        }

        
        /// <summary>
        /// Same rules as NickNameEx: the stored notes string is not updated, and a null list breaks
        /// Notes.
        /// </summary>
        public List<ContactItem> NotesEx
        {
            set
            {
                this._notesEx = value;
            }
            get
            {
                return this._notesEx;
            }
        }

        
        public OrganizationItem Organization
        {
            set
            {
                this._organization = value;
            }
            get
            {
                return this._organization;
            }
        }

        
        /// <summary>
        /// Stored in the OrganizationItem's inherited Value. Department and JobTitle below create
        /// the holder the same way, and JobTitle maps to Title.
        /// </summary>
        public string CompanyName
        {
            set
            {
                if (this._organization == null)
                {
                    this._organization = new OrganizationItem();
                }
                this._organization.Value = value;
            }
            get
            {
                if (this._organization == null)
                {
                    return string.Empty;
                }
                return this._organization.Value;
            }
        }

        
        public string Department
        {
            set
            {
                if (this._organization == null)
                {
                    this._organization = new OrganizationItem();
                }
                this._organization.Department = value;
            }
            get
            {
                if (this._organization == null)
                {
                    return string.Empty;
                }
                return this._organization.Department;
            }
        }

        
        public string JobTitle
        {
            set
            {
                if (this._organization == null)
                {
                    this._organization = new OrganizationItem();
                }
                this._organization.Title = value;
            }
            get
            {
                if (this._organization == null)
                {
                    return string.Empty;
                }
                return this._organization.Title;
            }
        }

        
        /// <summary>
        /// The list setters store the reference as given. For phones, emails, URLs, dates,
        /// addresses and IMs, a null list makes the ChangeType setter throw when it walks the lists
        /// with None or Del.
        /// </summary>
        public List<ContactItem> PhoneNumbers
        {
            set
            {
                this._phoneNumbers = value;
            }
            get
            {
                return this._phoneNumbers;
            }
        }

        
        public List<ContactItem> Emails
        {
            set
            {
                this._emails = value;
            }
            get
            {
                return this._emails;
            }
        }

        
        /// <summary>
        /// The ChangeType setter does not walk Relateds, so its items keep their own states and Del
        /// items are not dropped here.
        /// </summary>
        public List<ContactItem> Relateds
        {
            set
            {
                this._relateds = value;
            }
            get
            {
                return this._relateds;
            }
        }

        
        public List<ContactItem> URLs
        {
            set
            {
                this._urls = value;
            }
            get
            {
                return this._urls;
            }
        }

        
        public List<ContactItem> Dates
        {
            set
            {
                this._dates = value;
            }
            get
            {
                return this._dates;
            }
        }

        
        public List<AddressItem> Addresses
        {
            set
            {
                this._addresses = value;
            }
            get
            {
                return this._addresses;
            }
        }

        
        public List<IMItem> IMs
        {
            set
            {
                this._imItems = value;
            }
            get
            {
                return this._imItems;
            }
        }

        
        /// <summary>
        /// Stores the value first, then acts only for None or Del; any other value leaves the items
        /// untouched. None first removes Del items from the addresses, dates, emails, IMs, phone
        /// numbers and URLs, then sets each remaining item there to None. Del marks every item in
        /// those six lists as Del without removing any. Example: emails [x:Del, y:Mod] with the
        /// value None become [y:None]. Relateds, NickNameEx, NotesEx and the name, organization and
        /// picture holders are not touched.
        /// </summary>
        public ChangeType ChangeType
        {
            set

            {
                this._changeType = value;

                if ((this._changeType == ChangeType.Del) || (this._changeType == ChangeType.None))
                {
                    if (this._changeType == ChangeType.None)
                    {
                        this.CleanChangeTypeDel(this._addresses);
                        this.CleanChangeTypeDel(this._dates);
                        this.CleanChangeTypeDel(this._emails);
                        this.CleanChangeTypeDel(this._imItems);
                        this.CleanChangeTypeDel(this._phoneNumbers);
                        this.CleanChangeTypeDel(this._urls);
                    }

                    this.ChangeListItemChangeType(this._addresses, value);
                    this.ChangeListItemChangeType(this._dates, value);
                    this.ChangeListItemChangeType(this._emails, value);
                    this.ChangeListItemChangeType(this._imItems, value);
                    this.ChangeListItemChangeType(this._phoneNumbers, value);
                    this.ChangeListItemChangeType(this._urls, value);
                }
            }
            get
            {
                return this._changeType;
            }
        }

        /// <summary>
        /// A plain flag that nothing inside Contact reads.
        /// </summary>
        public bool IsFindDate
        {
            set
            {
                this._isFindDate = value;
            }
            get
            {
                return this._isFindDate;
            }
        }

        #endregion
    }
}
