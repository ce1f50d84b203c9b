/*
 * Adds date items to a card; a bare DateTime gets label type Other and an empty label.
 */
using System;
namespace quameVik.CoreFoundation
{
    public class vDateCollection : vCustomItemCollection<vDate>
    {
        internal vDateCollection(vCard owner) : base(owner)
        {
        }
        public void Add(DateTime value)
        {
            this.Add(value, vLabelType.Other, string.Empty);
        }
        public void Add(DateTime value, vLabelType type, string label)
        {
            this.Add(new vDate(value, type, label));
        }
    }
}
