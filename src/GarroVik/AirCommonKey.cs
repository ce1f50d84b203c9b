namespace GarroVik
{
    public static class AirCommonKey
    {
        /// <summary>
        /// Key of the mirror's hash code in its callback values. The text is not in this source and
        /// nothing reads it back; a null key would make every callback fail, so it holds its own
        /// name as a stand-in.
        /// </summary>
        public const string HASH_CODE = nameof(HASH_CODE);
    }
}
