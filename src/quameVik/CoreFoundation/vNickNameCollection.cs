/*
 * Adds nickname items to a card through the shared typed-collection Add.
 */
namespace quameVik.CoreFoundation
{
    public class vNickNameCollection : vCustomItemCollection<vNickName>
    {
        internal vNickNameCollection(vCard owner) : base(owner)
        {
        }
        public void Add(string value)
        {
            this.Add(new vNickName(value));
        }
    }
}
