/*
 * Marks a tree node as the root by setting IsRoot on creation.
 */
namespace GarroVik{
	public class BusinessItemRoot : BusinessItem
	{
		public BusinessItemRoot()
		{
			IsRoot = true;
		}
	}
}
