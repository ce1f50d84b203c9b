/*
 * Adds email items to a card; a bare address gets label type Other and an empty label.
 */
namespace quameVik.CoreFoundation
{
    public class vEmailCollection : vCustomItemCollection<vEmail>
    {
        internal vEmailCollection(vCard owner) : base(owner)
        {
        }
        public void Add(string value)
        {
            this.Add(value, vLabelType.Other, string.Empty);
        }
        public void Add(string value, vLabelType type, string label)
        {
            this.Add(new vEmail(value, type, label));
        }
    }
}
