namespace ProtoBuf
{
    /// <summary>
    /// Advanced options when working with Protocol-Buffer serialization
    /// </summary>
    [System.Flags]
    public enum MemberSerializationOptions
    {
        /// <summary>
        /// Nothing special
        /// </summary>
        None = 0,

        /// <summary>
        /// Flag bits: 1, 2, 4, 8, 16 and 32.
        /// </summary>
        Packed = 1,

        Required = 2,

        AsReference = 4,

        /// <summary>
        /// 32 is listed before 8 and 16 but is the highest bit.
        /// </summary>
        AsReferenceHasValue = 32,

        DynamicType = 8,

        OverwriteList = 16
    }
}
