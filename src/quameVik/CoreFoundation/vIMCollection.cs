/*
 * Adds instant-messaging items to a card; a bare handle defaults to the AIM service, label type
 * Other, and an empty label and protocol.
 */
namespace quameVik.CoreFoundation
{
    public class vIMCollection : vCustomItemCollection<vIM>
    {
        internal vIMCollection(vCard owner) : base(owner)
        {
        }
        public void Add(string value)
        {
            this.Add(value, vIMType.AIM, vLabelType.Other, string.Empty, string.Empty);
        }
        public void Add(string value, vIMType service, vLabelType type, string label, string strProtocol)
        {
            this.Add(new vIM(value, service, type, label, strProtocol));
        }
    }
}
