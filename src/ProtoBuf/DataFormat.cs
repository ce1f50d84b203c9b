namespace ProtoBuf
{
    /// <summary>
    /// Sub-format to use when serializing/deserializing data
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Most appropriate for the data-type
        /// </summary>
        Default = 0,
        /// <summary>
        /// When applied to signed integer-based data (including Decimal), this
        /// indicates that zigzag variant encoding will be used.
        /// This means that values with small magnitude (regardless of sign)
        /// take a small amount of space to encode.
        /// </summary>
        ZigZag = 1,
        /// <summary>
        /// Uses unsigned variant encoding (this is the default for UInt32 and UInt64)
        /// </summary>
        TwosComplement = 2,
        /// <summary>
        /// When applied to signed integer-based data (including Decimal), this
        /// indicates that zigzag variant encoding will *not* be used.
        /// This means that values with small magnitude are not well
        /// compressed; however, any -ve number will use the full
        /// space of a 32/64-bit representation.
        /// </summary>
        FixedSize = 3,
        /// <summary>
        /// Indicates a group is being used; not intended for external use.
        /// </summary>
        Group = 4,
    }
}
