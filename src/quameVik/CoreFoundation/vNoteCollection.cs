/*
 * Adds note items to a card through the shared typed-collection Add.
 */
namespace quameVik.CoreFoundation
{
    public class vNoteCollection : vCustomItemCollection<vNote>
    {
        internal vNoteCollection(vCard owner) : base(owner)
        {
        }
        public void Add(string value)
        {
            this.Add(new vNote(value));
        }
    }
}
