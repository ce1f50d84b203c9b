/*
 * Creates a tree node with IsNormalNode set on creation.
 */
namespace GarroVik
{
    public class BusinessNormalItem : BusinessItem
    {
        public BusinessNormalItem()
        {
            IsNormalNode = true;
        }
    }
}
