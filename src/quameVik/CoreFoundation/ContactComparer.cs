/*
 * Sorting rules for contacts and their sub-items. ContactComparer orders contacts numerically by
 * identifier, or by a name string built in last-first or first-last order, converted with
 * PinYinClass.MakePinYin and compared with culture-sensitive string.Compare. The address, IM,
 * contact-item and group comparers each pass their Key values to BaseItem.Compare.
 */
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;

    public class ContactComparer : IComparer<Contact>
    {
        private SortMode _sortMode;

        public ContactComparer(SortMode mode)
        {
            this._sortMode = SortMode.LastName;
            this._sortMode = mode;
        }

        /// <summary>
        /// In Identifier mode both IDs are parsed with Convert.ToInt32: a non-numeric ID throws
        /// FormatException, a null one reads as 0, and the result is the difference ("12" vs "5"
        /// gives 7). Other modes join the name parts with a space, trim leading whitespace
        /// (TrimStart with an empty array trims whitespace), convert with MakePinYin and compare. A
        /// mode other than LastName or FirstName leaves both strings empty, so every pair gets the
        /// same empty input.
        /// </summary>
        public int Compare(Contact objX, Contact objY)
        {
            int idY;
            if (this.SortMode == SortMode.Identifier)
            {
                int idX = Convert.ToInt32(objX.Identifier);
                idY = Convert.ToInt32(objY.Identifier);
                return (idX - idY);
            }
            string x = "";
            string y = "";
            if (this.SortMode == SortMode.LastName)
            {
                x = objX.LastName + " " + objX.FirstName;
                y = objY.LastName + " " + objY.FirstName;
            }
            else if (this.SortMode == SortMode.FirstName)
            {
                x = objX.FirstName + " " + objX.LastName;
                y = objY.FirstName + " " + objY.LastName;
            }
            x = x.TrimStart(new char[0]);
            y = y.TrimStart(new char[0]);
            x = PinYinClass.MakePinYin(x, PinYinOptions.Default);
            y = PinYinClass.MakePinYin(y, PinYinOptions.Default);
            return string.Compare(x, y);
        }

        public SortMode SortMode
        {
            get
            {
                return this._sortMode;
            }
            set
            {
                this._sortMode = value;
            }
        }
    }

    /// <summary>
    /// Orders addresses by Key through BaseItem.Compare; the comparers below do the same for IM
    /// items, contact items and groups.
    /// </summary>
    public class AddressItemComparer : IComparer<AddressItem>
    {
        public int Compare(AddressItem x, AddressItem y)
        {
            return BaseItem.Compare(x.Key, y.Key);

        }
    }

    public class IMItemComparer : IComparer<IMItem>
    {
        public int Compare(IMItem x, IMItem y)
        {
            return BaseItem.Compare(x.Key, y.Key);
        }
    }


    public class ContactItemComparer : IComparer<ContactItem>
    {
        public int Compare(ContactItem x, ContactItem y)
        {
            return BaseItem.Compare(x.Key, y.Key);
        }
    }

    public class ContactGroupComparer : IComparer<ContactGroup>
    {
        public int Compare(ContactGroup x, ContactGroup y)
        {
            return BaseItem.Compare(x.Key, y.Key);
        }
    }
}
