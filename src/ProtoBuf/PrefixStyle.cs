namespace ProtoBuf
{
    /// <summary>
    /// Indicates the style of length-prefix that should be used for base-128 encoding.
    /// </summary>
    public enum PrefixStyle
    {
        /// <summary>
        /// No length prefix is included in the data.
        /// </summary>
        None,
        /// <summary>
        /// A base-128 length prefix.
        /// </summary>
        Base128,
        /// <summary>
        /// A fixed-length (32 bit) little-endian prefix.
        /// </summary>
        Fixed32,
        /// <summary>
        /// A fixed-length (32 bit) big-endian prefix.
        /// </summary>
        Fixed32BigEndian
    }
}
