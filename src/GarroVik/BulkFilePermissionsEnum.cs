/*
 * Bulk-file access levels start at 1, so the default 0 matches none of them.
 */
namespace GarroVik
{
    public enum BulkFilePermissionsEnum
    {
        ReadWrite = 1,
        ReadOnly,
        Hidden,
        NotBuy,
    }
}
