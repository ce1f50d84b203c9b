/*
 * Holds three operation kinds, the feature ids used as keys in AirRSUser.Features, and the
 * permission levels their statuses are cast to; Hidden is the fallback for an absent feature.
 */
namespace GarroVik
{
    public enum Operation
    {
        DELETE,
        INSERT,
        EQUAL
    }

    public enum FeatureTypeEnum
    {
        Policy = 85,
        EditDeviceInfo = 82,
        BulkFile = 11,
        DeleteDevice = 69
    }

    public enum BulkFilePermissionsEnum
    {
        ReadWrite = 1, // read and write

        ReadOnly = 2, // read only

        Hidden = 3, // hidden

        NotBuy = 4
    }
}
