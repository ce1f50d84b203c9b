/*
 * Keeps a typed list of one kind of card item and mirrors every change into the owning card's
 * Items collection, so the two stay in step. Add, Remove, Clear and the insert path of SetValue
 * each touch both lists. Lookups by name ignore case by lower-casing both sides.
 */
using System;
using System.Collections.Generic;
namespace quameVik.CoreFoundation
{
    public abstract class vCustomItemCollection<T> : vItemCollection where T : vItem
    {
        protected List<T> mCollection;
        private vCard mVCard;
        internal vCustomItemCollection(vCard owner)
            : base(owner)
        {
            this.mVCard = owner;
            this.mCollection = new List<T>();
        }
        public void Add(T item)
        {
            item.UpdateVCardReference(this.mVCard);
            this.mCollection.Add(item);
            this.mVCard.Items.Add(item);
        }
        public override void Clear()
        {
            // Each item is taken out of the card's Items first, and only then is this list
            // emptied, so the card keeps none of them.
            foreach (T item in this.mCollection)
            {
                this.mVCard.Items.Remove(item);
            }
            this.mCollection.Clear();
        }
        public override System.Collections.IEnumerator GetEnumerator()
        {
            return this.mCollection.GetEnumerator();
        }
        /// <summary>
        /// Returns an empty array when nothing matches, whereas GetFirst returns null.
        /// </summary>
        public T[] Get(string name)
        {
            List<T> list = new List<T>();
            name = name.ToLower();
            foreach (T item in this.mCollection)
            {
                if (item.Name.ToLower() == name)
                {
                    list.Add(item);
                }
            }
            return list.ToArray();
        }
        public T GetFirst(string name)
        {
            name = name.ToLower();
            foreach (T item in this.mCollection)
            {
                if (item.Name.ToLower() == name)
                {
                    return item;
                }
            }
            return default(T);
        }
        public void Remove(T item)
        {
            this.mVCard.Items.Remove(item);
            this.mCollection.Remove(item);
        }
        /// <summary>
        /// Matches are gathered first and removed in a second loop, because removing from
        /// mCollection while enumerating it would throw.
        /// </summary>
        public override void Remove(string name)
        {
            name = name.ToLower();
            List<T> list = new List<T>();
            foreach (T item in this.mCollection)
            {
                if (item.Name.ToLower() == name)
                {
                    list.Add(item);
                }
            }
            foreach (T item in list)
            {
                this.Remove(item);
            }
        }
        public override void SetValue(string name, string parametes, string value)
        {
            this.SetValue(name, parametes, value, false);
        }
        public override void SetValue(string name, string parametes, string value, bool isCustom)
        {
            // A null value deletes every item with that name instead of storing null.
            if (value == null)
            {
                this.Remove(name);
                return;
            }
            // Only the first item with the name is updated; later duplicates keep their values.
            T item = this.GetFirst(name);
            if (item != null)
            {
                item.Value = value;
                return;
            }
            // No item with that name exists, so a new one is made; T needs a public parameterless
            // constructor for Activator.CreateInstance to succeed.
            item = Activator.CreateInstance<T>();
            item.Name = name;
            item.Parameters = parametes;
            item.Value = value;
            item.IsCustom = isCustom;
            this.mCollection.Add(item);
            this.mVCard.Items.Add(item);
        }
        public override void SetValue(string name, string value)
        {
            this.SetValue(name, string.Empty, value);
        }
        public override int Count
        {
            get
            {
                return this.mCollection.Count;
            }
        }
    }
}
