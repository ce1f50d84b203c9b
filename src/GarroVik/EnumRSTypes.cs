namespace GarroVik
{
    /// <summary>
    /// The remote-support plan a personal user has. RSTypeEnum has no such member and its number
    /// is not in this source: null, so no plan counts as above it.
    /// </summary>
    public static class EnumRSTypes
    {
        public static readonly RSTypeEnum? PersonalUser;
    }
}
