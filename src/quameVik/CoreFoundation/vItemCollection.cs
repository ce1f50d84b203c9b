/*
 * Holds every item of a card in one list and acts as the factory when items are added by name.
 * Add(name, …) picks an item class from the upper-cased name, hands the new item to the card's
 * matching typed collection or single-valued property, and then stores it here too. The other
 * members work only on this list: removing or clearing here does not touch the card's typed
 * collections, and SetValue creates plain items only.
 */
using System;
using System.Collections.Generic;
namespace quameVik.CoreFoundation
{
    public class vItemCollection : System.Collections.IEnumerable
    {
        private vCard mVCard;
        private List<vItem> mCollection;
        internal vItemCollection(vCard vcf)
        {
            this.mCollection = new List<vItem>();
            this.mVCard = vcf;
        }
        public vItem Add(string name, string parametes, string value, bool isCustom, Dictionary<string, string> dictExtend)
        {
            vItem returnItem = null;
            // The name must be non-null, because it is upper-cased before the lookup.
            switch (vItemName.ConvertToEnum(name.ToUpper()))
            {
                case vItemNameEnum.Address:
                    returnItem = new vAddress(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Addresses.Add((vAddress)returnItem);
                    break;
                case vItemNameEnum.Date:
                    returnItem = new vDate(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Dates.Add((vDate)returnItem);
                    break;
                case vItemNameEnum.Email:
                    returnItem = new vEmail(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Emails.Add((vEmail)returnItem);
                    break;
                case vItemNameEnum.IM:
                    returnItem = new vIM(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.IMs.Add((vIM)returnItem);
                    break;
                // Name, Note and Organization each hold a single item, so a later item of the same
                // kind replaces the earlier one on the card.
                case vItemNameEnum.Name:
                    returnItem = new vName(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Name = (vName)returnItem;
                    break;
                case vItemNameEnum.NickName:
                    returnItem = new vNickName(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.NickNames.Add((vNickName)returnItem);
                    break;
                case vItemNameEnum.Note:
                    returnItem = new vNote(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Note = (vNote)returnItem;
                    break;
                case vItemNameEnum.Organization:
                    returnItem = new vOrganization(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Organization = (vOrganization)returnItem;
                    break;
                case vItemNameEnum.PhoneNumber:
                    returnItem = new vPhoneNumber(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.PhoneNumbers.Add((vPhoneNumber)returnItem);
                    break;
                case vItemNameEnum.Related:
                    returnItem = new vRelated(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Relateds.Add((vRelated)returnItem);
                    break;
                case vItemNameEnum.Url:
                    returnItem = new vUrl(name, parametes, value, isCustom, dictExtend);
                    this.mVCard.Urls.Add((vUrl)returnItem);
                    break;
                default:
                    // Names outside the known set can still be instant-messaging handles.
                    // CheckIsIM compares against upper-cased enum names, so the name is
                    // upper-cased before the check.
                    if (vIM.CheckIsIM(name.ToUpper()))
                    {
                        returnItem = new vIM(name, parametes, value, isCustom, dictExtend);
                        this.mVCard.IMs.Add((vIM)returnItem);
                    }
                    else
                    {
                        // Unknown names become plain items that live only in this collection.
                        returnItem = new vItem(name, parametes, value, isCustom, dictExtend);
                    }
                    break;
            }
            // Every branch assigns returnItem, so it is never null here; each item is linked to
            // the card before it is stored.
            returnItem.UpdateVCardReference(this.mVCard);
            this.mCollection.Add(returnItem);
            return returnItem;
        }
        /// <summary>
        /// Stores the item here only; unlike the name-based Add, it does not place the item in any
        /// typed collection.
        /// </summary>
        public void Add(vItem item)
        {
            item.UpdateVCardReference(this.mVCard);
            this.mCollection.Add(item);
        }
        /// <summary>
        /// Empties this list only; vCustomItemCollection overrides it to also take its items out of
        /// the card.
        /// </summary>
        public virtual void Clear()
        {
            this.mCollection.Clear();
        }
        /// <summary>
        /// Compares names exactly, so case matters here, while GetFirst and Remove(string) ignore
        /// case.
        /// </summary>
        public vItem[] Get(string name)
        {
            List<vItem> list = new List<vItem>();
            foreach (vItem item in this.mCollection)
            {
                if (item.Name == name)
                {
                    list.Add(item);
                }
            }
            return list.ToArray();
        }
        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            return this.mCollection.GetEnumerator();
        }
        public vItem GetFirst(string name)
        {
            foreach (vItem item in this.mCollection)
            {
                if (item.Name.ToLower() == name.ToLower())
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the item from this list only; the card's typed collections keep it.
        /// </summary>
        public void Remove(vItem item)
        {
            this.mCollection.Remove(item);
        }
        public virtual void Remove(string name)
        {
            name = name.ToLower();
            List<vItem> list = new List<vItem>();
            foreach (vItem item in this.mCollection)
            {
                if (item.Name.ToLower() == name)
                {
                    list.Add(item);
                }
            }
            // Matches are gathered first and removed afterwards, since changing the list during
            // the first loop would throw.
            foreach (vItem item in list)
            {
                this.Remove(item);
            }
        }
        public virtual void SetValue(string name, string value)
        {
            this.SetValue(name, "", value);
        }
        public virtual void SetValue(string name, string parametes, string value)
        {
            this.SetValue(name, parametes, value, false);
        }
        public virtual void SetValue(string name, string parametes, string value, bool isCustom)
        {
            // A null value deletes every item with that name.
            if (value == null)
            {
                this.Remove(name);
                return;
            }
            vItem item = this.GetFirst(name);
            if (item != null)
            {
                // When several items share the name, only the first one found is updated.
                item.Value = value;
                return;
            }
            // Items made here are always plain vItem instances, whatever the name, and are not
            // added to the card's typed collections.
            item = new vItem(name, parametes, value, isCustom);
            item.UpdateVCardReference(this.mVCard);
            this.mCollection.Add(item);
        }
        public virtual int Count
        {
            get
            {
                return this.mCollection.Count;
            }
        }
    }
}
