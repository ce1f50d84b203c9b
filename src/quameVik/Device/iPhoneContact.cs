/*
 * Keeps a device's contacts and contact groups in memory and moves them between the device's
 * mobile sync service, plist files and callers. Load fetches the raw records with
 * DownloadFromDevice, and ParseData turns them into Contact and ContactGroup objects. ParseData
 * then attaches emails, phone numbers, addresses and other sub-items to their owners through the
 * _contact identifier index. Changes sends pending additions, modifications and deletions through
 * one sync session in a fixed anchor sequence, renames local keys to the identifiers the device
 * returns, and then commits the outcome to the held lists. SaveToDB and LoadFromDB write and read
 * one two-part plist layout, and for one file extension they shift every byte by one.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using Foundation;
using AppKit;
using quameVik.CoreFoundation;
using static quameVik.Device.iPhoneHelper;
using E105d9JKAEsmmWyC4Rh;

namespace quameVik.Device
{
    /// <summary>
    /// The public lists here are the same instances that the parse and sync methods change in
    /// place, so a caller holding Contacts or Groups sees every later change. mDevice, set in the
    /// constructor, is the connection that every send, receive and anchor call goes through.
    /// </summary>
    public class iPhoneContact : iPhoneBase, IDeviceContact
    {
        /// <summary>
        /// Master list of contacts. A non-sync ParseData clears it, a sync ParseData appends to it,
        /// and Changes removes deleted contacts and appends added ones after each sync. The
        /// SortMode setter and ParseData re-sort it in place.
        /// </summary>
        private List<Contact> _Contacts;
        private List<ContactGroup> _Groups;
        /// <summary>
        /// Distinct custom label strings. AddLabel and ParseContactList append to it, and ParseData
        /// clears it only on a non-sync parse.
        /// </summary>
        private List<String> _CustomLabels;
        private Dictionary<LabelType, string> _SystemLabels;
        private SortMode _SortMode;
        /// <summary>
        /// Identifier-to-contact index, emptied and refilled on every ParseData. GetContact checks
        /// it first and falls back to scanning _Contacts, because contacts appended by Changes, or
        /// renamed by ContactItems, are not re-entered here.
        /// </summary>
        private Dictionary<string, Contact> _contact;
        /// <summary>
        /// Maps a phone number, with four substrings stripped by the same Replace chain
        /// GetContactByPhoneNumber uses, to the owning contact's Identifier. Only ParseContactList
        /// fills it, and ParseData empties it. When two contacts share a number that normalizes to
        /// the same key, the later one overwrites the earlier.
        /// </summary>
        private Dictionary<string, string> _phoneNumber_identifier;
        /// <summary>
        /// Raised only by AddLabel when a new custom label is stored. Labels collected while
        /// parsing are added without raising it.
        /// </summary>
        public event EventHandler LabelsChanged;
        /// <summary>
        /// Domain string passed to DownloadFromDevice, EraseDevice, and each anchor, change and
        /// finish call in Changes. The iCloud check uses a different string.
        /// </summary>
        public override string DomainName
        {
            get
            {
                return CrGpTlJlartlwwB39SD.hjZBvPduTcf(104422);
            }
        }

        /// <summary>
        /// Builds a new two-element list on each read. ParseContact treats the first name as a
        /// contact record and the second as a group record, so these two strings link what is
        /// downloaded to how it is parsed and written back.
        /// </summary>
        public override List<object> EntityNames
        {
            get
            {
                List<object> list = new List<object>();
                list.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104462));
                list.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104518));
                return list;
            }
        }

        /// <summary>
        /// The setter swaps in the caller's list instance. AddLabel, ParseContactList and ParseData
        /// then work on whatever list is current.
        /// </summary>
        public List<string> CustomLabels
        {
            get
            {
                return _CustomLabels;
            }

            set
            {
                _CustomLabels = value;
            }
        }

        public List<ContactGroup> Groups
        {
            get
            {
                return _Groups;
            }

            set
            {
                _Groups = value;
            }
        }

        public List<Contact> Contacts
        {
            get
            {
                return _Contacts;
            }

            set
            {
                _Contacts = value;
            }
        }

        public Dictionary<LabelType, string> SystemLabels
        {
            get
            {
                return _SystemLabels;
            }

            set
            {
                _SystemLabels = value;
            }
        }

        /// <summary>
        /// Setting the mode re-sorts _Contacts at once with a ContactComparer built from the new
        /// value, even when the value is unchanged. ParseData sorts again with the stored mode
        /// after each full parse.
        /// </summary>
        public SortMode SortMode
        {
            get
            {
                return _SortMode;
            }

            set
            {
                _SortMode = value;
                _Contacts.Sort(new ContactComparer(_SortMode));
            }
        }
        /// <summary>
        /// Starts with empty collections and SortMode.LastName and makes no device call. The lists
        /// stay empty until Load or LoadFromDB runs.
        /// </summary>
        public iPhoneContact(iPhoneDevice device) : base()
        {
            _Contacts = new List<Contact>();
            _Groups = new List<ContactGroup>();
            _CustomLabels = new List<string>();
            _SystemLabels = new Dictionary<LabelType, string>();
            _SortMode = SortMode.LastName;
            _contact = new Dictionary<string, Contact>();
            _phoneNumber_identifier = new Dictionary<string, string>();
            mDevice = device;
        }
        /// <summary>
        /// Returns true and raises LabelsChanged only when the label is not already stored.
        /// List.Contains compares exactly and is case-sensitive, so "Work" and "work" are both
        /// kept, while a repeat of either returns false with no event.
        /// </summary>
        public bool AddLabel(string strLabel)
        {
            if (!_CustomLabels.Contains(strLabel))
            {
                _CustomLabels.Add(strLabel);
                // The null check covers the no-subscriber case. Handlers run synchronously before
                // true is returned.
                if (LabelsChanged != null) { LabelsChanged(this, EventArgs.Empty); }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Maps the value under key hjZBvPduTcf(104570) to an ItemType by exact string comparison.
        /// A record without that key, or with any other value, yields ItemType.None, which
        /// ParseData's dispatch switch ignores.
        /// </summary>
        private ItemType CheckType(Dictionary<object, object> contactItem)
        {
            ItemType it = ItemType.None;
            if (contactItem.ContainsKey(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570)))
            {
                var entietyName = contactItem[CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570)].ToString();
                if (entietyName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104652))
                {
                    it = ItemType.Email;
                }
                else if (entietyName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104720))
                {
                    it = ItemType.PhoneNumber;
                }
                else if (entietyName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104786))
                {
                    it = ItemType.Address;
                }
                else if (entietyName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104856))
                {
                    it = ItemType.URL;
                }
                else if (entietyName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104904))
                {
                    it = ItemType.IM;
                }
                else if (entietyName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104950))
                {
                    it = ItemType.Date;
                }
                else if (entietyName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105000))
                {
                    it = ItemType.Related;
                }
            }
            return it;
        }
        /// <summary>
        /// Walks a dictionary from record identifier to record. It builds a Contact for records
        /// whose entity name equals the first EntityNames entry and a ContactGroup for the second,
        /// and skips every other entity name. With blnSync, each new object is marked
        /// ChangeType.Add so that Changes will send it. Any exception stops the whole walk and is
        /// only logged: records handled before the failure stay added and later ones are lost.
        /// </summary>
        private void ParseContact(object data, bool blnSync)
        {
            try
            {
                if (data == null) return;
                // The cast assumes data enumerates KeyValuePair<object, object>, as a
                // Dictionary<object, object> does. Anything else throws into the catch.
                foreach (KeyValuePair<object, object> kv in (IEnumerable)data)
                {
                    var dic = kv.Value as Dictionary<object, object>;
                    // If the record value is not a dictionary, dic is null and this lookup throws,
                    // ending the parse.
                    var entityName = dic[CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570)].ToString();
                    if (entityName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104462))
                    {
                        var c = new Contact();
                        if (blnSync)
                        {
                            c.ChangeType = ChangeType.Add;
                        }
                        c.Identifier = kv.Key.ToString();
                        // The contact is put in the index before its fields are read, so
                        // ParseContactList, called later from ParseData, can find it by this
                        // identifier. A repeated identifier overwrites the index entry, but both
                        // Contact objects still reach _Contacts.
                        _contact[c.Identifier] = c;

                        foreach (KeyValuePair<object, object> d in dic)
                        {
                            // Keys are lower-cased before comparison, so the device's key casing
                            // is ignored as long as each lookup string is lower case.
                            string k = d.Key.ToString().ToLower();
                            if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105066))
                            {
                                // A direct cast. A birthday value that is not a boxed DateTime
                                // throws and aborts the rest of the parse.
                                c.Birthday = (DateTime)d.Value;
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105086))
                            {
                                c.CompanyName = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105114))
                            {
                                c.Department = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105138))
                            {
                                c.FirstName = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105162))
                            {
                                c.FirstNamePinyin = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105196))
                            {
                                // The photo bytes are copied into an NSData and wrapped in an
                                // NSImage inside an autorelease pool. The NSData handle is
                                // disposed right after the image is built from it.
                                MemoryStream memStream = new MemoryStream((byte[])d.Value);
                                using (var pool = new NSAutoreleasePool())
                                {
                                    NSData qq = NSData.FromArray(memStream.ToArray());
                                    if (qq != null)
                                    {
                                        c.Photo = new NSImage(qq);
                                        qq.Dispose();
                                        qq = null;
                                    }
                                }
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105210))
                            {
                                c.JobTitle = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105232))
                            {
                                c.LastName = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105254))
                            {
                                c.LastNamePinyin = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105286))
                            {
                                c.MiddleName = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(76162))
                            {
                                c.NickName = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105312))
                            {
                                c.Notes = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105326))
                            {
                                c.Suffix = d.Value.ToString();
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105342))
                            {
                                c.Prefix = d.Value.ToString();
                            }
                        }
                        // Appended unsorted. ParseData sorts _Contacts only after every sub-item
                        // has been attached.
                        _Contacts.Add(c);
                    }
                    else if (entityName == CrGpTlJlartlwwB39SD.hjZBvPduTcf(104518))
                    {
                        var g = new ContactGroup();
                        if (blnSync)
                        {
                            g.ChangeType = ChangeType.Add;
                        }
                        // The device's record key becomes the group Key. The item writers use it
                        // as the outgoing dictionary key for Mod and Del, and ContactItems
                        // replaces it with the key the device returns.
                        g.Key = kv.Key.ToString();
                        foreach (KeyValuePair<object, object> d in dic)
                        {
                            string k = d.Key.ToString().ToLower();
                            // If a group with the same name is already held, that group is reused
                            // and marked Mod instead of a second one being added. Members already
                            // read into the new object are copied onto it, and g is switched to
                            // it.
                            if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(4118))
                            {
                                ContactGroup oldGroup = GetGroupByName(d.Value.ToString());
                                if (oldGroup != null)
                                {
                                    oldGroup.ChangeType = ChangeType.Mod;
                                    foreach (KeyValuePair<string, SubItem> v in g.Members)
                                    {
                                        oldGroup.Members[v.Key] = v.Value;
                                    }
                                    g = oldGroup;
                                    // Skips to the next key of this record. Any member key read
                                    // afterwards now adds members to the reused group.
                                    continue;
                                }
                                else
                                {
                                    g.Name = d.Value.ToString();
                                }
                            }
                            else if (k == CrGpTlJlartlwwB39SD.hjZBvPduTcf(27546))
                            {
                                // Each member entry is a contact identifier. Duplicates are
                                // dropped by key, and each new SubItem is built from the
                                // identifier alone.
                                foreach (object item in (IEnumerable)d.Value)
                                {
                                    string m = item.ToString();
                                    if (!g.Members.ContainsKey(m))
                                    {
                                        g.Members.Add(m, new SubItem(m));
                                    }
                                }
                            }
                        }
                        // Contains uses the list's equality check, so a reused existing group is
                        // not appended a second time.
                        if (!_Groups.Contains(g))
                            _Groups.Add(g);
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105356));
            }
        }
        /// <summary>
        /// Builds one ContactItem from a sub-record and attaches it to the contact whose identifier
        /// is the first element of the array under key hjZBvPduTcf(105404). In sync mode the item
        /// gets no Key and is marked Add. Otherwise Key keeps the device's record key, which the
        /// item writers use as the dictionary key for Mod and Del.
        /// </summary>
        private void ParseContactList(object key, object value, ItemType type, bool blnSync)
        {
            try
            {
                {
                    ContactItem cl = new ContactItem();
                    if (blnSync)
                    {
                        cl.ChangeType = ChangeType.Add;
                    }
                    else
                    {
                        cl.Key = key.ToString();
                    }
                    foreach (KeyValuePair<object, object> k in (IEnumerable)value)
                    {
                        string s = k.Key.ToString().ToLower();
                        if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404))
                        {
                            // Only the first owner in the array is used. A missing or non-array
                            // value throws, and the catch drops this item.
                            cl.ID = (k.Value as Array).GetValue(0).ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(78))
                        {
                            // The label type is taken from this key only while it is still None. A
                            // custom label read earlier in the same record therefore keeps
                            // LabelType.Custom, whatever order the keys arrive in.
                            if (cl.LabelType == LabelType.None)
                            {
                                cl.LabelType = LabelTypeFromString(k.Value.ToString());
                            }
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(4152))
                        {
                            cl.Value = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422))
                        {
                            cl.Label = k.Value.ToString();
                            cl.LabelType = LabelType.Custom;
                        }
                    }
                    // Each distinct custom label text is added to _CustomLabels once, without
                    // raising LabelsChanged.
                    if (cl.LabelType == LabelType.Custom && !_CustomLabels.Contains(cl.Label))
                    {
                        _CustomLabels.Add(cl.Label);
                    }
                    Contact c = GetContact(cl.ID);//有可能通讯录出现问题，造成邮箱有联系人，但通讯录（视图）里并没有
                    if (c != null)
                    {
                        // ParseData never routes Address or IM here, and any type without a case
                        // drops the item without error.
                        switch (type)
                        {
                            case ItemType.Email:
                                c.Emails.Add(cl);
                                break;
                            case ItemType.PhoneNumber:
                                // Indexes the number for GetContactByPhoneNumber after stripping
                                // the same four substrings that lookup strips, so both sides
                                // normalize alike.
                                _phoneNumber_identifier[cl.Value.Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(324), "").Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(43948), "").Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(5916), "").Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4146), "")] = c.Identifier;
                                c.PhoneNumbers.Add(cl);
                                break;
                            case ItemType.URL:
                                c.URLs.Add(cl);
                                break;
                            case ItemType.Date:
                                c.Dates.Add(cl);
                                break;
                            case ItemType.Related:
                                c.Relateds.Add(cl);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105436));
            }
        }
        /// <summary>
        /// Same flow as ParseContactList, but for IMItem. It also reads an IM type through
        /// IMTypeFromString, takes its value from a different key, and does not collect custom
        /// labels into _CustomLabels.
        /// </summary>
        private void ParseIMList(object key, object value, bool blnSync)
        {
            try
            {
                {
                    IMItem cl = new IMItem();
                    if (blnSync)
                    {
                        cl.ChangeType = ChangeType.Add;
                    }
                    else
                    {
                        cl.Key = key.ToString();
                    }
                    foreach (KeyValuePair<object, object> k in (IEnumerable)value)
                    {
                        string s = k.Key.ToString().ToLower();
                        if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404))
                        {
                            cl.ID = (k.Value as Array).GetValue(0).ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(78))
                        {
                            if (cl.LabelType == LabelType.None)
                            {
                                cl.LabelType = LabelTypeFromString(k.Value.ToString());
                            }
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105498))
                        {
                            cl.Value = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105510))
                        {
                            cl.IMType = IMTypeFromString(k.Value.ToString());
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422))
                        {
                            cl.Label = k.Value.ToString();
                            cl.LabelType = LabelType.Custom;
                        }
                    }
                    Contact c = GetContact(cl.ID);//有可能通讯录出现问题，造成邮箱有联系人，但通讯录（视图）里并没有
                    if (c != null)
                    {
                        c.IMs.Add(cl);
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105528));
            }
        }
        /// <summary>
        /// Builds an AddressItem from its separate parts. Unlike the other parsers, the label-type
        /// key overwrites on every read, and no custom-label key is handled here.
        /// </summary>
        private void ParseAddressList(object key, object value, bool blnSync)
        {
            try
            {
                {
                    AddressItem cl = new AddressItem();
                    if (blnSync)
                    {
                        cl.ChangeType = ChangeType.Add;
                    }
                    else
                    {
                        cl.Key = key.ToString();
                    }
                    foreach (KeyValuePair<object, object> k in (IEnumerable)value)
                    {
                        string s = k.Key.ToString().ToLower();
                        if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404))
                        {
                            cl.ID = (k.Value as Array).GetValue(0).ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105580))
                        {
                            cl.City = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(79168))
                        {
                            cl.Country = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105592))
                        {
                            cl.CountryCode = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105620))
                        {
                            cl.PostalCode = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105646))
                        {
                            cl.Province = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(105660))
                        {
                            cl.Street = k.Value.ToString();
                        }
                        else if (s == CrGpTlJlartlwwB39SD.hjZBvPduTcf(78))
                        {
                            cl.LabelType = LabelTypeFromString(k.Value.ToString());
                        }
                    }
                    Contact c = GetContact(cl.ID);
                    if (c != null)
                    {
                        c.Addresses.Add(cl);
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105676));
            }
        }
        /// <summary>
        /// Expects an object[] whose element 0 holds the contact and group records and whose
        /// optional element 1 is a sequence of per-type record dictionaries. Contacts and groups
        /// are parsed first, because every sub-item parser finds its owner through _contact, which
        /// is rebuilt here. A non-sync parse empties the held lists first. A sync parse appends the
        /// new records, marked Add, to what is already held.
        /// </summary>
        private void ParseData(object data, bool blnSync)
        {
            try
            {
                if (!blnSync)
                {
                    _Contacts.Clear();
                    _Groups.Clear();
                    _CustomLabels.Clear();
                }
                // The index and the phone map always start over. After a sync parse they cover
                // only this data's records, and GetContact falls back to scanning for older
                // contacts.
                _contact.Clear();
                _phoneNumber_identifier.Clear();
                // If the argument is not an array, objs is null and the next line throws into the
                // catch. The lists stay cleared in that case.
                object[] objs = data as object[];
                ParseContact(objs[0], blnSync);
                // With a single element there are contacts and groups but no sub-items. This
                // returns before the sort, so _Contacts is left unsorted.
                if (objs.Length < 2)
                {
                    return;
                }
                // Each element is one dictionary of records of one kind. The kind is taken from
                // the first record that CheckType resolves and reused for every later record in
                // that dictionary, so a mixed dictionary is parsed entirely as that first kind.
                foreach (object item in (IEnumerable)objs[1])
                {
                    ItemType type = ItemType.None;

                    if (item != null)
                    {
                        foreach (KeyValuePair<object, object> kv in (IEnumerable)item)
                        {
                            // A cast rather than as: a record that is not a dictionary throws and
                            // ends the whole parse in the catch.
                            Dictionary<object, object> contactItem = (Dictionary<object, object>)kv.Value;
                            if (type == ItemType.None)
                            {
                                type = CheckType(contactItem);
                            }
                            switch (type)
                            {
                                case ItemType.Email:
                                case ItemType.PhoneNumber:
                                case ItemType.URL:
                                case ItemType.Date:
                                case ItemType.Related:
                                    ParseContactList(kv.Key, kv.Value, type, blnSync);
                                    break;
                                case ItemType.IM:
                                    ParseIMList(kv.Key, kv.Value, blnSync);
                                    break;
                                case ItemType.Address:
                                    ParseAddressList(kv.Key, kv.Value, blnSync);
                                    break;
                            }
                        }
                    }
                }
                // Sorted only after sub-items are attached. An earlier exception skips the sort.
                _Contacts.Sort(new ContactComparer(_SortMode));
            }
            catch (Exception e)
            {
                Debug.Print(e.Message);
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105738));
            }
        }
        /// <summary>
        /// Passes a fixed string to the base check. Load treats a true result as a reason to skip
        /// the download and return false.
        /// </summary>
        public override bool CheckOpeniCloud()
        {
            return CheckOpeniCloud(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105780));
        }
        /// <summary>
        /// Returns false if the iCloud check is true, if the download has no dictionary at index 0,
        /// or on any exception. On both normal paths the sync session opened here is closed before
        /// parsing starts.
        /// </summary>
        public bool Load()
        {
            bool bRet = false;
            try
            {
                if (CheckOpeniCloud()) { return bRet; }
                mDevice.StartMobileSync(100);
                object[] dataArray = DownloadFromDevice(DomainName, EntityNames);
                if (dataArray == null || dataArray.Length < 1 || dataArray[0] == null || !(dataArray[0] is Dictionary<object, object>))
                {
                    mDevice.CloseMobileSync();
                    return bRet;
                }
                mDevice.CloseMobileSync();
                // A non-sync parse, so the held lists are replaced and every item keeps its device
                // key for later Mod and Del messages.
                ParseData(dataArray, false);
                bRet = true;
            }
            catch (Exception e)
            {
                Debug.Print(e.Message);
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105800));
            }
            return bRet;
        }
        /// <summary>
        /// Builds the message body for contacts and groups: a dictionary from identifier to either
        /// the identifier itself for a delete, or a field dictionary for add, modify or backup.
        /// Items whose ChangeType is None are left out unless backup is set. With backup, every
        /// contact gets a fresh IdentifierBackup from NewGuidString and is keyed by it, and group
        /// members are written with those backup identifiers, so the output refers to none of the
        /// live identifiers.
        /// </summary>
        private object ContactChanges(List<Contact> listContact, List<ContactGroup> listGroup, bool backup)
        {
            Dictionary<object, object> g_contactChange = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                Dictionary<object, object> g_contact_Value = new Dictionary<object, object>();
                g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104462));
                // Contacts with ChangeType None match no case and are skipped, unless backup has
                // forced Backup.
                ChangeType ct = contact.ChangeType;
                if (backup)
                {
                    ct = ChangeType.Backup;
                    // Set before the groups are written below, because they read each member's
                    // IdentifierBackup through GetContact.
                    contact.IdentifierBackup = NewGuidString();
                }
                switch (ct)
                {
                    case ChangeType.Del:
                        {
                            g_contactChange.Add(contact.Identifier, contact.Identifier);
                        }
                        break;
                    case ChangeType.Add:
                    case ChangeType.Mod:
                    case ChangeType.Backup:
                        {
                            // DateTime.MinValue means no birthday. String fields are written only
                            // when non-empty, and .Length is read directly on each one.
                            if (contact.Birthday != DateTime.MinValue)
                            {
                                g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105066), contact.Birthday);
                            }
                            if (contact.CompanyName.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105086), contact.CompanyName); }
                            if (contact.Department.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105114), contact.Department); }
                            // This fixed key/value pair is written for every added, modified or
                            // backed-up contact, whatever its fields hold.
                            g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105842), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105882));
                            {
                                if (contact.FirstName.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105138), contact.FirstName); }
                                if (contact.FirstNamePinyin.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105162), contact.FirstNamePinyin); }
                            }
                            // The photo is re-encoded from TIFF to PNG through NSBitmapImageRep.
                            // Any failure is swallowed, and the contact is written without a
                            // photo.
                            if (contact.Photo != null)
                            {
                                try
                                {
                                    MemoryStream memStream = new MemoryStream();
                                    using (var rep = new NSBitmapImageRep(contact.Photo.AsTiff()))
                                    {
                                        byte[] imageBytes = rep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, new NSDictionary()).ToArray();
                                        memStream.Write(imageBytes, 0, imageBytes.Length);
                                    }
                                    g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105196), memStream.ToArray());
                                }
                                catch { }
                            }

                            if (contact.JobTitle.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105210), contact.JobTitle); }
                            {
                                if (contact.LastName.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105232), contact.LastName); }
                                if (contact.LastNamePinyin.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105254), contact.LastNamePinyin); }
                            }
                            if (contact.MiddleName.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105286), contact.MiddleName); }
                            if (contact.NickName.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(76162), contact.NickName); }
                            if (contact.Notes.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105312), contact.Notes); }
                            if (contact.Suffix.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105326), contact.Suffix); }
                            if (contact.Prefix.Length > 0) { g_contact_Value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105342), contact.Prefix); }
                            // Backup records are keyed by the new GUID, so SaveToDB output reloads
                            // as new Add records and does not collide with live identifiers.
                            if (backup)
                            {
                                g_contactChange.Add(contact.IdentifierBackup, g_contact_Value);
                            }
                            else
                            {
                                g_contactChange.Add(contact.Identifier, g_contact_Value);
                            }
                        }
                        break;
                }
            }
            foreach (ContactGroup g in listGroup)
            {
                ChangeType ct = g.ChangeType;
                if (backup)
                {
                    ct = ChangeType.Backup;
                }
                switch (ct)
                {
                    case ChangeType.Del:
                        {
                            // Indexer assignment, so a group key equal to a key written earlier
                            // replaces that entry.
                            g_contactChange[g.Key] = g.Key;
                        }
                        break;
                    case ChangeType.Add:
                    case ChangeType.Mod:
                    case ChangeType.Backup:
                        {
                            ArrayList members = new ArrayList();

                            // Members marked Del are left out, so the member array sent is the
                            // full membership after the change, not a list of differences.
                            foreach (SubItem v in g.Members.Values)
                            {
                                if (v.ChangeType != ChangeType.Del)
                                {
                                    string key = v.ID;
                                    if (backup)
                                    {
                                        // Looks up the member's contact so that the fresh
                                        // IdentifierBackup assigned in the contact loop is
                                        // written.
                                        members.Add(GetContact(key).IdentifierBackup);
                                    }
                                    else
                                    {
                                        members.Add(key);
                                    }
                                }
                            }
                            Dictionary<object, object> g_value = new Dictionary<object, object>();
                            g_value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104518));
                            g_value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(27546), members);
                            g_value.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4118), g.Name);
                            if (backup)
                            {
                                // Each backed-up group gets a new GUID key on every save.
                                g_contactChange[NewGuidString()] = g_value;
                            }
                            else
                            {
                                g_contactChange[g.Key] = g_value;
                            }
                        }
                        break;
                }
            }
            return g_contactChange;
        }
        /// <summary>
        /// Builds the phone-number change dictionary, keyed by each item's Key. A delete maps the
        /// key to itself. Any other change maps it to a record that names its owner in a
        /// one-element array under key hjZBvPduTcf(105404). Items with ChangeType None are skipped
        /// unless backup is set. EmailItems, RelatedItems, URLItems, IMItems, DateItems and
        /// AddressItems follow the same pattern with their own entity name and fields.
        /// </summary>
        private object PhoneNumberItems(List<Contact> listContact, bool backup)
        {
            Dictionary<object, object> g_phoneNumber = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                foreach (ContactItem contactItem in contact.PhoneNumbers)
                {
                    ChangeType ct = contactItem.ChangeType;
                    if (backup)
                    {
                        ct = ChangeType.Backup;
                    }
                    switch (ct)
                    {
                        case ChangeType.Del:
                            {
                                g_phoneNumber[contactItem.Key] = contactItem.Key;
                            }
                            break;
                        case ChangeType.Add:
                        case ChangeType.Mod:
                        case ChangeType.Backup:
                            {
                                Dictionary<object, object> itemValue = new Dictionary<object, object>();
                                // A one-element array, matching the parsers, which read only
                                // element 0 under this key.
                                List<object> identifier = new List<object>();
                                if (backup)
                                {
                                    identifier.Add(contact.IdentifierBackup);
                                }
                                else
                                {
                                    identifier.Add(contact.Identifier);
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104720));
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404), identifier.ToArray());
                                if (contactItem.Label.Length > 0) { itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422), contactItem.Label); }
                                // Custom and iPhone label types are both written as Other, and the
                                // text label above carries the name. The email, URL, related, IM
                                // and date writers remap only Custom this way.
                                if (contactItem.LabelType != LabelType.Custom && contactItem.LabelType != LabelType.iPhone)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(contactItem.LabelType));
                                }
                                else
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(LabelType.Other));
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4152), contactItem.Value);
                                // Indexer assignment, so when two items share a Key only the last
                                // one stays in the result.
                                g_phoneNumber[contactItem.Key] = itemValue;
                            }
                            break;
                    }
                }
            }
            return g_phoneNumber;
        }
        /// <summary>
        /// Email variant of the shared pattern. Only LabelType.Custom is rewritten to Other.
        /// </summary>
        private object EmailItems(List<Contact> listContact, bool backup)
        {
            Dictionary<object, object> g_emails = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                foreach (ContactItem contactItem in contact.Emails)
                {
                    ChangeType ct = contactItem.ChangeType;
                    if (backup)
                    {
                        ct = ChangeType.Backup;
                    }
                    switch (ct)
                    {
                        case ChangeType.Del:
                            {
                                g_emails[contactItem.Key] = contactItem.Key;
                            }
                            break;
                        case ChangeType.Add:
                        case ChangeType.Mod:
                        case ChangeType.Backup:
                            {
                                Dictionary<object, object> itemValue = new Dictionary<object, object>();
                                List<object> identifier = new List<object>();
                                if (backup)
                                {
                                    identifier.Add(contact.IdentifierBackup);
                                }
                                else
                                {
                                    identifier.Add(contact.Identifier);
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104652));
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404), identifier.ToArray());
                                if (contactItem.Label.Length > 0)
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422), contactItem.Label);
                                if (contactItem.LabelType != LabelType.Custom)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(contactItem.LabelType));
                                }
                                else
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(LabelType.Other));
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4152), contactItem.Value);
                                g_emails[contactItem.Key] = itemValue;
                            }
                            break;
                    }
                }
            }
            return g_emails;
        }
        /// <summary>
        /// Related-entry variant of the shared pattern, with the same label mapping as EmailItems.
        /// </summary>
        private object RelatedItems(List<Contact> listContact, bool backup)
        {
            Dictionary<object, object> g_relateds = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                foreach (ContactItem contactItem in contact.Relateds)
                {
                    ChangeType ct = contactItem.ChangeType;
                    if (backup)
                    {
                        ct = ChangeType.Backup;
                    }
                    switch (ct)
                    {
                        case ChangeType.Del:
                            {
                                g_relateds[contactItem.Key] = contactItem.Key;
                            }
                            break;
                        case ChangeType.Add:
                        case ChangeType.Mod:
                        case ChangeType.Backup:
                            {
                                Dictionary<object, object> itemValue = new Dictionary<object, object>();
                                List<object> identifier = new List<object>();
                                if (backup)
                                {
                                    identifier.Add(contact.IdentifierBackup);
                                }
                                else
                                {
                                    identifier.Add(contact.Identifier);
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105000));
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404), identifier.ToArray());
                                if (contactItem.Label.Length > 0)
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422), contactItem.Label);
                                if (contactItem.LabelType != LabelType.Custom)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(contactItem.LabelType));
                                }
                                else
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(LabelType.Other));
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4152), contactItem.Value);
                                g_relateds[contactItem.Key] = itemValue;
                            }
                            break;
                    }
                }
            }
            return g_relateds;
        }
        /// <summary>
        /// Address variant. Each address part is written under its own key, and only when
        /// non-empty, matching the keys ParseAddressList reads back.
        /// </summary>
        private object AddressItems(List<Contact> listContact, bool backup)
        {
            Dictionary<object, object> g_address = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                foreach (AddressItem addressItem in contact.Addresses)
                {
                    ChangeType ct = addressItem.ChangeType;
                    if (backup)
                    {
                        ct = ChangeType.Backup;
                    }
                    switch (ct)
                    {
                        case ChangeType.Del:
                            {
                                g_address[addressItem.Key] = addressItem.Key;
                            }
                            break;
                        case ChangeType.Add:
                        case ChangeType.Mod:
                        case ChangeType.Backup:
                            {
                                Dictionary<object, object> itemValue = new Dictionary<object, object>();
                                List<object> identifier = new List<object>();
                                if (backup)
                                {
                                    identifier.Add(contact.IdentifierBackup);
                                }
                                else
                                {
                                    identifier.Add(contact.Identifier);
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104786));
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404), identifier.ToArray());

                                if (addressItem.City.Length > 0) { itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105580), addressItem.City); }
                                if (addressItem.Country.Length > 0) { itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(79168), addressItem.Country); }
                                if (addressItem.CountryCode.Length > 0) { itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105592), addressItem.CountryCode); }
                                if (addressItem.PostalCode.Length > 0) { itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105620), addressItem.PostalCode); }
                                if (addressItem.Province.Length > 0) { itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105646), addressItem.Province); }
                                if (addressItem.Street.Length > 0)
                                {
                                    // One substring in the street text is replaced by another
                                    // before writing. Replace returns a new string, so the held
                                    // item's Street is unchanged.
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105660),
                                        addressItem.Street.Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(55500), CrGpTlJlartlwwB39SD.hjZBvPduTcf(55494)));
                                }
                                // A text label sets the held item's LabelType to Other, so the
                                // label type stays Other after this call, even in backup mode.
                                if (addressItem.Label.Length > 0)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422), addressItem.Label);
                                    addressItem.LabelType = LabelType.Other;
                                }
                                if (addressItem.LabelType != LabelType.Custom && addressItem.LabelType != LabelType.iPhone)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(addressItem.LabelType));
                                }
                                else
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(LabelType.Other));
                                }
                                g_address[addressItem.Key] = itemValue;
                            }
                            break;
                    }
                }
            }
            return g_address;
        }
        /// <summary>
        /// URL variant of the shared pattern, with the same label mapping as EmailItems.
        /// </summary>
        private object URLItems(List<Contact> listContact, bool backup)
        {
            Dictionary<object, object> g_urls = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                foreach (ContactItem contactItem in contact.URLs)
                {
                    ChangeType ct = contactItem.ChangeType;
                    if (backup)
                    {
                        ct = ChangeType.Backup;
                    }
                    switch (ct)
                    {
                        case ChangeType.Del:
                            {
                                g_urls[contactItem.Key] = contactItem.Key;
                            }
                            break;
                        case ChangeType.Add:
                        case ChangeType.Mod:
                        case ChangeType.Backup:
                            {
                                Dictionary<object, object> itemValue = new Dictionary<object, object>();
                                List<object> identifier = new List<object>();
                                if (backup)
                                {
                                    identifier.Add(contact.IdentifierBackup);
                                }
                                else
                                {
                                    identifier.Add(contact.Identifier);
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104856));
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404), identifier.ToArray());
                                if (contactItem.Label.Length > 0)
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422), contactItem.Label);
                                if (contactItem.LabelType != LabelType.Custom)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(contactItem.LabelType));
                                }
                                else
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(LabelType.Other));
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4152), contactItem.Value);
                                g_urls[contactItem.Key] = itemValue;
                            }
                            break;
                    }
                }
            }
            return g_urls;
        }
        /// <summary>
        /// IM variant. The text label is written only when the label type is Custom. The IM type
        /// goes out as the lower-cased name of its enum value, and the value is written under a
        /// different key from the other writers.
        /// </summary>
        private object IMItems(List<Contact> listContact, bool backup)
        {
            Dictionary<object, object> g_IMAddresses = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                foreach (IMItem imItem in contact.IMs)
                {
                    ChangeType ct = imItem.ChangeType;
                    if (backup)
                    {
                        ct = ChangeType.Backup;
                    }
                    switch (ct)
                    {
                        case ChangeType.Del:
                            {
                                g_IMAddresses[imItem.Key] = imItem.Key;
                            }
                            break;
                        case ChangeType.Add:
                        case ChangeType.Mod:
                        case ChangeType.Backup:
                            {
                                Dictionary<object, object> itemValue = new Dictionary<object, object>();
                                List<object> identifier = new List<object>();
                                if (backup)
                                {
                                    identifier.Add(contact.IdentifierBackup);
                                }
                                else
                                {
                                    identifier.Add(contact.Identifier);
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104904));
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404), identifier.ToArray());
                                if (imItem.Label.Length > 0 && imItem.LabelType == LabelType.Custom)
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422), imItem.Label);
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105510), imItem.IMType.ToString().ToLower());
                                if (imItem.LabelType != LabelType.Custom)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(imItem.LabelType));
                                }
                                else
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(LabelType.Other));
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105498), imItem.Value);
                                g_IMAddresses[imItem.Key] = itemValue;
                            }
                            break;
                    }
                }
            }
            return g_IMAddresses;
        }
        /// <summary>
        /// Date variant. The value is sent as a DateTime rather than as the stored string.
        /// </summary>
        private object DateItems(List<Contact> listContact, bool backup)
        {
            Dictionary<object, object> g_dates = new Dictionary<object, object>();
            foreach (Contact contact in listContact)
            {
                foreach (ContactItem contactItem in contact.Dates)
                {
                    ChangeType ct = contactItem.ChangeType;
                    if (backup)
                    {
                        ct = ChangeType.Backup;
                    }
                    switch (ct)
                    {
                        case ChangeType.Del:
                            g_dates.Add(contactItem.Key, contactItem.Key);
                            break;
                        case ChangeType.Add:
                        case ChangeType.Mod:
                        case ChangeType.Backup:
                            {
                                Dictionary<object, object> itemValue = new Dictionary<object, object>();
                                List<object> identifier = new List<object>();
                                if (backup)
                                {
                                    identifier.Add(contact.IdentifierBackup);
                                }
                                else
                                {
                                    identifier.Add(contact.Identifier);
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(104570), CrGpTlJlartlwwB39SD.hjZBvPduTcf(104950));
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105404), identifier.ToArray());
                                if (contactItem.Label.Length > 0)
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105422), contactItem.Label);
                                if (contactItem.LabelType != LabelType.Custom)
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(contactItem.LabelType));
                                }
                                else
                                {
                                    itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), LabelTypeToString(LabelType.Other));
                                }
                                // The value is first parsed with current-culture rules. If that
                                // fails, it is retried with two exact invariant formats after one
                                // substring is removed. If both fail, dt holds DateTime.MinValue,
                                // not DateTime.Now, because TryParse always overwrites its out
                                // argument and the failed ParseExact assigns nothing.
                                DateTime dt = DateTime.Now;
                                if (!DateTime.TryParse(contactItem.Value.ToString(), out dt))
                                {
                                    try
                                    {
                                        dt = DateTime.ParseExact(contactItem.Value.Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(324), ""),
                                        new string[] { CrGpTlJlartlwwB39SD.hjZBvPduTcf(53790),
                                            CrGpTlJlartlwwB39SD.hjZBvPduTcf(105898) },
                                        System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                        System.Globalization.DateTimeStyles.None);
                                    }
                                    catch
                                    {
                                    }
                                }
                                itemValue.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4152), dt);
                                g_dates[contactItem.Key] = itemValue;
                            }
                            break;
                    }
                }
            }
            return g_dates;
        }
        /// <summary>
        /// Tries the index first, then a linear scan by current Identifier, and returns null when
        /// neither finds the contact. Dictionary.ContainsKey throws on a null identifier.
        /// </summary>
        public Contact GetContact(string identifier)
        {
            Contact contact = null;
            if (_contact.ContainsKey(identifier))
            {
                contact = _contact[identifier];
            }
            else
            {
                foreach (Contact c in _Contacts)
                {
                    if (c.Identifier == identifier)
                    {
                        contact = c;
                        break;
                    }
                }
            }
            return contact;
        }
        /// <summary>
        /// Linear scan by Key. The first match wins, and null means no match.
        /// </summary>
        public ContactGroup GetGroup(string key)
        {
            ContactGroup group = null;
            foreach (ContactGroup g in _Groups)
            {
                if (g.Key == key)
                {
                    group = g;
                    break;
                }
            }
            return group;
        }
        /// <summary>
        /// Returns the first group whose name is exactly equal. ParseContact relies on this to
        /// merge groups that share a name.
        /// </summary>
        public ContactGroup GetGroupByName(string name)
        {
            ContactGroup group = null;
            foreach (ContactGroup g in _Groups)
            {
                if (g.Name == name)
                {
                    group = g;
                    break;
                }
            }
            return group;
        }
        /// <summary>
        /// Normalizes the number the same way the index keys were built, then tries an exact
        /// lookup. If that fails and the number starts with a fixed prefix, it takes the first
        /// indexed number that the input ends with. For example, with 12345 indexed, the prefix
        /// followed by 12345 finds the same contact. Dictionary enumeration order decides the
        /// winner when several keys are suffixes, and a miss ends in GetContact(string.Empty).
        /// </summary>
        public Contact GetContactByPhoneNumber(string strPhoneNumber)
        {
            strPhoneNumber = strPhoneNumber.Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(324), "").Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(43948), "").Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(5916), "").Replace(CrGpTlJlartlwwB39SD.hjZBvPduTcf(4146), "");
            string identifier = string.Empty;
            if (_phoneNumber_identifier.ContainsKey(strPhoneNumber))
            {
                identifier = _phoneNumber_identifier[strPhoneNumber];
            }
            if (string.IsNullOrEmpty(identifier) && strPhoneNumber.StartsWith(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105920)))
            {
                foreach (string key in _phoneNumber_identifier.Keys)
                {
                    if (strPhoneNumber.EndsWith(key))
                    {
                        identifier = _phoneNumber_identifier[key];
                        break;
                    }
                }
            }
            return GetContact(identifier);
        }
        /// <summary>
        /// Sends one sub-item type for the given contacts, then renames the local Keys of those
        /// items from the reply, which maps each sent key to a new key. Each reply entry is tied to
        /// a contact by searching the entry's value text for that contact's formatted Identifier.
        /// The search starts at the last matched contact and only moves forward; if nothing
        /// matches, the previous contact is kept.
        /// </summary>
        private void ListItem(int msgID, ItemType type, ref List<Contact> listContact)
        {

            object msg = null;
            object list = null;
            switch (type)
            {
                case ItemType.Address:
                    {
                        list = AddressItems(listContact, false);
                    }
                    break;
                case ItemType.Date:
                    {
                        list = DateItems(listContact, false);
                    }
                    break;
                case ItemType.Email:
                    {
                        list = EmailItems(listContact, false);
                    }
                    break;
                case ItemType.IM:
                    {
                        list = IMItems(listContact, false);
                    }
                    break;
                case ItemType.PhoneNumber:
                    {
                        list = PhoneNumberItems(listContact, false);
                    }
                    break;
                case ItemType.URL:
                    {
                        list = URLItems(listContact, false);
                    }
                    break;
                case ItemType.Related:
                    {
                        list = RelatedItems(listContact, false);
                    }
                    break;
                default:
                    {
                        list = new Dictionary<object, object>();
                    }
                    break;
            }
            msg = CreateMessage(list, type);
            // The request and reply are printed as plist text only when the application folder
            // path contains a fixed substring.
            if (Folder.AppFolder.Contains(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105926)))
            {
                Console.WriteLine(CoreFoundation.CreatePlistString(list));
            }
            if (mDevice.send_message_managed(msgID, msg))
            {
                // The reply is read only after a successful send. Otherwise every key stays as it
                // was.
                object result = mDevice.receive_message(msgID);
                if (result != null && result is Array)
                {
                    object[] stuff = (object[])result;
                    // Only a three-element reply with a dictionary in its third slot is used. Any
                    // other reply leaves the keys unchanged.
                    if (stuff.Length == 3 && stuff[2] != null && stuff[2] is Dictionary<object, object>)
                    {
                        Dictionary<object, object> dic = (stuff[2] as Dictionary<object, object>);
                        if (Folder.AppFolder.Contains(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105926)))
                        {
                            Console.WriteLine(CoreFoundation.CreatePlistString(dic));
                        }
                        if (listContact.Count == 0)
                        {
                            return;
                        }
                        int index1 = 0;
                        // Matching starts at the first contact, and contact1 carries over from one
                        // reply entry to the next.
                        Contact contact1 = listContact[index1];
                        foreach (KeyValuePair<object, object> item in dic)
                        {
                            if (!item.Value.ToString().Contains(string.Format(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105936), contact1.Identifier)))
                            {
                                for (int i = index1; i <= listContact.Count - 1; i++)
                                {
                                    if (item.Value.ToString().Contains(string.Format(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105936), listContact[i].Identifier)))
                                    {
                                        index1 = i;
                                        contact1 = listContact[index1];
                                        break;
                                    }
                                }
                            }
                            switch (type)
                            {
                                case ItemType.Address:
                                    {
                                        foreach (BaseItem b in contact1.Addresses)
                                        {
                                            // Only the first item whose Key equals the sent key is
                                            // renamed. If the chosen contact has no such item,
                                            // nothing changes for this entry.
                                            if (b.Key == item.Key.ToString())
                                            {
                                                b.Key = item.Value.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case ItemType.Date:
                                    {
                                        foreach (BaseItem b in contact1.Dates)
                                        {
                                            if (b.Key == item.Key.ToString())
                                            {
                                                b.Key = item.Value.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case ItemType.Email:
                                    {
                                        foreach (BaseItem b in contact1.Emails)
                                        {
                                            if (b.Key == item.Key.ToString())
                                            {
                                                b.Key = item.Value.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case ItemType.IM:
                                    {
                                        foreach (BaseItem b in contact1.IMs)
                                        {
                                            if (b.Key == item.Key.ToString())
                                            {
                                                b.Key = item.Value.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case ItemType.PhoneNumber:
                                    {
                                        foreach (BaseItem b in contact1.PhoneNumbers)
                                        {
                                            if (b.Key == item.Key.ToString())
                                            {
                                                b.Key = item.Value.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case ItemType.URL:
                                    {
                                        foreach (BaseItem b in contact1.URLs)
                                        {
                                            if (b.Key == item.Key.ToString())
                                            {
                                                b.Key = item.Value.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case ItemType.Related:
                                    {
                                        foreach (BaseItem b in contact1.Relateds)
                                        {
                                            if (b.Key == item.Key.ToString())
                                            {
                                                b.Key = item.Value.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends the contact and group changes, then applies the identifier mapping the device
        /// returns. A reply key that names a group renames that group's Key. Otherwise the matching
        /// contact's Identifier is renamed, and its membership entries in listGroup are re-keyed.
        /// Each sub-item type is then sent through ListItem. The sub-item records embed owner
        /// identifiers, so contacts must be renamed before ListItem builds them.
        /// </summary>
        private object ContactItems(int msgID, List<Contact> listContact, List<ContactGroup> listGroup)
        {
            object msg = null;
            object list = ContactChanges(listContact, listGroup, false);
            object request = CreateMessage(list, ItemType.Main);
            if (Folder.AppFolder.Contains(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105926)))
            {
                Console.WriteLine(CoreFoundation.CreatePlistString(request));
            }
            if (mDevice.send_message_managed(msgID, request))
            {
                msg = mDevice.receive_message(msgID);
                if (msg != null)
                {
                    // A reply that is not an object[] throws here. No catch exists on this path,
                    // so the exception reaches the caller of Changes.
                    object[] stuff = (object[])msg;
                    if (stuff.Length == 3)
                    {
                        if (stuff[2] != null && stuff[2] is Dictionary<object, object>)
                        {
                            Dictionary<object, object> dic = (stuff[2] as Dictionary<object, object>);
                            if (Folder.AppFolder.Contains(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105926)))
                            {
                                Console.WriteLine(CoreFoundation.CreatePlistString(dic));
                            }
                            foreach (KeyValuePair<object, object> item in dic)
                            {
                                // Groups are checked before contacts, so a key that matches a
                                // group is never applied to a contact.
                                bool isContinue = false;
                                foreach (ContactGroup g in listGroup)
                                {
                                    if (g.Key == item.Key.ToString())
                                    {
                                        g.Key = item.Value.ToString();
                                        isContinue = true;
                                        break;
                                    }
                                }
                                if (isContinue) continue;
                                foreach (Contact c in listContact)
                                {
                                    bool exit = false;
                                    if (c.Identifier == item.Key.ToString())
                                    {
                                        foreach (ContactGroup g in listGroup)
                                        {
                                            if (g.Members.ContainsKey(c.Identifier))
                                            {
                                                g.Members.Remove(c.Identifier);
                                                // The new SubItem is built from the new identifier
                                                // only. Whatever ChangeType the old entry carried is
                                                // not copied.
                                                g.Members[item.Value.ToString()] = new SubItem(item.Value.ToString());
                                            }
                                        }
                                        // The Identifier is renamed after the group re-keying, so
                                        // the old value could still be found in Members above.
                                        c.Identifier = item.Value.ToString();
                                        exit = true;
                                    }
                                    if (exit) break;
                                }
                            }
                        }
                        // Fixed send order on the same session. Every call rebuilds its records
                        // from the contacts' renamed identifiers.
                        ListItem(msgID, ItemType.Email, ref listContact);
                        ListItem(msgID, ItemType.PhoneNumber, ref listContact);
                        ListItem(msgID, ItemType.Address, ref listContact);
                        ListItem(msgID, ItemType.URL, ref listContact);
                        ListItem(msgID, ItemType.Related, ref listContact);
                        ListItem(msgID, ItemType.IM, ref listContact);
                        ListItem(msgID, ItemType.Date, ref listContact);
                    }
                }

            }
            return msg;
        }
        /// <summary>
        /// The convenience overloads wrap single items into new lists and forward to the
        /// three-argument form with no conflict callback. A null single argument is simply left
        /// out.
        /// </summary>
        public bool Changes(Contact contact)
        {
            return Changes(contact, new List<ContactGroup>());
        }

        public bool Changes(ContactGroup group)
        {
            return Changes(new List<Contact>(), group);
        }

        public bool Changes(List<Contact> listContact)
        {
            return Changes(listContact, new List<ContactGroup>(), null);
        }

        public bool Changes(List<ContactGroup> listGroup)
        {
            return Changes(new List<Contact>(), listGroup, null);
        }

        public bool Changes(Contact contact, ContactGroup group)
        {
            List<Contact> listContact = new List<Contact>();
            List<ContactGroup> listGroup = new List<ContactGroup>();
            if (contact != null) { listContact.Add(contact); }
            if (group != null) { listGroup.Add(group); }
            return Changes(listContact, listGroup, null);
        }

        public bool Changes(Contact contact, List<ContactGroup> listGroup)
        {
            List<Contact> listContact = new List<Contact>();
            if (contact != null) { listContact.Add(contact); }
            return Changes(listContact, listGroup, null);
        }

        public bool Changes(List<Contact> listContact, ContactGroup group)
        {
            List<ContactGroup> listGroup = new List<ContactGroup>();
            if (group != null) { listGroup.Add(group); }
            return Changes(listContact, listGroup, null);
        }
        public bool Changes(List<Contact> listContact, List<ContactGroup> listGroup)
        {
            return Changes(listContact, listGroup, null);
        }
        /// <summary>
        /// Resolves name clashes for added contacts, applies the choices to the send lists, pushes
        /// everything through one mobile sync session, then commits the results to _Contacts and
        /// _Groups. args is shared by all contacts, so once the callback sets UnPrompt, later
        /// clashes reuse the last SelectType without asking. Returns false only on Cancel or when
        /// no session opens, and true when there is nothing to send.
        /// </summary>
        public bool Changes(List<Contact> listContact, List<ContactGroup> listGroup, SyncConflictEventHandler exitCallBack)
        {
            bool blnExsit = false;
            SyncConflictEventArgs args = new SyncConflictEventArgs();
            List<Contact> save = new List<Contact>();
            List<Contact> cancel = new List<Contact>();
            foreach (Contact contact in listContact)
            {
                if (contact.ChangeType == ChangeType.Add)
                {
                    Contact find = null;
                    // Only contacts already on the device (ChangeType not Add) count as existing.
                    // Names match when both parts are equal or when last plus first name
                    // concatenate equally. For example, last "An" first "na" matches last "Ann"
                    // first "a", because both give "Anna".
                    foreach (Contact srcContact in _Contacts)
                    {
                        if (srcContact.ChangeType != ChangeType.Add)
                        {
                            if (srcContact.LastName == contact.LastName &&
                               srcContact.FirstName == contact.FirstName || srcContact.LastName + srcContact.FirstName == contact.LastName + contact.FirstName)
                            {
                                // An existing contact already chosen for overwriting is not
                                // matched again, so two added duplicates pair with two different
                                // existing contacts.
                                if (!ContainContact(save, srcContact))
                                {//有可能会重复
                                    find = srcContact;
                                    break;
                                }
                            }
                        }
                    }
                    if (find != null)
                    {//暂时不考虑强制添加一样的联系人，真要添加也是能添加，如相同名字等
                        // Each prompt starts from Skip, so with no callback, or with a callback
                        // that leaves the value alone, the added contact is skipped.
                        if (!args.UnPrompt)
                        {
                            args.SelectType = SelectType.Skip;
                            args.SrcData = find;
                            args.DesData = contact;
                            if (exitCallBack != null) { exitCallBack(args); }
                        }
                        // Cover deletes the existing contact and still sends the new one. Skip
                        // drops the new one. Cancel returns before anything is changed or sent.
                        switch (args.SelectType)
                        {
                            case SelectType.Cover:
                                save.Add(find);
                                break;
                            case SelectType.Skip:
                                cancel.Add(contact);
                                break;
                            case SelectType.Cancel:
                                return false;
                        }
                    }
                }
                // Processes pending window messages once per contact, clash or not, so event
                // handlers can run during this loop.
                Application.DoEvents();
            }
            // Skipped contacts leave the send list, and their entries in the groups being sent are
            // marked Del, so those member arrays exclude them. When LoadFromDB calls this,
            // listContact is _Contacts itself, so skipped contacts leave the held list too.
            foreach (Contact contact in cancel)
            {
                listContact.Remove(contact);
                foreach (ContactGroup group in listGroup)
                {
                    if (group.Members.ContainsKey(contact.Identifier))
                    {
                        group.Members[contact.Identifier].ChangeType = ChangeType.Del;
                    }
                }
            }
            foreach (Contact contact in save)
            {
                // Marking Del makes ContactChanges send only the identifier, and makes the commit
                // step below remove the contact from _Contacts.
                contact.ChangeType = ChangeType.Del;
                if (!listContact.Contains(contact))
                {
                    listContact.Add(contact);
                }
                foreach (ContactGroup group in _Groups)
                {
                    // Only held groups not already in listGroup get the membership marked Del and
                    // are added to the send list.
                    if (group.Members.ContainsKey(contact.Identifier) && !listGroup.Contains(group))
                    {
                        group.Members[contact.Identifier].ChangeType = ChangeType.Del;
                        listGroup.Add(group);
                    }
                }
            }
            // Nothing is left to send, which counts as success. No session is opened.
            if (listContact.Count == 0 && listGroup.Count == 0)
            {
                return true;
            }
            // A session opened here is closed at the end. A session the caller already opened is
            // reused and left open. A handle still at or below zero returns false.
            if (mDevice.MobileSyncHandle <= 0) { blnExsit = true; mDevice.StartMobileSync(100); }
            if (mDevice.MobileSyncHandle <= 0) { return false; }
            int msgid = mDevice.MobileSyncHandle;
            // The anchor and change calls run in this order before ContactItems sends data, and
            // FinishSync follows it. The session handle is also used as the message id.
            mDevice.NewAnchors(msgid, DomainName);
            mDevice.GetAnchors(msgid, DomainName);
            mDevice.NewChanges(msgid, DomainName);
            mDevice.AnchorChanges(msgid, DomainName);
            ContactItems(msgid, listContact, listGroup);
            mDevice.FinishSync(msgid, DomainName);
            // Commits by ChangeType read after ContactItems. Deleted contacts lose their photo and
            // their group memberships and leave _Contacts. Modified and added contacts reset to
            // None, and added ones are appended if not already held.
            List<Contact> listContactAdd = new List<Contact>();
            List<Contact> listContactMod = new List<Contact>();
            List<Contact> listContactDel = new List<Contact>();
            foreach (Contact c in listContact)
            {
                switch (c.ChangeType)
                {
                    case ChangeType.Add:
                        listContactAdd.Add(c);
                        break;
                    case ChangeType.Mod:
                        listContactMod.Add(c);
                        break;
                    case ChangeType.Del:
                        listContactDel.Add(c);
                        break;
                }
            }
            foreach (Contact c in listContactDel)
            {
                if (c.Photo != null)
                {
                    c.Photo.Dispose(); c.Photo = null;
                }
                _Contacts.Remove(c);
                foreach (ContactGroup g in _Groups)
                {
                    if (g.Members.ContainsKey(c.Identifier))
                    {
                        g.Members.Remove(c.Identifier);
                    }
                }
            }
            foreach (Contact c in listContactMod)
            {
                c.ChangeType = ChangeType.None;
            }
            foreach (Contact c in listContactAdd)
            {
                c.ChangeType = ChangeType.None;
                // The Contains check prevents a second entry when listContact is _Contacts itself,
                // as it is from LoadFromDB.
                if (!_Contacts.Contains(c))
                {
                    _Contacts.Add(c);
                }
            }
            //Contact add sync finish.
            List<ContactGroup> listGroupAdd = new List<ContactGroup>();
            List<ContactGroup> listGroupMod = new List<ContactGroup>();
            List<ContactGroup> listGroupDel = new List<ContactGroup>();
            foreach (ContactGroup g in listGroup)
            {
                switch (g.ChangeType)
                {
                    case ChangeType.Add:
                        listGroupAdd.Add(g);
                        break;
                    case ChangeType.Mod:
                        listGroupMod.Add(g);
                        break;
                    case ChangeType.Del:
                        listGroupDel.Add(g);
                        break;
                }
            }
            // Deleted groups leave _Groups. Modified and added groups reset to None, clear the Add
            // mark on each member, and drop members marked Del. Removals are gathered first and
            // applied afterwards, because removing from Members while enumerating Members.Values
            // would throw.
            foreach (ContactGroup g in listGroupDel)
            {
                _Groups.Remove(g);
            }
            foreach (ContactGroup g in listGroupMod)
            {
                g.ChangeType = ChangeType.None;
                List<string> needRemoveItem = new List<string>();
                foreach (SubItem s in g.Members.Values)
                {
                    switch (s.ChangeType)
                    {
                        case ChangeType.Add:
                            s.ChangeType = ChangeType.None;
                            break;
                        case ChangeType.Del:
                            needRemoveItem.Add(s.ID);
                            break;
                    }
                }
                foreach (string s in needRemoveItem)
                {
                    g.Members.Remove(s);
                }
            }
            foreach (ContactGroup g in listGroupAdd)
            {
                g.ChangeType = ChangeType.None;
                if (!_Groups.Contains(g))
                {
                    _Groups.Add(g);
                }
                List<string> needRemoveItem = new List<string>();
                foreach (SubItem s in g.Members.Values)
                {
                    switch (s.ChangeType)
                    {
                        case ChangeType.Add:
                            s.ChangeType = ChangeType.None;
                            break;
                        case ChangeType.Del:
                            needRemoveItem.Add(s.ID);
                            break;
                    }
                }
                foreach (string s in needRemoveItem)
                {
                    g.Members.Remove(s);
                }
            }
            // Closes the session only if this call opened it.
            if (blnExsit)
            {
                mDevice.CloseMobileSync();
            }
            return true;
        }
        /// <summary>
        /// Compares by Identifier string rather than by reference. A null list counts as empty.
        /// </summary>
        private bool ContainContact(List<Contact> listContacts, Contact contact)
        {
            bool blnBool = false;
            if (listContacts != null)
            {
                foreach (Contact c in listContacts)
                {
                    if (contact.Identifier == c.Identifier)
                    {
                        blnBool = true;
                        break;
                    }
                }
            }
            return blnBool;
        }
        /// <summary>
        /// Erases the DomainName entities on the device through EraseDevice. The held lists are not
        /// touched.
        /// </summary>
        public void Clear()
        {
            EraseDevice(DomainName, EntityNames);
        }
        /// <summary>
        /// Defaults blnSync to true, so the loaded records are pushed to the device.
        /// </summary>
        public bool LoadFromDB(string strFile, SyncConflictEventHandler exitCallBack)
        {
            return LoadFromDB(strFile, exitCallBack, true);
        }
        /// <summary>
        /// Reads a file written by SaveToDB and parses it in sync mode, so each record is appended
        /// to the held lists marked ChangeType.Add. With blnSync it then sends them through
        /// Changes. Returns false when the file is missing, when parsing throws, or when the plist
        /// is null.
        /// </summary>
        public bool LoadFromDB(string strFile, SyncConflictEventHandler exitCallBack, bool blnSync)
        {
            bool bRet = false;
            try
            {
                if (!File.Exists(strFile))
                {
                    return bRet;
                }
                byte[] by = File.ReadAllBytes(strFile);
                // For files with this extension, every byte is shifted down by one, with 0
                // wrapping to 255. This undoes SaveToDB's shift: a stored 0x42 becomes 0x41, and a
                // stored 0x00 becomes 0xFF.
                if (strFile.EndsWith(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105950), StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 0; i <= by.Length - 1; i++)
                    {
                        if (by[i] == 0)
                        {
                            by[i] = 255;
                        }
                        else
                        {
                            by[i] = (byte)(by[i] - 1);
                        }
                    }
                }
                // The bytes are parsed with ManagedPropertyListFromXMLData whether or not they
                // were shifted.
                var data = CoreFoundation.ManagedPropertyListFromXMLData(by);
                if (data != null)
                {
                    // A sync parse keeps the existing contacts, so clashes with them are settled
                    // by the name check in Changes.
                    ParseData(data, true);
                    if (blnSync)
                    {
                        // The held lists are passed in directly, so Changes edits _Contacts and
                        // _Groups while it works.
                        bRet = Changes(_Contacts, _Groups, exitCallBack);
                        // On Cancel, or with no sync session, nothing was written, so the restored
                        // contacts and groups are taken out of the held lists again.
                        if (!bRet)
                        {
                            _Contacts.RemoveAll(c => c.ChangeType == ChangeType.Add);
                            _Groups.RemoveAll(g => g.ChangeType == ChangeType.Add);
                        }
                    }
                    else
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(105960));
            }
            return bRet;
        }
        /// <summary>
        /// Writes every held contact and group in backup form as a two-element array: first the
        /// contact and group dictionary, then a list of seven sub-item dictionaries in email,
        /// phone, address, URL, related, IM and date order. ParseData reads this same layout.
        /// Backup mode draws new GUIDs on each save, so two saves of the same data differ in their
        /// keys.
        /// </summary>
        public bool SaveToDB(string strFile)
        {
            bool bRet = false;
            try
            {
                ArrayList sharedData = new ArrayList();
                List<object> g_contactItem = new List<object>();

                // Runs before the item writers, because they read the IdentifierBackup values it
                // assigns.
                sharedData.Add(ContactChanges(_Contacts, _Groups, true));
                g_contactItem.Add(EmailItems(_Contacts, true));
                g_contactItem.Add(PhoneNumberItems(_Contacts, true));
                g_contactItem.Add(AddressItems(_Contacts, true));
                g_contactItem.Add(URLItems(_Contacts, true));
                g_contactItem.Add(RelatedItems(_Contacts, true));
                g_contactItem.Add(IMItems(_Contacts, true));
                g_contactItem.Add(DateItems(_Contacts, true));
                sharedData.Add(g_contactItem);

                if (strFile.EndsWith(CrGpTlJlartlwwB39SD.hjZBvPduTcf(105950), StringComparison.OrdinalIgnoreCase))
                {
                    // The binary plist is shifted up by one per byte, with 255 wrapping to 0; for
                    // example, 0x41 is stored as 0x42.
                    byte[] by = CoreFoundation.CreatePlistBinaryData(sharedData);
                    for (int i = 0; i <= by.Length - 1; i++)
                    {
                        if (by[i] == 255)
                        {
                            by[i] = 0;
                        }
                        else
                        {
                            by[i] = (byte)(by[i] + 1);
                        }
                    }
                    File.WriteAllBytes(strFile, by);
                    by = null;
                    bRet = true;
                }
                else
                {
                    // For any other file name the plist is written with WritePlist and read back.
                    // It is written once more if the read-back array is empty or its first element
                    // is null, and bRet then reflects that second write.
                    if (CoreFoundation.WritePlist(sharedData, strFile))
                    {
                        bRet = true;
                        object data = CoreFoundation.ManagedPropertyListFromXMLData(strFile);
                        if (data != null && data is Array)
                        {
                            Array array = (Array)data;
                            if (array.Length < 1 || array.GetValue(0) == null)
                            {
                                bRet = CoreFoundation.WritePlist(sharedData, strFile);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), CrGpTlJlartlwwB39SD.hjZBvPduTcf(106012));
            }
            return bRet;
        }
    }
}
