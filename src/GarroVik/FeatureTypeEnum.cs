namespace GarroVik
{
    /// <summary>
    /// These are feature ids, not sequential, so keep each number as written.
    /// </summary>
    public enum FeatureTypeEnum
    {
        BulkFile = 11,//批量文件管理
        DeleteDevice = 69, //删除设备
        Policy = 85, //策略
        EditDeviceInfo = 82, //编辑设备名称
    }
}
